/*
 * Registers nine scene names with EngineLoop, each paired with the static method that builds that
 * scene's objects in code.
 */
using UnityEngine;

namespace MisaRia.Player
{
    /// <summary>The scenes of the programs, by the name that SceneManager.LoadScene and the command line use.</summary>
    public static class Scenes
    {
        public static void RegisterAll()
        {
            // Names are plain strings, so a renamed scene has to change here as well; the Build
            // methods are passed as delegates and are not run here.
            EngineLoop.RegisterScene("Splash", SplashScene.Build);
            EngineLoop.RegisterScene("LoginMenu", MenuScenes.BuildLoginMenu);
            EngineLoop.RegisterScene("MainMenu", MenuScenes.BuildMainMenu);
            EngineLoop.RegisterScene("TestNewEden", TestScenes.BuildTestNewEden);
            EngineLoop.RegisterScene("LmsTester", TestScenes.BuildLmsTester);
            EngineLoop.RegisterScene("ParcelUploader", TestScenes.BuildParcelUploader);
            EngineLoop.RegisterScene("ScenarioEditor", ScenarioEditorScene.Build);
            EngineLoop.RegisterScene("Simulator", SimulatorScene.Build);
            EngineLoop.RegisterScene("ParcelEditor", ParcelEditorScene.Build);
        }
    }
}
