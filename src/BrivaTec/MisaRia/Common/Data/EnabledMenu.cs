/*
 * Menus that can be enabled: inventory, marking, histograms with IBP, and filters, each with a
 * French label.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum EnabledMenu
    {
        [Description("Inventaire")] Inventory,
        [Description("Martelage")] Mark,
        [Description("Histogrammes et IBP")] HistogramAndIBP,
        [Description("Filtres")] Filters
    }
}
