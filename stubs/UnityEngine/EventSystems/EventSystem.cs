// Stand-in for UnityEngine.EventSystems: the scene's EventSystem, the pointer data and the click
// handler. The host delivers UI gestures itself; the pointer is over the UI only meanwhile.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> _enabled = new List<EventSystem>();

        /// <summary>The first enabled EventSystem, as in Unity.</summary>
        public static EventSystem current => _enabled.Count > 0 ? _enabled[0] : null;

        /// <summary>Set by the host while it delivers a UI gesture (click, type, choose).</summary>
        internal static bool PointerOverUi { get; set; }

        public bool IsPointerOverGameObject() => PointerOverUi;

        public bool IsPointerOverGameObject(int pointerId) => PointerOverUi;

        private void OnEnable() => _enabled.Add(this);

        private void OnDisable() => _enabled.Remove(this);
    }

    public class PointerEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem)
        {
        }

        public InputButton button { get; set; }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
