/*
 * Data for a question answered in free text, holding its statement, feedback and correction words,
 * with a fixed display color.
 */
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{

    /// <summary>
    /// Represents an <see cref="IQuestion"/> which handles free text answer.
    /// </summary>
    public class FreeQuestion : IQuestion
    {
        public QuestionType Type { get; set; }
        public string Statement { get; set; }
        public string Feedback { get; set; }
        public List<string> CorrectionWords;


        public Color GetColor()
        {
            // Same RGB as the Green entry of Scenario.GetColor.
            return new Color(0.47f, 0.73f, 0.16f);
        }
    }

}
