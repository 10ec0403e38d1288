/*
 * Named display colours, each carrying its French name as DescriptionAttribute text.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum DisplayColor
    {
        /// <summary>
        /// None is the zero value, so an unassigned DisplayColor field holds None.
        /// </summary>
        [Description("Aucune")] None,
        [Description("Rouge")] Red,
        [Description("Orange")] Orange,
        [Description("Jaune")] Yellow,
        [Description("Vert")] Green,
        [Description("Bleu")] Blue,
        [Description("Violet")] Purple
    }
}
