/*
 * Binds the area-planting panel to the AreaTreePlantInteraction it drives. Start links each
 * species toggle to the interaction's selected-species list. The text-field setters parse input
 * and push it into the interaction's properties, whose setters clamp the value and re-place the
 * sapling previews. Update redraws the summary every frame from the counts and area the
 * interaction last computed. Show and Hide only open and close the principal menu's sub-panel; the
 * planting itself runs in the interaction's PlantTrees.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using System.Text;
using Sirenix.OdinInspector;
using BrivaTec.MisaRia.Simulator.Filters;
using TMPro;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class AreaPlantUI : MonoBehaviour
    {
        [SerializeField] private Simulator.UI.PrincipalMenu _principalMenu;
        [SerializeField] private AreaTreePlantInteraction _plantInteraction;
        [SerializeField] private Transform _speciesToggleParent;
        [SerializeField] private TMP_Text _validTreeCountText;

        private bool _isProtected;

        /// <summary>
        /// The flag is kept here so the panel can read it back. Every write is also forwarded to
        /// the interaction, so the trees it plants get this protection value.
        /// </summary>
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
            // GetComponentsInChildren also finds toggles nested deeper under the parent. Each
            // toggle must have a SpeciesText below it.
            Toggle[] toggles = _speciesToggleParent.GetComponentsInChildren<Toggle>();
            foreach (Toggle toggle in toggles)
            {
                // Declared inside the loop, so each listener captures its own toggle's species and
                // not the last one.
                Common.Data.TreeSpecies selectedSpecies = toggle.GetComponentInChildren<SpeciesText>().TreeSpecies;
                
                // Toggles that are already on are added up front, because onValueChanged only
                // fires on later changes.
                if (toggle.isOn)
                {
                    _plantInteraction.SelectedTreeSpecies.Add(selectedSpecies);
                }
                
                toggle.onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                    {
                        _plantInteraction.SelectedTreeSpecies.Add(selectedSpecies);
                    }
                    else
                    {
                        _plantInteraction.SelectedTreeSpecies.Remove(selectedSpecies);
                    }
                });
            }
        }

        private void Update()
        {
            // The text is rebuilt every frame because the interaction recounts valid and invalid
            // saplings a few frames after each change, in a coroutine, so there is no single
            // moment to refresh it.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("<color=#9AC251> ");
            // The branches choose the wording for none, one or many; for example, a count of 7
            // gives "7 plants seront plantés".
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

            // Shows the interaction's Size with two decimals, so 12.5664 becomes 12.57.
            stringBuilder.Append("\n<color=#F8C6AF>Taille de la zone : ");
            stringBuilder.Append(_plantInteraction.Size.ToString("0.00"));
            stringBuilder.Append(" m²");
            
            _validTreeCountText.SetText(stringBuilder);
        }

        public void Show()
        {
            _principalMenu.OpenActionSubPanel(Simulator.UI.PrincipalMenu.ActionSubPanel.AreaPlant);
        }

        public void Hide()
        {
            _principalMenu.Close();
        }

        public void OnValidateClick()
        {
            _plantInteraction.PlantTrees();
        }

        /// <summary>
        /// Takes an int so a UI event can pass an index. The value is cast straight to
        /// AreaPlantShape, so the index order must match the enum's values.
        /// </summary>
        public void SetShape(int shape)
        {
            _plantInteraction.Shape = (AreaPlantShape)shape;
        }

        /// <summary>
        /// Text that fails to parse leaves the count unchanged. The interaction clamps out-of-range
        /// numbers to 1–1000.
        /// </summary>
        public void SetTreeCount(string value)
        {
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int treeCount))
            {
                _plantInteraction.TreeCount = treeCount;
            }
        }

        public void SetRectHeight(string value)
        {
            if (TryParseFr(value, out float rectHeight))
            {
                _plantInteraction.RectHeight = rectHeight;
            }
        }

        public void SetRectWidth(string value)
        {
            if (TryParseFr(value, out float rectWidth))
            {
                _plantInteraction.RectWidth = rectWidth;
            }
        }

        public void SetRadius(string value)
        {
            if (TryParseFr(value, out float radius))
            {
                _plantInteraction.Radius = radius;
            }
        }

        public void SetCrossLength(string value)
        {
            if (TryParseFr(value, out float crossLength))
            {
                _plantInteraction.CrossBranchLength = crossLength;
            }
        }

        /// <summary>
        /// Commas are turned into dots before an invariant parse, so "2,5" and "2.5" both give 2.5.
        /// When parsing fails, the callers skip the update.
        /// </summary>
        private static bool TryParseFr(string value, out float result) =>
            float.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
    }
}
