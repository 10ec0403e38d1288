/*
 * Edits a MarkTask. Initialize fills the two dropdowns from the MarkType and MarkValidation enums,
 * LoadTask keeps the task, ReadTask copies its values into the widgets and WriteTask copies them
 * back. The MarkValidation choice decides which of four value fields is visible, and the dropdown
 * listener updates this when the choice changes. All four values are read and written whatever the
 * choice, so hidden fields keep their values.
 */
using TMPro;
using UnityEngine;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.ScenarioEditor.Elements;

namespace BrivaTec.MisaRia.ScenarioEditor.TaskPanels
{
    public class MarkTaskPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown _markTypeDropdown;
        [SerializeField] private TextToggleList _zonesTextToggleList;
        [SerializeField] private TMP_Dropdown _markValidationDropdown;
        [SerializeField] private TMP_InputField _stemsField;
        [SerializeField] private GameObject _basalAreaObject;
        [SerializeField] private TMP_InputField _basalAreaField;
        [SerializeField] private GameObject _totalVolumeObject;
        [SerializeField] private TMP_InputField _totalVolumeField;
        [SerializeField] private GameObject _averageDiameterObject;
        [SerializeField] private TMP_InputField _averageDiameterField;

        /// <summary>
        /// Set by LoadTask, which must run before ReadTask or WriteTask.
        /// </summary>
        private MarkTask _task;

        public void Initialize()
        {
            _markTypeDropdown.SetEnumOptions<MarkType>();
            _markValidationDropdown.SetEnumOptions<MarkValidation>();

            _markValidationDropdown.onValueChanged.AddListener(DisplayMarkValidationField);

            // Applies the visibility for the dropdown's starting value, because the listener only
            // reacts to later changes.
            DisplayMarkValidationField(_markValidationDropdown.value);
        }

        public void LoadTask(ITask task)
        {
            // Throws InvalidCastException if the task is not a MarkTask.
            _task = (MarkTask)task;
        }

        public void ReadTask()
        {
            _markTypeDropdown.SetEnumValue(_task.MarkType);
            _zonesTextToggleList.Read(_task.Zones);
            _markValidationDropdown.SetEnumValue(_task.MarkValidation);
            // Values are shown in invariant format. Stems is parsed back as an integer and the
            // other three as floats.
            _stemsField.text = _task.Stems.ToInvariantString();
            _basalAreaField.text = _task.BasalArea.ToInvariantString();
            _totalVolumeField.text = _task.TotalVolume.ToInvariantString();
            _averageDiameterField.text = _task.AverageDiameter.ToInvariantString();
        }

        public void WriteTask()
        {
            _task.MarkType = _markTypeDropdown.GetEnumValue<MarkType>();
            _task.Zones = _zonesTextToggleList.Write<Zone>();
            _task.MarkValidation = _markValidationDropdown.GetEnumValue<MarkValidation>();
            _task.Stems = _stemsField.text.ToInt();
            _task.BasalArea = _basalAreaField.text.ToFloat();
            _task.TotalVolume = _totalVolumeField.text.ToFloat();
            _task.AverageDiameter = _averageDiameterField.text.ToFloat();
        }

        /// <summary>
        /// Hides all four value fields, then shows only the one for the chosen validation; a value
        /// outside these four cases leaves all of them hidden. The cast treats the dropdown's
        /// option index as the MarkValidation value.
        /// </summary>
        private void DisplayMarkValidationField(int value)
        {
            _stemsField.gameObject.SetActive(false);
            _basalAreaObject.SetActive(false);
            _totalVolumeObject.SetActive(false);
            _averageDiameterObject.SetActive(false);

            switch ((MarkValidation)value)
            {
                case MarkValidation.Stems: _stemsField.gameObject.SetActive(true); break;
                case MarkValidation.BasalArea: _basalAreaObject.SetActive(true); break;
                case MarkValidation.TotalVolume: _totalVolumeObject.SetActive(true); break;
                case MarkValidation.AverageDiameter: _averageDiameterObject.SetActive(true); break;
            }
        }
    }
}
