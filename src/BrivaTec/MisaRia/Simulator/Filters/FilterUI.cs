/*
 * Puts every filter control back to its starting state. Marking, microhabitat, alive, leaf and
 * shrub toggles are switched on, and the minimum fields are set to "0" and the maximum fields to
 * "10000". Then the manager resets species and refilters.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.Filters
{
    public class FilterUI : MonoBehaviour
    {
        [SerializeField] private FilterManager _filterManager;

        [SerializeField] private Toggle _showMarkedForCutToggle;
        [SerializeField] private Toggle _showMarkedForFutureToggle;
        [SerializeField] private Toggle _showNonMarkedToggle;

        [SerializeField] private TMP_InputField _minAgeInputField;
        [SerializeField] private TMP_InputField _maxAgeInputField;
        [SerializeField] private TMP_InputField _minDiameterInputField;
        [SerializeField] private TMP_InputField _maxDiameterInputField;
        [SerializeField] private TMP_InputField _minHeightInputField;
        [SerializeField] private TMP_InputField _maxHeightInputField;
        [SerializeField] private Toggle _microHabitatToggle;
        [SerializeField] private Toggle _aliveTreesToggle;
        [SerializeField] private Toggle _leavesToggle;
        [SerializeField] private Toggle _shrubsToggle;

        public void ResetUI()
        {
            // Setting isOn raises each toggle's onValueChanged only when its state actually
            // changes, so listeners on toggles already on are not called.
            _showNonMarkedToggle.isOn = true;
            _showMarkedForCutToggle.isOn = true;
            _showMarkedForFutureToggle.isOn = true;
            _microHabitatToggle.isOn = true;
            _aliveTreesToggle.isOn = true;
            _leavesToggle.isOn = true;
            _shrubsToggle.isOn = true;

            _minAgeInputField.text = "0";
            // Changing text does not raise onEndEdit. The event is invoked by hand so whatever is
            // bound to it receives the reset value, just as if the user had finished typing.
            _minAgeInputField.onEndEdit.Invoke("0");
            _minDiameterInputField.text = "0";
            _minDiameterInputField.onEndEdit.Invoke("0");
            _minHeightInputField.text = "0";
            _minHeightInputField.onEndEdit.Invoke("0");

            // The maximum is reset to the literal text "10000", not to an empty field. Any
            // listener that scales its input, such as a centimetre-based setter, receives exactly
            // this number.
            _maxAgeInputField.text = "10000";
            _maxAgeInputField.onEndEdit.Invoke("10000");
            _maxDiameterInputField.text = "10000";
            _maxDiameterInputField.onEndEdit.Invoke("10000");
            _maxHeightInputField.text = "10000";
            _maxHeightInputField.onEndEdit.Invoke("10000");

            // Runs last, so the species reset and its final filter pass come after all range and
            // toggle values are back in place.
            _filterManager.ResetValues();
        }
    }
}
