using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Lms;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.Simulator.Plots;
using BrivaTec.MisaRia.Simulator.Session;
using UnityEngine;
using Scenario = BrivaTec.MisaRia.Common.Data.Scenario;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    /// <summary>
    /// Reads Scenario json files, from the local data folder or online.
    /// </summary>
    public static class ScenarioManager
    {
        /// <summary>
        /// The local path of scenario files from the Data folder.
        /// </summary>
        private static string _directoryPath = "Data/Scenarios/";

        /// <summary>
        /// Get the scenario information from a local json file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Scenario ReadLocalScenario(string fileName)
        {
            // Returns the first file whose name matches exactly, extension included. Returns null
            // when no file matches or the matching file does not deserialize.
            string[] localFiles = Directory.GetFiles(GetFullDirectoryPath());

            foreach (var localFile in localFiles)
            {
                if (Path.GetFileName(localFile) != fileName)
                    continue;
                var localScenario = ScenarioSerializer.Deserialize(File.ReadAllText(localFile));

                if (localScenario == null)
                {
                    Debug.LogWarning($"The file '{localFile}' is not a valid scenario json file.");
                    return null;
                }

                localScenario.IsLocal = true;
                localScenario.Id = -1;//0 is a valid id.
                localScenario.FileName = Path.GetFileName(localFile);
                return localScenario;
            }

            return null;
        }

        /// <summary>
        /// Gets the scenario information from all local json files found in the data folder.
        /// </summary>
        /// <returns></returns>
        public static List<Scenario> ReadLocalScenarios()
        {
            List<Scenario> scenarios = new List<Scenario>();

            var localFiles = Directory.GetFiles(GetFullDirectoryPath());

            // Every file in the folder is tried regardless of extension. Files that fail to
            // deserialize are logged and skipped.
            foreach (var localFile in localFiles)
            {
                var localScenario = ScenarioSerializer.Deserialize(File.ReadAllText(localFile));

                if (localScenario == null)
                {
                    Debug.LogWarning($"The file '{localFile}' is not a valid scenario json file.");
                    continue;
                }

                localScenario.IsLocal = true;
                localScenario.Id = -1;//0 is a valid id.
                localScenario.FileName = Path.GetFileName(localFile);
                localScenario.ModificationDate = File.GetLastWriteTime(localFile);
                scenarios.Add(localScenario);
            }

            return scenarios;
        }

        /// <summary>
        /// Gets the scenario information from all online json files.
        /// </summary>
        /// <returns></returns>
        public static async UniTask<List<Scenario>> ReadOnlineScenarios()
        {
            // Makes one list request, then a detail request and a download for each scenario,
            // awaited one after another.
            var onlineScenarioList = await ScenarioRequester.GetScenarioList(CurrentSession.Token);

            List<Scenario> scenarios = new List<Scenario>();

            foreach (var onlineScenarioListElement in onlineScenarioList)
            {
                var onlineScenario = await ScenarioRequester.GetScenario(CurrentSession.Token,onlineScenarioListElement.Id);

                // Only the first attached file is read.
                var scenario =
                    ScenarioSerializer.Deserialize(await ScenarioRequester.DownloadFile(CurrentSession.Token,
                        onlineScenario.Files[0].Url));

                // Online scenarios that fail to deserialize are dropped without a warning.
                if (scenario == null)
                {
                    continue;
                }

                scenario.IsLocal = false;
                scenario.Id = onlineScenarioListElement.Id;
                scenario.FileName = null;//online scenarios don't have a file name.
                scenario.ModificationDate = onlineScenario.ModificationDate;
                scenarios.Add(scenario);
            }
            return scenarios;
        }

        /// <summary>
        /// Returns the full path to the data folder, creating it if needed.
        /// </summary>
        /// <returns></returns>
        public static string GetFullDirectoryPath()
        {
            // The folder resolves to Data/Scenarios one level above Application.dataPath.
            string currentDirectory = Application.dataPath;
            currentDirectory = Path.Combine(currentDirectory, "../");
            currentDirectory = Path.Combine(currentDirectory, _directoryPath);
            currentDirectory = Path.GetFullPath(currentDirectory);

            // Created so that Directory.GetFiles does not throw on first run. An empty folder
            // gives an empty list.
            if (!Directory.Exists(currentDirectory))
            {
                Directory.CreateDirectory(currentDirectory);
            }

            return currentDirectory;
        }
    }
}
