/*
 * Edits an AddEquipmentTask through a type dropdown, size fields, a number field and a zone toggle
 * list. Initialize fills and wires the dropdown and LoadTask binds the task. ReadTask then copies
 * values from the task into the controls, and WriteTask copies them back.
 */
using UnityEngine;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using TMPro;
using BrivaTec.MisaRia.ScenarioEditor.Elements;

namespace BrivaTec.MisaRia.ScenarioEditor.TaskPanels
{
	public class AddEquipmentTaskPanel : MonoBehaviour
	{
		#region Parameters

		[SerializeField] private TMP_Dropdown _equipmentTypeDropdown = null;

		[SerializeField] private GameObject _sizeObject = null;
		[SerializeField] private TMP_InputField _sizeXField = null;
		[SerializeField] private TMP_InputField _sizeYField = null;

		[SerializeField] private TMP_InputField _numberField = null;

		[SerializeField] private TextToggleList _zonesTextToggleList = null;

		private AddEquipmentTask _task;

		#endregion
		#region Public methods

		public void Initialize()
		{
			_equipmentTypeDropdown.SetEnumOptions<EquipmentType>();

			_equipmentTypeDropdown.onValueChanged.AddListener(DisplaySizeField);

			// The listener fires only on later changes, so this call sets the visibility for the
			// starting selection.
			DisplaySizeField(_equipmentTypeDropdown.value);
		}

		public void LoadTask(ITask task)
		{
			// Any other task type throws InvalidCastException.
			_task = (AddEquipmentTask)task;
		}

		public void ReadTask()
		{
			_equipmentTypeDropdown.SetEnumValue(_task.EquipmentType);

			_sizeXField.text = _task.Size.x.ToInvariantString();
			_sizeYField.text = _task.Size.y.ToInvariantString();

			_numberField.text = _task.Number.ToInvariantString();

			_zonesTextToggleList.Read(_task.Zones);
		}

		public void WriteTask()
		{
			_task.EquipmentType = _equipmentTypeDropdown.GetEnumValue<EquipmentType>();

			_task.Size = new Vector2(_sizeXField.text.ToFloat(), _sizeYField.text.ToFloat());

			_task.Number = _numberField.text.ToInt();

			_task.Zones = _zonesTextToggleList.Write<Zone>();
		}

		private void DisplaySizeField(int dropdownValue)
		{
			// Only WoodDeposit shows the size fields, yet WriteTask stores the size for every
			// type.
			_sizeObject.SetActive(dropdownValue == (int)EquipmentType.WoodDeposit);
		}

		#endregion
	}
}
