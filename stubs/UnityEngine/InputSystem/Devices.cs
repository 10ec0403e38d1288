// Stand-in for the Input System's devices and controls (Keyboard.current, Mouse.current): they read
// InputState, the one keyboard and mouse state that the legacy Input reads too.
using System.Linq;

namespace UnityEngine.InputSystem.Controls
{
    public abstract class InputControl
    {
        /// <summary>The control's value as a vector (a button gives (0|1, 0)).</summary>
        internal abstract Vector2 Read();

        internal virtual bool IsVector => false;
    }

    /// <summary>A key or mouse button; keys named as InputState names them, several for ctrl/shift/alt.</summary>
    public class ButtonControl : InputControl
    {
        private readonly string[] _keys;

        internal ButtonControl(params string[] keys) => _keys = keys;

        public bool isPressed => _keys.Any(InputState.IsHeld);

        public bool wasPressedThisFrame => _keys.Any(InputState.WasPressed);

        public bool wasReleasedThisFrame => !isPressed && _keys.Any(InputState.WasReleased);

        internal override Vector2 Read() => new Vector2(isPressed ? 1f : 0f, 0f);
    }

    public class Vector2Control : InputControl
    {
        private readonly System.Func<Vector2> _read;

        internal Vector2Control(System.Func<Vector2> read) => _read = read;

        public Vector2 ReadValue() => _read();

        internal override Vector2 Read() => _read();

        internal override bool IsVector => true;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Keyboard
    {
        /// <summary>
        /// Never null here, unlike the Input System, where Keyboard.current and Mouse.current are
        /// null while no such device is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public ButtonControl ctrlKey { get; } = new ButtonControl("LeftCtrl", "RightCtrl");

        public ButtonControl shiftKey { get; } = new ButtonControl("LeftShift", "RightShift");

        public ButtonControl rKey { get; } = new ButtonControl("R");

        public ButtonControl oKey { get; } = new ButtonControl("O");

        public ButtonControl f1Key { get; } = new ButtonControl("F1");

        public ButtonControl escapeKey { get; } = new ButtonControl("Escape");

        public ButtonControl deleteKey { get; } = new ButtonControl("Delete");

        public ButtonControl leftArrowKey { get; } = new ButtonControl("LeftArrow");

        public ButtonControl rightArrowKey { get; } = new ButtonControl("RightArrow");

        public ButtonControl upArrowKey { get; } = new ButtonControl("UpArrow");

        public ButtonControl downArrowKey { get; } = new ButtonControl("DownArrow");

        /// <summary>The control at a binding path's key name ("w", "space", "leftCtrl", "ctrl").</summary>
        internal static ButtonControl Key(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "ctrl":
                    return current.ctrlKey;
                case "shift":
                    return current.shiftKey;
                case "alt":
                    return new ButtonControl("LeftAlt", "RightAlt");
                default:
                    return new ButtonControl(name);
            }
        }
    }

    public class Mouse
    {
        private Vector2 _lastPosition;
        private Vector2 _delta;

        private Mouse()
        {
            position = new Vector2Control(() => InputState.MousePosition);
            scroll = new Vector2Control(() => InputState.Scroll);
            delta = new Vector2Control(() => _delta);
        }

        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; }

        public Vector2Control scroll { get; }

        /// <summary>
        /// Unlike the Input System, where delta is public and reports the device's own motion, this
        /// delta is internal and is the change in InputState.MousePosition between the last two
        /// Update calls; it stays fixed until Update runs again, and the first call measures from
        /// (0,0). E.g. positions (10,5) then (13,1) give (3,-4).
        /// </summary>
        internal Vector2Control delta { get; }

        public ButtonControl leftButton { get; } = new ButtonControl("Mouse0");

        public ButtonControl rightButton { get; } = new ButtonControl("Mouse1");

        public ButtonControl middleButton { get; } = new ButtonControl("Mouse2");

        /// <summary>The control at a binding path's name ("leftButton", "scroll", "position", "delta").</summary>
        internal InputControl Control(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "leftbutton":
                    return leftButton;
                case "rightbutton":
                    return rightButton;
                case "middlebutton":
                    return middleButton;
                case "scroll":
                    return scroll;
                case "position":
                    return position;
                case "delta":
                    return delta;
                default:
                    throw new System.ArgumentException($"Unknown mouse control '{name}'");
            }
        }

        /// <summary>Takes the frame's motion: delta is the move since the last frame.</summary>
        internal void Update()
        {
            Vector2 now = InputState.MousePosition;
            _delta = now - _lastPosition;
            _lastPosition = now;
        }
    }
}
