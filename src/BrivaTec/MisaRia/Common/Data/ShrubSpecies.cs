/*
 * Shrub species, each carrying its French common name as DescriptionAttribute text. The values run
 * from 0 to 7 in declaration order, so adding species at the end leaves the existing numbers
 * unchanged.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum ShrubSpecies
    {
        [Description("Aubépine mononyge")] Hawthorn,
        [Description("Noisetier")] FlatHazel,
        [Description("Houx")] Holly,
        [Description("Saule cendré")] AshWillow,
        [Description("Bourdaine")] Frangula,
        [Description("Saule roux")] RedWillow,
        [Description("Sureau noir")] BlackElderberry,
        [Description("Noisetier")] MountainHazel
    }
}
