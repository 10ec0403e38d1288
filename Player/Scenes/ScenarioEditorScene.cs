using System;
using System.Collections.Generic;
using System.Reflection;
using BrivaTec.MisaRia.ScenarioEditor;
using BrivaTec.MisaRia.ScenarioEditor.Cards;
using BrivaTec.MisaRia.ScenarioEditor.EditorPanels;
using BrivaTec.MisaRia.ScenarioEditor.Elements;
using UnityEngine;
using UnityEngine.UI;

namespace MisaRia.Player
{
    /// <summary>
    /// Scene "ScenarioEditor": on a canvas, the login, scenario list and scenario edition panels and the
    /// choice dialog (hidden), each panel holding the controls, sub-panels and containers that its fields
    /// name (containers hidden until the code shows them); the card and toggle prefabs that the panels
    /// instantiate; the edition tabs in one toggle group; sliders in seconds or percents; the PanelLoader,
    /// which starts on the login panel.
    /// </summary>
    public static class ScenarioEditorScene
    {
        private static readonly Dictionary<string, Type> PrefabTypes = new Dictionary<string, Type>
        {
            ["_scenarioCardPrefab"] = typeof(ScenarioCard),
            ["_activityCardPrefab"] = typeof(ActivityCard),
            ["_questionCardPrefab"] = typeof(QuestionCard),
            ["_answerCardPrefab"] = typeof(AnswerCard),
            ["_correctionWordCardPrefab"] = typeof(CorrectionWordCard),
            ["_taskCardPrefab"] = typeof(TaskCard),
            ["_beaconCardPrefab"] = typeof(BeaconCard),
            ["_resourceCardPrefab"] = typeof(ResourceCard),
            ["_textTogglePrefab"] = typeof(TextToggle),
        };

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;

        public static void Build()
        {
            var canvas = SceneBuilder.Ui("Canvas");
            var edition = SceneBuilder.Panel<ScenarioEditionPanel>(canvas, PrefabTypes);
            var list = SceneBuilder.Ui(nameof(ScenarioListPanel), canvas).AddComponent<ScenarioListPanel>();
            typeof(ScenarioListPanel).GetField("_scenarioEditionPanel", Flags).SetValue(list, edition);
            SceneBuilder.Fill(list, PrefabTypes);
            SceneBuilder.Panel<LoginPanel>(canvas, PrefabTypes);
            SceneBuilder.Panel<ChoicePanel>(canvas, PrefabTypes).gameObject.SetActive(false);

            var tabs = edition.gameObject.AddComponent<ToggleGroup>();
            foreach (var tab in new[] { "ParameterPanelToggle", "ActivityPanelToggle", "BeaconPanelToggle", "ResourcePanelToggle" })
            {
                edition.transform.Find(tab).GetComponent<Toggle>().group = tabs;
            }
            foreach (var slider in canvas.GetComponentsInChildren<Slider>(true))
            {
                slider.maxValue = slider.name == "TimerSecondSlider" ? 59f : 100f;
                slider.wholeNumbers = true;
            }
            new GameObject(nameof(PanelLoader)).AddComponent<PanelLoader>();
            SceneBuilder.Wire();
        }
    }
}
