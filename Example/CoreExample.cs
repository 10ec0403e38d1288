/*
 * Runs the core demo as one scripted sequence. It builds a scene with a ground, two cameras
 * sharing one keyboard move action, a version label, a downward projector, a tree, and a physics
 * box. It then simulates keys, mouse and frames, and prints each component's result. The top-down
 * camera is read before it is disabled, so the free camera alone receives the shared move keys.
 * The box's kinematic flag is recorded right after loading, so it can be compared at the end with
 * its value after all later frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaTec.Framework.Core.Cameras;
using BrivaTec.Framework.SoftwareVersion;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using static MisaRia.Example.ExampleScene;

namespace MisaRia.Example
{
    /// <summary>
    /// Core: the two cameras moved with keys and mouse, the version text, and the general components on objects.
    /// </summary>
    public static class CoreExample
    {
        public static void Run()
        {
            // The scene is built through Build before any object lookup below. Every
            // GameObject.Find name used in Run matches a name given there.
            Load("Core", Build);
            InputState.MousePosition = new Vector3(960, 540, 0);
            Frames(1);
            var box = GameObject.Find("Caisse");
            // Captured after the first frame, before the camera, projector and shadow steps
            // advance time. The report at the end compares this value with the later one.
            string kinematicAtStart = box.GetComponent<Rigidbody>().isKinematic ? "oui" : "non";
            var topDown = UnityEngine.Object.FindObjectOfType<TopDownCameraController>();
            Hold("d", 30);
            InputState.Scroll = new Vector2(0, 30);
            Frames(1);
            Console.WriteLine($"Vue de dessus : position {Text(topDown.transform.position)}, taille {Text(topDown.GetComponent<Camera>().orthographicSize)}");

            // Both camera controllers listen to the same move action. Disabling the top-down one
            // keeps the "w" presses below from also moving it.
            topDown.gameObject.SetActive(false);
            var character = UnityEngine.Object.FindObjectOfType<FreeCharacterControllerCamera>();
            // The free camera is given control so the held key and the mouse shift that follow act
            // on it.
            character.AllowControl = true;
            Hold("w", 30);
            // Shifts the mouse 100 pixels right of its earlier position, so the delta-bound look
            // action sees a horizontal move.
            InputState.MousePosition = new Vector3(1060, 540, 0);
            Frames(2);
            Console.WriteLine($"Caméra libre : position {Text(character.transform.position)}, caméra à {Text(character.transform.Find("Caméra").localPosition)}, regard {Text(character.transform.eulerAngles)}");

            Console.WriteLine("Version : " + GameObject.Find("Version").GetComponentInChildren<TMP_Text>().text);

            var projector = GameObject.Find("Projecteur");
            var mark = projector.transform.Find("Repère").gameObject;
            Console.WriteLine($"Projection vers le sol : repère à {Text(mark.transform.position)}");
            // Pitch -90 turns the projector's forward axis straight up. Build pitched it +90,
            // facing the ground.
            projector.transform.rotation = Quaternion.Euler(-90, 0, 0);
            Frames(1);
            Console.WriteLine($"Projection vers le ciel : repère {(mark.activeSelf ? "visible" : "caché")}");

            UnityEngine.Object.FindObjectOfType<SetShadowCastType>().Set();
            Console.WriteLine("Ombres : " + string.Join(", ", GameObject.Find("Arbre").GetComponentsInChildren<MeshRenderer>().Select(r => $"{r.name} {r.shadowCastingMode}")));

            Console.WriteLine($"Caisse cinématique : au départ {kinematicAtStart}, une seconde plus tard {(box.GetComponent<Rigidbody>().isKinematic ? "oui" : "non")}");

            // The "HighlightGreen" key must match the one registered in Build's material
            // dictionary.
            MeshHighlighter.Instance.SetObjectSelect(box.transform, true, "HighlightGreen");
            // The active highlights are read while the box is still selected, before the deselect
            // on the next line.
            string highlighted = $"{(MeshHighlighter.Instance.IsObjectSelected(box.transform) ? "oui" : "non")} ({Highlights()})";
            MeshHighlighter.Instance.SetObjectSelect(box.transform, false, "HighlightGreen");
            Console.WriteLine($"Caisse surlignée : {highlighted}, puis {(MeshHighlighter.Instance.IsObjectSelected(box.transform) ? "oui" : "non")}");
        }

        private static void Build()
        {
            // A 200 x 1 x 200 collider centred at y -0.5 puts the ground's top surface at y 0.
            Object("Sol", null, new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
            // Parts come in name/path pairs: w/s drive up/down and a/d drive left/right of the 2D
            // vector.
            var move = Action("2DVector", "up", "<Keyboard>/w", "down", "<Keyboard>/s", "left", "<Keyboard>/a", "right", "<Keyboard>/d");

            var topDown = Object("Vue de dessus", null, new Vector3(0, 50, 0));
            // Pitch 90 points the orthographic camera straight down from 50 units up.
            topDown.transform.rotation = Quaternion.Euler(90, 0, 0);
            var camera = topDown.AddComponent<Camera>();
            camera.orthographic = true;
            topDown.AddComponent<TopDownCameraController>().Set("_camera", camera).Set("_moveInputAction", move).Set("_zoomInputAction", Action("<Mouse>/scroll"));

            var character = Object("Personnage");
            // Raising the controller's centre by one unit places the capsule above the object's
            // origin rather than around it.
            character.AddComponent<CharacterController>().center = Vector3.up;
            character.AddComponent<FreeCharacterControllerCamera>().Set("_cameraTransform", Object("Caméra", character).transform)
                .Set("_moveInputAction", move).Set("_moveUpDownInputAction", Action("1DAxis", "negative", "<Keyboard>/q", "positive", "<Keyboard>/e"))
                .Set("_defaultHeightInputAction", Action("<Keyboard>/h")).Set("_moveFastInputAction", Action("<Keyboard>/shift")).Set("_lookInputAction", Action("<Mouse>/delta"));

            // Object("Version") is evaluated before the Set arguments. The GameObject.Find inside
            // therefore finds it and parents the text under it.
            Object("Version").AddComponent<SoftwareVersionText>().Set("_text", Object("Texte", GameObject.Find("Version")).AddComponent<TextMeshProUGUI>());

            var projector = Object("Projecteur", null, new Vector3(30, 10, 30));
            projector.transform.rotation = Quaternion.Euler(90, 0, 0);
            // Ten units above a ground whose top is at y 0, the 50-unit range reaches it. ~0 sets
            // every bit of the mask, so all layers count.
            projector.AddComponent<ObjectProjector>().Set("_targetTransform", Object("Repère", projector).transform)
                .Set("_layerMask", (LayerMask)~0).Set("_maxDistance", 50f).Set("_offset", new Vector3(0, 0.1f, 0));

            var tree = Object("Arbre", null, new Vector3(-30, 0, 0));
            Box("Tronc", tree, Vector3.up);
            // The foliage box is created inline, three units up the tree, and goes straight into
            // the ignore list. Only the trunk is left for the Off cast type.
            Object("Ombres").AddComponent<SetShadowCastType>().Set("_targetObject", tree).Set("_castType", ShadowCastingMode.Off)
                .Set("_transformsToIgnore", new List<Transform> { Box("Feuillage", tree, Vector3.up * 3).transform });

            var box = Box("Caisse", null, new Vector3(-40, 0.5f, 0));
            box.AddComponent<Rigidbody>();
            box.AddComponent<KinematicSetter>();
            Object("MeshHighlighter").AddComponent<MeshHighlighter>()
                .Set("_materialDictionary", new Dictionary<string, List<Material>> { ["HighlightGreen"] = new List<Material> { new Material { name = "HighlightGreen" } } });
        }

        /// <summary>An enabled input action with a binding, or a composite ("2DVector", "1DAxis") of parts and bindings.</summary>
        private static InputActionReference Action(string binding, params string[] parts)
        {
            // The same string serves as the binding path when no parts follow (e.g.
            // "<Mouse>/scroll"), and as the composite type when parts follow.
            var action = new InputAction(binding, parts.Length == 0 ? binding : null);
            if (parts.Length > 0)
            {
                var composite = action.AddCompositeBinding(binding);
                // Steps by two through the pairs: ("up", "<Keyboard>/w") becomes
                // composite.With("up", "<Keyboard>/w").
                for (int i = 0; i < parts.Length; i += 2)
                {
                    composite.With(parts[i], parts[i + 1]);
                }
            }
            // Enabled before wrapping, so the controllers can read it without enabling it
            // themselves.
            action.Enable();
            return InputActionReference.Create(action);
        }

        private static void Hold(string key, int frames)
        {
            // The key stays down for the given number of frames. One extra frame after release
            // lets the release be seen before the next step.
            InputState.Set(key, true);
            Frames(frames);
            InputState.Set(key, false);
            Frames(1);
        }
    }
}
