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

        private static readonly Dictionary<Type, Component> Prefabs = new Dictionary<Type, Component>();

        public static void Build()
        {
            Prefabs.Clear();
            var canvas = SceneBuilder.Ui("Canvas");
            var edition = Panel<ScenarioEditionPanel>(canvas);
            var list = SceneBuilder.Ui(nameof(ScenarioListPanel), canvas).AddComponent<ScenarioListPanel>();
            typeof(ScenarioListPanel).GetField("_scenarioEditionPanel", Flags).SetValue(list, edition);
            Fill(list);
            Panel<LoginPanel>(canvas);
            Panel<ChoicePanel>(canvas).gameObject.SetActive(false);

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

        private static T Panel<T>(GameObject parent) where T : Component
        {
            var panel = SceneBuilder.Ui(typeof(T).Name, parent).AddComponent<T>();
            Fill(panel);
            return panel;
        }

        /// <summary>
        /// Gives each serialized field still null what the scene file gives it: its prefab to a prefab field,
        /// a new event or list to a field that holds no Unity object, else a child named after the field (an
        /// object hidden until the code shows it, a container, or a control or panel filled the same way).
        /// </summary>
        private static void Fill(Component component)
        {
            foreach (var field in UnityEngine.Object.SerializedFields(component.GetType()))
            {
                var type = field.FieldType;
                var value = field.GetValue(component);
                if (value is UnityEngine.Object o ? o != null : value != null)
                {
                    continue;
                }
                if (PrefabTypes.TryGetValue(field.Name, out var prefabType))
                {
                    var prefab = Prefab(prefabType);
                    field.SetValue(component, type == typeof(GameObject) ? prefab.gameObject : prefab);
                    continue;
                }
                if (!typeof(UnityEngine.Object).IsAssignableFrom(type))
                {
                    if (type != typeof(string) && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        field.SetValue(component, Activator.CreateInstance(type));
                    }
                    continue;
                }
                if (type == typeof(GameObject))
                {
                    var hidden = SceneBuilder.Ui(Name(field.Name), component.gameObject);
                    hidden.SetActive(false);
                    field.SetValue(component, hidden);
                }
                else if (typeof(Transform).IsAssignableFrom(type))
                {
                    field.SetValue(component, SceneBuilder.Ui(Name(field.Name), component.gameObject).transform);
                }
                else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    var added = SceneBuilder.Ui(Name(field.Name), component.gameObject).AddComponent(type);
                    field.SetValue(component, added);
                    Fill(added);
                }
            }
        }

        private static Component Prefab(Type type)
        {
            if (!Prefabs.TryGetValue(type, out var prefab))
            {
                var root = EngineLoop.NewPrefab(type.Name);
                root.AddComponent<RectTransform>();
                prefab = root.AddComponent(type);
                Prefabs[type] = prefab;
                Fill(prefab);
            }
            return prefab;
        }

        private static string Name(string field)
        {
            string name = field.TrimStart('_');
            return char.ToUpperInvariant(name[0]) + name.Substring(1);
        }
    }
}
