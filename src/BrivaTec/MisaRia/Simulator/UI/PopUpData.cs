/*
 * Describes one pop-up for PopUpManager to queue. Type, title and content are fixed at
 * construction. The close-button identifiers and the identifier-to-action map start empty, and the
 * caller fills them before registering.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class PopUpData
    {
        #region Fields

        public PopUpType Type { get; }
        public string Title { get; }
        public string Content { get; }

        /// <summary>
        /// Identifiers of buttons that should close the pop-up. They are applied after
        /// SetParameters clears the old listeners.
        /// </summary>
        public List<string> CloseButtons { get; }
        public Dictionary<string, UnityAction> ButtonActions { get; }

        #endregion

        #region Main method

        public PopUpData(PopUpType type, string title, string content)
        {
            Type = type;
            Title = title;
            Content = content;

            CloseButtons = new List<string>();
            ButtonActions = new Dictionary<string, UnityAction>();
        }

        #endregion
    }
}
