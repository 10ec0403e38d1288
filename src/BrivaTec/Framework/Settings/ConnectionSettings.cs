using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace BrivaTec.Framework.Settings
{
    /// <summary>
    /// Where the LMS and the login API are, and how long a browser sign-in may take:
    /// read from StreamingAssets/Settings.json.
    /// </summary>
    public class ConnectionSettings
    {
        /// <summary>
        /// Looked up in StreamingAssets.
        /// </summary>
        private const string FileName = "Settings.json";

        /// <summary>
        /// Base URL of the LMS REST API and of its sign-in page.
        /// </summary>
        public string LmsUrl;

        /// <summary>
        /// URL of the login API.
        /// </summary>
        public string LoginUrl;

        /// <summary>
        /// Seconds after which a browser sign-in that was not completed is given up.
        /// </summary>
        public int SignInTimeoutSeconds = 120;

        /// <summary>
        /// Throws when the file is missing. Fields absent from the JSON keep their defaults, for
        /// example a 120 s timeout.
        /// </summary>
        public static ConnectionSettings Read()
        {
            string path = Path.Combine(Application.streamingAssetsPath, FileName);
            return JsonConvert.DeserializeObject<ConnectionSettings>(File.ReadAllText(path));
        }
    }
}
