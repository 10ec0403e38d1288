/*
 * Uploads parcel files from disk to the learning management system. After authentication, Refresh
 * builds one toggle per local ".json" parcel in Data/Plots beside the application data folder,
 * plus one toggle per parcel on the server. Toggle callbacks set the shared selection state
 * (_localParcelName, _isNewParcel, _selectedParcelId), and UploadParcel reads that state. The
 * upload either creates a new parcel id or reuses a listed online parcel. It then zips the
 * parcel's ".json" file and its ".data" folder, reads the zip into memory, deletes it and sends
 * the bytes.
 */
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.Framework.LearningManagementSystemConnection;
using BrivaTec.MisaRia.Common.Lms;
using BrivaTec.MisaRia.Common.Utilities;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.Tests
{
    public class ParcelUploader : MonoBehaviour
    {
        [SerializeField]
        private Button _connectButton;
        [SerializeField]
        private TMP_Text _connectionStatusText;
        [SerializeField]
        private Button _refreshButton;

        [SerializeField]
        private Toggle _localParcelToggle;
        [SerializeField]
        private ToggleGroup _localParcelToggleGroup;

        [SerializeField]
        private Toggle _newParcelToggle;
        [SerializeField]
        private Toggle _onlineParcelToggle;
        [SerializeField]
        private ToggleGroup _onlineParcelToggleGroup;

        [SerializeField]
        private Button _uploadButton;
        [SerializeField]
        private TMP_Text _uploadButtonText;

        /// <summary>
        /// _directoryPath is resolved by GetFullDirectoryPath. A local parcel named N is the file
        /// N.json, with optional extra data in the folder N.data beside it.
        /// </summary>
        private string _directoryPath = "Data/Plots/";
        private string _fileExtension = ".json";
        private string _dataExtension = ".data";
        /// <summary>
        /// Local toggles are keyed by file name without extension. Online toggles and parcels are
        /// keyed by server id, so UploadParcel can find the parcel object to replace from the
        /// stored id alone.
        /// </summary>
        private Dictionary<string, Toggle> _localParcelToggles = new Dictionary<string, Toggle>();
        private Dictionary<int, Toggle> _onlineParcelToggles = new Dictionary<int, Toggle>();
        private Dictionary<int, Parcel> _onlineParcels = new Dictionary<int, Parcel>();

        private string _localParcelName;
        private bool _isNewParcel;
        private int _selectedParcelId;

        /// <summary>
        /// The template toggles are hidden and only cloned. Upload stays disabled until a
        /// connection and a local selection exist.
        /// </summary>
        private void Awake()
        {
            _localParcelToggle.gameObject.SetActive(false);
            _onlineParcelToggle.gameObject.SetActive(false);

            _connectButton.onClick.AddListener(() => Connect().Forget());
            _connectionStatusText.text = "Disconnected";
            _refreshButton.onClick.AddListener(Refresh);
            _refreshButton.interactable = false;

            // Whatever value the toggle gets, its callback switches to new-parcel mode. The call
            // below sets that mode before anything is listed.
            _newParcelToggle.onValueChanged.AddListener((bool _) => SelectOnlineParcel(false, default));
            _newParcelToggle.interactable = false;
            _uploadButton.onClick.AddListener(() => UploadParcel().Forget());
            _uploadButton.interactable = false;

            SelectOnlineParcel(false, default);
        }

        /// <summary>
        /// Stores the token in the shared session even when it is empty. Only a non-empty token
        /// enables Refresh and runs the first listing.
        /// </summary>
        private async UniTaskVoid Connect()
        {
            _connectionStatusText.text = $"Waiting for authentication...";
            var token = await Authenticator.Authenticate();
            Session.CurrentSession.Token = token;
            if(token.IsNullOrEmpty())
            {
                _connectionStatusText.text = "Disconnected";
                return;
            }

            _connectionStatusText.text = "Connected";
            _refreshButton.interactable = true;
            Refresh();
        }

        /// <summary>
        /// Local listing is synchronous, so its toggles exist before the first one is turned on.
        /// Turning it on fires its callback and selects that parcel. The online listing finishes
        /// later.
        /// </summary>
        private void Refresh()
        {
            ListLocalParcels();
            ListOnlineParcels().Forget();

            if(_localParcelToggles.Count > 0)
            {
                _localParcelToggles.Values.First().isOn = true;
            }
            else
            {
                // With no local parcel, this clears the selection so Upload is disabled.
                SelectLocalParcel(false);
            }

            _newParcelToggle.interactable = true;
            // Makes a new parcel the default upload target after every refresh.
            _newParcelToggle.isOn = true;
        }

        /// <summary>
        /// Rebuilds the local toggles from scratch. The old clones are destroyed and the dictionary
        /// emptied, so deleted files disappear.
        /// </summary>
        private void ListLocalParcels()
        {
            var directoryFullPath = GetFullDirectoryPath();
            var files = Directory.GetFiles(directoryFullPath);
            foreach(var toggle in _localParcelToggles.Values)
            {
                Destroy(toggle.gameObject);
            }
            _localParcelToggles.Clear();

            foreach(var file in files)
            {
                // Only files whose extension equals ".json" exactly become entries.
                // Directory.GetFiles returns no folders, so ".data" folders never appear.
                if(Path.GetExtension(file) != _fileExtension)
                {
                    continue;
                }

                var localParcelName = Path.GetFileNameWithoutExtension(file);
                var localParcelToggle = Instantiate(_localParcelToggle, _localParcelToggle.transform.parent);
                localParcelToggle.GetComponentInChildren<TMP_Text>().text = localParcelName;
                // localParcelName is declared inside the loop, so each toggle's callback keeps its
                // own name.
                localParcelToggle.onValueChanged.AddListener((bool value) => SelectLocalParcel(value, localParcelName));
                localParcelToggle.gameObject.SetActive(true);
                localParcelToggle.group = _localParcelToggleGroup;

                _localParcelToggles[localParcelName] = localParcelToggle;
            }
        }

        /// <summary>
        /// Returns without changes when not connected or when the server has no parcels. In both
        /// cases the toggles already shown stay.
        /// </summary>
        private async UniTaskVoid ListOnlineParcels()
        {
            if(!Session.CurrentSession.IsConnected())
            {
                return;
            }

            var parcels = await ParcelRequester.GetParcelList(Session.CurrentSession.Token);
            if(parcels.Count < 1)
            {
                return;
            }

            foreach(var toggle in _onlineParcelToggles.Values)
            {
                Destroy(toggle.gameObject);
            }
            _onlineParcelToggles.Clear();
            _onlineParcels.Clear();

            foreach(var parcel in parcels)
            {
                var onlineParcelToggle = Instantiate(_onlineParcelToggle, _onlineParcelToggle.transform.parent);
                onlineParcelToggle.GetComponentInChildren<TMP_Text>().text = $"{parcel.Id}: {parcel.Name}";
                onlineParcelToggle.onValueChanged.AddListener((bool value) => SelectOnlineParcel(value, parcel));
                onlineParcelToggle.group = _onlineParcelToggleGroup;
                onlineParcelToggle.gameObject.SetActive(true);

                // Indexing by id instead of Add means a repeated id overwrites the earlier entry
                // rather than throwing.
                _onlineParcelToggles[parcel.Id] = onlineParcelToggle;
                _onlineParcels[parcel.Id] = parcel;
            }
        }

        /// <summary>
        /// A toggle turning off clears the name, and one turning on sets it. Upload is enabled only
        /// while a local name is held.
        /// </summary>
        private void SelectLocalParcel(bool value, string parcelName = null)
        {
            if(value)
            {
                _localParcelName = parcelName;
            }
            else
            {
                _localParcelName = null;
            }

            _uploadButton.interactable = !_localParcelName.IsNullOrEmpty();
        }

        /// <summary>
        /// Selecting an online parcel switches to replacement mode and stores its id. Otherwise the
        /// mode is new parcel with id 0. Upload still depends only on the local selection.
        /// </summary>
        private void SelectOnlineParcel(bool value, Parcel parcel = default)
        {
            if(value)
            {
                _isNewParcel = false;
                _selectedParcelId = parcel.Id;
                _uploadButtonText.text = $"Upload as a replacement of the parcel of ID {parcel.Id}";
            }
            else
            {
                _isNewParcel = true;
                _selectedParcelId = 0;
                _uploadButtonText.text = "Upload as a new parcel with a new ID";
            }

            _uploadButton.interactable = !_localParcelName.IsNullOrEmpty();
        }

        /// <summary>
        /// In new mode, the server's new id and the local file name form fresh metadata. In
        /// replacement mode, the stored Parcel from the last listing is reused, so its id and name
        /// stay.
        /// </summary>
        private async UniTaskVoid UploadParcel()
        {
            Parcel parcel;
            if(_isNewParcel)
            {
                parcel = new Parcel();
                var parcelId = await ParcelRequester.CreateParcel(Session.CurrentSession.Token);
                parcel.Id = parcelId;
                parcel.Name = _localParcelName;
            }
            else
            {
                parcel = _onlineParcels[_selectedParcelId];
            }

            var parcelZipFilePath = CreateParcelZipFile(_localParcelName);
            var parcelZipFileName = Path.GetFileName(parcelZipFilePath);
            var parcelContent = await File.ReadAllBytesAsync(parcelZipFilePath);
            // The zip is deleted as soon as its bytes are in memory, so no archive is left in the
            // parcel folder.
            File.Delete(parcelZipFilePath);

            await ParcelRequester.UpdateParcel(Session.CurrentSession.Token, parcel.Id, parcelContent, parcelZipFileName, parcel);
            // Relists online parcels so a newly created parcel gets a toggle.
            ListOnlineParcels().Forget();
        }

        /// <summary>
        /// Example for "Farm" in folder D: D/Farm.json and D/Farm.data are copied into the staging
        /// folder D/Farm. That folder is zipped to D/Farm.zip with Farm.json and Farm.data at the
        /// archive root, then deleted. The zip path is returned.
        /// </summary>
        private string CreateParcelZipFile(string parcelName)
        {
            var directoryFullPath = GetFullDirectoryPath();
            var parcelFilePath = Path.Combine(directoryFullPath, parcelName + _fileExtension);
            var parcelDataFolderPath = Path.Combine(directoryFullPath, parcelName + _dataExtension);

            var parcelZipFolderPath = Path.Combine(directoryFullPath, parcelName);
            var newParcelFilePath = Path.Combine(parcelZipFolderPath, parcelName + _fileExtension);
            var newParcelDataFolderPath = Path.Combine(parcelZipFolderPath, parcelName + _dataExtension);
            var parcelZipFilePath = parcelZipFolderPath + ".zip";

            // The staging folder is cleared first because File.Copy and FileInfo.CopyTo without
            // overwrite throw if a target already exists.
            if(Directory.Exists(parcelZipFolderPath))
            {
                Directory.Delete(parcelZipFolderPath, true);                
            }

            Directory.CreateDirectory(parcelZipFolderPath);

            File.Copy(parcelFilePath, newParcelFilePath);
            // CopyDirectory returns without copying when the ".data" folder is missing, so the
            // archive then holds only the ".json" file.
            CopyDirectory(parcelDataFolderPath, newParcelDataFolderPath, true);

            // ZipFile.CreateFromDirectory throws if the archive already exists, so a leftover zip
            // is removed first.
            if(File.Exists(parcelZipFilePath))
            {
                File.Delete(parcelZipFilePath);
            }            
            ZipFile.CreateFromDirectory(parcelZipFolderPath, parcelZipFilePath);

            Directory.Delete(parcelZipFolderPath, true);

            return parcelZipFilePath;
        }

        /// <summary>
        /// Combines the parent of Application.dataPath with "Data/Plots/" and normalizes the result
        /// with GetFullPath. It creates the folder when missing, so Directory.GetFiles on it does
        /// not throw.
        /// </summary>
        private string GetFullDirectoryPath()
        {
            var directoryFullPath = Application.dataPath;
            directoryFullPath = Path.Combine(directoryFullPath, "../");
            directoryFullPath = Path.Combine(directoryFullPath, _directoryPath);
            directoryFullPath = Path.GetFullPath(directoryFullPath);

            if(!Directory.Exists(directoryFullPath))
            {
                Directory.CreateDirectory(directoryFullPath);
            }

            return directoryFullPath;
        }

        /// <summary>
        /// Does nothing if the source does not exist. It copies this folder's files, then recurses
        /// into subfolders only when recursive is true, always passing true further down.
        /// </summary>
        private void CopyDirectory(string source, string destination, bool recursive)
        {
            DirectoryInfo sourceDirectory = new DirectoryInfo(source);

            if(!sourceDirectory.Exists)
            {
                return;
            }

            DirectoryInfo[] subDirectories = sourceDirectory.GetDirectories();

            Directory.CreateDirectory(destination);

            FileInfo[] files = sourceDirectory.GetFiles();
            foreach(FileInfo file in files)
            {
                string destinationFile = Path.Combine(destination, file.Name);
                file.CopyTo(destinationFile);
            }

            if(!recursive)
            {
                return;
            }

            foreach(DirectoryInfo subDirectory in subDirectories)
            {
                string destinationFile = Path.Combine(destination, subDirectory.Name);
                CopyDirectory(subDirectory.FullName, destinationFile, true);
            }
        }
    }
}
