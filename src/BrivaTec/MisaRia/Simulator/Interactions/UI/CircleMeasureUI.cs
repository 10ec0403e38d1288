/*
 * Radius panel for CircleMeasureInteraction. Show opens the sub-panel and fills the field with the
 * current radius, and finishing an edit parses the text back into Radius.
 */
using BrivaTec.MisaRia.Simulator.UI;
using TMPro;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions.UI
{
    public class CircleMeasureUI : MonoBehaviour
    {
        [SerializeField] private PrincipalMenu _principalMenu;

        [SerializeField] private CircleMeasureInteraction _createEquipmentInteraction;
        [SerializeField] private TMP_InputField _radiusInputField;

        private void Start()
        {
            _radiusInputField.onEndEdit.AddListener(OnRadiusInputFieldEndEdit);
        }

        public void Show()
        {
            _principalMenu.OpenActionSubPanel(PrincipalMenu.ActionSubPanel.CircleMeasure);
            _radiusInputField.text = _createEquipmentInteraction.Radius.ToString();
        }

        public void Hide()
        {
            _principalMenu.Close();
        }

        private void OnRadiusInputFieldEndEdit(string radius)
        {
            // Parsed with the current culture; text that does not parse leaves the radius
            // unchanged.
            if (float.TryParse(radius, out float value))
            {
                _createEquipmentInteraction.Radius = value;
            }
        }
    }
}
