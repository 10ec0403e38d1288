using BrivaTec.Framework.Core;
using System;
using BrivaTec.Framework.Core.ClassExtension;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data   
{
    /// <summary>
    /// Represents an <see cref="IQuestion"/> for which answer is a number. 
    /// </summary>
    public class NumericalQuestion : IQuestion
    {
        public QuestionType Type { get; set; }
        public string Statement { get; set; }
        public string Feedback { get; set; }
        /// <summary>
        /// Selects which of ExactValue or RangedValue is used to check an answer.
        /// </summary>
        public CorrectionValidation CorrectionValidation; 

        /// <summary>
        /// Attribute which deals with the correction of the question. When <see cref="CorrectionValidation"/> is set at <see cref="CorrectionValidation.Exact"/>, <see cref="ExactValue"/> will be used to know if user's provided value is considered as correct.
        /// </summary>
        public float ExactValue;

        /// <summary>
        /// Attribute which deals with the correction of the question. When <see cref="CorrectionValidation"/> is set at <see cref="CorrectionValidation.Ranged"/>, <see cref="RangedValue"/> will be used to know if user's provided value is considered as correct.
        /// <para></para>
        /// X is the lower boundary of the range.
        /// <para></para>
        /// Y is the higher boundary of the range.
        /// <para></para>
        /// By example, if X is equal to <c>1</c> and Y is equal to <c>10</c>, any number between <c>1</c> and <c>10</c> (comprised) will be considered as correct.
        /// </summary>
        public UnityEngine.Vector2 RangedValue;


        /// <summary>
        /// A fixed colour shared by all numerical questions. Alpha is 1 because the three-argument
        /// Color constructor sets it.
        /// </summary>
        public Color GetColor()
        {
            return new Color(0.22f, 0.56f, 0.73f);
        }
    }

}
