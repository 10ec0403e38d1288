using UnityEngine;

namespace MisaRia.Player
{
    /// <summary>The scenes of the programs, by the name that SceneManager.LoadScene and the command line use.</summary>
    public static class Scenes
    {
        public static void RegisterAll()
        {
            EngineLoop.RegisterScene("Splash", SplashScene.Build);
            EngineLoop.RegisterScene("LoginMenu", () => { });
            EngineLoop.RegisterScene("TestNewEden", TestNewEdenScene.Build);
            EngineLoop.RegisterScene("Simulator", SimulatorScene.Build);
        }
    }
}
