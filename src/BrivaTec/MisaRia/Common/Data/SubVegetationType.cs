/*
 * Ground vegetation kinds: named plants first, then reeds, grass and gorse graded by height, each
 * with a French label.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum SubVegetationType
    {
        /// <summary>
        /// SedgePointedTepals is 0, the value an unassigned field holds.
        /// </summary>
        [Description("Laîche des marais")] SedgePointedTepals,
        [Description("Populage des marais")] CalthaPalustris,
        [Description("Iris faux-acore")] Iris,
        [Description("Euphorbe des bois")] Euphorbia,
        [Description("Fougère mâle")] Fern,
        [Description("Mercuriale vivace")] MercurialisAnnua,
        [Description("Primevère élevée")] Primula,
        [Description("Géranium herbe-à-Robert")] Geranium,
        [Description("Scolopendrium")] Scolopendrium,
        [Description("Ronce")] Rubus,
        /// <summary>
        /// Reeds, grass and gorse each come in three heights, declared as high, low and medium
        /// rather than in size order.
        /// </summary>
        [Description("Roseaux hauts")] ReedsHigh,
        [Description("Roseaux bas")] ReedsLow,
        [Description("Roseaux moyens")] ReedsMedium,
        [Description("Herbe haute")] GrassHigh,
        [Description("Herbe basse")] GrassLow,
        [Description("Herbe moyenne")] GrassMedium,
        [Description("Ajoncs hauts")] GorseHigh,
        [Description("Ajoncs bas")] GorseLow,
        [Description("Ajoncs moyens")] GorseMedium,
        /// <summary>
        /// Green is the last of the twenty members, with the value 19.
        /// </summary>
        [Description("Verdure")] Green
    }
}
