using BrivaTec.MisaRia.Common.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Used to send event when a double click is receved.
    /// </summary>
    public class DoubleClickHandler : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// How much time is required to validate double click.
        /// </summary>
        [SerializeField] private float _doubleClickThreshold = 0.5f;

        /// <summary>
        /// Invoked when a double click is received.
        /// </summary>
        [SerializeField] private UnityEvent _onDoubleClick = new UnityEvent();

        /// <summary>
        /// Time of the last click.
        /// </summary>
        private float _lastClickTime = 0f;

        /// <summary>
        /// How much time is required to validate double click.
        /// </summary>
        public float DoubleClickThreshold
        {
            get => _doubleClickThreshold;
            set => _doubleClickThreshold = value;
        }

        /// <summary>
        /// Invoked when a double click is received.
        /// </summary>
        public UnityEvent OnDoubleClick => _onDoubleClick;

        /// <summary>
        /// Callback for when the pointer is clicked.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the left button counts. Other buttons neither fire the event nor reset the
            // timing.
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // Compares with the previous left click in game time. With a 0.5 threshold, clicks at
            // 3.0 and 3.4 fire the event, but clicks at 3.0 and 3.6 do not.
            if (Time.time - _lastClickTime <= _doubleClickThreshold)
            {
                _onDoubleClick.Invoke();
            }

            // This is updated even after firing, so a third quick click within the threshold fires
            // the event again.
            _lastClickTime = Time.time;
        }
    }
}
