/*
 * Edits the size of an AddAreaTask through two text fields. LoadTask binds the task first;
 * ReadTask then copies the size into the fields, and WriteTask parses the fields back into it.
 */
using UnityEngine;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using TMPro;

namespace BrivaTec.MisaRia.ScenarioEditor.TaskPanels
{
	public class AddAreaTaskPanel : MonoBehaviour
	{
		#region Parameters

		[SerializeField] private TMP_InputField _sizeXField = null;
		[SerializeField] private TMP_InputField _sizeYField = null;

		private AddAreaTask _task;

		#endregion

		#region Public methods

		public void LoadTask(ITask task)
		{
			// Any other task type throws InvalidCastException.
			_task = (AddAreaTask)task;
		}

		public void ReadTask()
		{
			_sizeXField.text = _task.Size.x.ToInvariantString();
			_sizeYField.text = _task.Size.y.ToInvariantString();
		}

		public void WriteTask()
		{
			_task.Size = new Vector2(_sizeXField.text.ToFloat(), _sizeYField.text.ToFloat());
		}

		#endregion
	}
}
