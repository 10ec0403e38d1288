/*
 * Deer protection choice, where Everything, labelled "Avec et sans", takes both with and without.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum DeerProtectionChoice
    {
        [Description("Avec et sans")] Everything,
        [Description("Avec")] With,
        [Description("Sans")] Without
    }
}
