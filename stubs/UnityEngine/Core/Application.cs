// Stand-in for UnityEngine.Application: the folders of a built player (dataPath is
// <working directory>/MisaRia_Data), version, OpenURL (printed), Quit and wantsToQuit.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "MisaRia_Data");

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        /// <summary>
        /// Fixed here; Unity returns the version set in the project's Player Settings.
        /// </summary>
        public static string version => "1.0.0";

        public static event Func<bool> wantsToQuit;

        public static void OpenURL(string url)
        {
            Console.Out.WriteLine($"[OpenURL] {url}");
            Console.Out.Flush();
        }

        public static void Quit() => EngineLoop.RequestQuit();

        internal static bool AskWantsToQuit()
        {
            if (wantsToQuit == null)
            {
                return true;
            }
            foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
            {
                if (!handler())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
