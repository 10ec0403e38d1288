using BrivaTec.Framework.Core;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{

    /// <summary>
    /// Represents an <see cref="IActivity"/> which specifies <see cref="IQuestion"/>(s) which will be asked to the user.
    /// <para></para>
    /// An activity can have a <see cref="Timer"/> and a number of <see cref="Tries"/>.
    /// </summary> 
    public class QuestionnaireActivity : IActivity
    {
        public ActivityType Type { get; set; }
        public string Title { get; set; }
        public Timer Timer;
        public int Tries;
        /// <summary>
        /// No range is enforced on CompletionRate here.
        /// </summary>
        public float CompletionRate;
        public List<IQuestion> Questions;
        public Color GetColor()
        {
            return new Color(0.47f, 0.73f, 0.16f);
        }
    }

    /// <summary>
    /// Represents a countdown.
    /// </summary>
    public class Timer{
        /// <summary>
        /// Minutes and Seconds are stored separately; nothing keeps Seconds below 60.
        /// </summary>
        public int Minutes;
        public int Seconds;
    }

}
