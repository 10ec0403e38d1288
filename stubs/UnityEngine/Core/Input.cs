// Stand-in for the legacy UnityEngine.Input. It reads InputState, the one keyboard and mouse
// state that the host's typed commands set and that the Input System stand-in reads too.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        V,
        F1
    }

    /// <summary>The keyboard and mouse as the host sets them; pressed/released hold for one frame.</summary>
    public static class InputState
    {
        private static readonly HashSet<string> _held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> _pressed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> _released = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static Vector3 MousePosition { get; set; }

        public static Vector2 Scroll { get; set; }

        /// <summary>Presses or releases a key ("Space", "W", "F1") or a mouse button ("Mouse0", "Mouse1", "Mouse2").</summary>
        public static void Set(string key, bool down)
        {
            if (down && _held.Add(key))
            {
                _pressed.Add(key);
            }
            else if (!down && _held.Remove(key))
            {
                _released.Add(key);
            }
        }

        public static bool IsHeld(string key) => _held.Contains(key);

        public static bool WasPressed(string key) => _pressed.Contains(key);

        public static bool WasReleased(string key) => _released.Contains(key);

        internal static bool AnyPressed => _pressed.Count > 0;

        internal static void NextFrame()
        {
            _pressed.Clear();
            _released.Clear();
            Scroll = Vector2.zero;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition => InputState.MousePosition;

        public static bool anyKeyDown => InputState.AnyPressed;

        public static bool GetKey(KeyCode key) => InputState.IsHeld(key.ToString());

        public static bool GetKeyDown(KeyCode key) => InputState.WasPressed(key.ToString());

        public static bool GetKeyUp(KeyCode key) => InputState.WasReleased(key.ToString());

        public static bool GetKey(string name) => InputState.IsHeld(name);

        public static bool GetKeyDown(string name) => InputState.WasPressed(name);

        public static bool GetKeyUp(string name) => InputState.WasReleased(name);

        public static bool GetMouseButton(int button) => InputState.IsHeld("Mouse" + button);

        public static bool GetMouseButtonDown(int button) => InputState.WasPressed("Mouse" + button);

        public static bool GetMouseButtonUp(int button) => InputState.WasReleased("Mouse" + button);

        internal static void NextFrame() => InputState.NextFrame();
    }
}
