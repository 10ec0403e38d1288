/*
 * Panel code for planting a row of trees. It feeds the species toggles, the protected flag and the
 * tree spacing into LineTreePlantInteraction. Every frame it reads back that interaction's valid
 * and invalid sapling counts and line length and builds a three-line status text from them.
 * Spacing flows both ways: an input action nudges it and the text field shows it, while typed text
 * is parsed back through SetDistanceBetweenTrees. Show and Hide go through PrincipalMenu, and
 * validating hands off to PlantTrees.
 */
using System.Globalization;
using System.Text;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Cameras;
using BrivaTec.MisaRia.Simulator.Filters;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class LinePlantUI : MonoBehaviour
    {
        [SerializeField] private PrincipalMenu _principalMenu;
        [SerializeField] private LineTreePlantInteraction _plantInteraction;
        [SerializeField] private Transform _speciesToggleParent;
        [SerializeField] private TMP_Text _validTreeCountText;
        [SerializeField] private TMP_InputField _distanceBetweenTreesInputField;
        [SerializeField] private InputActionReference _distanceChangeAction;

        
        /// <summary>
        /// Mirror of the protection flag; the setter forwards each change to the plant interaction
        /// so the two stay equal.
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
            // Each toggle under the parent stands for one species, read from the SpeciesText
            // component in its children. Toggles already on at Start are added straight away,
            // because onValueChanged only fires on later changes; the listener then adds or
            // removes that species.
            Toggle[] toggles = _speciesToggleParent.GetComponentsInChildren<Toggle>();

            foreach (Toggle toggle in toggles)
            {
                TreeSpecies currSpecies = toggle.GetComponentInChildren<SpeciesText>().TreeSpecies;
                
                if (toggle.isOn)
                    _plantInteraction.SelectedTreeSpecies.Add(currSpecies);

                toggle.onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                        _plantInteraction.SelectedTreeSpecies.Add(currSpecies);
                    else
                        _plantInteraction.SelectedTreeSpecies.Remove(currSpecies);
                });
            }
        }

        private void Update()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("<color=#9AC251> ");

            // The wording picks a zero, a singular or a plural phrase; for example a count of 3
            // gives "3 plants seront plantés". The invalid-count line below follows the same three
            // cases.
            if (_plantInteraction.ValidTreeCount < 1)
            {
                stringBuilder.Append("Aucun plant ne sera planté");
            }
            else if (_plantInteraction.ValidTreeCount == 1)
            {
                stringBuilder.Append("1 plant sera planté");
            }
            else
            {
                stringBuilder.Append(_plantInteraction.ValidTreeCount);
                stringBuilder.Append(" plants seront plantés");
            }
            
            
            stringBuilder.Append("\n<color=#D15037> ");
            if (_plantInteraction.InvalidTreeCount < 1)
            {
                stringBuilder.Append("Aucun plant ne sera pas planté");
            }
            else if (_plantInteraction.InvalidTreeCount == 1)
            {
                stringBuilder.Append("1 plant ne sera pas planté");
            }
            else
            {
                stringBuilder.Append(_plantInteraction.InvalidTreeCount);
                stringBuilder.Append(" plants ne seront pas plantés");
            }

            stringBuilder.Append("\n<color=#F8C6AF>Taille de la ligne : ");
            stringBuilder.Append(_plantInteraction.Length.ToString("0.00"));
            stringBuilder.Append(" m");
            
            _validTreeCountText.SetText(stringBuilder);
            
            // The vertical axis of the bound action changes spacing at 0.5 per second of full
            // input, and positive values shrink it. For example, y = 1 held for 2 s lowers spacing
            // by 1, after which the interaction's setter clamps it to 0.5–10.
            _plantInteraction.DistanceBetweenTrees -= _distanceChangeAction.action.ReadValue<Vector2>().y * 0.5f * Time.deltaTime;
            // The field is rewritten only while unfocused, so the user's typing is not overwritten
            // mid-edit.
            if (!_distanceBetweenTreesInputField.isFocused)
            {
                _distanceBetweenTreesInputField.text = _plantInteraction.DistanceBetweenTrees.ToString("0.00", CultureInfo.InvariantCulture);
            }
        }

        public void SetDistanceBetweenTrees(string s)
        {
            // Commas become dots before an invariant-culture parse, so "1,25" and "1.25" both give
            // 1.25. Unparsable text is ignored, and out-of-range values such as "20" are clamped
            // by the interaction's setter, to 10 here.
            if (float.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float distance))
            {
                _plantInteraction.DistanceBetweenTrees = distance;
            }
        }

        public void Show()
        {
            _principalMenu.OpenActionSubPanel(PrincipalMenu.ActionSubPanel.LinePlant);
        }
        
        public void Hide()
        {
            _principalMenu.Close();
        }
        
        public void OnValidateClick()
        {
            _plantInteraction.PlantTrees();
        }
    }
}
