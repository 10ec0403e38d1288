using Newtonsoft.Json;
using System;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{
    /// <summary>
    /// Represents a pedagogic resource file that can be attached to the <see cref="Scenario"/>.
    /// </summary>
    public class Resource
    {
        /// <summary>
        /// JsonIgnore fields are neither written nor read by Newtonsoft.Json, so they must be set
        /// after loading.
        /// </summary>
        [JsonIgnore]
        public bool IsLocal;
        [JsonIgnore]
        public int Id;
        [JsonIgnore]
        public string FolderName;
        [JsonIgnore]
        public string AttachedFilePath;
        [JsonIgnore]
        public DateTime ModificationDate;

        /// <summary>
        /// Displayed title in the manager.
        /// </summary>
        public string Title;

        /// <summary>
        /// Name of the author.
        /// </summary>
        public string Author;
    }

}
