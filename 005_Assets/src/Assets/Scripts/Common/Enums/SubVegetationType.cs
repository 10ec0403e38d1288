using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum SubVegetationType
    {
        [Description("Laîche des marais")] SedgePointedTepals,
        [Description("Populage des marais")] CalthaPalustris,
        [Description("Iris faux-acore")] Iris,
        [Description("Euphorbe des bois")] Euphorbia,
        [Description("Fougère mâle")] Fern,
        [Description("Mercuriale vivace")] MercurialisAnnua,
        [Description("Primevère élevée")] Primula,
        [Description("Géranium herbe-à-Robert")] Geranium,
        [Description("Scolopendrium")] Scolopendrium,
        [Description("Ronce")] Rubus
    }
}
