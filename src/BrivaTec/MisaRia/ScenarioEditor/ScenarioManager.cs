/*
 * Keeps one static list of scenarios loaded from JSON files in a Data/Scenarios folder and, when a
 * token exists, from the server, merging the two through AddScenario. Local scenarios are known by
 * file name and carry Id -1; online ones are known by server id and have no file name. Saving
 * while connected publishes the scenario and turns a local one online by deleting its file; saving
 * offline writes it under a name built from its title. ReadScenarios must run first, because the
 * list starts null.
 */
using Cysharp.Threading.Tasks;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Lms;
using BrivaTec.MisaRia.Common.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Scenario = BrivaTec.MisaRia.Common.Data.Scenario;

namespace BrivaTec.MisaRia.ScenarioEditor
{
    /// <summary>
    /// Manage local save data and distant data.
    /// Keep every scenario loaded in a list, independently to the source of the data.
    /// Locales are json files stored in the <see cref="_directoryPath"/> directory.
    /// Onlines are objects accessible by http requests.  
    /// </summary>
    public static class ScenarioManager
    {
        #region Parameters

        private static string _directoryPath = "Data/Scenarios/";

        #endregion

        #region Accessors

        public static List<Scenario> Scenarios { get => _scenarios; }

        private static List<Scenario> _scenarios;

        #endregion

        #region Public methods

        /// <summary>
        /// Read every scenario at once in specified directory and in a server if needed.
        /// </summary>
        public static async UniTask ReadScenarios()
        {
            // The list is replaced rather than cleared, so references taken earlier keep the old
            // scenarios.
            _scenarios = new List<Scenario>();

            // Get every file available in the directory
            ReadLocalScenarios();

            // Get every scenario available if connected to the server
            if (CurrentSession.IsConnected())
            {
                await ReadOnlineScenarios();
            }
        }

        private static void ReadLocalScenarios()
        {
            string directoryPath = GetFullDirectoryPath();
            
            // Every file in the folder is tried, whatever its extension; files that do not
            // deserialize are logged and skipped.
            string[] filePaths = Directory.GetFiles(directoryPath);

            foreach (var filePath in filePaths)
            {
                var jsonData = File.ReadAllText(filePath);

                Scenario localScenario = ScenarioSerializer.Deserialize(jsonData);

                if (localScenario == null)
                {
                    Debug.LogWarning("The file '" + filePath + "' is not a valid scenario json file.");

                    continue;
                }

                // The last write time on disk replaces any date stored in the JSON; AddScenario
                // compares this date when two entries match.
                localScenario.IsLocal = true;
                localScenario.Id = -1;
                localScenario.FileName = Path.GetFileName(filePath);
                localScenario.ModificationDate = File.GetLastWriteTime(filePath);

                AddScenario(localScenario);
            }
        }

        private static async UniTask ReadOnlineScenarios()
        {
            List<Common.Lms.Scenario> entryScenarios = await ScenarioRequester.GetScenarioList(CurrentSession.Token);

            if (entryScenarios == null)
            {
                return;
            }

            foreach (var entryScenario in entryScenarios)
            {
                // Each entry costs two requests made one after another: first the details, then
                // the first listed file.
                Common.Lms.Scenario onlineScenario = await ScenarioRequester.GetScenario(CurrentSession.Token, entryScenario.Id);

                var onlineJson = await ScenarioRequester.DownloadFile(CurrentSession.Token, onlineScenario.Files[0].Url);

                // A file that does not deserialize is dropped without a warning.
                Scenario onlineScenarioData = ScenarioSerializer.Deserialize(onlineJson);

                if (onlineScenarioData != null)
                {
                    onlineScenarioData.IsLocal = false;
                    onlineScenarioData.Id = onlineScenario.Id;
                    // Online scenarios have no file name, so AddScenario can match them only to
                    // earlier online entries, by Id.
                    onlineScenarioData.FileName = null;
                    onlineScenarioData.ModificationDate = onlineScenario.ModificationDate;

                    AddScenario(onlineScenarioData);
                }
            }
        }

        /// <summary>
        /// Add a scenario to the cached list. If a scenario is already in, it will be overwritten with the newer version.
        /// </summary>
        /// <param name="scenario">The scenario to add.</param>
        private static void AddScenario(Scenario scenario)
        {
            // Scenarios that fail IsFullyDefined are never listed, including new ones from
            // CreateScenario.
            if (!scenario.IsFullyDefined())
            {
                Debug.LogWarning("A scenario is not fully defined and will be ignored.");

                return;
            }

            // Iterating over a copy lets the loop remove an old entry from _scenarios without
            // breaking the enumeration. Local entries match on FileName and online entries match
            // on Id.
            foreach (var oldScenario in new List<Scenario>(_scenarios))
            {
                if (oldScenario.IsLocal)
                {
                    if (scenario.FileName != oldScenario.FileName)
                    {
                        continue;
                    }
                }
                else
                {
                    if (scenario.Id != oldScenario.Id)
                    {
                        continue;
                    }
                }

                // When the incoming scenario is strictly newer, the old entry is removed and the
                // loop goes on, so the new one is added at the end. Otherwise the old entry is
                // kept and marked online, and the incoming one is dropped; equal dates also keep
                // the old entry. Entries dated 10:00 and 10:05 keep the 10:05 one, whichever
                // arrives second.
                if (scenario.ModificationDate > oldScenario.ModificationDate)
                {
                    _scenarios.Remove(oldScenario);

                    Debug.LogWarning("The local scenario '" + oldScenario.FileName + "' has been overwritten by a newer online version.");
                }
                else
                {
                    oldScenario.IsLocal = false;

                   Debug.LogWarning("The online scenario '" + scenario.FileName + "' has been updated with the newer local version data.");
                
                    return;
                }
            }

            _scenarios.Add(scenario);
        }

        public static Scenario CreateScenario()
        {
            // Placeholder values fill every field before AddScenario checks IsFullyDefined on the
            // scenario.
            Scenario scenario = new Scenario
            {
                // Instantiate unique data
                IsLocal = !CurrentSession.IsConnected(),
                Id = -1,
                ModificationDate = DateTime.Now,

                // Instantiate null-composited data
                Title = "Nouveau",
                Author = CurrentSession.GetUserName(),
                Color = DisplayColor.Blue,
                Description = "Vide",
                CourseId = 0,
                CourseName = "Bac Professionnel",
                Modules = new Dictionary<int,string>(),
                Skills = new Dictionary<int, string>(),
                Year = DateTime.Now.Year,
                ParcelId = 0,
                ParcelName = "Par défaut",
                Introduction = new Introduction
                {
                    Context = "Vide",
                    JobSituation = "Vide",
                },
                Activities = new List<IActivity>(),
                Beacons = new List<Beacon>(),
            };

            // Avoid file name collisions if is local
            if (scenario.IsLocal)
            {
                // Offline, the names go NewScenario.json, NewScenario2.json, NewScenario3.json and
                // so on, skipping any name used by another local scenario.
                int increment = 2;

                scenario.FileName = "NewScenario.json";

                while (ContainsFileName(scenario.FileName))
                {
                    scenario.FileName = string.Format("NewScenario{0}.json", increment);
                    increment++;
                }
            }
            else
            {
                // Id is still -1 here, so a new scenario created while connected is named -1.json
                // until SaveScenario gives it a server id.
                scenario.FileName = string.Format("{0}.json", scenario.Id);
            }

            AddScenario(scenario);

            // The scenario is returned even when AddScenario ignored it.
            return scenario;
        }

        public static async UniTask SaveScenario(Scenario scenario)
        {
            scenario.ModificationDate = DateTime.Now;

            if (CurrentSession.IsConnected())
            {
                List<int> userOnlineScenarioIds = new List<int>();

                // A failed list request counts as an empty list, and the scenario is then created
                // on the server anew.
                var entryScenarios = await ScenarioRequester.GetScenarioList(CurrentSession.Token) ?? new List<Common.Lms.Scenario>();

                foreach (var entryScenario in entryScenarios)
                {
                    userOnlineScenarioIds.Add(entryScenario.Id);
                }

                // Create the scenario if not created by the client
                if (!userOnlineScenarioIds.Contains(scenario.Id) || scenario.IsLocal)
                {
                    // Local scenarios, and scenarios the server does not list such as new ones
                    // with Id -1, get a fresh server id before the upload.
                    scenario.Id = await ScenarioRequester.CreateScenario(CurrentSession.Token);
                }

                // The old name is kept so that the local file can be deleted after the upload; the
                // uploaded scenario is named after its id, e.g. 57.json.
                string localFileName = scenario.FileName;
                scenario.FileName = string.Format("{0}.json", scenario.Id);
                string scenarioJson = ScenarioSerializer.Serialize(scenario);

                await ScenarioRequester.UpdateScenario(CurrentSession.Token, scenarioJson, scenario);

                // Publishing a local scenario turns it online and removes its JSON file, so the
                // next ReadScenarios reads it only from the server.
                if (scenario.IsLocal)
                {
                    scenario.IsLocal = false;

                    if (!string.IsNullOrEmpty(localFileName))
                    {
                        File.Delete(Path.Combine(GetFullDirectoryPath(), localFileName));
                    }
                }
            }
            else
            {
                // Avoid file name collisions with the other local scenarios
                string baseFileName = Regex.Replace(scenario.Title, "[^a-zA-Z0-9]", "");
                // The file name is the title with every character outside a-z, A-Z and 0-9
                // removed: a title of "Plan A!" gives PlanA.json, then PlanA2.json, PlanA3.json
                // and so on when these are taken.
                string fileName = baseFileName + ".json";
                int increment = 2;

                // The loop stops at the scenario's own current name, so saving again under the
                // same title rewrites the same file instead of making a copy.
                while (fileName != scenario.FileName && ContainsFileName(fileName))
                {
                    fileName = string.Format("{0}{1}.json", baseFileName, increment);
                    increment++;
                }

                scenario.FileName = fileName;
                await File.WriteAllTextAsync(Path.Combine(GetFullDirectoryPath(), scenario.FileName), ScenarioSerializer.Serialize(scenario));
            }
        }

        public static void DeleteLocalScenario(Scenario scenario)
        {
            if (!scenario.IsLocal)
            {
                Debug.LogWarning("Cannot delete an online scenario.");
                return;
            }

            _scenarios.Remove(scenario);
            File.Delete(Path.Combine(GetFullDirectoryPath(), scenario.FileName));
        }

        public static Scenario GetScenario(int id)
        {
            foreach (Scenario scenario in _scenarios)
            {
                // All local and unsaved scenarios share Id -1, so a lookup of -1 returns whichever
                // of them comes first.
                if (scenario.Id == id)
                {
                    return scenario;
                }
            }

            return null;
        }

        public static Scenario GetScenario(string fileName)
        {
            foreach (Scenario scenario in _scenarios)
            {
                // Scenarios read from the server have a null FileName, so a null argument returns
                // the first of them.
                if (scenario.FileName == fileName)
                {
                    return scenario;
                }
            }

            return null;
        }

        /// <summary>
        /// Relies on the IsLocal flag, which SaveScenario and AddScenario can clear.
        /// </summary>
        public static bool ContainsLocalScenarios()
        {
            foreach (Scenario scenario in _scenarios)
            {
                if (scenario.IsLocal)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Online scenarios are ignored, so their FileName values never block a local name.
        /// </summary>
        private static bool ContainsFileName(string fileName)
        {
            foreach (Scenario scenario in _scenarios)
            {
                if (scenario.IsLocal && fileName == scenario.FileName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves Data/Scenarios/ against the parent of Application.dataPath and creates it when
        /// missing, so reads and writes need no existence check.
        /// </summary>
        public static string GetFullDirectoryPath()
        {
            string filePath = Application.dataPath;
            filePath = Path.Combine(filePath, "../");
            filePath = Path.Combine(filePath, _directoryPath);
            filePath = Path.GetFullPath(filePath);

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            return filePath;
        }

        #endregion
    }
}
