/*
 * Registers itself with DependencyService in Awake. In Start, it subscribes each toggle so that
 * turning it on selects its interaction. Selecting sets the InteractionManager mode and opens the
 * interaction's sub-panel in the principal menu when one is mapped. EnableInteraction and
 * EnableAllInteractions only change whether toggles can be clicked.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Simulator.Interactions;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI
{
    /// <summary>
    /// The tool bar: one toggle per interaction. Choosing one makes it the current tool and opens its
    /// action panel, if it has one; the scenario steps say which tools can be chosen.
    /// </summary>
    public class ActionMenu : SerializedMonoBehaviour
    {
        [SerializeField] private Dictionary<Interaction, Toggle> _interactionToggles;
        [SerializeField] private Dictionary<Interaction, PrincipalMenu.ActionSubPanel> _actionSubPanels;
        [SerializeField] private PrincipalMenu _principalMenu;

        private void Awake()
        {
            DependencyService.RegisterService(this);
        }

        private void Start()
        {
            foreach (var (interaction, toggle) in _interactionToggles)
            {
                toggle.onValueChanged.AddListener((value) =>
                {
                    // Turning a toggle off is ignored, so a tool change runs once, through the
                    // toggle that was turned on.
                    if (value)
                    {
                        SelectInteraction(interaction);
                    }
                });
            }
        }

        public void EnableInteraction(Interaction interaction, bool value)
        {
            // An interaction without a toggle in the dictionary is ignored.
            if (_interactionToggles.TryGetValue(interaction, out Toggle toggle))
            {
                toggle.interactable = value;
            }
        }

        public void EnableAllInteractions()
        {
            foreach (Toggle toggle in _interactionToggles.Values)
            {
                toggle.interactable = true;
            }
        }

        private void SelectInteraction(Interaction interaction)
        {
            // The mode is set even when the interaction has no sub-panel to open.
            InteractionManager.Instance.SetCurrentMode(interaction);

            if (_actionSubPanels.TryGetValue(interaction, out PrincipalMenu.ActionSubPanel actionSubPanel))
            {
                _principalMenu.OpenActionSubPanel(actionSubPanel);
            }
        }
    }
}
