/*
 * Edits a scenario's general parameters. ReadScenario fills the plain fields at once, then starts
 * ReadDynamicScenarioData without waiting; while the loading panel is shown, that method reads
 * parcels and fills course, module, skill and parcel choices. When connected, the choices come
 * from requesters using the session token; otherwise from fixed lists. Course and parcel dropdowns
 * are backed by name-to-id dictionaries, which WriteScenario uses to turn the chosen names back
 * into ids, so writing relies on the asynchronous read having finished.
 */
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.Common.Lms;
using BrivaTec.MisaRia.ScenarioEditor.Elements;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Scenario = BrivaTec.MisaRia.Common.Data.Scenario;

namespace BrivaTec.MisaRia.ScenarioEditor.ScenarioPanels
{
    public class ParameterPanel : MonoBehaviour
    {
        [SerializeField] private GameObject _loadingPanel;
        [Space]
        [SerializeField] private TMP_Text _modificationDateField;
        [SerializeField] private TMP_InputField _titleField;
        [SerializeField] private TMP_Text _authorField;
        [SerializeField] private TMP_Dropdown _colorDropdown;
        [SerializeField] private TMP_InputField _descriptionField;
        [SerializeField] private TMP_Dropdown _courseDropdown;
        [SerializeField] private TextToggleList _modulesTextToggleList;
        [SerializeField] private TextToggleList _skillsTextToggleList;
        [SerializeField] private TMP_Text _yearField;
        [SerializeField] private TMP_Dropdown _parcelDropdown;
        [SerializeField] private TMP_InputField _contextField;
        [SerializeField] private TMP_InputField _jobSituationField;

        private Scenario _scenario;

        /// <summary>
        /// Keys are the dropdown option texts, values the ids stored in the scenario; both stay
        /// null until ReadDynamicScenarioData assigns them.
        /// </summary>
        private Dictionary<string, int> _coursePossibleValues;
        private Dictionary<string, int> _parcelPossibleValues;

        public void Initialize()
        {
            _colorDropdown.SetEnumOptions<DisplayColor>();
        }

        public void LoadScenario(Scenario scenario)
        {
            _scenario = scenario;
        }

        public void ReadScenario()
        {
            // Shown day first with seconds, in a fixed pattern.
            _modificationDateField.text = _scenario.ModificationDate.ToString("dd/MM/yyyy HH:mm:ss");
            _titleField.text = _scenario.Title.Format();
            _authorField.text = _scenario.Author.Format();
            _colorDropdown.SetEnumValue<DisplayColor>(_scenario.Color);
            _descriptionField.text = _scenario.Description.Format();
            _yearField.text = _scenario.Year.ToInvariantString();
            _contextField.text = _scenario.Introduction.Context.Format();
            _jobSituationField.text = _scenario.Introduction.JobSituation.Format();

            // Forget lets ReadScenario return before the dropdowns and toggle lists are filled.
            ReadDynamicScenarioData().Forget();
        }

        private async UniTaskVoid ReadDynamicScenarioData()
        {
            // Stays visible across every await below and is hidden only when the method reaches
            // its end.
            _loadingPanel.SetActive(true);
            // Parcels are read before the branch so either the online or the local list is ready
            // below.
            await ParcelManager.ReadParcels();

            List<Parcel> parcels;
            if (CurrentSession.IsConnected())
            {
                var courses = await CourseRequester.GetCourseList(CurrentSession.Token);
                _coursePossibleValues = new Dictionary<string, int>();
                foreach (var course in courses)
                {
                    // Indexer assignment means two courses with the same name keep the last id
                    // instead of throwing.
                    _coursePossibleValues[course.Name] = course.Id;
                }
                _courseDropdown.SetOptions(_coursePossibleValues.Keys.ToList());
                // The selection is matched by the stored course name, not by its id.
                _courseDropdown.SetValue(_scenario.CourseName);

                var modules = await ModuleRequester.GetModuleList(CurrentSession.Token);
                var modulePossibleValues = new Dictionary<int, string>();
                var moduleValues = new List<int>();
                foreach (var module in modules)
                {
                    modulePossibleValues[module.Id] = module.Name;
                    // Only modules that exist on the server and are keys of the scenario's Modules
                    // are checked.
                    if (_scenario.Modules.ContainsKey(module.Id)) moduleValues.Add(module.Id);
                }
                _modulesTextToggleList.Read(modulePossibleValues, moduleValues);

                var skills = await SkillRequester.GetSkillList(CurrentSession.Token);
                var skillPossibleValues = new Dictionary<int, string>();
                var skillsValues = new List<int>();
                foreach (var skill in skills)
                {
                    skillPossibleValues[skill.Id] = skill.Name;
                    if (_scenario.Skills.ContainsKey(skill.Id)) skillsValues.Add(skill.Id);
                }
                _skillsTextToggleList.Read(skillPossibleValues, skillsValues);

                parcels = ParcelManager.OnlineParcels;
            }
            else
            {
                // Fixed choices used offline; here the scenario's stored module and skill keys are
                // passed as checked without filtering.
                _coursePossibleValues = new Dictionary<string, int>()
                {
                    ["Bac Professionnel"] = 0,
                    ["BTS"] = 1
                };
                _courseDropdown.SetOptions(_coursePossibleValues.Keys.ToList());
                _courseDropdown.SetValue(_scenario.CourseName);

                var modulePossibleValues = new Dictionary<int, string>()
                {
                    [0] = "S1",
                    [1] = "S2",
                    [2] = "M1",
                    [3] = "M2"
                };
                _modulesTextToggleList.Read(modulePossibleValues, _scenario.Modules.Keys.ToList());

                var skillPossibleValues = new Dictionary<int, string>()
                {
                    [0] = "Identifier",
                    [1] = "Choisir",
                    [2] = "Assurer",
                    [3] = "Optimiser"
                };
                _skillsTextToggleList.Read(skillPossibleValues, _scenario.Skills.Keys.ToList());

                parcels = ParcelManager.LocalParcels;
            }

            if (parcels.Count > 0)
            {
                _parcelPossibleValues = new Dictionary<string, int>();
                foreach (var parcel in parcels)
                {
                    // A parcel without a name is listed under its id as text, for example Id 7
                    // shows as "7"; parcels sharing a name collapse to the last one's id.
                    if (parcel.Name.IsNullOrEmpty()) _parcelPossibleValues[parcel.Id.ToString()] = parcel.Id;
                    else _parcelPossibleValues[parcel.Name] = parcel.Id;
                }
                _parcelDropdown.SetOptions(_parcelPossibleValues.Keys.ToList());
                _parcelDropdown.SetValue(_scenario.ParcelName);
            }
            else
            {
                // With no parcels, a single option mapped to id 0 keeps the dropdown and
                // dictionary non-empty.
                _parcelPossibleValues = new Dictionary<string, int>()
                {
                    ["Par défaut"] = 0
                };
                _parcelDropdown.SetOptions(_parcelPossibleValues.Keys.ToList());
                _parcelDropdown.SetValue(_scenario.ParcelName);
            }
            _loadingPanel.SetActive(false);
        }

        public void WriteScenario()
        {
            _scenario.Title = _titleField.text;
            _scenario.Color = _colorDropdown.GetEnumValue<DisplayColor>();
            _scenario.Description = _descriptionField.text;
            // The id is looked up from the selected option text; for example, offline, choosing
            // the second fixed course stores 1 as CourseId and its text as CourseName.
            _scenario.CourseId = _coursePossibleValues[_courseDropdown.GetValue()];
            _scenario.CourseName = _courseDropdown.GetValue();
            // Modules and skills are taken from the checked entries of each toggle list.
            _scenario.Modules = _modulesTextToggleList.Write();
            _scenario.Skills = _skillsTextToggleList.Write();
            _scenario.ParcelId = _parcelPossibleValues[_parcelDropdown.GetValue()];
            _scenario.ParcelName = _parcelDropdown.GetValue();
            _scenario.Introduction.Context = _contextField.text;
            _scenario.Introduction.JobSituation = _jobSituationField.text;
        }
    }
}
