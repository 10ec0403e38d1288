using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum Zone
    {
        /// <summary>
        /// Terrain kinds: flat, humid or slope, each with a French label.
        /// </summary>
        [Description("Plate")] Flat,
        [Description("Humide")] Humid,
        [Description("Pente")] Slope
    }
}
