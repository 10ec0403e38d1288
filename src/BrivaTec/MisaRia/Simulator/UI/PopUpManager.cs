/*
 * Keeps a FIFO queue of pop-up descriptions for each caller object and shows them one at a time.
 * Register enqueues a description, and ShowNext dequeues the caller's oldest one. ShowPopUp
 * configures the PopUp mapped to its type, shows that one and hides every other mapped pop-up. The
 * manager registers itself with DependencyService in Awake.
 */
using Sirenix.OdinInspector;
using BrivaTec.Framework.Core;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class PopUpManager : SerializedMonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Maps each pop-up type to its panel. A type with no entry makes ShowPopUp throw.
        /// </summary>
        [SerializeField] private Dictionary<PopUpType, PopUp> _popups = default;

        /// <summary>
        /// Keyed by the caller object's own equality, which is the reference by default. Each
        /// caller gets its own independent queue.
        /// </summary>
        private Dictionary<object, Queue<PopUpData>> _popUpsPerObject = new();

        #endregion

        #region MonoBehaviour functions

        private void Awake()
        {
            DependencyService.RegisterService(this);
        }

        #endregion

        #region Public methods

        public void Register(object caller, PopUpData popUpData)
        {
            if (!_popUpsPerObject.ContainsKey(caller))
            {
                _popUpsPerObject[caller] = new();
            }

            _popUpsPerObject[caller].Enqueue(popUpData);
        }

        public void ShowNext(object caller)
        {
            // An unknown caller and an empty queue are handled the same way: the message is logged
            // and nothing changes on screen.
            if(!_popUpsPerObject.ContainsKey(caller) || _popUpsPerObject[caller].Count < 1)
            {
                Debug.Log($"No pop up left to display for object of type '{caller.GetType()}'.");
                return;
            }

            ShowPopUp(_popUpsPerObject[caller].Dequeue());
        }

        #endregion

        #region Private functions

        private void ShowPopUp(PopUpData data) 
        {
            PopUp target = _popups[data.Type];

            // Listeners are cleared first, then the close buttons and the custom actions are
            // added. Reversing this order would wipe the new listeners.
            target.SetParameters(data.Title, data.Content);
            foreach (string identifier in data.CloseButtons)
            {
                target.AddCloseActionToButton(identifier);
            }

            foreach (string identifier in data.ButtonActions.Keys)
            {
                target.AddActionToButton(identifier, data.ButtonActions[identifier]);
            }

            // Every other pop-up has Hide called, even if it is already hidden, and each Hide call
            // restores camera control for that pop-up.
            foreach (PopUpType type in _popups.Keys)
            {
                if (type == data.Type) _popups[type].Show();
                else _popups[type].Hide();
            }
        }

        #endregion
    }
}
