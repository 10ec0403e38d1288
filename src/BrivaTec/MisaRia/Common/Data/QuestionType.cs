/*
 * Question kinds: multiple choice, numerical or free answer, each with a French label.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum QuestionType
    {
        [Description("Choix multiple")] MultiAnswer,
        [Description("Numérique")] Numerical,
        [Description("Libre")] Free
    }
}
