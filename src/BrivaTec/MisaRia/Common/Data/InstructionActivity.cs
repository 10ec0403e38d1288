using BrivaTec.Framework.Core;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{

    /// <summary>
    /// Represents an <see cref="IActivity"/> which specifies a context with specific <see cref="ITask"/>(s) to accomplish with a specific equipment.
    /// </summary>
    public class InstructionActivity : IActivity
    {
        public ActivityType Type { get; set; }
        public string Title { get; set; }
        public string Statement;
        public List<ITask> Tasks;
        public List<EnabledAction> EnabledActions;
        public List<EnabledMenu> EnabledMenus;
        /// <summary>
        /// Same RGB as DisplayColor.Red, also used by MarkTask and MultiAnswerQuestion.
        /// </summary>
        public Color GetColor()
        {
            return new Color(0.73f, 0.27f, 0.15f);
        }
    }

}
