// Stand-in for UnityEngine.Resources: the assets of a Resources folder are the ones the host
// registers under their path (a scene builder adds the prefabs that a Resources folder would hold).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly List<(string path, Object asset)> _assets = new List<(string, Object)>();

        /// <summary>Puts an asset at a path of the Resources folders, e.g. "Branches/Oak/3".</summary>
        public static void Register(string path, Object asset) => _assets.Add((path.Trim('/'), asset));

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = path.Trim('/') + "/";
            return _assets.Where(a => a.path.StartsWith(folder) && a.asset is T).Select(a => (T)a.asset).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }
}
