using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Handles a multi toggle group with restriction regarding
    /// the minimum and maximum active toggles.
    /// </summary>
    public class MultiToggleGroup : SerializedMonoBehaviour
    {
        /// <summary>
        /// Contains all toggles that must be used in this group.
        /// </summary>
        [SerializeField] private List<Toggle> _toggles;
        
        /// <summary>
        /// Most restrictive number of active toggle required.
        /// This value will be enforced before _maxActiveToggles
        /// if _maxActiveToggles is lower.
        /// </summary>
        [SerializeField] private int _minActiveToggles = -1;
        
        /// <summary>
        /// Most permissive number of active toggle required.
        /// If _minActiveToggles is higher, _maxActiveToggles will change
        /// to reflect this.
        /// </summary>
        [SerializeField] private int _maxActiveToggles = -1;

        /// <summary>
        /// Number of active toggles (toggles that are on).
        /// </summary>
        private int _activeToggles = 0;
        
        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void Awake()
        {
            // Listeners are registered from the serialized list here. Toggles added later through
            // Add need another Initialize call.
            Initialize();
        }

        /// <summary>
        /// Applies the restrictions when the component is enabled.
        /// </summary>
        private void OnEnable()
        {
            // On first enable this runs right after the pass made in Awake. Later enables check
            // the limits again.
            ApplyRestrictions();
        }

        /// <summary>
        /// Clears the toggles list.
        /// </summary>
        public void Clear()
        {
            _toggles.Clear();
        }

        /// <summary>
        /// Adds a toggle to the list.
        /// </summary>
        /// <param name="toggle">Toggle to add.</param>
        public void Add(Toggle toggle)
        {
            _toggles.Add(toggle);
        }

        /// <summary>
        /// Initializes the component, registers the listeners,
        /// count the active toggles and applies the restrictions.
        /// </summary>
        public void Initialize()
        {
            foreach (var toggle in _toggles)
            {
                // This removes every listener on the toggle, including ones added elsewhere, so
                // repeated Initialize calls never stack duplicates.
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener((bool _) => OnToggleChanged(toggle));
            }

            CountActiveToggles();
            ApplyRestrictions();
        }

        /// <summary>
        /// Counts the number of active toggles.
        /// </summary>
        private void CountActiveToggles()
        {
            _activeToggles = 0;
            
            foreach (var toggle in _toggles)
            {
                if (toggle.isOn)
                {
                    ++_activeToggles;
                }
            }
        }

        /// <summary>
        /// Applies the restriction to all toggles.
        /// </summary>
        private void ApplyRestrictions()
        {
            foreach (var toggle in _toggles)
            {
                ApplyRestrictions(toggle);
            }
        }

        /// <summary>
        /// Applies the restriction to the toggle given.
        /// If parameters (min and max) are invalid,
        /// they will be adapted.
        /// </summary>
        /// <param name="toggle">Toggle to restrict.</param>
        private void ApplyRestrictions(Toggle toggle)
        {
            // -1 means no limit for either bound. Max is raised to min, so min 3 with max 2
            // becomes max 3.
            if (_maxActiveToggles > -1 && _maxActiveToggles < _minActiveToggles)
            {
                _maxActiveToggles = _minActiveToggles;
            }

            if (_minActiveToggles > -1 && _activeToggles < _minActiveToggles)
            {
                // Setting isOn raises onValueChanged, which recounts and re-enters this method.
                // With min 1, turning off the last active toggle switches it back on.
                toggle.isOn = true;
            }

            if (_maxActiveToggles > -1 && _activeToggles > _maxActiveToggles)
            {
                // Scans from the end and turns off one other active toggle, since one change adds
                // at most one excess. With max 2 and toggles 0 and 1 on, turning on toggle 2 turns
                // off toggle 1.
                for (int i = _toggles.Count - 1; i >= 0; --i)
                {
                    if (_toggles[i].isOn && _toggles[i] != toggle)
                    {
                        _toggles[i].isOn = false;
                        return;
                    }
                }

                // Only reached when no other toggle is on, as with max 0. The given toggle itself
                // is then turned off.
                toggle.isOn = false;
            }
        }

        /// <summary>
        /// Called when a toggle change its value.
        /// This will update the number of active toggles
        /// and then apply the restrictions.
        /// </summary>
        /// <param name="toggle">Toggle that changed.</param>
        private void OnToggleChanged(Toggle toggle)
        {
            CountActiveToggles();
            ApplyRestrictions(toggle);
        }
    }
}
