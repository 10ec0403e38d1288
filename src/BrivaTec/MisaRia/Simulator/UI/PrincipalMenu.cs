/*
 * Drives the main side menu. It has top-level sub-panels each opened by its own toggle, an
 * information section with its own toggled sub-panels, and action sub-panels opened from code. The
 * menu registers itself with DependencyService in Awake, wires the toggles in Start and then
 * closes itself. Opening a sub-panel shows only that sub-panel's object, widens the menu for the
 * Scenario and HistoIBP panels, and hides the button bar for the Action panel. Switching a
 * top-level toggle off closes the whole menu. Opening an information or action sub-panel first
 * opens its parent sub-panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Common.Data;
using System;
using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.Cameras;
using BrivaTec.MisaRia.Simulator.Session;
using TMPro;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;


namespace BrivaTec.MisaRia.Simulator.UI
{
    public class PrincipalMenu : SerializedMonoBehaviour
    {
        /// <summary>
        /// Pairs a toggle with the object it shows. Start skips entries whose toggle is null.
        /// </summary>
        public struct PanelData
        {
            public Toggle Toggle;
            public GameObject GameObject;
        }

        public enum SubPanel
        {
            Information,
            Scenario,
            HistoIBP,
            Filter,
            Action
        }

        public enum InformationSubPanel
        {
            Plot,
            Mark,
            Inventory
        }
        
        public enum ActionSubPanel
        {
            SelectionInformation,
            EquipmentCreation,
            AreaCreation,
            SinglePlant,
            LinePlant,
            AreaPlant,
            ZoneMarking,
            CircleMeasure,
        }
        
        /// <summary>
        /// Widths applied to the menu's sizeDelta.x by Maximize.
        /// </summary>
        [SerializeField] private float _minimizedSize = 400;
        [SerializeField] private float _maximizedSize = 1640;
        
        [SerializeField] private GameObject _menu;
        [SerializeField] private GameObject _buttons;
        
        [SerializeField] private GameObject _informationPanelToggles;
        
        /// <summary>
        /// Filled in the inspector; SerializedMonoBehaviour lets these dictionary fields be
        /// serialized.
        /// </summary>
        [SerializeField] private Dictionary<SubPanel, PanelData> _subPanels;
        [SerializeField] private Dictionary<InformationSubPanel, PanelData> _informationSubPanels;
        [SerializeField] private Dictionary<ActionSubPanel, GameObject> _actionSubPanels;
        /// <summary>
        /// Cached in Start, so Maximize only works once Start has run.
        /// </summary>
        private RectTransform _mainPanelRectTransform;

        void Awake()
        {
            // Registered in Awake so components looking it up after that can find it.
            DependencyService.RegisterService(this);
        }

        void Start()
        {
            _mainPanelRectTransform = _menu.GetComponent<RectTransform>();
            
            // The deconstructed loop variables are fresh on each iteration, so each lambda keeps
            // its own sub-panel key.
            foreach (var (subPanel, panelData) in _subPanels)
            {
                if (panelData.Toggle != null)
                {
                    panelData.Toggle.onValueChanged.AddListener((value) => OpenSubPanel(subPanel, value));
                }
            }
            
            foreach (var (informationSubPanel, panelData) in _informationSubPanels)
            {
                if (panelData.Toggle != null)
                {
                    panelData.Toggle.onValueChanged.AddListener((value) => OpenInformationSubPanel(informationSubPanel, value));
                }
            }

            // Starts hidden with the button bar visible.
            Close();
        }

        /// <summary>
        /// Sets whether a top-level toggle can be used.
        /// </summary>
        public void EnableSubPanel(SubPanel subPanel, bool value)
        {
            foreach (var (subPanelKey, panelData) in _subPanels)
            {
                if (subPanelKey == subPanel)
                    panelData.Toggle.interactable = value;
                
                // Disabling a sub-panel whose toggle is currently on closes the whole menu, not
                // just that sub-panel.
                if (subPanelKey == subPanel && !value)
                {
                    if (panelData.Toggle == null || (panelData.Toggle != null && panelData.Toggle.isOn))
                    {
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// A toggle turning off closes the menu. Turning on shows only the chosen sub-panel.
        /// </summary>
        public void OpenSubPanel(SubPanel subPanel, bool value)
        {
            if (!value)
            {
                Close();
                return;
            }
            
            _menu.SetActive(true);
            
            foreach (var (subPanelKey, panelData) in _subPanels)
            {
                panelData.GameObject.SetActive(subPanelKey == subPanel);
            }
            
            // With the default sizes, Scenario and HistoIBP get a width of 1640 and every other
            // sub-panel gets 400.
            Maximize(subPanel == SubPanel.HistoIBP || subPanel == SubPanel.Scenario);

            // Only the Action sub-panel hides the button bar. Close shows it again.
            _buttons.SetActive(subPanel != SubPanel.Action);
        }

        /// <summary>
        /// Sets whether an information toggle can be used.
        /// </summary>
        public void EnableInformationSubPanel(InformationSubPanel informationSubPanel, bool value)
        {
            foreach (var (informationSubPanelKey, panelData) in _informationSubPanels)
            {
                if (informationSubPanelKey == informationSubPanel)
                    panelData.Toggle.interactable = value;
                
                // When disabling, a visible information sub-panel is switched off and Plot is
                // shown in its place. SetIsOnWithoutNotify keeps OpenInformationSubPanel from
                // being triggered.
                if (!value && panelData.GameObject.activeSelf)
                {
                    panelData.Toggle.SetIsOnWithoutNotify(false);
                    panelData.GameObject.SetActive(false);
                    
                    _informationSubPanels[InformationSubPanel.Plot].Toggle.SetIsOnWithoutNotify(true);
                    _informationSubPanels[InformationSubPanel.Plot].GameObject.SetActive(true);
                }
            }
        }
        
        /// <summary>
        /// Only reacts to a toggle turning on. A toggle turning off leaves the panels as they are.
        /// </summary>
        public void OpenInformationSubPanel(InformationSubPanel informationSubPanel, bool value)
        {
            if(!value)
                return;
            
            // Opens the Information parent first, which also applies its narrow width.
            OpenSubPanel(SubPanel.Information, true);
            foreach (var (informationSubPanelKey, panelData) in _informationSubPanels)
            {
                // Syncs every information toggle without notifying, so this method is not
                // re-entered through the listeners.
                panelData.Toggle.SetIsOnWithoutNotify(informationSubPanel == informationSubPanelKey);
                panelData.GameObject.SetActive(informationSubPanel == informationSubPanelKey);
            }
        }
        /// <summary>
        /// Action sub-panels have no toggles and are chosen only from code. Opening one hides the
        /// button bar through OpenSubPanel.
        /// </summary>
        public void OpenActionSubPanel(ActionSubPanel actionSubPanel)
        {
            OpenSubPanel(SubPanel.Action, true);
            foreach (var (actionSubPanelKey, subPanelGameObject) in _actionSubPanels)
            {
                subPanelGameObject.SetActive(actionSubPanelKey == actionSubPanel);
            }
        }

        /// <summary>
        /// Hides the menu and restores the button bar that the Action sub-panel may have hidden.
        /// </summary>
        public void Close()
        {
            _menu.SetActive(false);
            _buttons.SetActive(true);
        }

        /// <summary>
        /// Changes only the width and keeps the current height.
        /// </summary>
        private void Maximize(bool value)
        {
            var sizeDelta = _mainPanelRectTransform.sizeDelta;
            sizeDelta.x = value ? _maximizedSize : _minimizedSize;
            _mainPanelRectTransform.sizeDelta = sizeDelta;
        }
    }
}
