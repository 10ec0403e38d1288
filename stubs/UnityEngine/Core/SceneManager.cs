// Stand-in for UnityEngine.SceneManagement: LoadScene builds the scene that the host registered
// under that name, at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public GameObject[] GetRootGameObjects() => System.Linq.Enumerable.ToArray(EngineLoop.Roots());

        public static bool operator ==(Scene a, Scene b) => a.name == b.name;

        public static bool operator !=(Scene a, Scene b) => a.name != b.name;

        public override bool Equals(object other) => other is Scene s && s == this;

        public override int GetHashCode() => name?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        private static Scene _active = new Scene("");

        public static int sceneCount => 1;

        public static Scene GetActiveScene() => _active;

        /// <summary>
        /// The index is ignored and the active scene is returned. Unity throws for an index outside
        /// 0 to sceneCount - 1.
        /// </summary>
        public static Scene GetSceneAt(int index) => _active;

        public static void LoadScene(string sceneName) => EngineLoop.RequestScene(sceneName);

        internal static void SetActive(string name) => _active = new Scene(name);
    }
}
