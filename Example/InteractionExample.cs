/*
 * Drives each VR interaction type with scripted hands and prints what its events reported. Build
 * places one object per interaction type along the x axis, ten units apart. Each object gets an
 * XrInteractableWrapper and listeners that store event values in shared static fields. Run passes
 * each one to Drive, which resets those fields, grabs through the wrapper, poses the hand frame by
 * frame, then releases and parks the hand far below. The touch, button and two-hand cases call the
 * wrapper or move the hand directly instead. CreateInteractables then lets five creators build
 * interactables on fresh objects and prints the resulting component trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaTec.Framework;
using BrivaTec.Framework.Interaction;
using BrivaTec.Framework.Interaction.OpenXR;
using BrivaTec.Framework.Interactions;
using BrivaTec.Framework.InteractionSystem.Automation;
using UnityEngine;
using static MisaRia.Example.ExampleScene;

namespace MisaRia.Example
{
    /// <summary>
    /// Interaction: each VR interaction of the framework, driven by a hand that the example moves and that
    /// the XR wrapper hands to the interaction; then the creators set up objects as interactables.
    /// </summary>
    public static class InteractionExample
    {
        /// <summary>
        /// Both hands are put on this layer. The pointer's mask excludes it so its ray ignores the
        /// holding hand.
        /// </summary>
        private const int HandLayer = 8;
        /// <summary>
        /// Parking spot 100 units below the origin, clear of every interactable, used between
        /// tests.
        /// </summary>
        private static readonly Vector3 Away = Vector3.down * 100;
        private static Transform _hand;
        private static Transform _otherHand;
        /// <summary>
        /// Last values delivered by the click and hover events. Drive clears all three, and Print
        /// reads them after each test.
        /// </summary>
        private static object _begin;
        private static object _stay;
        private static object _end;

        public static void Run()
        {
            Load("Interaction", Build);
            Frames(1);

            var log = Find<GrabAndPlaceInteraction>();
            string highlight = null;
            // Captures the active highlights during the grab, since they are gone once the log is
            // released.
            log.OnClickStay.AddListener(v => highlight = Highlights());
            // Carry parents the log to the hand. Over ten frames the hand goes from z 0 to 0.2 *
            // 10 = 2, where the trigger support sits.
            Drive(log, 10, i => _hand.position = new Vector3(0, 1, 0.2f * i), true);
            Print("Saisir et poser", $"cible {Convert.ToInt32(_end)}, surlignage {highlight}, position {Text(log.transform.position)}");

            var pointer = Find<GrabAndPointInteraction>();
            // The hand stays on the rangefinder. The target box is five units ahead along z.
            Drive(pointer, 3, i => _hand.position = new Vector3(10, 1, 0), true);
            Print("Saisir et viser", $"cible {Convert.ToInt32(_end)}, rayon jusqu'à {Text(pointer.GetComponent<LineRenderer>().GetPosition(1))}");

            // The hand ends 0.05 * 5 = 0.25 along z, half of the drawer's 0.5 travel.
            Drive(Find<MoveInteraction>(), 5, i => _hand.position = new Vector3(20, 1, 0.05f * i));
            Print("Déplacer", $"{Text(_end)}, position {Text(Find<MoveInteraction>().transform.position)}");

            // The hand ends 0.1 * 5 = 0.5, half-way to the lever's end at z 1.
            Drive(Find<MoveToRotateInteraction>(), 5, i => _hand.position = new Vector3(30, 1, 0.1f * i));
            Print("Déplacer pour tourner", $"{Text(_end)}, rotation {Text(Find<MoveToRotateInteraction>().transform.eulerAngles)}");

            // The hand rises from y 1 to 1 + 0.2 * 5 = 2, the cover's end height.
            Drive(Find<MoveToPoseInteraction>(), 5, i => _hand.position = new Vector3(40, 1 + 0.2f * i, 0));
            Print("Déplacer vers une pose", $"{Text(_end)}, position {Text(Find<MoveToPoseInteraction>().transform.position)}, rotation {Text(Find<MoveToPoseInteraction>().transform.eulerAngles)}");

            // The hand reaches 0.8 of the switch's one-unit travel.
            Drive(Find<MoveToChangeStateInteraction>(), 4, i => _hand.position = new Vector3(50, 1, 0.2f * i));
            Print("Déplacer pour changer d'état", Text(_end));

            // The hand covers 0.3 of the valve's one-unit travel.
            Drive(Find<MoveToChangeAnimatorValueInteraction>(), 3, i => _hand.position = new Vector3(60, 1, 0.1f * i));
            Print("Déplacer pour changer l'animation", Text(_end));

            // Circles at radius 0.3 in the XY plane around the crank centre (70, 1, 0), 10° per
            // frame. Over 45 frames that is 450°, more than one turn.
            Drive(Find<RotateAroundPointInteraction>(), 45, i => _hand.position = new Vector3(70, 1, 0) + 0.3f * new Vector3(Mathf.Cos(i * 10 * Mathf.Deg2Rad), Mathf.Sin(i * 10 * Mathf.Deg2Rad), 0));
            Print("Tourner autour d'un point", $"{Text(_end)}°");

            // Twists the hand 10° per frame to 100° about z, the tap's axis. The extra frames let
            // the auto-rotation set in Build act after release before the angle is read.
            Drive(Find<TwistRotateInteraction>(), 10, i => _hand.rotation = Quaternion.Euler(0, 0, 10 * i));
            Frames(20);
            Print("Tourner en torsion", $"{Text(_end)}°, rotation {Text(Find<TwistRotateInteraction>().transform.eulerAngles)}");

            // -80° lies nearer the -90 notch than the 0 notch of the two rotations given in Build.
            Drive(Find<ButtonRotateInteraction>(), 2, i => _hand.rotation = Quaternion.Euler(0, 0, -80));
            Print("Tourner un bouton", $"cran {Convert.ToInt32(_end)}, rotation {Text(Find<ButtonRotateInteraction>().transform.localEulerAngles)}");

            // Height is 2 - |1 - (0.2i mod 2)|: i = 0 gives 1, i = 5 gives 2, i = 10 gives 1.
            // Thirty frames make three full strokes between the pump's start (y 1) and end (y 2).
            Drive(Find<PumpInteraction>(), 30, i => _hand.position = new Vector3(100, 2 - Mathf.Abs(1 - i * 0.2f % 2), 0));
            Print("Pomper", $"{Convert.ToInt32(_end)} passages");

            var touch = Find<TouchInteraction>();
            // Drive is not used here: hover begin and end go straight through the wrapper, with no
            // frames between them.
            touch.OnHoverBegin.AddListener(v => _begin = v);
            ((XrInteractableWrapper)touch.InteractableFrameworkWrapper).HoverBegin(_hand);
            ((XrInteractableWrapper)touch.InteractableFrameworkWrapper).HoverEnd(_hand);
            Print("Toucher", $"survolé par {Text(_begin)}, quitté par {Text(_end)}");

            var button = Find<VrButtonInteraction>();
            // No grab is involved: the button reacts to the hand collider. Two presses show the
            // toggle's two states.
            foreach (int press in new[] { 1, 2 })
            {
                for (int i = 0; i <= 5; i++)
                {
                    // The hand descends from y 1.5 to 1.0 in 0.1 steps onto the panel at (120, 1,
                    // 0).
                    _hand.position = new Vector3(120, 1.5f - 0.1f * i, 0);
                    Frames(1);
                }
                Frames(30);
                Print("Bouton VR", $"appui {press} : {Text(_end)}, position locale {Text(button.transform.localPosition)}");
                _hand.position = Away;
                Frames(10);
            }

            // The hand sits one unit above the stick and tan 15° along z, so it leans 15° off
            // vertical, half the 30° limit.
            Drive(Find<JoystickInteraction>(), 3, i => _hand.position = new Vector3(130, 2, Mathf.Tan(15 * Mathf.Deg2Rad)));
            Print("Manette", Text(_end));

            var saw = Find<TwoHandedInteraction>();
            var sawHands = (XrInteractableWrapper)saw.InteractableFrameworkWrapper;
            sawHands.Grab(_hand, false);
            sawHands.Grab(_otherHand, false);
            // Read after both grabs and before any release, so it holds the value from the second
            // grab.
            int bothHands = Convert.ToInt32(_begin);
            sawHands.Release(_hand);
            Print("À deux mains", $"{bothHands} mains, puis {Convert.ToInt32(_end)}");

            CreateInteractables();
        }

        private static void Build()
        {
            var highlighter = Object("MeshHighlighter").AddComponent<MeshHighlighter>();
            // Each material is keyed by its own name, e.g. "HighlightYellow".
            highlighter.Set("_materialDictionary", new[] { "HighlightYellow", "HighlightGreen" }.ToDictionary(k => k, k => new List<Material> { new Material { name = k } }));
            _hand = Hand("Main");
            _otherHand = Hand("Main gauche");

            var log = Interaction<GrabAndPlaceInteraction>("Bûche", new Vector3(0, 1, 0));
            log.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            log.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            var support = Object("Support", null, new Vector3(0, 1, 2)).AddComponent<BoxCollider>();
            support.isTrigger = true;
            log.Set("_targetColliderList", new List<Collider> { support });

            Interaction<GrabAndPointInteraction>("Télémètre", new Vector3(10, 1, 0))
                .Set("_targetColliderList", new List<Collider> { Box("Cible", null, new Vector3(10, 1, 5)).AddComponent<BoxCollider>() })
                .Set("_layerMask", (LayerMask)~(1 << HandLayer));

            var drawer = Interaction<MoveInteraction>("Tiroir", new Vector3(20, 1, 0));
            // StartPosition was taken from the object when it was created, so only the end needs
            // setting.
            drawer.EndPosition = new Vector3(20, 1, 0.5f);
            var lever = Interaction<MoveToRotateInteraction>("Levier", new Vector3(30, 1, 0));
            lever.EndPosition = new Vector3(30, 1, 1);
            lever.EndRotation = Quaternion.Euler(90, 0, 0);
            var cover = Interaction<MoveToPoseInteraction>("Couvercle", new Vector3(40, 1, 0));
            cover.EndPosition = new Vector3(40, 2, 0);
            cover.EndRotation = Quaternion.Euler(0, 90, 0);
            Interaction<MoveToChangeStateInteraction>("Interrupteur", new Vector3(50, 1, 0)).EndPosition = new Vector3(50, 1, 1);
            var valve = Interaction<MoveToChangeAnimatorValueInteraction>("Vanne", new Vector3(60, 1, 0));
            valve.EndPosition = new Vector3(60, 1, 1);
            valve.Set("animatorToPlay", valve.gameObject.AddComponent<Animator>()).Set("_animation", "Ouvrir");

            var crank = Object("Manivelle", null, new Vector3(70, 1, 0));
            Interaction<RotateAroundPointInteraction>("Bras", Vector3.zero, crank).Set("_centerPoint", crank.transform)
                .Set("_rotationAxe", Axe.Z).Set("_centerPointUpAxe", Axe.Y).Set("_centerPointRightAxe", Axe.X);
            var tap = Interaction<TwistRotateInteraction>("Robinet", new Vector3(80, 1, 0));
            tap.gameObject.AddComponent<BoxCollider>();
            tap.LocalRotationAxis = Vector3.forward;
            tap._autoRotate = true;
            tap._rotateAidThreshold = 30;
            tap._autoRotateStepAngle = 90;
            Interaction<ButtonRotateInteraction>("Sélecteur", Vector3.zero, Object("Boîtier", null, new Vector3(90, 1, 0)))
                .Set("_rotationWorldAxisList", "[{ \"Rotation\": { \"z\": 0 } }, { \"Rotation\": { \"z\": -90 } }]");
            var pump = Interaction<PumpInteraction>("Pompe", new Vector3(100, 1, 0)).Set("_minPositionLerpValue", 0.1f).Set("_maxPositionLerpValue", 0.9f);
            pump.EndPosition = new Vector3(100, 2, 0);
            Interaction<TouchInteraction>("Écran", new Vector3(110, 1, 0));
            var button = Interaction<VrButtonInteraction>("Bouton", Vector3.zero, Object("Panneau", null, new Vector3(120, 1, 0)));
            button.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            // The collider tag "Hand" matches the tag that Hand gives both hands.
            button.Set("_buttonType", "\"ToggleButton\"").Set("_colliderTag", "Hand").Set("_endPosition", new Vector3(0, -0.02f, 0)).Set("_fullPressPosition", new Vector3(0, -0.03f, 0));
            Interaction<JoystickInteraction>("Manette", new Vector3(130, 1, 0)).Set("_maxRotationAngle", 30f)
                .Set("_joystickUpAxis", Axe.Up).Set("_joystickRightAxis", Axe.Right).Set("_joystickForwardAxis", Axe.Forward);
            Interaction<TwoHandedInteraction>("Scie", new Vector3(140, 1, 0));
        }

        private static Transform Hand(string name)
        {
            var hand = Object(name, null, Away);
            hand.tag = "Hand";
            hand.layer = HandLayer;
            hand.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            // Unity needs a rigidbody on one side for trigger contacts. Gravity is off so the hand
            // stays wherever the script puts it.
            hand.AddComponent<Rigidbody>().useGravity = false;
            return hand.transform;
        }

        /// <summary>An object with that interaction, its events, and the XR wrapper that the scene gives it.</summary>
        private static T Interaction<T>(string name, Vector3 position, GameObject parent = null) where T : BaseVRInteraction
        {
            // The 0.2-unit box gives the hand something to touch.
            var interaction = Box(name, parent, position, 0.2f).AddComponent<T>();
            interaction.InteractableFrameworkWrapper = new XrInteractableWrapper();
            if (interaction is BaseInteractionWithStartEndTransforms limits)
            {
                limits.StartPosition = interaction.transform.position;
            }
            // Each event property of the type is given a fresh event, so the AddListener calls
            // below never run on an unset one.
            foreach (var property in typeof(BaseInteractiveItem).GetProperties().Where(p => p.PropertyType == typeof(UnityObjectEvent)))
            {
                property.SetValue(interaction, new UnityObjectEvent());
            }
            interaction.OnClickBegin.AddListener(v => _begin = v);
            interaction.OnClickStay.AddListener(v => _stay = v);
            interaction.OnClickEnd.AddListener(v => _end = v);
            // A hover end also ends up in _end, so touch results are read from the same field.
            interaction.OnHoverEnd.AddListener(v => _end = v);
            return interaction;
        }

        /// <summary>The hand takes the interaction, takes the pose that move gives it at each frame, then lets go.</summary>
        private static void Drive(BaseVRInteraction interaction, int frames, Action<int> move, bool carry = false)
        {
            var wrapper = (XrInteractableWrapper)interaction.InteractableFrameworkWrapper;
            _begin = _stay = _end = null;
            // Rotation is reset because earlier tests, such as the twist and the knob, leave the
            // hand turned.
            _hand.rotation = Quaternion.identity;
            // The hand takes its first pose before grabbing, so the grab starts from it and frame
            // 1 already moves.
            move(0);
            wrapper.Grab(_hand, carry);
            for (int i = 1; i <= frames; i++)
            {
                move(i);
                Frames(1);
            }
            wrapper.Release(_hand);
            // Parking the hand before the extra frame keeps it from touching the next object.
            _hand.position = Away;
            Frames(1);
        }

        /// <summary>The creators of the framework set up objects of an equipment as interactables.</summary>
        private static void CreateInteractables()
        {
            // One shared properties asset makes every created rigidbody kinematic and every mesh
            // collider convex.
            var properties = ScriptableObject.CreateInstance<UniversalProperties>();
            properties.IsKinematic = true;
            properties.IsConvex = true;
            var creators = new IInteractableCreator[] { new GrabAndPlaceInteractableCreator(), new MoveInteractionInteractableCreator(), new MoveToRotateInteractableCreator(), new PumpInteractableCreator(), new TwistRotateInteractableCreator() };
            for (int i = 0; i < creators.Length; i++)
            {
                creators[i].VRInteractableFrameworkInitializer = new UniversalFrameworkInitializer().Set("_universalProperties", properties);
                // The equipment objects are placed ten units apart on x, in a row at z -10.
                var equipment = Object("Équipement " + (i + 1), null, new Vector3(10 * i, 0, -10));
                Box("Objet", equipment, Vector3.up, 0.5f).AddComponent<InteractionCreator>().Set("_interactableCreator", creators[i]).CreateInteraction();
                Describe(equipment.transform, "");
            }
        }

        private static void Describe(Transform t, string indent)
        {
            // Transforms are skipped because every object has one. Rigidbodies and mesh colliders
            // also show the flags set above.
            var components = t.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c switch
            {
                Rigidbody r => r.isKinematic ? "Rigidbody cinématique" : "Rigidbody",
                MeshCollider m => m.convex ? "MeshCollider convexe" : "MeshCollider",
                _ => c.GetType().Name
            });
            Console.WriteLine(indent + t.name + (components.Any() ? " : " + string.Join(", ", components) : ""));
            foreach (Transform child in t)
            {
                // Each level of depth adds two spaces of indent.
                Describe(child, indent + "  ");
            }
        }

        private static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        private static void Print(string interaction, string result) => Console.WriteLine($"{interaction} : {result}");
    }
}
