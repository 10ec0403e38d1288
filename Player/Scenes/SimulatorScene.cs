/*
 * Builds the forest simulator scene entirely in code: Build creates the forest, the initializers,
 * the cameras, the interactions, the managers and the canvas UI, and SceneBuilder.Set fills each
 * component's private fields by name from (field, value) pairs. The helper builders return what
 * later steps need, such as the player camera and the mark interactions. Other steps reach
 * components made earlier through Find, which also sees inactive objects, so the call order in
 * Build matters. Build ends by hanging Init, load and map methods on the PlotInitializer's
 * OnLoadCompleted and OnForestUpdate events, then calls SceneBuilder.Wire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.Cameras;
using BrivaTec.Framework.Interaction;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.Simulator.Cameras;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.Filters;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Initializers;
using BrivaTec.MisaRia.Simulator.Interactions;
using BrivaTec.MisaRia.Simulator.Interactions.UI;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.UI;
using BrivaTec.MisaRia.Simulator.UI.Charts;
using BrivaTec.MisaRia.Simulator.UI.Maps;
using BrivaTec.MisaRia.Utilities;
using ChartAndGraph;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static BrivaTec.MisaRia.Simulator.UI.PrincipalMenu;
using MarkType = BrivaTec.MisaRia.Simulator.Eden.MarkType;

namespace MisaRia.Player
{
    /// <summary>
    /// Scene "Simulator", the forest: the forest (ForestScene) and the PlotInitializer that loads the session's plot
    /// into it; the player (a character controller and its child camera, tagged MainCamera, with the ray caster;
    /// WASD moves, E/Q up and down, the arrows look, shift is fast, H the default height, C the controller toggle)
    /// and the hidden top-down camera; the interaction manager with one child per interaction; the filter, plant,
    /// equipment and culling managers; and a canvas with the tool bar (ActionMenu), the principal menu and its
    /// panels, the maps, the timeline, the camera height, the pop-ups, the question panels and the pause menu (Escape
    /// opens it; resume, main menu and quit buttons, the save menu).
    /// OnLoadCompleted runs the Init methods, loads the save and the scenario and draws the maps; OnForestUpdate
    /// refreshes the interactions and the map.
    /// </summary>
    public static class SimulatorScene
    {
        /// <summary>
        /// Unity layer indices, turned into mask bits with 1 &lt;&lt; layer: 0 and 2 are Unity's
        /// built-in Default and Ignore Raycast layers. OverAllLayer 9 gives bit 512, the only bit
        /// in the top-down ray caster's mask, so the handles placed on layer 9 are all that camera
        /// picks.
        /// </summary>
        private const int DefaultLayer = 0;
        private const int IgnoreRaycastLayer = 2;
        private const int OverAllLayer = 9;
        private const int SaplingLayer = 10;
        private const int EnclosureLayer = 11;

        /// <summary>
        /// Steps run in dependency order: BuildCameras precedes BuildInteractions, which finds the
        /// TopDownCameraController. BuildInteractions precedes the spinner step and
        /// BuildToolControls, which find the ForestUpdateInteraction. BuildPrincipalMenu and the
        /// Timeline precede BuildToolControls, which finds the tool panels and the timeline by
        /// type.
        /// </summary>
        public static void Build()
        {
            // The returned parts carry the terrain, the entity managers and their BRG managers
            // that the initializers, filters and culling manager below receive.
            var forest = ForestScene.Build();
            var initializers = SceneBuilder.Object("Initializers");
            // The PlotInitializer gets the terrain and every entity manager; its two events are
            // created and filled at the end of Build, once all their listeners exist.
            var plot = SceneBuilder.Set(initializers.AddComponent<PlotInitializer>(), ("_silvaTerrain", forest.SilvaTerrain), ("_treeManager", forest.TreeManager),
                ("_deadTreeManager", forest.DeadTrees), ("_stumpManager", forest.Stumps), ("_shrubManager", forest.Shrubs), ("_subVegetationManager", forest.SubVegetation));
            // Its mark interaction fields are set only after BuildInteractions has created them.
            var save = initializers.AddComponent<SaveInitializer>();
            var scenario = SceneBuilder.Set(initializers.AddComponent<ScenarioInitializer>(), ("_shrubForestEntityManager", forest.Shrubs));
            initializers.AddComponent<ScenarioPlayer>();

            var canvas = SceneBuilder.Ui("Canvas");
            // The cursor image is shared: the player's ray caster uses it as its reticle and the
            // CameraManager gets its GameObject. The returned camera is the player's eye, whose
            // parent transform is the Player object that the maps track.
            var camera = BuildCameras(SceneBuilder.Ui("Cursor", canvas).AddComponent<Image>());
            var marks = BuildInteractions(forest);
            // Only the Cut, Log and Future marks go to the save; the None mark, used for Unmark,
            // is not given to it.
            SceneBuilder.Set(save, ("_cutMarkInteraction", marks[MarkType.Cut]), ("_logMarkInteraction", marks[MarkType.Log]), ("_futureMarkInteraction", marks[MarkType.Future]));
            var managers = SceneBuilder.Object("Managers");
            // The filter manager is kept because BuildPrincipalMenu wires the filter panel's
            // controls to it and its visibility event is filled below.
            var filters = SceneBuilder.Set(managers.AddComponent<FilterManager>(), ("_shrubBrgManager", forest.ShrubBrg), ("_subVegetationBrgManager", forest.SubVegetationBrg));
            var plants = SceneBuilder.Set(managers.AddComponent<TreePlantManager>(), ("_saplingPrefabs", Saplings()));
            // Picnic tables and watchtowers use a circular area, fences a rectangular one;
            // Equipments builds the matching prefab per key.
            var equipments = SceneBuilder.Set(managers.AddComponent<ForestEquipmentManager>(), ("_equipmentPrefabs", Equipments()),
                ("_equipmentAreaType", new Dictionary<InternalEquipmentType, AreaType>
                {
                    [InternalEquipmentType.PicnicTable] = AreaType.Circle, [InternalEquipmentType.Watchtower] = AreaType.Circle, [InternalEquipmentType.Fence] = AreaType.Rectangle
                }));
            // Culling covers the four BRG managers of dead trees, stumps, shrubs and
            // sub-vegetation.
            SceneBuilder.Set(managers.AddComponent<BrgCullingManager>(), ("_forestEntityBrgs", new List<ForestEntityBrg> { forest.DeadTreeBrg, forest.StumpBrg, forest.ShrubBrg, forest.SubVegetationBrg }));
            // Unity UI needs an EventSystem in the scene to deliver pointer and click events to
            // the canvas controls.
            SceneBuilder.Object("EventSystem").AddComponent<EventSystem>();

            BuildActionMenu(canvas);
            BuildPrincipalMenu(canvas, forest, filters);
            // camera.transform.parent is the Player object, because the eye camera is its child.
            var map = BuildMaps(canvas, camera.transform.parent);
            SceneBuilder.Ui("Timeline", canvas).AddComponent<Timeline>();
            // The ForestUpdateInteraction was created inside BuildInteractions; its spinner starts
            // hidden.
            SceneBuilder.Set(Find<ForestUpdateInteraction>(), ("_loadingSpinner", Hidden("LoadingSpinner", canvas)));
            // Must follow BuildPrincipalMenu, the Timeline and BuildCameras, since it finds their
            // components by type.
            BuildToolControls();
            SceneBuilder.Ui("CharacterHeightText", canvas).AddComponent<CharacterHeightText>();
            var progress = SceneBuilder.Ui("ScenarioProgressButton", canvas).AddComponent<Button>();
            // The scenario initializer gets the progress button and the text label made as its
            // child.
            SceneBuilder.Set(scenario, ("_scenarioProgressButton", progress), ("_scenarioProgressLabel", SceneBuilder.Ui("Label", progress.gameObject).AddComponent<TextMeshProUGUI>()));
            BuildPopUps(canvas);
            BuildQuestionPanels(canvas);
            var pause = SceneBuilder.Ui("PauseMenu", canvas);
            var pausePanel = Hidden("PauseMenuPanel", pause);
            var pauseMenu = SceneBuilder.Set(pause.AddComponent<PauseMenu>(), ("_pauseMenuPanel", pausePanel));
            // Escape opens the pause menu through this action; the interaction manager's Cancel
            // action is bound to the same key.
            SceneBuilder.Action("Pause", "<Keyboard>/escape").action.performed += _ => pauseMenu.Open();
            SceneBuilder.Ui("ResumeButton", pausePanel).AddComponent<Button>().onClick.AddListener(pauseMenu.Close);
            SceneBuilder.Ui("MainMenuButton", pausePanel).AddComponent<Button>().onClick.AddListener(pauseMenu.ReturnToMainMenu);
            SceneBuilder.Ui("QuitButton", pausePanel).AddComponent<Button>().onClick.AddListener(pauseMenu.Quit);
            // SaveList is a child of the SaveMenu, which sits inside the hidden pause panel.
            var saveList = SceneBuilder.Ui("SaveList", SceneBuilder.Ui("SaveMenu", pausePanel).AddComponent<SaveMenu>().gameObject).AddComponent<SaveListUI>();
            // allowSwitchOff lets every save toggle be off at once, so no save has to be selected.
            saveList.gameObject.AddComponent<ToggleGroup>().allowSwitchOff = true;
            // The Toggle is added to the prefab here, after it is made, so every save entry copied
            // from it has one.
            var saveToggle = SceneBuilder.Prefab<SaveDataToggle>("SaveDataToggle", true);
            saveToggle.gameObject.AddComponent<Toggle>();
            SceneBuilder.Set(saveList, ("_saveDataTogglePrefab", saveToggle), ("_showSaveType", true));

            // A fresh UnityEvent is built and assigned by field name; the map redraws its trees
            // whenever the filter manager raises it.
            var visibility = new UnityEvent();
            visibility.AddListener(map.UpdateTrees);
            SceneBuilder.Set(filters, ("_onTreeVisibilityChange", visibility));
            // Listeners run in the order added: the interactions refresh first, then the map is
            // regenerated from the updated forest.
            plot.OnForestUpdate = new UnityEvent();
            plot.OnForestUpdate.AddListener(Find<InteractionManager>().OnForestUpdate);
            plot.OnForestUpdate.AddListener(map.GenerateMap);
            // Load order: the four marks, forest update, zone mark, IBP chart, plot information,
            // plants and equipments initialise first, then the save and the scenario load, and the
            // two map generations run last.
            plot.OnLoadCompleted = new UnityEvent();
            foreach (var mark in marks.Values)
            {
                plot.OnLoadCompleted.AddListener(mark.Init);
            }
            plot.OnLoadCompleted.AddListener(Find<ForestUpdateInteraction>().Init);
            plot.OnLoadCompleted.AddListener(Find<ZoneMarkInteraction>().Init);
            plot.OnLoadCompleted.AddListener(Find<IbpChart>().Init);
            plot.OnLoadCompleted.AddListener(Find<PlotInformationMenu>().Init);
            plot.OnLoadCompleted.AddListener(plants.Init);
            plot.OnLoadCompleted.AddListener(equipments.Init);
            plot.OnLoadCompleted.AddListener(save.LoadSave);
            plot.OnLoadCompleted.AddListener(scenario.LoadScenario);
            plot.OnLoadCompleted.AddListener(map.GenerateMap);
            // MapGenerator sits on the same Map object, so this second GenerateMap call is a
            // different component's method.
            plot.OnLoadCompleted.AddListener(map.GetComponent<MapGenerator>().GenerateMap);
            // Wire runs last, after every object, field and listener of the scene exists.
            SceneBuilder.Wire();
        }

        /// <summary>The player (character controller, free camera, main camera with the ray caster), the top-down camera, the camera manager.</summary>
        private static Camera BuildCameras(Image cursor)
        {
            var player = SceneBuilder.Object("Player");
            // On Ignore Raycast, the player's controller collider is outside the Default and
            // terrain bits of its own ray caster's mask.
            player.layer = IgnoreRaycastLayer;
            player.transform.position = new Vector3(10f, 440f, 2f);
            var controller = player.AddComponent<CharacterController>();
            // Centring at half the height puts the capsule's bottom at the object's origin: with
            // Unity's default height 2, the centre is y 1 and the capsule spans y 0 to 2.
            controller.center = new Vector3(0f, controller.height * 0.5f, 0f);
            var eye = SceneBuilder.Object("Camera", player);
            // Both cameras carry the MainCamera tag; the top-down one stays inactive until
            // switched to.
            eye.tag = "MainCamera";
            var camera = eye.AddComponent<Camera>();
            // Gravity stays on while vertical movement is also allowed; the default height is 2
            // units and the look speed 60.
            SceneBuilder.Set(player.AddComponent<FreeCharacterControllerCamera>(), ("_cameraTransform", eye.transform),
                ("_moveInputAction", SceneBuilder.Composite("Move", "w", "s", "a", "d")), ("_moveUpDownInputAction", SceneBuilder.Composite("MoveUpDown", "q", "e")),
                ("_defaultHeightInputAction", SceneBuilder.Action("DefaultHeight", "<Keyboard>/h")), ("_moveFastInputAction", SceneBuilder.Action("MoveFast", "<Keyboard>/shift")),
                ("_lookInputAction", SceneBuilder.Composite("Look", "upArrow", "downArrow", "leftArrow", "rightArrow")),
                ("_controllerToggleInputAction", SceneBuilder.Action("ControllerToggle", "<Keyboard>/c")),
                ("_useGravity", true), ("_canMoveUpAndDown", true), ("_defaultHeight", 2f), ("_freeLookSensitivity", 60f));
            // The mask is bit 0 plus the terrain layer's bit, so rays from the player hit only
            // Default objects and the ground.
            var rayCaster = SceneBuilder.Set(eye.AddComponent<CameraRayCaster>(), ("_camera", camera), ("_rectile", cursor),
                ("_layerMask", (LayerMask)(1 << DefaultLayer | 1 << ForestScene.TerrainLayer)));
            rayCaster.RaycastOrigin = RaycastOrigin.MousePointer;

            var topDown = SceneBuilder.Object("TopDownCamera");
            topDown.tag = "MainCamera";
            // The 90 degree rotation about x points the camera straight down over the plot.
            topDown.transform.SetPositionAndRotation(new Vector3(50f, 600f, 50f), Quaternion.Euler(90f, 0f, 0f));
            var orthographic = topDown.AddComponent<Camera>();
            orthographic.orthographic = true;
            // orthographicSize is half the visible height, so 55 shows 110 units top to bottom;
            // the controller's zoom is given 10 to 60.
            orthographic.orthographicSize = 55f;
            var topDownController = SceneBuilder.Set(topDown.AddComponent<TopDownCameraController>(), ("_camera", orthographic), ("_minOrthoSize", 10f), ("_maxOrthoSize", 60f),
                ("_moveInputAction", SceneBuilder.Composite("TopDownMove", "w", "s", "a", "d")), ("_zoomInputAction", SceneBuilder.Action("Zoom", "<Mouse>/scroll")));
            // Inactive at start; the CameraManager holds its controller for switching views.
            topDown.SetActive(false);
            SceneBuilder.Set(SceneBuilder.Object("CameraManager").AddComponent<CameraManager>(), ("_cursor", cursor.gameObject), ("_topDownCamera", topDownController),
                ("_cursorLockInputAction", SceneBuilder.Action("CursorLock", "<Keyboard>/tab")));
            return camera;
        }

        /// <summary>The interaction manager and its interactions, one child each, in its dictionaries; returns the mark interactions by mark type.</summary>
        private static Dictionary<MarkType, MarkInteraction> BuildInteractions(ForestScene.Parts forest)
        {
            var root = SceneBuilder.Object("InteractionManager");
            // Add makes a child of the manager named after the interaction's enum value and
            // returns the component added to it.
            T Add<T>(Interaction interaction) where T : Component => SceneBuilder.Object(interaction.ToString(), root).AddComponent<T>();
            // Unmark is a MarkInteraction whose mark type is None.
            var marks = new Dictionary<MarkType, MarkInteraction>
            {
                [MarkType.Cut] = Add<MarkInteraction>(Interaction.MarkForCut), [MarkType.Log] = Add<MarkInteraction>(Interaction.MarkForLog),
                [MarkType.Future] = Add<MarkInteraction>(Interaction.MarkForFuture), [MarkType.None] = Add<MarkInteraction>(Interaction.Unmark)
            };
            // Each mark interaction gets its dictionary key as its mark type.
            foreach (var (type, mark) in marks)
            {
                SceneBuilder.Set(mark, ("_markType", type));
            }
            // One scroll action is shared by every circular area made below.
            var scaleZone = SceneBuilder.Action("ScaleZone", "<Mouse>/scroll");
            // Area adds a CircularArea to the owner's object, detecting forest entities on the
            // Default layer only, with scale speed 1.
            CircularArea Area(Component owner) => SceneBuilder.Set(owner.gameObject.AddComponent<CircularArea>(), ("_forestEntitiesLayerMask", (LayerMask)(1 << DefaultLayer)),
                ("_shrubBrgs", forest.ShrubBrg), ("_subVegtationBrgs", forest.SubVegetationBrg), ("_scaleZoneInputAction", scaleZone), ("_scaleInputSpeed", 1f));
            // MeasureCircle is added afterwards, because its CircularArea needs the interaction
            // object to exist first.
            var forestInteractions = new Dictionary<Interaction, IForestInteraction>
            {
                [Interaction.Select] = SceneBuilder.Set(Add<SingleSelectInteraction>(Interaction.Select), ("_shrubBrg", forest.ShrubBrg), ("_subVegetationBrg", forest.SubVegetationBrg)),
                [Interaction.MultipleSelect] = SceneBuilder.Set(Add<MultipleSelectInteraction>(Interaction.MultipleSelect), ("_forestEntityBrg", forest.ShrubBrg)),
                [Interaction.MarkForCut] = marks[MarkType.Cut], [Interaction.MarkForLog] = marks[MarkType.Log],
                [Interaction.MarkForFuture] = marks[MarkType.Future], [Interaction.Unmark] = marks[MarkType.None],
                [Interaction.MeasureLine] = SceneBuilder.Set(Add<LineMeasureInteraction>(Interaction.MeasureLine), ("_secondaryInteractionAction", SceneBuilder.Action("Secondary", "<Mouse>/rightButton"))),
            };
            var circle = Add<CircleMeasureInteraction>(Interaction.MeasureCircle);
            // The circle measure's area highlights trees with the MeasureTo colour.
            forestInteractions[Interaction.MeasureCircle] = SceneBuilder.Set(circle, ("_circularArea", SceneBuilder.Set(Area(circle), ("_highlightColorType", TreeHighlightColorType.MeasureTo))));
            ((Component)forestInteractions[Interaction.MeasureLine]).gameObject.SetActive(false);
            var zone = Add<ZoneMarkInteraction>(Interaction.MarkZone);
            var equipment = Add<CreateEquipmentInteraction>(Interaction.EquipmentCreation);
            var single = Add<SingleTreePlantInteraction>(Interaction.PlantSingle);
            // Single planting and equipment creation get inactive preview copies under their own
            // objects, built by Previews.
            var groundInteractions = new Dictionary<Interaction, IGroundInteraction>
            {
                [Interaction.MarkZone] = SceneBuilder.Set(zone, ("_markType", MarkType.Cut), ("_circularArea", Area(zone))),
                [Interaction.PlantSingle] = SceneBuilder.Set(single, ("_treePrefabs", Previews(Saplings(), single))),
                [Interaction.EquipmentCreation] = SceneBuilder.Set(equipment, ("_equipmentPrefabs", Previews(Equipments(), equipment)), ("_circularArea", Area(equipment))),
            };

            var line = Add<LineTreePlantInteraction>(Interaction.PlantLine);
            var scaler = SceneBuilder.Object("LineScaler", line.gameObject);
            var lineScaler = scaler.AddComponent<LineScaler>();
            // Both handles report themselves as the scaler's selected handle when clicked; their
            // colliders sit 80 units above them.
            var handle1 = Handle("Handle1", scaler, 80f, h => lineScaler.SelectedHandle = h);
            var handle2 = Handle("Handle2", scaler, 80f, h => lineScaler.SelectedHandle = h);
            // The two handles start 20 units apart along x, at the same height and z.
            handle1.position = new Vector3(40f, 440f, 50f);
            handle2.position = new Vector3(60f, 440f, 50f);
            SceneBuilder.Set(lineScaler, ("_handle1", handle1), ("_handle2", handle2));
            // The line scaler starts hidden.
            scaler.SetActive(false);
            var area = Add<AreaTreePlantInteraction>(Interaction.PlantArea);
            // Hierarchy: the CreateAreaInteraction object holds FenceScaler, whose Fence child
            // holds Trimmer and EnclosureTrigger.
            var fence = SceneBuilder.Object("FenceScaler", Add<CreateAreaInteraction>(Interaction.AreaCreation).gameObject);
            var fenceLine = SceneBuilder.Object("Fence", fence);
            SceneBuilder.Object("Trimmer", fenceLine);
            var fenceScaler = fence.AddComponent<FenceScaler>();
            var enclosure = SceneBuilder.Object("EnclosureTrigger", fenceLine);
            enclosure.layer = EnclosureLayer;
            // Unity raises trigger events only when one of the objects has a Rigidbody; kinematic
            // keeps physics from moving it.
            enclosure.AddComponent<BoxCollider>().isTrigger = true;
            enclosure.AddComponent<Rigidbody>().isKinematic = true;
            var enclosureEvents = enclosure.AddComponent<TriggerEvents>();
            // Enter and exit of the enclosure trigger go to the fence scaler.
            enclosureEvents.OnTriggerEnterAction.AddListener(fenceScaler.OnEnclosureTriggerEnter);
            enclosureEvents.OnTriggerExitAction.AddListener(fenceScaler.OnEnclosureTriggerExit);
            // Each corner handle ignores the transform it is given and calls its own corner's
            // scale method; the Fence and Height fields are set under those names, without an
            // underscore.
            SceneBuilder.Set(fenceScaler, ("Fence", fenceLine.transform), ("_handleTopRight", Handle("HandleTopRight", fence, 0f, _ => fenceScaler.ScaleFromTopRight())),
                ("_handleBottomRight", Handle("HandleBottomRight", fence, 0f, _ => fenceScaler.ScaleFromBottomRight())),
                ("_handleBottomLeft", Handle("HandleBottomLeft", fence, 0f, _ => fenceScaler.ScaleFromBottomLeft())),
                ("_handleTopLeft", Handle("HandleTopLeft", fence, 0f, _ => fenceScaler.ScaleFromTopLeft())), ("_enclosureTrigger", enclosure.transform),
                ("Height", 1f), ("_cubeRenderer", SceneBuilder.Renderer("Cube", fence)), ("_validColor", Color.green), ("_invalidColor", Color.red));
            // The whole fence scaler starts hidden.
            fence.SetActive(false);
            // The area planter takes the top-down camera, so BuildCameras must already have run;
            // it gets one child transform per AreaPlantShape value.
            var mapInteractions = new Dictionary<Interaction, IMapInteraction>
            {
                [Interaction.PlantLine] = SceneBuilder.Set(line, ("_saplingPrefab", SaplingPlaceholder())),
                [Interaction.PlantArea] = SceneBuilder.Set(area, ("_saplingPrefab", SaplingPlaceholder()), ("_camera", Find<TopDownCameraController>().GetComponent<Camera>()), ("_shapeTransforms",
                    Enum.GetValues(typeof(AreaPlantShape)).Cast<AreaPlantShape>().ToDictionary(s => s, s => SceneBuilder.Object(s.ToString(), area.gameObject).transform))),
                [Interaction.AreaCreation] = fence.GetComponentInParent<CreateAreaInteraction>(true),
            };
            // ForestUpdate is in no dictionary; the rest of Build reaches it through Find.
            SceneBuilder.Object("ForestUpdate", root).AddComponent<ForestUpdateInteraction>();
            // The manager is added after all its children exist; Escape cancels the current
            // interaction.
            SceneBuilder.Set(root.AddComponent<InteractionManager>(), ("_forestInteractionDictionary", forestInteractions), ("_groundInteractionDictionary", groundInteractions),
                ("_mapInteractionDictionary", mapInteractions), ("_cancelInteractionAction", SceneBuilder.Action("Cancel", "<Keyboard>/escape")));
            // The returned dictionary includes the None mark used for Unmark.
            return marks;
        }

        /// <summary>
        /// The controls of the tools' panels and of the timeline, their events going to the panels' public methods and
        /// properties as the scene file's persistent listeners do; the top-down camera's ray caster, which picks the handles.
        /// </summary>
        private static void BuildToolControls()
        {
            // ZoneMarkUI lives in the hidden Action panel; Find includes inactive objects, so it
            // is still found.
            var zone = Find<ZoneMarkUI>();
            // Five zone toggles, each setting one property of the zone panel.
            foreach (var (name, set) in new (string, UnityAction<bool>)[] { ("MarkTrees", v => zone.MarkTrees = v), ("MarkShrubs", v => zone.MarkShrubs = v),
                ("MarkSubVegetation", v => zone.MarkSubVegetation = v), ("MarkStumps", v => zone.MarkStumps = v), ("MarkDeadTrees", v => zone.MarkDeadTrees = v) })
            {
                // The toggle starts on without notifying, so the property keeps its own value
                // until the user changes the toggle.
                Toggle(name, zone.gameObject, true).onValueChanged.AddListener(set);
            }
            Button(zone.gameObject, "ValidateButton", zone.OnValidateClick);

            var single = Find<SingleTreePlantUI>();
            // Protection starts off; each change sets the panel's IsProtected.
            Toggle("Protection", single.gameObject).onValueChanged.AddListener(v => single.IsProtected = v);
            Button(single.gameObject, "ValidateButton", single.OnValidateClick);
            var line = Find<LinePlantUI>();
            var distance = SceneBuilder.Ui("DistanceBetweenTreesInputField", line.gameObject).AddComponent<TMP_InputField>();
            distance.onEndEdit.AddListener(line.SetDistanceBetweenTrees);
            // The field is also stored on the panel, so the panel can read or set its text.
            SceneBuilder.Set(line, ("_distanceBetweenTreesInputField", distance));
            Toggle("Protection", line.gameObject).onValueChanged.AddListener(v => line.IsProtected = v);
            Button(line.gameObject, "ValidateButton", line.OnValidateClick);
            var area = Find<AreaPlantUI>();
            // SetShape receives the selected index, 0 to 2 in this option order: Rectangle,
            // Cercle, Croix.
            Dropdown(area.gameObject, "ShapeDropdown", area.SetShape, "Rectangle", "Cercle", "Croix");
            // Each field passes its text to its setter when editing ends, not on every keystroke.
            foreach (var (name, set) in new (string, UnityAction<string>)[] { ("TreeCountInputField", area.SetTreeCount), ("RectWidthInputField", area.SetRectWidth),
                ("RectHeightInputField", area.SetRectHeight), ("RadiusInputField", area.SetRadius), ("CrossLengthInputField", area.SetCrossLength) })
            {
                SceneBuilder.Ui(name, area.gameObject).AddComponent<TMP_InputField>().onEndEdit.AddListener(set);
            }
            Toggle("Protection", area.gameObject).onValueChanged.AddListener(v => area.IsProtected = v);
            Button(area.gameObject, "ValidateButton", area.OnValidateClick);

            var areaCreation = Find<AreaCreationUI>();
            // The validate button is also stored on the panel as _validateButton.
            SceneBuilder.Set(areaCreation, ("_validateButton", Button(areaCreation.gameObject, "ValidateButton", areaCreation.OnValidateClick)));
            Button(areaCreation.gameObject, "DeleteButton", areaCreation.OnDeleteClick);
            var equipment = Find<EquipmentCreationUI>();
            // SetCurrentEquipment gets the index 0 to 2 in this order: picnic table, watchtower,
            // fence.
            Dropdown(equipment.gameObject, "EquipmentDropdown", equipment.SetCurrentEquipment, "Table de pique-nique", "Mirador", "Clôture");
            SceneBuilder.Ui("RotationInputField", equipment.gameObject).AddComponent<TMP_InputField>().onEndEdit.AddListener(equipment.SetRotation);
            Button(equipment.gameObject, "ValidateButton", equipment.OnValidateClick);

            var timeline = Find<Timeline>();
            var years = SceneBuilder.Ui("UpdateField", timeline.gameObject).AddComponent<TMP_InputField>();
            // onValueChanged updates NumberOfYears on every edit, unlike the end-of-edit fields of
            // the tool panels.
            years.onValueChanged.AddListener(v => timeline.NumberOfYears = v);
            SceneBuilder.Set(timeline, ("_updateField", years), ("_updateButton", Button(timeline.gameObject, "UpdateButton", timeline.Advance)));
            // The cut button calls the ForestUpdateInteraction made in BuildInteractions.
            Button(timeline.gameObject, "CutTreesButton", Find<ForestUpdateInteraction>().CutTrees);

            var topDown = Find<TopDownCameraController>();
            // With only OverAllLayer (bit 512) in its mask, this ray caster hits the handles and
            // nothing else.
            var rayCaster = SceneBuilder.Set(topDown.gameObject.AddComponent<CameraRayCaster>(), ("_camera", topDown.GetComponent<Camera>()), ("_layerMask", (LayerMask)(1 << OverAllLayer)));
            rayCaster.RaycastOrigin = RaycastOrigin.MousePointer;
            // GetComponentInChildren from the Player finds the ray caster on its eye camera.
            SceneBuilder.Set(Find<CameraManager>(), ("_fpsCameraRayCaster", Find<FreeCharacterControllerCamera>().GetComponentInChildren<CameraRayCaster>()));
        }

        /// <summary>
        /// Returns the button so callers can store it as well.
        /// </summary>
        private static Button Button(GameObject parent, string name, UnityAction onClick)
        {
            var button = SceneBuilder.Ui(name, parent).AddComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// Options are appended in the given order, which fixes the index passed to onChange.
        /// </summary>
        private static void Dropdown(GameObject parent, string name, UnityAction<int> onChange, params string[] options)
        {
            var dropdown = SceneBuilder.Ui(name, parent).AddComponent<TMP_Dropdown>();
            dropdown.AddOptions(options.ToList());
            dropdown.onValueChanged.AddListener(onChange);
        }

        /// <summary>The tool bar: a toggle per interaction in a toggle group, Select on; choosing one opens its action panel, if it has one.</summary>
        private static void BuildActionMenu(GameObject canvas)
        {
            var bar = SceneBuilder.Ui("ActionMenu", canvas);
            var group = bar.AddComponent<ToggleGroup>();
            // Every Interaction value gets a toggle in one group with Select on; interactions
            // absent from _actionSubPanels, such as Select, the marks and MeasureLine, have no
            // panel.
            SceneBuilder.Set(bar.AddComponent<ActionMenu>(),
                ("_interactionToggles", Enum.GetValues(typeof(Interaction)).Cast<Interaction>().ToDictionary(i => i, i => Toggle(i.ToString(), bar, i == Interaction.Select, group))),
                ("_actionSubPanels", new Dictionary<Interaction, ActionSubPanel>
                {
                    [Interaction.EquipmentCreation] = ActionSubPanel.EquipmentCreation, [Interaction.AreaCreation] = ActionSubPanel.AreaCreation,
                    [Interaction.PlantSingle] = ActionSubPanel.SinglePlant, [Interaction.PlantLine] = ActionSubPanel.LinePlant, [Interaction.PlantArea] = ActionSubPanel.AreaPlant,
                    [Interaction.MarkZone] = ActionSubPanel.ZoneMarking, [Interaction.MeasureCircle] = ActionSubPanel.CircleMeasure
                }));
        }

        /// <summary>
        /// The principal menu: its sub-panel toggles (Buttons) and, in Menu, the hidden sub-panels: Information (toggles and
        /// the plot, marking and inventory menus), Scenario, HistoIBP (histogram and IBP charts), Filter (its toggles, ranges and buttons
        /// wired to the filter manager as the scene file's listeners are) and Action (the tools' panels).
        /// </summary>
        private static void BuildPrincipalMenu(GameObject canvas, ForestScene.Parts forest, FilterManager filters)
        {
            var principal = SceneBuilder.Ui("PrincipalMenu", canvas);
            var buttons = SceneBuilder.Ui("Buttons", principal);
            var group = buttons.AddComponent<ToggleGroup>();
            // allowSwitchOff lets all sub-panel toggles be off, so the menu can close.
            group.allowSwitchOff = true;
            var menu = SceneBuilder.Ui("Menu", principal);
            // Panel makes a hidden object under Menu and, unless withToggle is false, a toggle
            // under Buttons; Action gets a null toggle.
            PanelData Panel(string name, bool withToggle = true)
                => new PanelData { GameObject = Hidden(name, menu), Toggle = withToggle ? Toggle(name, buttons, false, group) : null };
            var subPanels = new Dictionary<SubPanel, PanelData>
            {
                [SubPanel.Information] = Panel("Information"), [SubPanel.Scenario] = Panel("Scenario"), [SubPanel.HistoIBP] = Panel("HistoIBP"),
                [SubPanel.Filter] = Panel("Filter"), [SubPanel.Action] = Panel("Action", false)
            };

            var information = subPanels[SubPanel.Information].GameObject;
            var toggles = SceneBuilder.Ui("InformationPanelToggles", information);
            var plotPanel = SceneBuilder.Ui("Plot", information);
            plotPanel.AddComponent<PlotInformationMenu>();
            var inventory = Hidden("Inventory", information);
            // The inventory gets its own species and zone filters under its object.
            SceneBuilder.Set(inventory.AddComponent<InventoryMenu>(), ("_treeSpeciesFilter", Filter<TreeSpecies>(inventory, "Species")), ("_zoneFilter", Zones(inventory)));
            // Only Plot is visible with its toggle on; Mark and Inventory start hidden, and these
            // toggles share no group.
            var informationSubPanels = new Dictionary<InformationSubPanel, PanelData>
            {
                [InformationSubPanel.Plot] = new PanelData { GameObject = plotPanel, Toggle = Toggle("Plot", toggles, true) },
                [InformationSubPanel.Mark] = new PanelData { GameObject = Hidden("Mark", information, typeof(MarkingInformationMenu)), Toggle = Toggle("Mark", toggles) },
                [InformationSubPanel.Inventory] = new PanelData { GameObject = inventory, Toggle = Toggle("Inventory", toggles) },
            };

            var scenario = subPanels[SubPanel.Scenario].GameObject;
            var scroll = SceneBuilder.Ui("ScrollView", scenario);
            scroll.AddComponent<ScrollRectSnapper>();
            // The activity prefab carries its own content prefab.
            var activity = SceneBuilder.Prefab<ScenarioActivityUI>("ScenarioActivityUI", true,
                ("_scenarioActivityContentUIPrefab", SceneBuilder.Prefab<ScenarioActivityContentUI>("ScenarioActivityContentUI", true)));
            var activities = SceneBuilder.Ui("Activities", scroll).transform;
            // The ScrollRect's content is the Activities object, which the scenario UI also uses
            // as its activity parent.
            SceneBuilder.Set(scroll.GetComponent<ScrollRect>(), ("_content", activities));
            // The top-bar text goes under the canvas, not inside the hidden scenario panel.
            SceneBuilder.Set(scenario.AddComponent<ScenarioUI>(), ("_scrollRect", scroll.GetComponent<ScrollRect>()), ("_scenarioActivityUIPrefab", activity),
                ("_scenarioActivityUIParent", activities), ("_topBarScenarioActivityText", SceneBuilder.Ui("TopBarScenarioActivityText", canvas).AddComponent<TextMeshProUGUI>()));

            var charts = subPanels[SubPanel.HistoIBP].GameObject;
            var histogram = SceneBuilder.Ui("Histogram", charts);
            // Ten new materials, one per category; the provider reads each tree's Height, grouped
            // by 5, filtered by the histogram's own species and zone toggles.
            SceneBuilder.Set(histogram.AddComponent<HistogramChart>(), ("_groupSize", 5f), ("_yAxisRoundStep", 5f), ("_categoryMaterials", Enumerable.Range(0, 10).Select(_ => new Material()).ToList()),
                ("_histogramDataProvider", SceneBuilder.Set(new TreeHistogramDataProvider(), ("_treeManager", forest.TreeManager), ("_treeProperty", nameof(TreeData.Height)),
                    ("_treeSpeciesFilter", Filter<TreeSpecies>(histogram, "Species")), ("_zoneFilter", Zones(histogram)))));
            var histogramChart = histogram.GetComponent<HistogramChart>();
            // The categories toggle sets ShouldShowCategories; group size edits go to SetGroupSize
            // when editing ends.
            SceneBuilder.Ui("CategoriesToggle", histogram).AddComponent<Toggle>().onValueChanged.AddListener(v => histogramChart.ShouldShowCategories = v);
            SceneBuilder.Ui("GroupSizeInputField", histogram).AddComponent<TMP_InputField>().onEndEdit.AddListener(histogramChart.SetGroupSize);
            var ibp = SceneBuilder.Ui("Ibp", charts).AddComponent<IbpChart>();
            var radar = SceneBuilder.Ui("RadarChart", ibp.gameObject).AddComponent<CanvasRadarChart>();
            // The radar chart gets one category named silva.
            radar.DataSource.AddCategory("silva", new Material());
            // Each label is bound by name to a parameterless int method on this IbpChart;
            // Delegate.CreateDelegate throws when no such method matches.
            SceneBuilder.Set(ibp, ("_canvasRadarChart", radar), ("_groupMethodDictionary", new[] { ("Strates", "GetStratum"), ("Gros bois morts", "GetBigDeadTrees"), ("Bois morts au sol", "GetBigGroundDeadTrees"),
                ("Très gros bois vivants", "GetBigLivingTrees"), ("Dendro-microhabitats", "GetMicroHabitatCounter"), ("Essences", "GetNumberOfSpecies") }
                .Select(g => (g.Item1, (Func<int>)Delegate.CreateDelegate(typeof(Func<int>), ibp, g.Item2))).ToList()));

            var filter = subPanels[SubPanel.Filter].GameObject;
            // The filter manager's species toggles live in the filter panel.
            SceneBuilder.Set(filters, ("_treeSpeciesFilter", Filter<TreeSpecies>(filter, "Species")));
            // Show makes a toggle that starts on and, after setting its property, calls
            // FilterTrees, so each change refilters the trees at once.
            Toggle Show(string name, UnityAction<bool> set)
            {
                var toggle = Toggle(name, filter, true);
                toggle.onValueChanged.AddListener(set);
                toggle.onValueChanged.AddListener(_ => filters.FilterTrees());
                return toggle;
            }
            // Bound only calls its setter on end of edit; refiltering is left to the setter.
            TMP_InputField Bound(string name, UnityAction<string> set)
            {
                var field = SceneBuilder.Ui(name, filter).AddComponent<TMP_InputField>();
                field.onEndEdit.AddListener(set);
                return field;
            }
            var filterUi = SceneBuilder.Set(filter.AddComponent<FilterUI>(), ("_showMarkedForCutToggle", Show("ShowMarkedForCutToggle", v => filters.ShowMarkedForCutTrees = v)),
                ("_showMarkedForFutureToggle", Show("ShowMarkedForFutureToggle", v => filters.ShowMarkedForFutureTrees = v)),
                ("_showNonMarkedToggle", Show("ShowNonMarkedToggle", v => filters.ShowNonMarkedTrees = v)),
                ("_minAgeInputField", Bound("MinAgeInputField", filters.SetMinAge)), ("_maxAgeInputField", Bound("MaxAgeInputField", filters.SetMaxAge)),
                ("_minDiameterInputField", Bound("MinDiameterInputField", filters.SetMinDiameterCm)), ("_maxDiameterInputField", Bound("MaxDiameterInputField", filters.SetMaxDiameterCm)),
                ("_minHeightInputField", Bound("MinHeightInputField", filters.SetMinHeightM)), ("_maxHeightInputField", Bound("MaxHeightInputField", filters.SetMaxHeightM)),
                ("_microHabitatToggle", Show("MicroHabitatToggle", v => filters.ShowMicrohabitats = v)), ("_aliveTreesToggle", Show("AliveTreesToggle", v => filters.ShowAliveTrees = v)),
                ("_leavesToggle", Show("LeavesToggle", v => filters.ShowLeaves = v)), ("_shrubsToggle", Show("ShrubsToggle", v => filters.ShowShrubsAndSubVegetation = v)));
            // Select all, deselect all and reset buttons; reset goes to FilterUI, not the manager.
            foreach (var (name, onClick) in new (string, UnityAction)[] { ("SelectAllButton", filters.SelectAllSpecies), ("DeselectAllButton", filters.DeselectAllSpecies), ("ResetButton", filterUi.ResetUI) })
            {
                SceneBuilder.Ui(name, filter).AddComponent<Button>().onClick.AddListener(onClick);
            }

            var action = subPanels[SubPanel.Action].GameObject;
            // Tool names the object after the panel enum value and adds T last, so T is the last
            // MonoBehaviour on it.
            GameObject Tool<T>(ActionSubPanel panel) where T : Component => SceneBuilder.Ui(panel.ToString(), action).AddComponent<T>().gameObject;
            // The three plant panels get species toggles; only single planting gets them in an
            // exclusive group.
            var actionSubPanels = new Dictionary<ActionSubPanel, GameObject>
            {
                [ActionSubPanel.SelectionInformation] = Tool<SelectionInformationMenu>(ActionSubPanel.SelectionInformation),
                [ActionSubPanel.EquipmentCreation] = Tool<EquipmentCreationUI>(ActionSubPanel.EquipmentCreation),
                [ActionSubPanel.AreaCreation] = Tool<AreaCreationUI>(ActionSubPanel.AreaCreation),
                [ActionSubPanel.SinglePlant] = SpeciesToggles(Tool<SingleTreePlantUI>(ActionSubPanel.SinglePlant), true),
                [ActionSubPanel.LinePlant] = SpeciesToggles(Tool<LinePlantUI>(ActionSubPanel.LinePlant)),
                [ActionSubPanel.AreaPlant] = SpeciesToggles(Tool<AreaPlantUI>(ActionSubPanel.AreaPlant)),
                [ActionSubPanel.ZoneMarking] = Tool<ZoneMarkUI>(ActionSubPanel.ZoneMarking),
                [ActionSubPanel.CircleMeasure] = Tool<CircleMeasureUI>(ActionSubPanel.CircleMeasure),
            };
            // A third scroll binding, beside zoom and zone scaling, changes the planting distance.
            SceneBuilder.Set(action.GetComponentInChildren<LinePlantUI>(true), ("_distanceChangeAction", SceneBuilder.Action("DistanceChange", "<Mouse>/scroll")));
            var selection = action.GetComponentInChildren<SelectionInformationMenu>(true);
            // Sorting on a bool puts _speciesLabel last, since false orders before true.
            foreach (var field in typeof(SelectionInformationMenu).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(TMP_Text)).OrderBy(f => f.Name == "_speciesLabel"))
            {
                // The species label goes into an existing SpeciesText child; any other field makes
                // a row named from the field name without its first character, e.g. _height gives
                // Height, holding a Value text.
                var row = field.Name == "_speciesLabel" ? selection.transform.Find("SpeciesText").gameObject : SceneBuilder.Ui(field.Name.Substring(1, 1).ToUpper() + field.Name.Substring(2), selection.gameObject);
                SceneBuilder.Set(selection, (field.Name, SceneBuilder.Ui(field.Name == "_speciesLabel" ? "Label" : "Value", row).AddComponent<TextMeshProUGUI>()));
            }
            // PrincipalMenu is added last, once every panel and toggle dictionary exists.
            SceneBuilder.Set(principal.AddComponent<PrincipalMenu>(), ("_menu", menu), ("_buttons", buttons), ("_informationPanelToggles", toggles),
                ("_subPanels", subPanels), ("_informationSubPanels", informationSubPanels), ("_actionSubPanels", actionSubPanels));
        }

        /// <summary>The map (tree, equipment and player icons over the zone map, with its legend) and the mini-map; returns the map.</summary>
        private static Map BuildMaps(GameObject canvas, Transform player)
        {
            var go = SceneBuilder.Ui("Map", canvas);
            var image = SceneBuilder.Ui("MapImage", go);
            ((RectTransform)image.transform).sizeDelta = new Vector2(800f, 800f);
            var miniMap = SceneBuilder.Ui("MiniMap", canvas);
            ((RectTransform)miniMap.transform).sizeDelta = new Vector2(200f, 200f);
            // Arrow makes a player arrow image on the given map; the mini-map and the map each get
            // their own.
            RectTransform Arrow(GameObject map) => (RectTransform)SceneBuilder.Ui("PlayerArrow", map).AddComponent<Image>().transform;
            SceneBuilder.Set(miniMap.AddComponent<MiniMap>(), ("_mapRectTransform", (object)miniMap.transform), ("_playerTransform", player), ("_playerIconOnMap", Arrow(miniMap)));
            // The legend item prefab holds a Color image and a Label text.
            var legendItem = EngineLoop.NewPrefab("LegendItem");
            legendItem.AddComponent<RectTransform>();
            SceneBuilder.Ui("Color", legendItem).AddComponent<Image>();
            SceneBuilder.Ui("Label", legendItem).AddComponent<TextMeshProUGUI>();
            // One generator fills both the map and mini-map images; the second and third zone
            // colours are the same.
            SceneBuilder.Set(go.AddComponent<MapGenerator>(), ("_computeShader", new ComputeShader()), ("_mapImage", image.AddComponent<RawImage>()), ("_miniMapImage", miniMap.AddComponent<RawImage>()),
                ("_zoneColorList", new List<Color> { new Color(0.6f, 0.8f, 0.4f), new Color(0.3f, 0.6f, 0.8f), new Color(0.3f, 0.6f, 0.8f), new Color(0.6f, 0.5f, 0.4f) }));
            // Each species colour is Color.Lerp from green to red by value over 8: species value 4
            // gives the midway colour, and values above 8 clamp to red. Each equipment gets an
            // image prefab named after its key, e.g. FenceImage.
            return SceneBuilder.Set(go.AddComponent<Map>(), ("_mapImageParent", image.transform), ("_playerTransform", player), ("_playerIconOnMap", Arrow(image)), ("_legendItemPrefab", legendItem),
                ("_legendParent", SceneBuilder.Ui("Legend", go).transform), ("_treeImagePrefab", SceneBuilder.Prefab<Image>("TreeImage", true)),
                ("_treeColors", Enum.GetValues(typeof(TreeSpecies)).Cast<TreeSpecies>().ToDictionary(s => s, s => Color.Lerp(Color.green, Color.red, (int)s / 8f))),
                ("_equipmentPrefabDictionary", Equipments().ToDictionary(e => e.Key, e => SceneBuilder.Prefab<Image>(e.Key + "Image", true))));
        }

        /// <summary>The pop-ups, hidden, by type, with the buttons that the scenario steps name.</summary>
        private static void BuildPopUps(GameObject canvas)
        {
            var manager = SceneBuilder.Ui("PopUps", canvas);
            PopUp PopUp(PopUpType type, params string[] buttons)
            {
                // Each pop-up is hidden and named after its type; its buttons are keyed by their
                // names: Next; Close and Understood; Yes and No.
                var popUp = Hidden(type.ToString(), manager, typeof(PopUp)).GetComponent<PopUp>();
                return SceneBuilder.Set(popUp, ("_title", SceneBuilder.Ui("Title", popUp.gameObject).AddComponent<TextMeshProUGUI>()),
                    ("_text", SceneBuilder.Ui("Text", popUp.gameObject).AddComponent<TextMeshProUGUI>()),
                    ("_buttons", buttons.ToDictionary(b => b, b => SceneBuilder.Ui(b, popUp.gameObject).AddComponent<Button>())));
            }
            SceneBuilder.Set(manager.AddComponent<PopUpManager>(), ("_popups", new Dictionary<PopUpType, PopUp>
            {
                [PopUpType.Information] = PopUp(PopUpType.Information, "Next"), [PopUpType.Notification] = PopUp(PopUpType.Notification, "Close", "Understood"),
                [PopUpType.Choice] = PopUp(PopUpType.Choice, "Yes", "No")
            }));
        }

        private static void BuildQuestionPanels(GameObject canvas)
        {
            // All three question panels start hidden; the timer object and its text go to the
            // QuestionPanelManager.
            var manager = SceneBuilder.Ui("QuestionPanels", canvas);
            Hidden("NumericalQuestionPanel", manager, typeof(NumericalQuestionPanel));
            SceneBuilder.Set(Hidden("MultiAnswerQuestionPanel", manager, typeof(MultiAnswerQuestionPanel)).GetComponent<MultiAnswerQuestionPanel>(),
                ("_answerElementPrefab", SceneBuilder.Prefab<MultiAnswerQuestionPanelElement>("AnswerElement", true)));
            // Space and V feed the free question panel's action menu and optional-entity
            // visibility actions.
            SceneBuilder.Set(Hidden("FreeQuestionPanel", manager, typeof(FreeQuestionPanel)).GetComponent<FreeQuestionPanel>(),
                ("_actionMenuInputAction", SceneBuilder.Action("ActionMenu", "<Keyboard>/space")), ("_optionalEntitiesVisiblityInputAction", SceneBuilder.Action("OptionalEntitiesVisibility", "<Keyboard>/v")));
            var timer = SceneBuilder.Ui("Timer", manager);
            SceneBuilder.Set(manager.AddComponent<QuestionPanelManager>(), ("_timerObject", timer), ("_timerText", SceneBuilder.Ui("TimerText", timer).AddComponent<TextMeshProUGUI>()));
        }

        private static GameObject Hidden(string name, GameObject parent, Type component = null)
        {
            var go = SceneBuilder.Ui(name, parent);
            // The component is added before deactivation, so the object returns inactive with it
            // attached.
            if (component != null)
            {
                go.AddComponent(component);
            }
            go.SetActive(false);
            return go;
        }

        private static Toggle Toggle(string name, GameObject parent, bool isOn = false, ToggleGroup group = null)
        {
            var toggle = SceneBuilder.Ui(name, parent).AddComponent<Toggle>();
            // Without notifying, no listener fires; callers add listeners afterwards.
            toggle.SetIsOnWithoutNotify(isOn);
            toggle.group = group;
            return toggle;
        }

        /// <summary>A filter with a toggle (on) per value of T, under a container of that name.</summary>
        private static Filter<T> Filter<T>(GameObject parent, string name) where T : Enum
        {
            var container = SceneBuilder.Ui(name, parent);
            // Every value except one named Any gets a toggle named after it, all on.
            return SceneBuilder.Set(new Filter<T>(), ("_toggleDictionary", Enum.GetValues(typeof(T)).Cast<T>().Where(v => v.ToString() != "Any")
                .ToDictionary(v => v, v => Toggle(v.ToString(), container, true))));
        }

        /// <summary>
        /// Land-tag toggles go under a container named Zones.
        /// </summary>
        private static Filter<EdenTypeTools.LAND_TAG> Zones(GameObject parent) => Filter<EdenTypeTools.LAND_TAG>(parent, "Zones");

        /// <summary>A plant panel's species toggles, each naming its species with a SpeciesText; for one species, in a group with the first on.</summary>
        private static GameObject SpeciesToggles(GameObject panel, bool single = false)
        {
            var parent = SceneBuilder.Ui("Species", panel);
            var group = single ? parent.AddComponent<ToggleGroup>() : null;
            foreach (TreeSpecies species in Enum.GetValues(typeof(TreeSpecies)))
            {
                // In a group, only the species with value 0 starts on; otherwise only Oak starts
                // on.
                var toggle = Toggle(species.ToString(), parent, single ? species == default : species == TreeSpecies.Oak, group);
                var label = SceneBuilder.Ui("Label", toggle.gameObject);
                label.AddComponent<TextMeshProUGUI>();
                // Each toggle's Label gets a SpeciesText bound to its species.
                SceneBuilder.Set(label.AddComponent<SpeciesText>(), ("_treeSpecies", species));
            }
            // The panel's last MonoBehaviour is the tool UI that Tool added, which receives the
            // species container.
            SceneBuilder.Set(panel.GetComponents<MonoBehaviour>().Last(), ("_speciesToggleParent", parent.transform));
            return panel;
        }

        /// <summary>A handle that the top-down camera's ray caster picks (its collider pickHeight above it): a click on it highlights it and grabs it.</summary>
        private static Transform Handle(string name, GameObject parent, float pickHeight, UnityAction<Transform> grab)
        {
            var renderer = SceneBuilder.Renderer(name, parent);
            // Colour index 0 is white and 1 yellow.
            var colors = SceneBuilder.Set(renderer.gameObject.AddComponent<RendererMaterialAccessor>(), ("_renderer", renderer), ("_colors", new List<Color> { Color.white, Color.yellow }));
            // On OverAllLayer, the handle can be picked by the top-down ray caster.
            renderer.gameObject.layer = OverAllLayer;
            var collider = renderer.gameObject.AddComponent<SphereCollider>();
            // The sphere of radius 1.5 sits pickHeight above the handle.
            collider.center = new Vector3(0f, pickHeight, 0f);
            collider.radius = 1.5f;
            var item = SceneBuilder.Events(renderer.gameObject.AddComponent<RaycastInteractiveItem>());
            item.InteractionDistance = 100f;
            // A click starts by turning the handle yellow, then hands its transform to grab.
            item.OnClickBegin.AddListener(_ =>
            {
                colors.ChangeColor(1);
                grab(renderer.transform);
            });
            return renderer.transform;
        }

        private static Dictionary<TreeSpecies, Sapling> Saplings()
            => Enum.GetValues(typeof(TreeSpecies)).Cast<TreeSpecies>().ToDictionary(s => s, s => SceneBuilder.Prefab<Sapling>(s + "Sapling"));

        private static Dictionary<InternalEquipmentType, ForestEquipment> Equipments()
            => new[] { InternalEquipmentType.PicnicTable, InternalEquipmentType.Watchtower, InternalEquipmentType.Fence }
                .ToDictionary(e => e, e => e == InternalEquipmentType.Fence ? Enclosure(SceneBuilder.Prefab<ForestEquipment>("Fence")) : SceneBuilder.Prefab<ForestEquipment>(e.ToString()));

        /// <summary>The fence's look (EnclosureVisual): a pole at each corner of its unit square, and a wire from each pole to the next.</summary>
        private static ForestEquipment Enclosure(ForestEquipment fence)
        {
            // QuadPoles is a private type nested in EnclosureVisual, so it and a List of it are
            // made by reflection to match the _quadPoles field.
            var quadPoles = typeof(EnclosureVisual).GetNestedType("QuadPoles", BindingFlags.NonPublic);
            var poles = new List<Transform>();
            var wires = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(quadPoles));
            for (int i = 0; i < 4; i++)
            {
                var pole = SceneBuilder.Renderer($"Pole{i}", fence.gameObject).transform;
                // Poles go around the unit square: 0 at (-0.5, -0.5), 1 at (0.5, -0.5), 2 at (0.5,
                // 0.5), 3 at (-0.5, 0.5) in x and z.
                pole.localPosition = new Vector3(i == 1 || i == 2 ? 0.5f : -0.5f, 0f, i < 2 ? -0.5f : 0.5f);
                poles.Add(pole);
            }
            for (int i = 0; i < 4; i++)
            {
                var wire = SceneBuilder.Renderer($"Wire{i}", fence.gameObject).GetComponent<MeshFilter>();
                // Each wire mesh gets four vertices.
                wire.sharedMesh.vertices = new Vector3[4];
                // Wire i joins pole i to pole (i + 1) % 4, so wire 3 closes the loop back to pole
                // 0; true allows a non-public constructor.
                wires.Add(SceneBuilder.Set(Activator.CreateInstance(quadPoles, true), ("QuadMeshFilter", wire), ("Pole1", poles[i]), ("Pole2", poles[(i + 1) % 4])));
            }
            SceneBuilder.Set(fence.gameObject.AddComponent<EnclosureVisual>(), ("_cylinders", poles), ("_quadPoles", wires));
            return fence;
        }

        private static SaplingPlaceholder SaplingPlaceholder()
        {
            var prefab = EngineLoop.NewPrefab("SaplingPlaceholder");
            // On the sapling layer, with a trigger box 0.5 wide and 1 high centred 0.5 up, it
            // spans y 0 to 1 above its origin.
            prefab.layer = SaplingLayer;
            var trigger = prefab.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.center = new Vector3(0f, 0.5f, 0f);
            trigger.size = new Vector3(0.5f, 1f, 0.5f);
            // The kinematic Rigidbody makes the trigger report overlaps without physics moving it.
            prefab.AddComponent<Rigidbody>().isKinematic = true;
            // Two position validators: map limits, then tree collisions.
            var validators = new List<IPlantPositionValidator> { prefab.AddComponent<MapLimitPlantPositionValidator>(), prefab.AddComponent<TreeCollisionPlantPositionValidator>() };
            prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            var renderer = prefab.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { new Material() };
            return SceneBuilder.Set(prefab.AddComponent<SaplingPlaceholder>(), ("_validMaterial", new Material()), ("_invalidMaterial", new Material()),
                ("_meshRenderer", renderer), ("_plantPositionValidators", validators));
        }

        /// <summary>Inactive copies of prefabs under a tool, which shows the chosen one where it will be placed.</summary>
        private static Dictionary<TKey, T> Previews<TKey, T>(Dictionary<TKey, T> prefabs, Component tool) where T : Component
            => prefabs.ToDictionary(p => p.Key, p =>
            {
                // Each copy is placed under the tool and deactivated at once, keeping its prefab's
                // key.
                var preview = UnityEngine.Object.Instantiate(p.Value, tool.transform);
                preview.gameObject.SetActive(false);
                return preview;
            });

        /// <summary>
        /// includeInactive is true, so objects in hidden panels are found; each type looked up this
        /// way is added once in this file.
        /// </summary>
        private static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>(true);
    }
}
