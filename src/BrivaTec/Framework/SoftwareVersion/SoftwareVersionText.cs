/*
 * Reads version.json under StreamingAssets at start and shows the prefix, version and build number
 * in a TMP text. If the file is missing, the text is left unchanged.
 */
using System.IO;
using TMPro;
using UnityEngine;

namespace BrivaTec.Framework.SoftwareVersion
{
    public class SoftwareVersionText : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _text;

        [SerializeField]
        private string _prefix = "V : ";

        private string _path;
        private string _version;

        private void Start()
        {
            SoftwareVersion softwareVersion;
            _path = Application.streamingAssetsPath + "/version/version.json";

            if (File.Exists(_path))
            {
                string json = File.ReadAllText(_path);
                softwareVersion = JsonUtility.FromJson<SoftwareVersion>(json);
            }
            else
            {
                return;
            }

            // For example, version "1.2" and build 7 with the default prefix give "V : 1.2.7".
            _version = _prefix + softwareVersion.Version + "." + softwareVersion.BuildNumber.ToString();
            _text.text = _version;
        }
    }
}
