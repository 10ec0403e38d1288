/*
 * Edits an UpdateForestTask's Duration through one text field. ReadTask shows it in invariant
 * format and WriteTask parses it back as an integer, both after LoadTask has set the task.
 */
using TMPro;
using UnityEngine;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;

namespace BrivaTec.MisaRia.ScenarioEditor.TaskPanels
{
    public class UpdateForestTaskPanel : MonoBehaviour
    {
        [SerializeField] private TMP_InputField _durationField;

        private UpdateForestTask _task;

        public void LoadTask(ITask task)
        {
            _task = (UpdateForestTask)task;
        }

        public void ReadTask()
        {
            _durationField.text = _task.Duration.ToInvariantString();
        }

        public void WriteTask()
        {
            _task.Duration = _durationField.text.ToInt();
        }
    }
}
