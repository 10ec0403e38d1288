/*
 * Links each filter value of type T to a UI toggle and keeps a matching included or excluded flag.
 * Init must run first: it creates the flag table with every value included and hooks each toggle.
 * Each toggle change then updates its flag and raises the per-value event and then the general
 * event. Until Init has run, reading a flag fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.Filters
{
    public class Filter<T>
    {
        [SerializeField] private Dictionary<T, Toggle> _toggleDictionary;

        private Dictionary<T, bool> _filterDictionary;

        public event Action<T, bool> OnFilterUpdate;
        public event Action OnFiltersUpdate;

        public void Init()
        {
            _filterDictionary = new Dictionary<T, bool>();

            foreach (var (item, toggle) in _toggleDictionary)
            {
                // Each listener captures its own key, so a toggle always updates the value it was
                // paired with.
                var filterValue = item;
                toggle.onValueChanged.AddListener((bool b) => { UpdateFilters(filterValue, b); });
                // Every value starts as included, whatever state its toggle shows at that moment.
                _filterDictionary.Add(filterValue, true);
            }
        }

        private void UpdateFilters(T filterValue, bool value)
        {
            _filterDictionary[filterValue] = value;
            OnFilterUpdate?.Invoke(filterValue, value);
            OnFiltersUpdate?.Invoke();
        }
        
        public bool IsValueInFilter(T filterValue)
        {
            // A value with no toggle entry throws KeyNotFoundException; there is no default
            // answer.
            return _filterDictionary[filterValue];
        }

        public void ResetToggles()
        {
            SetAllToggles(true);
        }
        
        public void SetAllToggles(bool value)
        {
            foreach (var toggle in _toggleDictionary.Values)
            {
                // Unity only raises onValueChanged when isOn actually changes. Each toggle that
                // flips therefore runs UpdateFilters once, and toggles already at the value stay
                // silent.
                toggle.isOn = value;
            }
        }

        /// <summary>
        /// Pairs keys with the child toggles by position, so toggleParent needs at least as many
        /// Toggle components as there are keys.
        /// </summary>
        private void FillToggleDict(Transform toggleParent)
        {
            var toggles = new List<Toggle>();
            toggleParent.GetComponentsInChildren(toggles);
            var i = 0;
            // The keys are copied first because writing through the indexer while walking the live
            // key collection would break the enumeration.
            foreach (var filterValue in _toggleDictionary.Keys.ToList())
            {
                _toggleDictionary[filterValue] = toggles[i];
                i += 1;
            }
        }
    }
}
