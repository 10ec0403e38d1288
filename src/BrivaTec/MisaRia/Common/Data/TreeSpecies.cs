/*
 * Tree species with their French common names: nine members valued 0 to 8 in declaration order,
 * from Alder to Oak.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum TreeSpecies
    {
        [Description("Aulne")] Alder,
        [Description("Charme")] Hornbeam,
        [Description("Frêne")] Ash,
        [Description("Tilleul")] Linden,
        [Description("Orme")] Elm,
        [Description("Érable")] Maple,
        [Description("Hêtre")] Beech,
        [Description("Épicéa")] Spruce,
        [Description("Chêne")] Oak
    }
}
