/*
 * Settings panel for the fence area being created through CreateAreaInteraction. The width,
 * height, spacing and rotation fields and a rotation slider parse their input and write it to the
 * selected FenceScaler. Each frame, Update writes width and length back into unfocused fields,
 * shows the slope under the cursor and decides whether validating is allowed. Validate and delete
 * clicks go to the interaction, and its selection event retitles the panel with the area's Id.
 */
using System;
using System.Globalization;
using BrivaTec.MisaRia.Simulator.Interactions;
using BrivaTec.MisaRia.Simulator.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.Interactions.UI
{
    public class AreaCreationUI : MonoBehaviour
    {
        [SerializeField] private PrincipalMenu _principalMenu;

        [SerializeField] private CreateAreaInteraction _areaInteraction;
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private Button _validateButton;
        [SerializeField] private TMP_InputField _widthInputField;
        [SerializeField] private TMP_InputField _heightInputField;
        [SerializeField] private TMP_InputField _spacingInputField;
        [SerializeField] private TMP_InputField _rotationInputField;
        [SerializeField] private Slider _rotationSlider;
        [SerializeField] private TMP_Text _cursorTerrainSlopeText;

        private string _areaWidth;
        private string _areaHeight;
        private string _spacing;

        /// <summary>
        /// Output uses French formatting, where the decimal separator is a comma.
        /// </summary>
        private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

        /// <summary>
        /// Input accepts either separator: commas become dots before an invariant parse, so "2,5"
        /// and "2.5" both give 2.5, while text containing both separators fails.
        /// </summary>
        private static bool TryParseFr(string s, out float value) => float.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        private void Awake()
        {
            _areaInteraction.OnSelectedAreaChange += SelectedAreaChanged;

            _widthInputField.onValueChanged.AddListener(SetAreaWidth);
            _heightInputField.onValueChanged.AddListener(SetAreaHeight);
            _spacingInputField.onValueChanged.AddListener(SetSpacing);

            _rotationInputField.onValueChanged.AddListener(SetRotation);
            // The slider and the text field end up in the same float overload below.
            _rotationSlider.onValueChanged.AddListener(SetRotation);
        }

        private void SetRotation(string s)
        {
            if (TryParseFr(s, out float rot))
            {
                SetRotation(rot);
            }
        }

        private void SetRotation(float rot)
        {
            // Clamped to ±90 degrees. SetTextWithoutNotify writes the clamped value back without
            // re-entering SetRotation(string); for example, 120 becomes 90 and the field shows
            // "90,0".
            rot = Mathf.Clamp(rot, -90f, 90f);
            _rotationInputField.SetTextWithoutNotify(rot.ToString("0.0", Fr));
            _areaInteraction.FenceScaler.Rotation = rot;
        }

        private void SelectedAreaChanged(FenceScaler selectedArea)
        {
            _titleText.SetText($"Paramètres du cloisonnement {selectedArea.Id}");
        }

        private void SetSpacing(string s)
        {
            _spacing = s;
            if (TryParseFr(_spacing, out float spacing))
            {
                _areaInteraction.FenceScaler.Spacing = spacing;
            }
        }
        
        public void Show()
        {
            _principalMenu.OpenActionSubPanel(PrincipalMenu.ActionSubPanel.AreaCreation);
        }

        public void Hide()
        {
            _principalMenu.Close();
        }

        private void SetAreaWidth(string s)
        {
            _areaWidth = s;
            
            // Validate needs both width and height text to be non-empty. Update recomputes this
            // every frame and also requires a valid placement.
            _validateButton.interactable = !string.IsNullOrEmpty(_areaWidth) && !string.IsNullOrEmpty(_areaHeight);

            if (TryParseFr(_areaWidth, out float width))
            {
                _areaInteraction.FenceScaler.Width = width;
            }
        }

        private void SetAreaHeight(string s)
        {
            _areaHeight = s;

            _validateButton.interactable = !string.IsNullOrEmpty(_areaWidth) && !string.IsNullOrEmpty(_areaHeight);

            if (TryParseFr(_areaHeight, out float height))
            {
                // The height field drives the scaler's Length.
                _areaInteraction.FenceScaler.Length = height;
            }
        }

        private void Update()
        {
            // Unfocused fields track the scaler so outside changes show up, without overwriting
            // text being typed.
            if (!_widthInputField.isFocused)
            {
                _widthInputField.text = _areaInteraction.FenceScaler.Width.ToString("0.00", Fr);
            }
            if (!_heightInputField.isFocused)
            {
                _heightInputField.text = _areaInteraction.FenceScaler.Length.ToString("0.00", Fr);
            }
            _cursorTerrainSlopeText.text = _areaInteraction.CursorTerrainSlope.ToString("0.00", Fr)+"°";

            _validateButton.interactable = _areaInteraction.IsSelectedFencePlacementValid && !string.IsNullOrEmpty(_widthInputField.text) && !string.IsNullOrEmpty(_heightInputField.text);
        }

        public void OnValidateClick()
        {
            _areaInteraction.CreateArea();
        }

        public void OnDeleteClick()
        {
            _areaInteraction.DeleteSelectedArea();
        }
    }
}
