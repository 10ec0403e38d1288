/*
 * Edits a PlantTask. LoadTask keeps the task, ReadTask fills the species and zone toggle lists and
 * the number field from it, and WriteTask copies them back, parsing the number as an integer.
 */
using TMPro;
using UnityEngine;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.ScenarioEditor.Elements;

namespace BrivaTec.MisaRia.ScenarioEditor.TaskPanels
{
    public class PlantTaskPanel : MonoBehaviour
    {
        [SerializeField] private TextToggleList _treeSpeciesTextToggleList;
        [SerializeField] private TMP_InputField _numberField;
        [SerializeField] private TextToggleList _zonesTextToggleList;

        private PlantTask _task;

        public void LoadTask(ITask task)
        {
            // Must run before ReadTask or WriteTask; a task that is not a PlantTask throws
            // InvalidCastException.
            _task = (PlantTask)task;
        }

        public void ReadTask()
        {
            _treeSpeciesTextToggleList.Read(_task.TreeSpecies);
            _numberField.text = _task.Number.ToInvariantString();
            _zonesTextToggleList.Read(_task.Zones);
        }

        public void WriteTask()
        {
            _task.TreeSpecies = _treeSpeciesTextToggleList.Write<TreeSpecies>();
            _task.Number = _numberField.text.ToInt();
            _task.Zones = _zonesTextToggleList.Write<Zone>();
        }
    }
}
