/*
 * Writes the current session's save record to disk and reads saves back, either from local folders
 * or from zip archives listed by the server. Save resolves its scene services, copies the
 * questionnaire timer, marking totals, equipment transforms and planted saplings into the
 * session's save, then writes a parcel file and an indented JSON file into one folder per save.
 * Online saves are downloaded and extracted, and their folders are deleted once the JSON has been
 * read. DownloadSaveFiles later extracts one chosen online save again, and CleanSaveFiles deletes
 * that folder. Every read and write shares one lazily built serializer configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Lms;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.Session;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.UI;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Saves
{
    public static class SaveManager
    {
        public static bool PrepareAutoSave { get; set; }

        /// <summary>
        /// Relative folder that GetFullDirectoryPath resolves one level above Application.dataPath.
        /// ReadLocalSaves also puts it in front of the parcel paths it builds.
        /// </summary>
        private static string _directoryPath = "Data/Saves/";
        /// <summary>
        /// Only files with exactly this name are deserialized when saves are read back, so any
        /// other files in a save folder are ignored.
        /// </summary>
        private static string _saveFileName = "Save.json";
        private static string _parcelFileName = "Plot.json";
        private static string _parcelDataName = "Plot.data";

        /// <summary>
        /// These services are resolved on the first Save call and then kept for later calls.
        /// </summary>
        private static PopUpManager _popUpManager;
        private static IMarker _marker;
        private static ForestEquipmentManager _forestEquipmentManager;
        private static TreePlantManager _treePlantManager;
        private static QuestionPanelManager _questionPanelManager;
        
        /// <summary>
        /// Stays null until GetSerializerSettings first builds it.
        /// </summary>
        private static JsonSerializerSettings _jsonSerializerSettings;

        /// <summary>
        /// Passes no name, so Save treats the write as automatic.
        /// </summary>
        public static async UniTask AutoSave()
        {
            await Save();
        }

        /// <summary>
        /// The given name becomes the visible save name, and a cleaned copy of it becomes part of
        /// the folder name.
        /// </summary>
        public static async UniTask ManualSave(string name)
        {
            await Save(name);
        }

        /// <summary>
        /// Overwrites the fields of CurrentSession.Save in place instead of building a new object,
        /// so the session sees the updated values afterwards.
        /// </summary>
        private static async UniTask Save(string name = null)
        {
            if(CurrentSession.Save == null)
            {
                Debug.LogError("No save data in the current session. Cannot write the save file.");
                return;
            }

            if(_popUpManager == null)
                _popUpManager = DependencyService.GetService<PopUpManager>();
            // Unlike the other services, the marker is fetched again on every call.
            _marker = DependencyService.GetService<IMarker>();
            if(_forestEquipmentManager == null)
                _forestEquipmentManager = DependencyService.GetService<ForestEquipmentManager>();
            if(_treePlantManager == null)
                _treePlantManager = DependencyService.GetService<TreePlantManager>();
            if(_questionPanelManager == null)
                _questionPanelManager = DependencyService.GetService<QuestionPanelManager>();

            // Get the current save to overwrite it
            var save = CurrentSession.Save;
            save.IsAuto = name.IsNullOrEmpty();

            // Local saves are keyed by the scenario file name without its extension ("Forest.json"
            // gives "Forest"); online saves are keyed by the scenario id.
            var localOrOnlineId = save.IsLocal ? Path.GetFileNameWithoutExtension(save.ScenarioFileName) : save.ScenarioId.ToString();

            string directoryName;

            if (save.IsAuto)
            {
                int autoSaveCount;
                // Checks the session's scenario rather than the save to decide where existing auto
                // saves are counted.
                if(CurrentSession.IsConnected() && !CurrentSession.Scenario.IsLocal)
                {
                    var onlineSaves = await ReadOnlineSaves(save.ScenarioId);
                    // Numbering comes from how many auto saves already exist: with two, the new
                    // one is number 3 and goes in "Auto_Forest_3".
                    autoSaveCount = GetAutoSavesFromList(onlineSaves).Count + 1;
                }
                else
                {
                    var localSaves = ReadLocalSaves(save.ScenarioFileName);
                    autoSaveCount = GetAutoSavesFromList(localSaves).Count + 1;
                }

                save.Name = $"Sauvegarde automatique n°{autoSaveCount}";
                directoryName = $"Auto_{localOrOnlineId}_{autoSaveCount}";
            }
            else
            {
                save.Name = name;
                
                // Removes every character outside ASCII letters and digits for the folder only:
                // "Plot 2!" is displayed as typed but is stored under "Manual_Forest_Plot2".
                name = Regex.Replace(name, "[^a-zA-Z0-9]", "");
                directoryName = $"Manual_{localOrOnlineId}_{name}";
            }

            var directoryPath = Path.Combine(GetFullDirectoryPath(), directoryName);
            var saveFilePath = Path.Combine(directoryPath, _saveFileName);
            var parcelFilePath = Path.Combine(directoryPath, _parcelFileName);
            
            // Captures the scene state at the moment of saving.
            save.ScenarioQuestionnaireTimerSeconds = _questionPanelManager.GetTimerSeconds();
            
            save.TotalMarkingInfo = _marker.TotalMarkingInfo;
            
            // Clearing first means the list holds only the equipment present now, not entries from
            // an earlier save of this session.
            save.Equipments.Clear();
            foreach (var equipment in _forestEquipmentManager.ForestEquipments)
            {
                save.Equipments.Add(new Save.EquipmentData
                {
                    EquipmentType = equipment.Type,
                    Position = equipment.transform.position,
                    Rotation = equipment.transform.rotation,
                    Scale = equipment.transform.localScale,
                    Area = equipment.AreaData
                });
            }
            
            save.Saplings.Clear();
            // Planted saplings are grouped by species, and this loop turns them into one flat list
            // that stores the species on each entry.
            foreach (var (treeSpecies, saplings) in _treePlantManager.PlantedSaplings)
            {
                foreach (var sapling in saplings)
                {
                    save.Saplings.Add(new Save.SaplingData
                    {
                        TreeSpecies = treeSpecies,
                        Position = sapling.transform.position,
                        IsProtected = sapling.IsProtected
                    });
                }
            }

            // The JSON is built before any file is touched.
            var json = JsonConvert.SerializeObject(save, GetSerializerSettings());

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // The parcel file is written before the save JSON.
            EdenParcelManager.Save(parcelFilePath);
            
            await File.WriteAllTextAsync(saveFilePath, json);
        }

        /// <summary>
        /// Searches every subfolder of the saves directory and keeps only saves whose stored
        /// scenario file name matches. The parcel paths are rebuilt from the folder name, for
        /// example "Data/Saves/Auto_Forest_1/Plot.json", and the creation date comes from the file
        /// system.
        /// </summary>
        public static List<Save> ReadLocalSaves(string scenarioFileName)
        {
            var saves = new List<Save>();

            var directories = Directory.GetDirectories(GetFullDirectoryPath());
            foreach (var directory in directories)
            {
                var files = Directory.GetFiles(directory);
                foreach (var file in files)
                {
                    var fileName = Path.GetFileName(file);
                    if (fileName != _saveFileName) continue;

                    var saveData = JsonConvert.DeserializeObject<Save>(File.ReadAllText(file), GetSerializerSettings());
                    if (saveData == null || saveData.ScenarioFileName != scenarioFileName) continue;

                    var directoryName = Path.GetFileName(directory);

                    saveData.IsLocal = true;
                    saveData.ParcelFilePath = _directoryPath + directoryName + "/" + _parcelFileName;
                    saveData.ParcelDataPath = _directoryPath + directoryName + "/" + _parcelDataName;
                    saveData.CreationDate = File.GetCreationTime(file);

                    // -1 marks a save as not being tied to an online scenario id.
                    saveData.ScenarioId = -1; // Just to be sure to not confuse a local save with an online save

                    saves.Add(saveData);
                }
            }

            return saves;
        }

        /// <summary>
        /// Requests the user's whole save list with the session token, skips other scenarios, and
        /// downloads each matching archive into the saves directory.
        /// </summary>
        public static async UniTask<List<Save>> ReadOnlineSaves(int scenarioId)
        {
            var saves = new List<Save>();
            
            var fileInformationList = await UserRequester.GetSaveList(CurrentSession.Token);

            foreach (var fileInformation in fileInformationList)
            {
                if (fileInformation.ScenarioId.Id != scenarioId)
                    continue;

                var fileBytes = await UserRequester.DownloadFile(CurrentSession.Token, fileInformation.Url);

                var fileName = Path.GetFileName(fileInformation.Url);
                
                string zipFilePath = Path.Combine(GetFullDirectoryPath(), fileName);
                // Drops the last four characters, the length of ".zip", so "abc.zip" is extracted
                // into the folder "abc".
                string extractPath = zipFilePath.RemoveFromEnd(".zip".Length);

                await File.WriteAllBytesAsync(zipFilePath, fileBytes);
                
                ZipFile.ExtractToDirectory(zipFilePath, extractPath);

                var files = Directory.GetFiles(extractPath);
                
                foreach (var file in files)
                {
                    var extractedFileName = Path.GetFileName(file);
                    if (extractedFileName != _saveFileName) continue;

                    var saveData = JsonConvert.DeserializeObject<Save>(await File.ReadAllTextAsync(file), GetSerializerSettings());
                    if (saveData == null) continue;

                    saveData.IsLocal = false;
                    saveData.OnlineFolderUrl = fileInformation.Url;
                    saveData.OnlineFolderPath = extractPath;
                    // Stays null here; the parcel files are only fetched through
                    // DownloadSaveFiles.
                    saveData.OnlineParcelFolderPath = null; // Not downloaded yet, during the level loading
                    saveData.CreationDate = fileInformation.CreationDate;

                    // The id and a null file name mark the save as online, the reverse of the
                    // markers ReadLocalSaves sets.
                    saveData.ScenarioId = scenarioId;
                    saveData.ScenarioFileName = null; // Just to be sure to not confuse a local save with an online save

                    saves.Add(saveData);
                }
                
                // Both the archive and its extracted folder are removed, so OnlineFolderPath names
                // a folder that no longer exists until DownloadSaveFiles extracts it again.
                File.Delete(zipFilePath);
                Directory.Delete(extractPath, true);
            }

            return saves;
        }

        /// <summary>
        /// Downloads the archive again and extracts it into the folder recorded by ReadOnlineSaves.
        /// Unlike local saves, the parcel paths it sets start from that folder path.
        /// </summary>
        public static async UniTask DownloadSaveFiles(Save save)
        {
            if (save.IsLocal)
            {
                Debug.LogWarning("Cannot download save files from a local save. Either the save should not be local or you're using this method for nothing.");
                return;
            }

            var fileBytes = await UserRequester.DownloadFile(CurrentSession.Token, save.OnlineFolderUrl);
            
            string fileName = Path.GetFileName(save.OnlineFolderUrl);
            string zipFilePath = Path.Combine(GetFullDirectoryPath(), fileName);
            
            await File.WriteAllBytesAsync(zipFilePath, fileBytes);
            
            ZipFile.ExtractToDirectory(zipFilePath, save.OnlineFolderPath);
            
            save.ParcelFilePath = save.OnlineFolderPath + "/" + _parcelFileName;
            save.ParcelDataPath = save.OnlineFolderPath + "/" + _parcelDataName;
            
            // Only the archive is deleted; the extracted folder stays until CleanSaveFiles removes
            // it.
            File.Delete(zipFilePath);
        }

        /// <summary>
        /// Deletes the whole extracted folder of an online save, including its parcel files.
        /// </summary>
        public static void CleanSaveFiles(Save save)
        {
            if (save.IsLocal)
            {
                Debug.LogWarning("Cannot clean save files from a local save. Either the save should not be local or you're using this method for nothing.");
                return;
            }

            Directory.Delete(save.OnlineFolderPath, true);
        }

        /// <summary>
        /// Returns a new list that keeps the input order; the input list is not changed.
        /// </summary>
        public static List<Save> GetManualSavesFromList(List<Save> saves)
        {
            var manualSaves = new List<Save>();
            
            foreach (var save in saves)
            {
                if (!save.IsAuto)
                {
                    manualSaves.Add(save);
                }
            }

            return manualSaves;
        }

        /// <summary>
        /// Save counts the entries in this list to number the next auto save.
        /// </summary>
        public static List<Save> GetAutoSavesFromList(List<Save> saves)
        {
            var autoSaves = new List<Save>();

            foreach (var save in saves)
            {
                if (save.IsAuto)
                {
                    autoSaves.Add(save);
                }
            }

            return autoSaves;
        }

        /// <summary>
        /// Looks only at auto saves and returns null when there are none. Because the comparison is
        /// &gt;=, on equal creation dates the later entry in the list wins.
        /// </summary>
        public static Save GetLastSaveFromList(List<Save> saves)
        {
            Save lastSave = null;

            foreach (var save in saves)
            {
                if (!save.IsAuto) continue;

                if (lastSave == null)
                {
                    lastSave = save;
                }
                else
                {
                    if(save.CreationDate >= lastSave.CreationDate)
                        lastSave = save;
                }
            }

            return lastSave;
        }

        /// <summary>
        /// With a dataPath of "/Game/App_Data", the result is "/Game/Data/Saves/". The folder is
        /// created if it is missing, so callers can list or write inside it without checking first.
        /// </summary>
        public static string GetFullDirectoryPath()
        {
            var path = Application.dataPath;
            path = Path.Combine(path, "../");
            path = Path.Combine(path, _directoryPath);
            path = Path.GetFullPath(path);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Built once and reused by every read and write. Enums are written as names, Unity vector
        /// and quaternion values go through the custom converters, and the JSON is indented.
        /// </summary>
        private static JsonSerializerSettings GetSerializerSettings()
        {
            if (_jsonSerializerSettings == null)
            {
                _jsonSerializerSettings = new JsonSerializerSettings();
                _jsonSerializerSettings.Converters.Add(new StringEnumConverter());
                _jsonSerializerSettings.Converters.Add(new Vector2Converter());
                _jsonSerializerSettings.Converters.Add(new Vector3Converter());
                _jsonSerializerSettings.Converters.Add(new QuaternionConverter());
                _jsonSerializerSettings.Formatting = Formatting.Indented;
            }

            return _jsonSerializerSettings;
        }
    }
}
