/*
 * Kinds of activity, each tagged with a French label that can be read through
 * DescriptionAttribute.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum ActivityType
    {
        [Description("Information")] Information,
        [Description("Questionnaire")] Questionnaire,
        [Description("Consigne")] Instruction,
        [Description("Évènement")] Event
    }
}
