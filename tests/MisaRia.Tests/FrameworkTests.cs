/*
 * Checks the framework through its example scenes and through small scenes built in code. Some
 * tests compare the exact log lines that an example prints. The others build one interaction under
 * a parent with Interaction, take it with a hand transform through its XrInteractableWrapper, move
 * the hand between frames and read the values it reports, often through Drive, which records each
 * OnClickStay value. Load, Object, Box, Frames and Text come in through the static import of
 * ExampleScene, and Set chains because it returns the object it was called on.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrivaTec.Framework;
using BrivaTec.Framework.Core.Cameras;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.Framework.Interaction;
using BrivaTec.Framework.Interaction.OpenXR;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.Framework.ScenarioSystem.TaskList;
using MisaRia.Example;
using OfficeOpenXml;
using TMPro;
using UnityEngine;
using Xunit;
using static MisaRia.Example.ExampleScene;

namespace MisaRia.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// The log is compared whole and in order, so an added or reworded line fails the test; the
        /// percentages are the validated steps out of three, with 1/3 rounded to 33% and 2/3 to
        /// 67%.
        /// </summary>
        [Fact]
        public void ScenarioPartPlaysTheStepsAndItsTaskListFollows()
        {
            using var player = new TestPlayer("LoginMenu");
            ScenarioExample.Run();

            Assert.Equal(new[]
            {
                "Feuille : ligne 1, étape ShowZone, ordre 000",
                "Feuille : ligne 2, étape Listen, ordre 001",
                "Feuille : ligne 3, étape GoToZone, ordre 002",
                "Liste des tâches : Observer la zone marquée, Se rendre dans la zone",
                "Tâche en cours : Observer la zone marquée | suivante : Se rendre dans la zone | zone visible : oui, surlignée : non",
                "Étape 1 validée : 33%",
                "Tâche en cours : Écouter la consigne | suivante : Se rendre dans la zone | zone visible : oui, surlignée : non",
                "Étape 2 validée : 67%",
                "Tâche en cours : Se rendre dans la zone | zone visible : oui, surlignée : oui",
                "Étape 3 validée : 100%",
                "Fin du scénario : fenêtre de fin affichée, zone surlignée : non",
                "- Observer la zone marquée : Fait",
                "- Se rendre dans la zone : Fait"
            }, player.Logs);

            // Generated again after a new step, the task list gains its row and keeps the author's texts and hidden rows.
            UnityEngine.Object.FindObjectOfType<ScenarioPlayer>().ScenarioStepList.Add(new BaseScenarioStep { ID = "Return" });
            // GenerateExcel rewrites Visite.xlsx with the added Return step, and a new provider
            // reads the file back from disk.
            UnityEngine.Object.FindObjectOfType<TaskListExcelGenerator>().GenerateExcel();
            var tasks = new ExcelTaskListDataProvider(Application.streamingAssetsPath + "/Scenarios/Visite.xlsx").TaskDataDictionary;
            // The Listen row, left out of the listed tasks, is found under the key "#Listen",
            // while the new Return row comes with an empty text.
            Assert.Equal(new[] { "Observer la zone marquée", "Écouter la consigne", "Se rendre dans la zone", "" }, new[] { "ShowZone", "#Listen", "GoToZone", "Return" }.Select(id => tasks[id].text));

            // The task before the current one is shown again after the first step; a task list without the previous and next tasks plays its steps too.
            var taskList = UnityEngine.Object.FindObjectOfType<TaskList>();
            var previous = taskList.transform.Find("TachePrecedente");
            // Shown after the first step, the previous-task row holds the text of the task just
            // done.
            Assert.True(previous.gameObject.activeSelf);
            Assert.Equal("Observer la zone marquée", previous.GetComponentInChildren<TMP_Text>().text);
            // With both rows set to null, playing step 2 must leave no log line that begins with
            // "[Exception]".
            taskList.Set("_previousTask", null).Set("_nextTask", null);
            UnityEngine.Object.FindObjectOfType<ScenarioPlayer>().PlayStep(2);
            Assert.DoesNotContain(player.Logs, l => l.StartsWith("[Exception]"));

            // A row whose icon is not in the Images folder still gives its task.
            string path = Application.streamingAssetsPath + "/Scenarios/Visite.xlsx";
            // EPPlus cells are 1-based, so Cells[1, 5] is E1; the package is saved and disposed
            // before a new provider opens the same file.
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                package.Workbook.Worksheets["Sheet1"].Cells[1, 5].Value = "Icone.png";
                package.Save();
            }
            Assert.Equal("Observer la zone marquée", new ExcelTaskListDataProvider(path).TaskDataDictionary["ShowZone"].text);
        }

        [Fact]
        public void AStepThatValidatesAsItStartsIsPlayedToItsEnd()
        {
            using var player = new TestPlayer("LoginMenu", withRunFiles: false);
            ScenarioPlayer scenario = null;
            AudioSource instructions = null;
            GameObject zone = null;
            Load("ScenarioSystem", () =>
            {
                Object("MeshHighlighter").AddComponent<MeshHighlighter>()
                    .Set("_materialDictionary", new Dictionary<string, List<Material>> { ["HighlightGreen"] = new List<Material> { new Material { name = "HighlightGreen" } } });
                zone = Box("Zone", null, Vector3.zero);
                instructions = Object("Consigne").AddComponent<AudioSource>();
                // 4410 samples at 44100 Hz on one channel make a clip of 0.1 s.
                instructions.clip = AudioClip.Create("Consigne", 4410, 1, 44100, false);
                var events = instructions.gameObject.AddComponent<AudioSourceEvents>();
                scenario = Object("ScenarioPlayer").AddComponent<ScenarioPlayer>();
                scenario.ScenarioStepList.Add(new ActivateObjectsStep { ID = "ShowZone", _objectToActivateList = new List<GameObject> { zone }, StepValidator = new WaitForTimeStepValidator() });
                scenario.ScenarioStepList.Add(new HighlightObjectsStep { ID = "Review", _objectToHighlightList = new List<GameObject> { zone }, _highlightMaterialID = "HighlightGreen", StepValidator = new AudioSourcePlayEndStepValidator { AudioSource = events } });
            });
            instructions.Play();
            Frames(10);

            // A wait left at zero validates at once; a clip already heard validates the highlight step as it starts, which then ends its highlight.
            bool finished = false;
            scenario.OnScenarioFinish.AddListener(() => finished = true);
            scenario.StartScenario();
            // At most 100 frames with 10 ms of real sleep each, about one second, so a scenario
            // that never finishes fails the assertion instead of hanging the test.
            for (int frame = 0; frame < 100 && !finished; frame++)
            {
                Frames(1);
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(finished);
            Assert.False(MeshHighlighter.Instance.IsObjectSelected(zone.transform));
        }

        [Fact]
        public void InteractionPartComputesEachInteractionFromTheHand()
        {
            using var player = new TestPlayer("LoginMenu", withRunFiles: false);
            InteractionExample.Run();

            // Only the first 16 lines are compared here, and the hierarchy dump after them is
            // checked separately; the 450° expected for turning around a point is more than one
            // full turn.
            Assert.Equal(new[]
            {
                "Saisir et poser : cible 0, surlignage HighlightGreen, position (0.00, 1.00, 2.00)",
                "Saisir et viser : cible 0, rayon jusqu'à (10.00, 1.00, 4.50)",
                "Déplacer : 0.50, position (20.00, 1.00, 0.25)",
                "Déplacer pour tourner : 0.50, rotation (45.00, 0.00, 0.00)",
                "Déplacer vers une pose : 1.00, position (40.00, 2.00, 0.00), rotation (0.00, 90.00, 0.00)",
                "Déplacer pour changer d'état : 0.80",
                "Déplacer pour changer l'animation : 0.30",
                "Tourner autour d'un point : 450.00°",
                "Tourner en torsion : 180.00°, rotation (0.00, 0.00, 180.00)",
                "Tourner un bouton : cran 1, rotation (0.00, 0.00, 270.00)",
                "Pomper : 6 passages",
                "Toucher : survolé par Main, quitté par Main",
                "Bouton VR : appui 1 : 1.00, position locale (0.00, -0.02, 0.00)",
                "Bouton VR : appui 2 : 0.00, position locale (0.00, 0.00, 0.00)",
                "Manette : (0.00, 0.50)",
                "À deux mains : 2 mains, puis 1"
            }, player.Logs.Take(16));
            // SkipWhile finds the "Équipement 4" line, and the next five lines must follow it in
            // this order, with two spaces of indent per level of the hierarchy.
            Assert.Equal(new[]
            {
                "Équipement 4",
                "  Interactable : InteractionColliderManager, Rigidbody cinématique, PumpInteraction",
                "    Objet : MeshFilter, MeshRenderer, InteractionCreator, MeshCollider convexe",
                "  Interactable_Limitation",
                "    Min",
                "    Max"
            }, player.Logs.SkipWhile(l => l != "Équipement 4").Take(6));
            // This child only has to appear somewhere in the log, not at a set place.
            Assert.Contains("  Interactable_TargetPlacements", player.Logs);
        }

        [Fact]
        public void AReleasedInteractionIsNoLongerHeldNorFollowsTheHand()
        {
            using var player = new TestPlayer("LoginMenu", withRunFiles: false);
            var (lever, hand) = Interaction<MoveToRotateInteraction>(lever =>
            {
                lever.EndPosition = Vector3.forward;
                lever.EndRotation = Quaternion.Euler(90, 0, 0);
            });
            var wrapper = (XrInteractableWrapper)lever.InteractableFrameworkWrapper;
            // A Grab followed at once by a Release must leave IsInHand false.
            wrapper.Grab(hand, false);
            wrapper.Release(hand);
            Assert.False(lever.IsInHand);

            // Disabled while held, then released and enabled again, the lever stays where the hand left it.
            wrapper.Grab(hand, false);
            // With the hand halfway to EndPosition, the lever should sit at half of its 90° end
            // rotation, 0.5 × 90 = 45°, and after the release made while it was disabled it must
            // not follow the hand to Vector3.forward.
            hand.position = Vector3.forward * 0.5f;
            Frames(1);
            lever.enabled = false;
            wrapper.Release(hand);
            lever.enabled = true;
            hand.position = Vector3.forward;
            Frames(1);
            // The last argument is xUnit's precision, so 45 is matched to one decimal place.
            Assert.Equal(45f, lever.transform.eulerAngles.x, 1);
            Assert.False(lever.IsInHand);
        }

        [Fact]
        public void InvertingAnInteractionUnderARotatedParentSwapsTheWorldRotations()
        {
            using var player = new TestPlayer("LoginMenu", withRunFiles: false);
            var (lever, _) = Interaction<MoveToRotateInteraction>(lever => lever.transform.parent.rotation = Quaternion.Euler(0, 90, 0));
            lever.GenerateInteractionHelperObjects();
            // The end helper is turned 30° about X after generation so that start and end differ;
            // both world rotations are read before the inversion and compared after it within
            // 0.1°.
            lever._endTransform.localRotation = Quaternion.Euler(30, 0, 0);
            Quaternion start = lever._startTransform.rotation, end = lever._endTransform.rotation;

            lever.InvertInteraction();
            Assert.True(Quaternion.Angle(end, lever._startTransform.rotation) < 0.1f);
            Assert.True(Quaternion.Angle(start, lever._endTransform.rotation) < 0.1f);
        }

        [Fact]
        public void AnObjectTurnedTheWrongWayInItsTargetIsNotPlacedThere()
        {
            using var player = new TestPlayer("LoginMenu", withRunFiles: false);
            var (log, hand) = Interaction<GrabAndPlaceInteraction>(log =>
            {
                log.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
                log.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                var support = Object("Support", null, new Vector3(0, 0, 5)).AddComponent<BoxCollider>();
                support.isTrigger = true;
                // DotProductThreshold 0.5 is the cosine of 60°, so the object's up must stay
                // within about 60° of the support's up; the hand turned 180° about X points the
                // object's up down, a dot product of −1.
                log.Set("_targetColliderList", new List<Collider> { support }).Set("_checkDirection", true)
                    .Set("_directionChecks", new Dictionary<int, List<GrabAndPlaceInteraction.DirectionCheck>> { [0] = new List<GrabAndPlaceInteraction.DirectionCheck> { new GrabAndPlaceInteraction.DirectionCheck { ObjectAxe = Axe.Up, ColliderAxe = Axe.Up, DotProductThreshold = 0.5f } } });
            });

            ((XrInteractableWrapper)log.InteractableFrameworkWrapper).Grab(hand, true);
            // The hand sits on the support at (0, 0, 5), the first target in the list, hence index
            // 0.
            hand.position = new Vector3(0, 0, 5);
            Frames(2);
            Assert.Equal(0, log.TouchedColliderIndex);
            hand.rotation = Quaternion.Euler(180, 0, 0);
            Frames(2);
            Assert.Equal(-1, log.TouchedColliderIndex);
        }

        [Fact]
        public void ASlowTwistTurnsTheObjectByTheAngleItReports()
        {
            using var player = new TestPlayer("LoginMenu", withRunFiles: false);
            var (tap, hand) = Interaction<TwistRotateInteraction>(tap => tap.LocalRotationAxis = Vector3.forward);
            float reported = 0;
            tap.OnClickEnd = new UnityObjectEvent();
            tap.OnClickEnd.AddListener(v => reported = System.Convert.ToSingle(v));
            var wrapper = (XrInteractableWrapper)tap.InteractableFrameworkWrapper;
            wrapper.Grab(hand, false);
            // Twenty frames of 0.5° each turn the hand 10° about Z in small steps; the test only
            // requires more than 5° to be reported and the object's z angle to match it.
            for (int i = 1; i <= 20; i++)
            {
                hand.rotation = Quaternion.Euler(0, 0, 0.5f * i);
                Frames(1);
            }
            wrapper.Release(hand);
            Assert.True(reported > 5);
            Assert.Equal(reported, tap.transform.localEulerAngles.z, 1);

            // A turn of no duration is done at its first frame.
            var rotator = EvlatiaTween.InstantiateTween(tap.transform, 90, Vector3.forward, 0);
            bool completed = false;
            rotator.OnComplete = () => completed = true;
            rotator.Play();
            Frames(1);
            Assert.True(completed);
            // The tween adds its 90° to the angle the twist left, so z becomes reported + 90.
            Assert.Equal(reported + 90, tap.transform.localEulerAngles.z, 1);
        }

        [Fact]
        public void AJoystickUnderARotatedParentTiltsTowardTheHandFromItsRestPose()
        {
            using var player = new TestPlayer("LoginMenu", withRunFiles: false);
            var (stick, hand) = Interaction<JoystickInteraction>(stick =>
            {
                // The parent's 90° about Y and the stick's own 90° about Y give a rest world
                // rotation of 180° about Y, the right-hand factor of the expected rotation.
                stick.transform.parent.rotation = Quaternion.Euler(0, 90, 0);
                stick.transform.localRotation = Quaternion.Euler(0, 90, 0);
                stick.Set("_maxRotationAngle", 30f).Set("_joystickUpAxis", Axe.Up).Set("_joystickRightAxis", Axe.Right).Set("_joystickForwardAxis", Axe.Forward);
            });

            // The hand one unit up and tan 15° ≈ 0.268 toward −Z is 15° off vertical, inside the
            // 30° limit, so the stick should tilt 15° about Vector3.left on top of its rest pose.
            hand.position = new Vector3(0, 1, -Mathf.Tan(15 * Mathf.Deg2Rad));
            ((XrInteractableWrapper)stick.InteractableFrameworkWrapper).Grab(hand, false);
            Frames(1);
            Assert.True(Quaternion.Angle(Quaternion.AngleAxis(15, Vector3.left) * Quaternion.Euler(0, 180, 0), stick.transform.rotation) < 0.1f);
        }

        [Fact]
        public void CorePartMovesTheCamerasAndActsOnObjects()
        {
            using var player = new TestPlayer("LoginMenu");
            CoreExample.Run();

            Assert.Equal(new[]
            {
                "Vue de dessus : position (-10.00, 50.00, 0.00), taille 4.00",
                "Caméra libre : position (0.00, 0.00, 10.00), caméra à (0.00, 2.00, 0.00), regard (0.00, 10.00, 0.00)",
                "Version : V : 1.0.0.1",
                "Projection vers le sol : repère à (30.00, 0.10, 30.00)",
                "Projection vers le ciel : repère caché",
                "Ombres : Tronc Off, Feuillage On",
                "Caisse cinématique : au départ non, une seconde plus tard oui",
                "Caisse surlignée : oui (HighlightGreen), puis non"
            }, player.Logs);

            // Once the free camera is destroyed, its default height key no longer reaches its controller.
            var character = UnityEngine.Object.FindObjectOfType<FreeCharacterControllerCamera>().Set("_useGravity", true).Set("_defaultHeight", 5f);
            var controller = character.GetComponent<CharacterController>();
            UnityEngine.Object.Destroy(character.gameObject);
            Frames(1);
            // Holding h for one frame after the destruction must leave the CharacterController at
            // a height of 2 rather than the 5 set above.
            InputState.Set("h", true);
            Frames(1);
            InputState.Set("h", false);
            Assert.Equal(2f, controller.height);

            // The world centre of a 2D collider turns its offset with the object.
            var sign = Object("Panneau", null, Vector3.right);
            sign.transform.rotation = Quaternion.Euler(0, 0, 90);
            // A 90° turn about Z turns the offset (1, 0) into (0, 1), and adding the position (1,
            // 0) gives the expected (1, 1).
            var collider = sign.AddComponent<Collider2D>();
            collider.offset = Vector2.right;
            Assert.Equal("(1.00, 1.00)", Text(collider.GetColliderWorldCenterPosition()));
        }

        [Fact]
        public void TheTaskListHidesTheStepsOfItsOwnPrefix()
        {
            using var player = new TestPlayer("LoginMenu", withRunFiles: false);
            // With "_" passed as the prefix, the Listen step is still left out of the listed tasks
            // and all three steps are still validated.
            ScenarioExample.Run("_");

            Assert.Contains("Liste des tâches : Observer la zone marquée, Se rendre dans la zone", player.Logs);
            Assert.Contains("Tâche en cours : Écouter la consigne | suivante : Se rendre dans la zone | zone visible : oui, surlignée : non", player.Logs);
            Assert.Contains("Étape 3 validée : 100%", player.Logs);
        }

        [Fact]
        public void RotatingAroundAPointTakesTheHandsAngleUpToTheLimit()
        {
            using var player = new TestPlayer("LoginMenu", withRunFiles: false);
            // The crank turns about Z around its parent at the origin, with Y as up and X as
            // right, and is limited to 90°.
            var (crank, hand) = Interaction<RotateAroundPointInteraction>(crank => crank.Set("_centerPoint", crank.transform.parent)
                .Set("_rotationAxe", Axe.Z).Set("_centerPointUpAxe", Axe.Y).Set("_centerPointRightAxe", Axe.X).MaxAngle = 90);

            // Each angle a becomes a hand position on the unit circle in the XY plane, (cos a, sin
            // a, 0).
            var values = Drive(crank, hand, new[] { 30f, 60f, 120f, 45f, 120f, 240f, 350f, 10f }.Select(a => new Vector3(Mathf.Cos(a * Mathf.Deg2Rad), Mathf.Sin(a * Mathf.Deg2Rad), 0)));
            // Beyond 90 the value holds at the limit: 120 gives 90, and it comes back to 45 when
            // the hand does; 10° after 350° also gives 90, not 10, so the hand is taken as having
            // gone on past a full turn (370°) rather than back.
            Assert.Equal(new[] { 30, 60, 90, 45, 90, 90, 90, 90 }, values.Select(Mathf.RoundToInt));
        }

        [Fact]
        public void APumpCountsOnlyTheStrokesThatReachTheirEnd()
        {
            using var player = new TestPlayer("LoginMenu", withRunFiles: false);
            // EndPosition is one unit up, so a hand height y gives a lerp value y; the bottom end
            // counts at 0.1 or below and the top end at 0.9 or above.
            var (pump, hand) = Interaction<PumpInteraction>(pump => pump.Set("_minPositionLerpValue", 0.1f).Set("_maxPositionLerpValue", 0.9f).EndPosition = Vector3.up);

            var counts = Drive(pump, hand, new[] { 0.5f, 0f, 1f, 0.5f, 0.05f, 0.85f, 0f }.Select(y => Vector3.up * y));
            // Trace: 0.5 gives nothing; 0 reaches the bottom, the first end reached, with no
            // count; 1 reaches the top, 1; 0.05 reaches the bottom again, 2; 0.85 stays under 0.9,
            // so the 0 that follows closes no stroke and the count stays at 2.
            Assert.Equal(new float[] { 0, 0, 1, 1, 2, 2, 2 }, counts);
        }

        [Fact]
        public void APlacedObjectTouchingAChildOfATargetTakesThatTargetsIndex()
        {
            using var player = new TestPlayer("LoginMenu", withRunFiles: false);
            var targets = new List<Collider>();
            var (log, hand) = Interaction<GrabAndPlaceInteraction>(log =>
            {
                log.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
                log.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                targets.Add(Object("Support A", null, new Vector3(0, 0, 5)).AddComponent<BoxCollider>());
                targets.Add(Object("Support B", null, new Vector3(0, 0, 10)).AddComponent<BoxCollider>());
                // Partie sits 2 units right of Support B, at (2, 0, 10) in world space, so a hand
                // placed there touches only that child.
                var part = Object("Partie", targets[1].gameObject, Vector3.right * 2).AddComponent<BoxCollider>();
                // The lambda makes each target and the child part triggers.
                targets.ForEach(t => t.isTrigger = part.isTrigger = true);
                log.Set("_targetColliderList", targets);
            });

            var wrapper = (XrInteractableWrapper)log.InteractableFrameworkWrapper;
            wrapper.Grab(hand, true);
            hand.position = new Vector3(2, 0, 10);
            Frames(2);
            // The child belongs to the second target in the list, so the reported index is 1.
            Assert.Equal(1, log.TouchedColliderIndex);

            // Leaving that part, the object touches no target any more.
            hand.position = new Vector3(2, 0, 20);
            Frames(2);
            Assert.Equal(-1, log.TouchedColliderIndex);
        }

        /// <summary>One VR interaction under a parent, with its events and XR wrapper, and a hand at the origin.</summary>
        private static (T, Transform) Interaction<T>(System.Action<T> setUp) where T : BaseVRInteraction
        {
            T interaction = null;
            Load("Interaction", () =>
            {
                // The interaction object is a box named Objet under an object named Parent at the
                // origin, and the tests turn that parent to rotate its frame.
                interaction = Box("Objet", Object("Parent"), Vector3.zero).AddComponent<T>();
                // The XR wrapper is what the tests grab and release through.
                interaction.InteractableFrameworkWrapper = new XrInteractableWrapper();
                // OnClickStay is set here so that Drive can listen on it.
                interaction.OnClickStay = new UnityObjectEvent();
                // setUp runs inside Load, before the frame below, so its settings are already in
                // place when that frame runs.
                setUp(interaction);
            });
            Frames(1);
            return (interaction, Object("Main").transform);
        }

        /// <summary>The values that the interaction gives, the hand taking each position of the path in turn.</summary>
        private static List<float> Drive(BaseVRInteraction interaction, Transform hand, IEnumerable<Vector3> path)
        {
            var values = new List<float>();
            // OnClickStay values arrive as objects and are converted to floats; the tests'
            // expected lists hold one value for each position of the path.
            interaction.OnClickStay.AddListener(v => values.Add(System.Convert.ToSingle(v)));
            ((XrInteractableWrapper)interaction.InteractableFrameworkWrapper).Grab(hand, false);
            foreach (var position in path)
            {
                hand.position = position;
                // One frame passes for each position, so the interaction responds to each position
                // before the hand moves on.
                Frames(1);
            }
            return values;
        }
    }
}
