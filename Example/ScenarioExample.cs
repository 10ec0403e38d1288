/*
 * Runs a three-step scenario end to end and prints what the task list shows at each change. The
 * Load callback builds the scene, and its locals are filled there for the loop that follows. The
 * task spreadsheet must be written, then filled in by WriteTexts, before TaskList.Init reads it.
 * The loop then advances frames until the scenario finishes or 300 frames pass. The trainee moves
 * toward the zone only during the third step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.Framework.ScenarioSystem.TaskList;
using OfficeOpenXml;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using static MisaRia.Example.ExampleScene;

namespace MisaRia.Example
{
    /// <summary>
    /// Scenario system: a ScenarioPlayer plays three steps; TaskListExcelGenerator writes their task list, the
    /// author fills in its texts (the step "Listen" hidden with '#'), and TaskList shows the tasks as the steps
    /// advance. The trainee walks into the zone that the third step highlights.
    /// </summary>
    public static class ScenarioExample
    {
        /// <summary>
        /// Keys must match the step IDs that the generated sheet lists in its first column.
        /// </summary>
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            ["ShowZone"] = "Observer la zone marquée",
            ["Listen"] = "Écouter la consigne",
            ["GoToZone"] = "Se rendre dans la zone"
        };

        /// <summary>Plays the scenario; the task list hides the steps whose row starts with hiddenPrefix.</summary>
        public static void Run(string hiddenPrefix = "#")
        {
            ScenarioPlayer player = null;
            TaskList taskList = null;
            GameObject zone = null;
            GameObject trainee = null;
            Load("ScenarioSystem", () =>
            {
                var highlighter = Object("MeshHighlighter").AddComponent<MeshHighlighter>();
                highlighter.Set("_materialDictionary", new Dictionary<string, List<Material>> { ["HighlightGreen"] = new List<Material> { new Material { name = "HighlightGreen" } } });
                // The zone starts hidden. The first step's activation is what shows it.
                zone = Box("Zone", null, new Vector3(0, 0, 10), 4);
                zone.SetActive(false);
                var trigger = Object("Declencheur", zone);
                trigger.AddComponent<BoxCollider>().size = Vector3.one * 4;
                trigger.GetComponent<BoxCollider>().isTrigger = true;
                // The trigger stays inactive even once the zone shows, unless the scenario's own
                // steps turn it on.
                trigger.SetActive(false);
                trainee = Object("Stagiaire", null, new Vector3(0, 1, 0));
                trainee.AddComponent<CapsuleCollider>();
                // Kinematic, so the scripted position changes move the trainee without physics.
                // The rigidbody is what lets the zone's trigger register it.
                trainee.AddComponent<Rigidbody>().isKinematic = true;
                var instructions = Object("Consigne");
                // 44100 samples at 44100 Hz make a one-second clip, whose end validates the
                // "Listen" step.
                instructions.AddComponent<AudioSource>().clip = AudioClip.Create("Consigne", 44100, 1, 44100, false);

                player = Object("ScenarioPlayer").AddComponent<ScenarioPlayer>().Set("_id", "Visite");
                var listen = new BaseScenarioStep { ID = "Listen", OnStepStart = new UnityEvent(), StepValidator = new AudioSourcePlayEndStepValidator { AudioSource = instructions.AddComponent<AudioSourceEvents>() } };
                listen.OnStepStart.AddListener(instructions.GetComponent<AudioSource>().Play);
                // Steps run in list order: show the zone and wait half a second, listen, then walk
                // into the highlighted zone.
                player.ScenarioStepList.Add(new ActivateObjectsStep { ID = "ShowZone", _objectToActivateList = new List<GameObject> { zone }, StepValidator = new WaitForTimeStepValidator { WaitTime = 0.5f } });
                player.ScenarioStepList.Add(listen);
                player.ScenarioStepList.Add(new HighlightObjectsStep { ID = "GoToZone", _objectToHighlightList = new List<GameObject> { zone }, _highlightMaterialID = "HighlightGreen", StepValidator = new TriggerValidator().Set("_triggerEvents", trigger.AddComponent<TriggerEvents>()) });
                Object("TaskListExcelGenerator").AddComponent<TaskListExcelGenerator>().Set("_scenarioPlayer", player);

                var canvas = Object("TaskList");
                var layoutRoot = canvas.AddComponent<RectTransform>();
                // Only the succeeded state has a sprite. Its name "Fait" is what the final report
                // prints for done tasks.
                var sprites = new Dictionary<TaskState, Sprite> { [TaskState.Succeeded] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero) };
                sprites[TaskState.Succeeded].name = "Fait";
                var endPopUp = Object("FinDuScenario", canvas);
                Object("EndImage", endPopUp).AddComponent<Image>();
                // The end window starts hidden, so the final report can tell whether the
                // scenario's end showed it.
                endPopUp.SetActive(false);
                taskList = canvas.AddComponent<TaskList>()
                    .Set("_taskPrefab", TaskElement(EngineLoop.NewPrefab("Tache"), sprites))
                    .Set("_taskParent", Object("Taches", canvas).transform)
                    .Set("_previousTask", TaskElement(Object("TachePrecedente", canvas), sprites))
                    .Set("_currentTask", TaskElement(Object("TacheEnCours", canvas), sprites))
                    .Set("_nextTask", TaskElement(Object("TacheSuivante", canvas), sprites))
                    .Set("_currentTaskImage", Object("Image", canvas).AddComponent<Image>())
                    .Set("_currentTaskVideoPlayer", Object("Video", canvas).AddComponent<VideoPlayer>())
                    .Set("_timerText", Object("Chrono", canvas).AddComponent<TextMeshProUGUI>())
                    .Set("_percentageImage", Object("Progression", canvas).AddComponent<Image>())
                    .Set("_percentageText", Object("Pourcentage", canvas).AddComponent<TextMeshProUGUI>())
                    .Set("_stepIgnorePrefix", hiddenPrefix)
                    .Set("_layoutRoot", layoutRoot)
                    .Set("_taskListScroll", Object("ListeDefilante", canvas).AddComponent<ScrollRect>())
                    .Set("_currentTaskScroll", Object("TacheDefilante", canvas).AddComponent<ScrollRect>())
                    .Set("_endPopUp", endPopUp);
            });

            string path = Application.streamingAssetsPath + "/Scenarios/Visite.xlsx";
            if (File.Exists(path))
            {
                // Deleting any earlier file ensures the sheet read below is the one just
                // generated.
                File.Delete(path);
            }
            UnityEngine.Object.FindObjectOfType<TaskListExcelGenerator>().GenerateExcel();
            // Texts are written before Init so the list reads the filled-in sheet, with "Listen"
            // prefixed.
            WriteTexts(path, hiddenPrefix);
            taskList.Init(player);
            Console.WriteLine("Liste des tâches : " + string.Join(", ", Tasks(taskList, "Taches").Select(t => t.text)));

            bool finished = false;
            // The index is zero-based: index 0 prints as step 1.
            player.OnStepValidate += i => Console.WriteLine($"Étape {i + 1} validée : {Tasks(taskList, "Pourcentage")[0].text}");
            player.OnScenarioFinish.AddListener(() => finished = true);
            player.StartScenario();
            string shown = null;
            // The 300-frame cap ends the loop even if the scenario never finishes.
            for (int frame = 0; frame < 300 && !finished; frame++)
            {
                string current = string.Join(" | suivante : ", new[] { "TacheEnCours", "TacheSuivante" }.SelectMany(n => Tasks(taskList, n)).Select(t => t.text));
                if (current != shown)
                {
                    shown = current;
                    Console.WriteLine($"Tâche en cours : {current} | zone visible : {(zone.activeSelf ? "oui" : "non")}, surlignée : {(MeshHighlighter.Instance.IsObjectSelected(zone.transform) ? "oui" : "non")}");
                }
                // Index 2 is the third step. At 5 units per second of frame time, the trainee
                // advances toward the zone centred ten units ahead.
                if (player.CurrentStepIndex == 2)
                {
                    trainee.transform.position += Vector3.forward * 5 * EngineLoop.FrameStep;
                }
                EngineLoop.Frame();
                // Each pass lasts about one frame step in real time, which keeps frame time and
                // wall-clock time in step.
                Thread.Sleep((int)(EngineLoop.FrameStep * 1000));
            }
            // One more frame after the finish event, so the end state is settled before it is
            // read.
            Frames(1);
            Console.WriteLine($"Fin du scénario : fenêtre de fin {(taskList.transform.Find("FinDuScenario").gameObject.activeSelf ? "affichée" : "cachée")}, zone surlignée : {(MeshHighlighter.Instance.IsObjectSelected(zone.transform) ? "oui" : "non")}");
            foreach (var task in Tasks(taskList, "Taches"))
            {
                // The text's parent is the task element. Its "State" child shows the sprite when
                // active; otherwise the task reads as not done.
                var state = task.transform.parent.Find("State").GetComponent<Image>();
                Console.WriteLine($"- {task.text} : {(state.gameObject.activeSelf ? state.sprite.name : "à faire")}");
            }
        }

        /// <summary>The author's part: the texts of the tasks, and the prefix before the step that the list hides.</summary>
        private static void WriteTexts(string path, string hiddenPrefix)
        {
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                // Rows hold the step ID in column 1, its text in column 2, and its order in column
                // 3.
                var sheet = package.Workbook.Worksheets["Sheet1"];
                for (int row = 1; row <= Texts.Count; row++)
                {
                    // The ID is read before the prefix is written back, so it still matches the
                    // keys in Texts.
                    string id = sheet.Cells[row, 1].Text;
                    Console.WriteLine($"Feuille : ligne {row}, étape {id}, ordre {sheet.Cells[row, 3].Text}");
                    sheet.Cells[row, 2].Value = Texts[id];
                    // Only "Listen" gets the prefix, e.g. "#Listen", which the list's ignore
                    // prefix then hides.
                    sheet.Cells[row, 1].Value = id == "Listen" ? hiddenPrefix + id : id;
                }
                package.Save();
            }
        }

        private static TaskElement TaskElement(GameObject go, Dictionary<TaskState, Sprite> sprites)
        {
            var element = go.AddComponent<TaskElement>()
                .Set("_text", Object("Text", go).AddComponent<TextMeshProUGUI>())
                .Set("_stateImage", Object("State", go).AddComponent<Image>())
                .Set("_stateBGImage", Object("Background", go).AddComponent<Image>())
                .Set("_taskStateSprites", sprites);
            // An empty "ImageIcon" child, created without any component.
            Object("ImageIcon", go);
            return element;
        }

        /// <summary>The texts shown under an object of the task list (active ones only).</summary>
        private static TMP_Text[] Tasks(TaskList taskList, string name)
            => taskList.transform.Find(name) is Transform t && t.gameObject.activeSelf ? t.GetComponentsInChildren<TMP_Text>() : new TMP_Text[0];
    }
}
