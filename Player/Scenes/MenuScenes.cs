using System;
using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MisaRia.Player
{
    /// <summary>
    /// Scenes "LoginMenu" (e-mail, password, connect, offline, status) and "MainMenu" (user name, the
    /// scenario and save lists with their toggle prefabs, new game, load, quit), each on a canvas.
    /// </summary>
    public static class MenuScenes
    {
        private static readonly Dictionary<string, Type> PrefabTypes = new Dictionary<string, Type>
        {
            ["_scenarioTogglePrefab"] = typeof(ScenarioToggle),
            ["_saveDataTogglePrefab"] = typeof(SaveDataToggle),
        };

        public static void BuildLoginMenu()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            SceneBuilder.Panel<LoginMenu>(SceneBuilder.Ui("Canvas"));
            SceneBuilder.Wire();
        }

        public static void BuildMainMenu()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            SceneBuilder.Panel<MainMenu>(SceneBuilder.Ui("Canvas"), PrefabTypes);
            foreach (var type in PrefabTypes.Values)
            {
                SceneBuilder.Prefab(type).gameObject.AddComponent<Toggle>();
            }
            SceneBuilder.Wire();
        }
    }
}
