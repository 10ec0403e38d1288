/*
 * Keeps every resource the editor knows in one combined list plus local and online sublists, all
 * rebuilt by ReadResources. On disk each resource is a subfolder holding a Resource.json metadata
 * file and an attached file. Online copies are downloaded into folders named by their server id
 * and local ones use other names, which is how reading tells them apart. Saving writes the folder
 * and, when a token exists, publishes the resource and renames its folder to the server id. The
 * lists start null, so ReadResources must run before any lookup, create or delete.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Lms;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Resource = BrivaTec.MisaRia.Common.Data.Resource;

namespace BrivaTec.MisaRia.ScenarioEditor
{
    /// <summary>
    /// Manage local save data and distant data.
    /// Keep every resource loaded in a list, independently to the source of the data.
    /// Locales are files with <see cref="_fileName"/> as name in a directory located at <see cref="_directoryPath"/>.
    /// They are located in a subfolder named with the <see cref="Resource.FolderName"/> attribute.
    /// Onlines are objects accessible by http requests.  
    /// </summary>
    public static class ResourceManager
    {
        #region Parameters

        private static string _directoryPath = "Data/Resources/";
        private static string _fileName = "Resource.json";

        #endregion

        #region Accessors

        public static List<Resource> Resources
        {
            get
            {
                return _resources;
            }
        }
        public static List<Resource> OnlineResources
        {
            get
            {
                return _onlineResources;
            }
        }
        public static List<Resource> LocalResources
        {
            get
            {
                return _localResources;
            }
        }

        /// <summary>
        /// Every add or remove in this class touches _resources together with one sublist, so it
        /// stays the union of both.
        /// </summary>
        private static List<Resource> _resources;
        private static List<Resource> _onlineResources;
        private static List<Resource> _localResources;

        #endregion

        #region Public methods

        /// <summary>
        /// Read every resource at once in specified directory and in a server if needed.
        /// </summary>
        public static async UniTask ReadResources()
        {
            // Cleaning runs before the lists are replaced because it walks the previous _resources
            // to delete the folders of online resources downloaded last time; on the first call
            // the list is null and nothing is deleted.
            CleanOnlineResources();

            _resources = new List<Resource>();
            _localResources = new List<Resource>();
            _onlineResources = new List<Resource>();

            ReadLocalResources();

            // Get every resource available if connected to the server
            if (CurrentSession.IsConnected())
            {
                await ReadOnlineResources();
            }
        }

        /// <summary>
        /// Read resource subfolders nested inside the <see cref="_directoryPath"/> directory.
        /// </summary>
        private static void ReadLocalResources()
        {
            string directoryPath = GetFullDirectoryPath();
            
            // Only subfolders are read; loose files in the resources directory are ignored.
            string[] subdirectoryPaths = Directory.GetDirectories(directoryPath);

            foreach (var subdirectoryPath in subdirectoryPaths)
            {
                // Online resources are downloaded in folders named with their id
                if (int.TryParse(Path.GetFileName(subdirectoryPath), out _))
                {
                    // As a result, a local folder whose name parses as an int, such as 42, is
                    // never loaded.
                    continue;
                }

                string resourceFilePath = null;
                string attachedFilePath = null;

                string[] filePaths = Directory.GetFiles(subdirectoryPath);

                // Resource.json is the metadata, and any other file is taken as the attached file;
                // if a folder holds several, the one listed last wins. A folder without
                // Resource.json is skipped without a warning.
                foreach (var filePath in filePaths)
                {
                    if (Path.GetFileName(filePath) == _fileName)
                    {
                        resourceFilePath = filePath;
                    }
                    else
                    {
                        attachedFilePath = filePath;
                    }
                }

                if (!string.IsNullOrEmpty(resourceFilePath))
                {
                    string jsonData = File.ReadAllText(resourceFilePath);

                    Resource localResource;

                    // Malformed JSON and JSON that deserializes to null, such as the literal null,
                    // both lead to the same warning below, and the folder is skipped.
                    try
                    {
                        localResource = JsonConvert.DeserializeObject<Resource>(jsonData);
                    }
                    catch (JsonException)
                    {
                        localResource = null;
                    }

                    if (localResource == null)
                    {
                        Debug.LogWarning("The file '" + resourceFilePath + "' is not a valid resource json file.");

                        continue;
                    }
                    
                    // Local resources get Id -1 whatever the file stored, and take their folder
                    // name and attached path from disk, so a renamed folder is picked up on the
                    // next read.
                    localResource.IsLocal = true;
                    localResource.Id = -1;
                    localResource.FolderName = Path.GetFileName(subdirectoryPath);
                    localResource.AttachedFilePath = attachedFilePath;

                    _resources.Add(localResource);
                    _localResources.Add(localResource);
                }
            }
        }

        /// <summary>
        /// Read resources from the server and save them as subfolders inside the <see cref="_directoryPath"/> directory.
        /// </summary>
        private static async UniTask ReadOnlineResources()
        {
            List<Common.Lms.Resource> entryResources = await ResourceRequester.GetResourceList(CurrentSession.Token);

            // A null list ends the read with only the local resources loaded.
            if (entryResources == null)
            {
                return;
            }

            foreach (var onlineResource in entryResources)
            {
                // The folder is named after the server id, which ReadLocalResources then skips as
                // numeric. The attached file keeps the last segment of its URL as its name, e.g. a
                // URL ending in /plan.pdf is saved as <id>/plan.pdf.
                string folderName = onlineResource.Id.ToString();
                string folderPath = Path.Combine(GetFullDirectoryPath(), folderName);
                string attachedFileName = Path.GetFileName(onlineResource.AttachedFileUrl);
                string attachedFilePath = Path.GetFullPath(Path.Combine(GetFullDirectoryPath(), folderName + "/" + attachedFileName));
                // Resources are downloaded one after another, each file awaited before the next
                // entry starts.
                byte[] attachedFileContent = await ResourceRequester.DownloadFile(CurrentSession.Token, onlineResource.AttachedFileUrl);

                // Create a resource based on request data
                Resource resource = new Resource
                {
                    IsLocal = false,
                    Id = onlineResource.Id,
                    FolderName = folderName,
                    AttachedFilePath = attachedFilePath,
                    ModificationDate = onlineResource.ModificationDate,
                    Title = onlineResource.Name,
                    Author = onlineResource.Author,
                };

                // Save the downloaded file
                string resourceFilePath = Path.Combine(GetFullDirectoryPath(), folderName + "/" + _fileName);
                string jsonData = JsonConvert.SerializeObject(resource);
                // CreateDirectory succeeds when the folder already exists, so downloading again
                // into an existing id folder overwrites both files.
                Directory.CreateDirectory(folderPath);
                await File.WriteAllTextAsync(resourceFilePath, jsonData);
                await File.WriteAllBytesAsync(attachedFilePath, attachedFileContent);

                _resources.Add(resource);
                _onlineResources.Add(resource);
            }
        }

        /// <summary>
        /// Create a resource to be updated later.
        /// The <see cref="Resource.FolderName"/> must be different of the other <see cref="_localResources"/>. 
        /// </summary>
        public static Resource CreateResource()
        {
            // Create a resource according to connection status
            Resource resource = new Resource
            {
                IsLocal = !CurrentSession.IsConnected(),
                Id = -1,
                ModificationDate = DateTime.Now,
                Title = "Nouvelle ressource",
                Author = CurrentSession.GetUserName(),
            };

            // Assign the folder name and avoid collisions
            int increment = 2;
            // Only local resources count as collisions, so names go NewResource, NewResource2,
            // NewResource3 and so on until one is free.
            resource.FolderName = "NewResource";

            while (ContainsFolderName(resource.FolderName))
            {
                resource.FolderName = string.Format("NewResource{0}", increment);
                increment++;
            }

            // The resource exists only in memory until SaveResource creates its folder.
            _resources.Add(resource);
            (resource.IsLocal ? _localResources : _onlineResources).Add(resource);

            return resource;
        }

        /// <summary>
        /// Save or publish a resource with its links.
        /// </summary>
        public static async UniTask SaveResource(Resource resource)
        {
            // Save the resource as a directory
            resource.ModificationDate = DateTime.Now;
            // A resource from CreateResource has no folder yet, so it gets one here on its first
            // save.
            string directoryPath = Path.Combine(GetFullDirectoryPath(), resource.FolderName);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // Save the meta file
            string metaFilePath = Path.Combine(GetFullDirectoryPath(), resource.FolderName + "/" + _fileName);
            string jsonData = JsonConvert.SerializeObject(resource);
            await File.WriteAllTextAsync(metaFilePath, jsonData);

            // Save the attached file and updates the path
            if (!string.IsNullOrEmpty(resource.AttachedFilePath))
            {
                // The attached file is read from wherever it currently is and copied into the
                // resource folder under the same file name; AttachedFilePath then points at the
                // copy, e.g. C:/Docs/plan.pdf becomes <resources>/NewResource/plan.pdf.
                byte[] attachedFileContent = await File.ReadAllBytesAsync(resource.AttachedFilePath);
                string attachedFileName = Path.GetFileName(resource.AttachedFilePath);
                resource.AttachedFilePath = Path.Combine(GetFullDirectoryPath(), resource.FolderName + "/" + attachedFileName);

                await File.WriteAllBytesAsync(resource.AttachedFilePath, attachedFileContent);
            }

            // If connected, publish the resource
            if (CurrentSession.IsConnected())
            {
				// A null list from the server is treated as empty, and the resource is then
				// created anew.
				var entryResources = await ResourceRequester.GetResourceList(CurrentSession.Token) ?? new List<Common.Lms.Resource>();

				List<int> userOnlineResourceIds = new List<int>();
				foreach (var entryResource in entryResources)
				{
					userOnlineResourceIds.Add(entryResource.Id);
				}

				// Create the resource if not created by the client
				if (!userOnlineResourceIds.Contains(resource.Id) || resource.IsLocal)
                {
                    // A local resource, or one whose id the server does not list (a new resource
                    // has Id -1), is first created on the server and takes the returned id.
                    resource.Id = await ResourceRequester.CreateResource(CurrentSession.Token);

					// Update the directory name
					string baseFolderName = resource.FolderName;
					// The folder is renamed to the new id, e.g. NewResource2 becomes 57, and
					// AttachedFilePath is rebuilt to point inside it.
					resource.FolderName = string.Format("{0}", resource.Id);
					string fileName = Path.GetFileName(resource.AttachedFilePath);
					resource.AttachedFilePath = Path.GetFullPath(Path.Combine(GetFullDirectoryPath(), resource.FolderName + "/" + fileName));

					directoryPath = Path.Combine(GetFullDirectoryPath(), resource.FolderName);
					Directory.Move(Path.Combine(GetFullDirectoryPath(), baseFolderName), directoryPath);
				}

				// Update the resource
				byte[] newAttachedFileContent = System.Array.Empty<byte>();

				// An empty byte array is sent when no attached file exists on disk, so the update
				// always runs.
				if (!string.IsNullOrEmpty(resource.AttachedFilePath) && File.Exists(resource.AttachedFilePath))
				{
					newAttachedFileContent = await File.ReadAllBytesAsync(resource.AttachedFilePath);
				}
				
				await ResourceRequester.UpdateResource(CurrentSession.Token, newAttachedFileContent, resource);

				// After publishing, the resource counts as online: DeleteLocalResource refuses it,
				// and the next ReadResources deletes its folder through CleanOnlineResources.
				resource.IsLocal = false;
            }
		}

        /// <summary>
        /// Delete a specified resource if it is a local one.
        /// </summary>
        public static void DeleteLocalResource(Resource resource)
        {
            string folderPath = Path.Combine(GetFullDirectoryPath(), resource.FolderName);

            // Only local resources are deleted. The recursive delete removes the metadata and the
            // attached file together before the entry leaves both lists.
            if (!resource.IsLocal)
            {
                Debug.LogWarning("Cannot delete an online resource.");
                return;
            }

            Directory.Delete(folderPath, recursive: true);
            _resources.Remove(resource);
            _localResources.Remove(resource);
        }

        /// <summary>
        /// Deletes from disk the folder of every resource flagged online in the current list and
        /// leaves the lists unchanged; does nothing before the first ReadResources.
        /// </summary>
        public static void CleanOnlineResources()
        {
            if (_resources == null)
            {
                return;
            }

            foreach (var resource in _resources)
            {
                if (!resource.IsLocal)
                {
                    string folderPath = Path.Combine(GetFullDirectoryPath(), resource.FolderName);

                    if (Directory.Exists(folderPath))
					{
						Directory.Delete(folderPath, true);
					}
                }
            }
        }

        /// <summary>
        /// Get a resource by <see cref="Resource.Id"/>.
        /// </summary>
        public static Resource GetResource(int id)
        {
            foreach (var resource in _resources)
            {
                // Returns the first match. Local and unpublished resources all carry Id -1, so a
                // lookup of -1 cannot single one of them out.
                if (resource.Id == id)
                {
                    return resource;
                }
            }

            return null;
        }

        /// <summary>
        /// Get a resource by <see cref="Resource.FolderName"/>.
        /// </summary>
        public static Resource GetResource(string folderName)
        {
            foreach (var resource in _resources)
            {
                if (resource.FolderName == folderName)
                {
                    return resource;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks the IsLocal flag rather than membership in the local list, so a resource
        /// published by SaveResource no longer counts.
        /// </summary>
        public static bool ContainsLocalResources()
        {
            foreach (var resource in _resources)
            {
                if (resource.IsLocal)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Only resources flagged local are compared; online ones never block a name.
        /// </summary>
        private static bool ContainsFolderName(string folderName)
        {
            foreach (Resource resource in _resources)
            {
                if (resource.IsLocal && folderName == resource.FolderName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves Data/Resources/ against the parent of Application.dataPath and creates it when
        /// missing, so every caller can enumerate or write into it directly.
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
