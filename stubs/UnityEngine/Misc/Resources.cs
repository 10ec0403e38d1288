// Stand-in for UnityEngine.Resources: no Resources folder ships, so a folder holds no asset.

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>
        /// Always an empty array, unlike Unity, which loads the assets found at that path under a
        /// Resources folder.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }
}
