/*
 * Maps plot names to .json and .data files in a Data/Plots folder beside the application's data
 * folder, and downloads parcel archives into it. Each local lookup lists that folder again on
 * every call. DownloadPlotFiles fetches a parcel by id with the current session token, extracts
 * its zip into a same-named subfolder and records the paths on a Save. CleanPlotFiles deletes that
 * subfolder and clears those paths, so it needs a prior download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Lms;
using BrivaTec.MisaRia.Simulator.Saves;
using UnityEngine;


namespace BrivaTec.MisaRia.Simulator.Plots
{
    /// <summary>
    /// Handles all the local file necessary to save and load a parcel.
    /// </summary>
    public static class PlotManager
    {
        /// <summary>
        /// Relative path; the path getters return strings built on it, while GetFullDirectoryPath
        /// resolves it to an absolute folder.
        /// </summary>
        private static string _directoryPath = "Data/Plots/";
        private static string _fileExtension = ".json";
        private static string _dataExtension = ".data";

        private static List<string> ReadLocalPlotNames()
        {
            List<string> plots = new List<string>();


            // Only files directly in the folder are listed, so extracted download subfolders never
            // appear as names.
            foreach (string filePath in Directory.GetFiles(GetFullDirectoryPath()))
            {
                // Drops as many trailing characters as ".json" has (5) from every file, so both
                // "field.json" and "field.data" yield "field".
                string name = Path.GetFileName(filePath).RemoveFromEnd(_fileExtension.Length);
                plots.Add(name);
            }
            return plots;
        }

        public static bool DoesLocalPlotFilesExist(string plotName)
        {
            return ReadLocalPlotNames().Contains(plotName);
        }

        public static string GetLocalPlotFilePath(string plotName)
        {
            // Logs and returns null when no listed file trims to plotName.
            if (!ReadLocalPlotNames().Contains(plotName))
            {
                Debug.LogError("No '" + plotName + _fileExtension + "' plot file found.");
                return null;
            }

            return _directoryPath + plotName + _fileExtension;
        }

        public static string GetLocalPlotDataPath(string plotName)
        {
            if (!ReadLocalPlotNames().Contains(plotName))
            {
                Debug.LogError("No '" + plotName + _dataExtension + "' plot data found.");
                return null;
            }

            return _directoryPath + plotName + _dataExtension;
        }

        public static async UniTask DownloadPlotFiles(int id, Save save)
        {
            Parcel parcel = await ParcelRequester.GetParcel(Session.CurrentSession.Token, id);
            byte[] downloadedZip = await ParcelRequester.DownloadFile(Session.CurrentSession.Token, parcel.File.Url);
            string zipFileName = Path.GetFileName(parcel.File.Url);
            string zipFilePath = Path.Combine(GetFullDirectoryPath(), zipFileName);
            // For ".../Plots/field.zip" this gives ".../Plots/field", the extraction folder.
            string unzippedFilePath = zipFilePath.RemoveFromEnd(".zip".Length);

            // The archive goes to disk first because extraction reads from a path, and it is
            // deleted afterwards.
            await File.WriteAllBytesAsync(zipFilePath, downloadedZip);
            ZipFile.ExtractToDirectory(zipFilePath, unzippedFilePath);
            File.Delete(zipFilePath);

            string plotName = zipFileName.RemoveFromEnd(".zip".Length);
            save.OnlineParcelFolderPath = unzippedFilePath;
            // Assumes the archive holds plotName.json and plotName.data at its root.
            save.ParcelFilePath = $"{_directoryPath}{plotName}/{plotName}{_fileExtension}";
            save.ParcelDataPath = $"{_directoryPath}{plotName}/{plotName}{_dataExtension}";
        }

        public static void CleanPlotFiles(Save save)
        {
            Directory.Delete(save.OnlineParcelFolderPath, true);
            save.OnlineParcelFolderPath = null;
            save.ParcelFilePath = null;
            save.ParcelDataPath = null;
        }

        public static string GetFullDirectoryPath()
        {
            string fullDirectoryPath = Application.dataPath;
            // Combined with GetFullPath below, this resolves to the parent of
            // Application.dataPath.
            fullDirectoryPath = Path.Combine(fullDirectoryPath, "../");
            fullDirectoryPath = Path.Combine(fullDirectoryPath, _directoryPath);
            fullDirectoryPath = Path.GetFullPath(fullDirectoryPath);

            if (!Directory.Exists(fullDirectoryPath))
            {
                Directory.CreateDirectory(fullDirectoryPath);
            }

            return fullDirectoryPath;
        }
    }
}
