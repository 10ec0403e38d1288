// Stand-in for uGUI's controls (UnityEngine.UI): Selectable, Button, Toggle with ToggleGroup, and
// Slider keep their state and raise their events as Unity does; nothing is drawn.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [field: SerializeField]
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [field: SerializeField]
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        [SerializeField] private bool _isOn;

        // Not serialized: a scene's wiring must not put every toggle in a group; code and builders set it.
        private ToggleGroup _group;

        [field: SerializeField]
        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

        public bool isOn
        {
            get => _isOn;
            set => Set(value, true);
        }

        /// <summary>The group this toggle belongs to; joining it while on turns the group's other toggles off.</summary>
        public ToggleGroup group
        {
            get => _group;
            set
            {
                _group = value;
                if (_isOn && InActiveGroup)
                {
                    _group.TurnOthersOff(this, true);
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private bool InActiveGroup => _group != null && _group.isActiveAndEnabled && isActiveAndEnabled;

        private void Set(bool value, bool notify)
        {
            if (_isOn == value || (!value && InActiveGroup && !_group.allowSwitchOff && !_group.AnyOtherOn(this)))
            {
                return;
            }
            _isOn = value;
            if (value && InActiveGroup)
            {
                _group.TurnOthersOff(this, notify);
            }
            if (notify)
            {
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>Keeps at most one of its active toggles on; unless allowSwitchOff, the one on stays on.</summary>
    public class ToggleGroup : MonoBehaviour
    {
        [field: SerializeField]
        public bool allowSwitchOff { get; set; }

        private Toggle[] Members => FindObjectsOfType<Toggle>().Where(t => t.group == this && t.isActiveAndEnabled).ToArray();

        internal bool AnyOtherOn(Toggle toggle) => Members.Any(t => t != toggle && t.isOn);

        internal void TurnOthersOff(Toggle toggle, bool notify)
        {
            foreach (var other in Members.Where(t => t != toggle && t.isOn))
            {
                if (notify)
                {
                    other.isOn = false;
                }
                else
                {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }

        public void SetAllTogglesOff()
        {
            bool allow = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var toggle in Members)
            {
                toggle.isOn = false;
            }
            allowSwitchOff = allow;
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers;
        [SerializeField] private float _value;

        [field: SerializeField]
        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                Set(_value, true);
            }
        }

        public bool wholeNumbers
        {
            get => _wholeNumbers;
            set
            {
                _wholeNumbers = value;
                Set(_value, true);
            }
        }

        /// <summary>The value, kept within 0..maxValue and rounded when wholeNumbers.</summary>
        public float value
        {
            get => _value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            // The lower bound is fixed at 0 in this stub, unlike Unity's Slider, which clamps to a
            // settable minValue.
            float clamped = Mathf.Clamp(input, 0f, _maxValue);
            if (_wholeNumbers)
            {
                clamped = Mathf.Round(clamped);
            }
            if (clamped == _value)
            {
                return;
            }
            _value = clamped;
            if (notify)
            {
                onValueChanged.Invoke(clamped);
            }
        }
    }
}
