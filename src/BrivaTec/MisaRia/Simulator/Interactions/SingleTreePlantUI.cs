/*
 * Panel for single-tree planting. Species toggles set
 * SingleTreePlantInteraction.CurrentTreeSpecies and the protection flag is forwarded to it. Show
 * and Hide go through PrincipalMenu, and validating calls PlantTree.
 */
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Filters;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class SingleTreePlantUI : MonoBehaviour
    {
        [SerializeField] private Transform _speciesToggleParent;

        [SerializeField] private PrincipalMenu _principalMenu;

        [SerializeField] private SingleTreePlantInteraction _plantInteraction;

        /// <summary>
        /// The setter forwards each change to the interaction, which passes it on to the preview
        /// tree.
        /// </summary>
        private bool _isProtected;

        public bool IsProtected
        {
            get => _isProtected;
            set
            {
                _isProtected = value;
                _plantInteraction.IsProtected = value;
            }
        }

        private void Start()
        {
            Toggle[] toggles = _speciesToggleParent.GetComponentsInChildren<Toggle>();

            foreach (Toggle toggle in toggles)
            {
                TreeSpecies currSpecies = toggle.GetComponentInChildren<SpeciesText>().TreeSpecies;
                
                // Only a toggle turning on changes the species; turning off is ignored, and
                // toggles already on at Start are not applied.
                toggle.onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                        _plantInteraction.CurrentTreeSpecies = currSpecies;
                });
            }
        }

        public void Show()
        {
            _principalMenu.OpenActionSubPanel(PrincipalMenu.ActionSubPanel.SinglePlant);
        }
        
        public void Hide()
        {
            _principalMenu.Close();
        }

        public void OnValidateClick()
        {
            _plantInteraction.PlantTree();
        }
    }
}
