// Stand-in for the Input System's InputAction and InputActionReference: bindings to keyboard and
// mouse controls, and 1D/2D composites, as a scene's action asset sets them. Before Update the frame
// loop updates the enabled actions and raises performed when an actuated value changes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private static readonly List<InputAction> _enabled = new List<InputAction>();
        private readonly List<Func<Vector2>> _bindings = new List<Func<Vector2>>();
        private bool _isVector;
        private Vector2 _value;

        /// <summary>An action that is disabled until Enable, with an optional binding path ("&lt;Keyboard&gt;/escape").</summary>
        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            if (binding != null)
            {
                AddBinding(binding);
            }
        }

        public string name { get; }

        public event Action<CallbackContext> performed;

        /// <summary>Binds a control: "&lt;Keyboard&gt;/w", "&lt;Keyboard&gt;/ctrl", "&lt;Mouse&gt;/rightButton", "&lt;Mouse&gt;/scroll", "&lt;Mouse&gt;/position", "&lt;Mouse&gt;/delta".</summary>
        public void AddBinding(string path)
        {
            var control = Control(path);
            _bindings.Add(control.Read);
            _isVector |= control.IsVector;
        }

        /// <summary>A "2DVector" (parts up, down, left, right) or "1DAxis" (parts negative, positive) composite.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            var parts = new List<(string part, InputControl control)>();
            float Part(string part) => parts.Where(p => p.part.Equals(part, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.control.Read().x).DefaultIfEmpty().Max();
            switch (composite)
            {
                case "2DVector":
                    _bindings.Add(() => new Vector2(Part("right") - Part("left"), Part("up") - Part("down")).normalized);
                    _isVector = true;
                    break;
                case "1DAxis":
                    _bindings.Add(() => new Vector2(Part("positive") - Part("negative"), 0f));
                    break;
                default:
                    throw new ArgumentException($"Unknown composite '{composite}'");
            }
            return new CompositeSyntax(parts);
        }

        public void Enable()
        {
            if (!_enabled.Contains(this))
            {
                _enabled.Add(this);
            }
        }

        public void Disable()
        {
            if (_enabled.Remove(this))
            {
                _value = Vector2.zero;
            }
        }

        /// <summary>The value since the last update: the bound control actuated most (0 when disabled).</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            bool vector = typeof(TValue) == typeof(Vector2);
            if (_bindings.Count > 0 && vector != _isVector || !vector && typeof(TValue) != typeof(float))
            {
                throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{name}'");
            }
            return (TValue)(vector ? (object)_value : _value.x);
        }

        private static InputControl Control(string path)
        {
            int slash = path.IndexOf('/');
            string device = path.Substring(0, slash).Trim('<', '>');
            string control = path.Substring(slash + 1);
            switch (device)
            {
                case "Keyboard":
                    return Keyboard.Key(control);
                case "Mouse":
                    return Mouse.current.Control(control);
                default:
                    throw new ArgumentException($"Unknown device in binding '{path}'");
            }
        }

        /// <summary>The frame loop's input step, before Update.</summary>
        internal static void UpdateAll()
        {
            Mouse.current.Update();
            foreach (var action in _enabled.ToArray())
            {
                action.Update();
            }
        }

        private void Update()
        {
            var value = Vector2.zero;
            foreach (var read in _bindings)
            {
                var v = read();
                if (v.sqrMagnitude > value.sqrMagnitude)
                {
                    value = v;
                }
            }
            bool changed = value != _value;
            _value = value;
            if (value != Vector2.zero && changed)
            {
                Raise();
            }
        }

        private void Raise()
        {
            try
            {
                performed?.Invoke(new CallbackContext());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Carries no value or control, unlike the Input System's context, which offers ReadValue;
        /// handlers here can only test performed.
        /// </summary>
        public readonly struct CallbackContext
        {
            /// <summary>Contexts are delivered to performed handlers only.</summary>
            public bool performed => true;
        }

        public readonly struct CompositeSyntax
        {
            private readonly List<(string part, InputControl control)> _parts;

            internal CompositeSyntax(List<(string, InputControl)> parts) => _parts = parts;

            /// <summary>Binds a part of the composite ("up", "negative", ...) to a control path.</summary>
            public CompositeSyntax With(string name, string binding)
            {
                _parts.Add((name, Control(binding)));
                return this;
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            reference.name = action?.name;
            return reference;
        }

        public static implicit operator InputAction(InputActionReference reference) => reference?.action;
    }
}
