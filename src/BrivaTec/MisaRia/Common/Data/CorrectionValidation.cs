/*
 * Two correction modes, each with a French label: an exact value, or a value inside an interval.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum CorrectionValidation
    {
        [Description("Exacte")] Exact,
        [Description("Dans un intervalle")] Ranged
    }
}
