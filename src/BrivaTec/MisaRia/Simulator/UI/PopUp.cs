/*
 * Controls one pop-up panel. It sets the title and body, attaches listeners to named buttons, and
 * shows or hides the panel while blocking or restoring camera control. SetParameters clears
 * earlier listeners, so it has to run before any AddActionToButton or AddCloseActionToButton call
 * for the same display.
 */
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Simulator.Cameras;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class PopUp : SerializedMonoBehaviour
    {
        #region Fields

        [SerializeField] private TMP_Text _title = default;
        [SerializeField] private TMP_Text _text = default;
        /// <summary>
        /// Buttons are looked up by string identifier. An identifier missing from this dictionary
        /// makes the indexer throw KeyNotFoundException.
        /// </summary>
        [SerializeField] private Dictionary<string, Button> _buttons = default;

        private CameraManager _cameraManager;

        #endregion

        #region Public methods

        public void SetParameters(string title, string content) 
        {
            _title.text = title;
            _text.text = content;

            // Clears listeners left from the previous pop-up, so earlier actions do not fire
            // again.
            ResetButtons();
        }

        public void AddActionToButton(string identifier, UnityAction action)
        {
            _buttons[identifier].onClick.AddListener(action); 
        }

        public void AddCloseActionToButton(string identifier)
        {
            // Hide is attached as the listener, so the button closes the pop-up and gives camera
            // control back.
            _buttons[identifier].onClick.AddListener(Hide);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            if(_cameraManager == null) _cameraManager = DependencyService.GetService<CameraManager>();
            
            // The pop-up passes itself as the caller, and Hide uses the same caller when it lifts
            // the block.
            _cameraManager.AllowControl(false, this);
        }

        public void Hide() 
        {
            gameObject.SetActive(false);
            if(_cameraManager == null) _cameraManager = DependencyService.GetService<CameraManager>();

            _cameraManager.AllowControl(true, this);
        }

        #endregion

        #region Private methods

        private void ResetButtons() 
        {
            foreach (Button button in _buttons.Values)
            {
                // RemoveAllListeners removes only listeners added from code. Listeners set up in
                // the inspector stay.
                button.onClick.RemoveAllListeners();
            }
        }

        #endregion
    }
}
