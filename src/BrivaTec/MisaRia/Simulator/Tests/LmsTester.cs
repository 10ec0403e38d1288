/*
 * Drives a test screen for the learning management system connection: buttons start
 * authentication, create a linked parcel, scenario and save on the server, and list the server's
 * parcels, scenarios, saves, resources, skills, modules and courses. Every request runs as a
 * fire-and-forget UniTask and takes the token stored in Session.CurrentSession by
 * ConnectAndGetUser. The creation steps must run in order, since each one reads what the one
 * before stored in a field: AddParcel fills _parcel, AddScenario reads it and fills _scenarioId,
 * and AddSave reads that. Button interactability enforces that order.
 */
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.Framework.LearningManagementSystemConnection;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Lms;
using BrivaTec.MisaRia.Common.Utilities;
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.Tests
{
    public class LmsTester : MonoBehaviour
    {
        [SerializeField]
        private Button _connect;
        [SerializeField]
        private TMP_Text _token;
        [SerializeField]
        private TMP_Text _user;

        /// <summary>
        /// Awake disables all three creation buttons, and each step enables only the next one, so a
        /// parcel, then a scenario, then saves are created in that order.
        /// </summary>
        [SerializeField]
        private Button _addParcel;
        [SerializeField]
        private Button _addScenario;
        [SerializeField]
        private Button _addSave;

        [SerializeField]
        private Button _listParcels;
        [SerializeField]
        private Button _listScenarios;
        [SerializeField]
        private Button _listSaves;

        [SerializeField]
        private Button _listResources;
        [SerializeField]
        private Button _listSkills;
        [SerializeField]
        private Button _listModules;
        [SerializeField]
        private Button _listCourses;

        /// <summary>
        /// Each List method writes into one of these fields, either a comma-separated listing or a
        /// status message such as "Not connected".
        /// </summary>
        [SerializeField]
        private TMP_Text _parcelFiles;
        [SerializeField]
        private TMP_Text _scenarioFiles;
        [SerializeField]
        private TMP_Text _saveFiles;

        [SerializeField]
        private TMP_Text _resources;
        [SerializeField]
        private TMP_Text _skills;
        [SerializeField]
        private TMP_Text _modules;
        [SerializeField]
        private TMP_Text _courses;

        /// <summary>
        /// _parcel is written by AddParcel and read by AddScenario. _scenarioId is written by
        /// AddScenario and sent with every save. _fileIndex starts at 0 for each component instance
        /// and numbers the save file names.
        /// </summary>
        private Parcel _parcel;
        private int _scenarioId;
        private int _fileIndex;

        /// <summary>
        /// Wires every button to its async handler. Forget() discards the returned UniTaskVoid, so
        /// handlers run concurrently and clicks are not queued.
        /// </summary>
        private void Awake()
        {
            _connect.onClick.AddListener(() => ConnectAndGetUser().Forget());
            _addParcel.onClick.AddListener(() => AddParcel().Forget());
            _addScenario.onClick.AddListener(() => AddScenario().Forget());
            _addSave.onClick.AddListener(() => AddSave().Forget());
            _listParcels.onClick.AddListener(() => ListParcels().Forget());
            _listScenarios.onClick.AddListener(() => ListScenarios().Forget());
            _listSaves.onClick.AddListener(() => ListSaves().Forget());
            _listResources.onClick.AddListener(() => ListResources().Forget());
            _listSkills.onClick.AddListener(() => ListSkills().Forget());
            _listModules.onClick.AddListener(() => ListModules().Forget());
            _listCourses.onClick.AddListener(() => ListCourses().Forget());

            // The creation chain is locked until a user has been fetched. ShowUserInformation
            // unlocks only its first step.
            _addParcel.interactable = false;
            _addScenario.interactable = false;
            _addSave.interactable = false;

            _token.text = "No token";
            _user.text = "No user";

            // Runs every listing once at startup, so each panel shows its status right away. While
            // the session has no token, each one just prints "Not connected".
            ListParcels().Forget();
            ListScenarios().Forget();
            ListSaves().Forget();

            ListResources().Forget();
            ListSkills().Forget();
            ListModules().Forget();
            ListCourses().Forget();
        }

        /// <summary>
        /// Stores the token in the shared session before anything else, because every later request
        /// reads it from there. It then fetches the user with that token and hands the result to
        /// ShowUserInformation.
        /// </summary>
        private async UniTaskVoid ConnectAndGetUser()
        {
            _token.text = $"Waiting for authentication...";
            var token = await Authenticator.Authenticate();
            Session.CurrentSession.Token = token;

            // Connect is disabled only after authentication returns, so pressing it again while
            // waiting starts a second authentication.
            _connect.interactable = false;
            _token.text = Session.CurrentSession.Token;
            _user.text = $"Waiting for user...";

            var userInformation = await UserRequester.GetUserInformation(Session.CurrentSession.Token);
            ShowUserInformation(userInformation);
        }

        /// <summary>
        /// Creates a parcel in two calls: CreateParcel returns a new id, and UpdateParcel attaches
        /// metadata to that id. The metadata is kept in _parcel for AddScenario.
        /// </summary>
        private async UniTaskVoid AddParcel()
        {
            var parcelId = await ParcelRequester.CreateParcel(Session.CurrentSession.Token);
            _parcel = new Parcel() { Id = parcelId, Name = "Test Parcel", Size = 10, SizeUnit = ParcelSizeUnit.Hectare };
            // Uploads an empty byte array as the content, so only the metadata and the file name
            // "TestParcel.json" reach the server.
            await ParcelRequester.UpdateParcel(Session.CurrentSession.Token, parcelId, new byte[0], "TestParcel.json", _parcel);

            // Turning itself off means one parcel per run. Turning on Add Scenario is safe now
            // because _parcel is set.
            _addParcel.interactable = false;
            _addScenario.interactable = true;

            ListParcels().Forget();
        }

        /// <summary>
        /// Gets a new scenario id, builds a scenario that points at the parcel from AddParcel by id
        /// and name, serializes it and uploads content and metadata together.
        /// </summary>
        private async UniTaskVoid AddScenario()
        {
            var scenarioId = await ScenarioRequester.CreateScenario(Session.CurrentSession.Token);
            _scenarioId = scenarioId;

            // The fully qualified type name picks the Common.Data Scenario. _parcel is never null
            // here, because this button is enabled only after AddParcel has assigned it.
            var scenario = new BrivaTec.MisaRia.Common.Data.Scenario(){ IsLocal = false, FileName = "TestScenario.json", ModificationDate = DateTime.Now, Id = _scenarioId, Title = "Test Scenario", ParcelId = _parcel.Id, ParcelName = _parcel.Name };

            var content = ScenarioSerializer.Serialize(scenario);
            await ScenarioRequester.UpdateScenario(Session.CurrentSession.Token, content, scenario);

            _addScenario.interactable = false;
            _addSave.interactable = true;

            ListScenarios().Forget();
        }

        /// <summary>
        /// Uploads an empty manual save tied to _scenarioId. The index goes up only after the
        /// await, so successive saves are named Save0.json, Save1.json and so on.
        /// </summary>
        private async UniTaskVoid AddSave()
        {
            await UserRequester.UploadSave(Session.CurrentSession.Token, new byte[0], $"Save{_fileIndex}.json", FileNature.Manual, _scenarioId);
            _fileIndex++;

            ListSaves().Forget();
        }

        /// <summary>
        /// Called once the user is known. It shows the name, unlocks the first creation step and
        /// refreshes every listing, now with a token.
        /// </summary>
        private void ShowUserInformation(UserInformation userInformation)
        {
            _user.text = $"User: {userInformation.FirstName} {userInformation.LastName}";

            _addParcel.interactable = true;

            ListParcels().Forget();
            ListScenarios().Forget();
            ListSaves().Forget();

            ListResources().Forget();
            ListSkills().Forget();
            ListModules().Forget();
            ListCourses().Forget();
        }

        /// <summary>
        /// Each List method follows the same pattern. With no token it shows "Not connected", with
        /// an empty result it shows a "No ..." message, and otherwise it shows entries joined by ",
        /// ". Example: parcels (3, "Field") and (7, "Hill") become "'3:Field', '7:Hill'".
        /// </summary>
        private async UniTaskVoid ListParcels()
        {
            string parcelList = $"Not connected";
            if(Session.CurrentSession.Token.IsNullOrEmpty())
            {
                _parcelFiles.text = parcelList;
                return;
            }

            var parcels = await ParcelRequester.GetParcelList(Session.CurrentSession.Token);
            // Count < 1 catches an empty list. The text is set before returning, so any earlier
            // listing is replaced.
            if(parcels.Count < 1)
            {
                parcelList = $"No parcel file";
                _parcelFiles.text = parcelList;
                return;
            }

            parcelList = "";
            for(int i = 0; i < parcels.Count; i++)
            {
                var file = $"'{parcels[i].Id}:{parcels[i].Name}'";
                parcelList += file;
                // A separator is added after every entry except the last, so the text has no
                // trailing comma.
                if(i < parcels.Count - 1)
                {
                    parcelList += $", ";
                }
            }

            _parcelFiles.text = parcelList;
        }

        /// <summary>
        /// Same pattern as ListParcels, for scenarios, shown as 'Id:Name'.
        /// </summary>
        private async UniTaskVoid ListScenarios()
        {
            string scenarioList = $"Not connected";
            if(Session.CurrentSession.Token.IsNullOrEmpty())
            {
                _scenarioFiles.text = scenarioList;
                return;
            }

            var scenarios = await ScenarioRequester.GetScenarioList(Session.CurrentSession.Token);
            if(scenarios.Count < 1)
            {
                scenarioList = $"No scenario file";
                _scenarioFiles.text = scenarioList;
                return;
            }

            scenarioList = "";
            for(int i = 0; i < scenarios.Count; i++)
            {
                var file = $"'{scenarios[i].Id}:{scenarios[i].Name}'";
                scenarioList += file;
                if(i < scenarios.Count - 1)
                {
                    scenarioList += $", ";
                }
            }

            _scenarioFiles.text = scenarioList;
        }

        /// <summary>
        /// Saves are shown by file name only. Path.GetFileName keeps the text after the last
        /// separator of the Url, so ".../Save0.json" is shown as 'Save0.json'.
        /// </summary>
        private async UniTaskVoid ListSaves()
        {
            string saveList = $"Not connected";
            if(Session.CurrentSession.Token.IsNullOrEmpty())
            {
                _saveFiles.text = saveList;
                return;
            }

            var saves = await UserRequester.GetSaveList(Session.CurrentSession.Token);
            if(saves.Count < 1)
            {
                saveList = $"No save file";
                _saveFiles.text = saveList;
                return;
            }

            saveList = "";
            for(int i = 0; i < saves.Count; i++)
            {
                var file = $"'{Path.GetFileName(saves[i].Url)}'";
                saveList += file;
                if(i < saves.Count - 1)
                {
                    saveList += $", ";
                }
            }

            _saveFiles.text = saveList;
        }

        /// <summary>
        /// Resources, skills, modules and courses use the same pattern, but list bare names with no
        /// quotes or ids.
        /// </summary>
        private async UniTaskVoid ListResources()
        {
            string resourceList = $"Not connected";
            if(Session.CurrentSession.Token.IsNullOrEmpty())
            {
                _resources.text = resourceList;
                return;
            }

            var resources = await ResourceRequester.GetResourceList(Session.CurrentSession.Token);
            if(resources.Count < 1)
            {
                resourceList = $"No resource";
                _resources.text = resourceList;
                return;
            }

            resourceList = "";
            for(int i = 0; i < resources.Count; i++)
            {
                resourceList += resources[i].Name;
                if(i < resources.Count - 1)
                {
                    resourceList += $", ";
                }
            }

            _resources.text = resourceList;
        }

        /// <summary>
        /// Same pattern as ListResources, for skills.
        /// </summary>
        private async UniTaskVoid ListSkills()
        {
            string skillList = $"Not connected";
            if(Session.CurrentSession.Token.IsNullOrEmpty())
            {
                _skills.text = skillList;
                return;
            }

            var skills = await SkillRequester.GetSkillList(Session.CurrentSession.Token);
            if(skills.Count < 1)
            {
                skillList = $"No skill";
                _skills.text = skillList;
                return;
            }

            skillList = "";
            for(int i = 0; i < skills.Count; i++)
            {
                skillList += skills[i].Name;
                if(i < skills.Count - 1)
                {
                    skillList += $", ";
                }
            }

            _skills.text = skillList;
        }

        /// <summary>
        /// Same pattern as ListResources, for modules.
        /// </summary>
        private async UniTaskVoid ListModules()
        {
            string moduleList = $"Not connected";
            if(Session.CurrentSession.Token.IsNullOrEmpty())
            {
                _modules.text = moduleList;
                return;
            }

            var modules = await ModuleRequester.GetModuleList(Session.CurrentSession.Token);
            if(modules.Count < 1)
            {
                moduleList = $"No module";
                _modules.text = moduleList;
                return;
            }

            moduleList = "";
            for(int i = 0; i < modules.Count; i++)
            {
                moduleList += modules[i].Name;
                if(i < modules.Count - 1)
                {
                    moduleList += $", ";
                }
            }

            _modules.text = moduleList;
        }

        /// <summary>
        /// Same pattern as ListResources, for courses.
        /// </summary>
        private async UniTaskVoid ListCourses()
        {
            string courseList = $"Not connected";
            if(Session.CurrentSession.Token.IsNullOrEmpty())
            {
                _courses.text = courseList;
                return;
            }

            var courses = await CourseRequester.GetCourseList(Session.CurrentSession.Token);
            if(courses.Count < 1)
            {
                courseList = $"No course";
                _courses.text = courseList;
                return;
            }

            courseList = "";
            for(int i = 0; i < courses.Count; i++)
            {
                courseList += courses[i].Name;
                if(i < courses.Count - 1)
                {
                    courseList += $", ";
                }
            }

            _courses.text = courseList;
        }
    }
}
