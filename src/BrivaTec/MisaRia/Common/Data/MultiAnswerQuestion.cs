using System;
using BrivaTec.Framework.Core;
using System.Collections.Generic;
using BrivaTec.Framework.Core.ClassExtension;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{

    /// <summary>
    /// Represents an <see cref="IQuestion"/> which handles multiple possible answers.
    /// </summary>
    public class MultiAnswerQuestion : IQuestion
    {
        public QuestionType Type { get; set; }
        public string Statement { get; set; }
        public string Feedback { get; set; }
        /// <summary>
        /// Nothing here requires a minimum number of answers or any answer with Correct set.
        /// </summary>
        public List<Answer> Answers;

        public Color GetColor()
        {
            // Same RGB as DisplayColor.Red in Scenario.GetColor.
            return new Color(0.73f, 0.27f, 0.15f);
        }
    }

    /// <summary>
    /// Represents a possible answer for a <see cref="MultiAnswerQuestion"/>.
    /// </summary>
    public class Answer
    {
        public string Content;
        public bool Correct;
    }

}
