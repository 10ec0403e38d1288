/*
 * Quantities a marking can be validated on: stem count, basal area, total volume or mean diameter.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum MarkValidation
    {
        [Description("Nombre de tiges")] Stems,
        [Description("Surface terrière")] BasalArea,
        [Description("Volume total")] TotalVolume,
        [Description("Diamètre moyen")] AverageDiameter
    }
}
