using System;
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
        private const int DefaultLayer = 0;
        private const int IgnoreRaycastLayer = 2;

        public static void Build()
        {
            var forest = ForestScene.Build();
            var initializers = SceneBuilder.Object("Initializers");
            var plot = SceneBuilder.Set(initializers.AddComponent<PlotInitializer>(), ("_silvaTerrain", forest.SilvaTerrain), ("_treeManager", forest.TreeManager),
                ("_deadTreeManager", forest.DeadTrees), ("_stumpManager", forest.Stumps), ("_shrubManager", forest.Shrubs), ("_subVegetationManager", forest.SubVegetation));
            var save = initializers.AddComponent<SaveInitializer>();
            var scenario = SceneBuilder.Set(initializers.AddComponent<ScenarioInitializer>(), ("_shrubForestEntityManager", forest.Shrubs));
            initializers.AddComponent<ScenarioPlayer>();

            var canvas = SceneBuilder.Ui("Canvas");
            var camera = BuildCameras(SceneBuilder.Ui("Cursor", canvas).AddComponent<Image>());
            var marks = BuildInteractions(forest, camera);
            SceneBuilder.Set(save, ("_cutMarkInteraction", marks[MarkType.Cut]), ("_logMarkInteraction", marks[MarkType.Log]), ("_futureMarkInteraction", marks[MarkType.Future]));
            var managers = SceneBuilder.Object("Managers");
            var filters = SceneBuilder.Set(managers.AddComponent<FilterManager>(), ("_shrubBrgManager", forest.ShrubBrg), ("_subVegetationBrgManager", forest.SubVegetationBrg));
            var plants = SceneBuilder.Set(managers.AddComponent<TreePlantManager>(), ("_saplingPrefabs", Saplings()));
            var equipments = SceneBuilder.Set(managers.AddComponent<ForestEquipmentManager>(), ("_equipmentPrefabs", Equipments()),
                ("_equipmentAreaType", new Dictionary<InternalEquipmentType, AreaType>
                {
                    [InternalEquipmentType.PicnicTable] = AreaType.Circle, [InternalEquipmentType.Watchtower] = AreaType.Circle, [InternalEquipmentType.Fence] = AreaType.Rectangle
                }));
            SceneBuilder.Set(managers.AddComponent<BrgCullingManager>(), ("_forestEntityBrgs", new List<ForestEntityBrg> { forest.DeadTreeBrg, forest.StumpBrg, forest.ShrubBrg, forest.SubVegetationBrg }));
            SceneBuilder.Object("EventSystem").AddComponent<EventSystem>();

            BuildActionMenu(canvas);
            BuildPrincipalMenu(canvas, forest, filters);
            var map = BuildMaps(canvas, camera.transform.parent);
            SceneBuilder.Ui("Timeline", canvas).AddComponent<Timeline>();
            SceneBuilder.Set(Find<ForestUpdateInteraction>(), ("_loadingSpinner", Hidden("LoadingSpinner", canvas)));
            SceneBuilder.Ui("CharacterHeightText", canvas).AddComponent<CharacterHeightText>();
            var progress = SceneBuilder.Ui("ScenarioProgressButton", canvas).AddComponent<Button>();
            SceneBuilder.Set(scenario, ("_scenarioProgressButton", progress), ("_scenarioProgressLabel", SceneBuilder.Ui("Label", progress.gameObject).AddComponent<TextMeshProUGUI>()));
            BuildPopUps(canvas);
            BuildQuestionPanels(canvas);
            var pause = SceneBuilder.Ui("PauseMenu", canvas);
            var pausePanel = Hidden("PauseMenuPanel", pause);
            var pauseMenu = SceneBuilder.Set(pause.AddComponent<PauseMenu>(), ("_pauseMenuPanel", pausePanel));
            SceneBuilder.Action("Pause", "<Keyboard>/escape").action.performed += _ => pauseMenu.Open();
            SceneBuilder.Ui("ResumeButton", pausePanel).AddComponent<Button>().onClick.AddListener(pauseMenu.Close);
            SceneBuilder.Ui("MainMenuButton", pausePanel).AddComponent<Button>().onClick.AddListener(pauseMenu.ReturnToMainMenu);
            SceneBuilder.Ui("QuitButton", pausePanel).AddComponent<Button>().onClick.AddListener(pauseMenu.Quit);
            var saveList = SceneBuilder.Ui("SaveList", SceneBuilder.Ui("SaveMenu", pausePanel).AddComponent<SaveMenu>().gameObject).AddComponent<SaveListUI>();
            saveList.gameObject.AddComponent<ToggleGroup>().allowSwitchOff = true;
            var saveToggle = SceneBuilder.Prefab<SaveDataToggle>("SaveDataToggle", true);
            saveToggle.gameObject.AddComponent<Toggle>();
            SceneBuilder.Set(saveList, ("_saveDataTogglePrefab", saveToggle), ("_showSaveType", true));

            var visibility = new UnityEvent();
            visibility.AddListener(map.UpdateTrees);
            SceneBuilder.Set(filters, ("_onTreeVisibilityChange", visibility));
            plot.OnForestUpdate = new UnityEvent();
            plot.OnForestUpdate.AddListener(Find<InteractionManager>().OnForestUpdate);
            plot.OnForestUpdate.AddListener(map.GenerateMap);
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
            plot.OnLoadCompleted.AddListener(map.GetComponent<MapGenerator>().GenerateMap);
            SceneBuilder.Wire();
        }

        /// <summary>The player (character controller, free camera, main camera with the ray caster), the top-down camera, the camera manager.</summary>
        private static Camera BuildCameras(Image cursor)
        {
            var player = SceneBuilder.Object("Player");
            player.layer = IgnoreRaycastLayer;
            player.transform.position = new Vector3(10f, 440f, 2f);
            var controller = player.AddComponent<CharacterController>();
            controller.center = new Vector3(0f, controller.height * 0.5f, 0f);
            var eye = SceneBuilder.Object("Camera", player);
            eye.tag = "MainCamera";
            var camera = eye.AddComponent<Camera>();
            SceneBuilder.Set(player.AddComponent<FreeCharacterControllerCamera>(), ("_cameraTransform", eye.transform),
                ("_moveInputAction", SceneBuilder.Composite("Move", "w", "s", "a", "d")), ("_moveUpDownInputAction", SceneBuilder.Composite("MoveUpDown", "q", "e")),
                ("_defaultHeightInputAction", SceneBuilder.Action("DefaultHeight", "<Keyboard>/h")), ("_moveFastInputAction", SceneBuilder.Action("MoveFast", "<Keyboard>/shift")),
                ("_lookInputAction", SceneBuilder.Composite("Look", "upArrow", "downArrow", "leftArrow", "rightArrow")),
                ("_controllerToggleInputAction", SceneBuilder.Action("ControllerToggle", "<Keyboard>/c")),
                ("_useGravity", true), ("_canMoveUpAndDown", true), ("_defaultHeight", 2f), ("_freeLookSensitivity", 60f));
            var rayCaster = SceneBuilder.Set(eye.AddComponent<CameraRayCaster>(), ("_camera", camera), ("_rectile", cursor),
                ("_layerMask", (LayerMask)(1 << DefaultLayer | 1 << ForestScene.TerrainLayer)));
            rayCaster.RaycastOrigin = RaycastOrigin.MousePointer;

            var topDown = SceneBuilder.Object("TopDownCamera");
            topDown.tag = "MainCamera";
            topDown.transform.SetPositionAndRotation(new Vector3(50f, 600f, 50f), Quaternion.Euler(90f, 0f, 0f));
            var orthographic = topDown.AddComponent<Camera>();
            orthographic.orthographic = true;
            orthographic.orthographicSize = 55f;
            var topDownController = SceneBuilder.Set(topDown.AddComponent<TopDownCameraController>(), ("_camera", orthographic), ("_minOrthoSize", 10f), ("_maxOrthoSize", 60f),
                ("_moveInputAction", SceneBuilder.Composite("TopDownMove", "w", "s", "a", "d")), ("_zoomInputAction", SceneBuilder.Action("Zoom", "<Mouse>/scroll")));
            topDown.SetActive(false);
            SceneBuilder.Set(SceneBuilder.Object("CameraManager").AddComponent<CameraManager>(), ("_cursor", cursor.gameObject), ("_topDownCamera", topDownController),
                ("_cursorLockInputAction", SceneBuilder.Action("CursorLock", "<Keyboard>/tab")));
            return camera;
        }

        /// <summary>The interaction manager and its interactions, one child each, in its dictionaries; returns the mark interactions by mark type.</summary>
        private static Dictionary<MarkType, MarkInteraction> BuildInteractions(ForestScene.Parts forest, Camera camera)
        {
            var root = SceneBuilder.Object("InteractionManager");
            T Add<T>(Interaction interaction) where T : Component => SceneBuilder.Object(interaction.ToString(), root).AddComponent<T>();
            var marks = new Dictionary<MarkType, MarkInteraction>
            {
                [MarkType.Cut] = Add<MarkInteraction>(Interaction.MarkForCut), [MarkType.Log] = Add<MarkInteraction>(Interaction.MarkForLog),
                [MarkType.Future] = Add<MarkInteraction>(Interaction.MarkForFuture), [MarkType.None] = Add<MarkInteraction>(Interaction.Unmark)
            };
            foreach (var (type, mark) in marks)
            {
                SceneBuilder.Set(mark, ("_markType", type));
            }
            var scaleZone = SceneBuilder.Action("ScaleZone", "<Mouse>/scroll");
            CircularArea Area(Component owner) => SceneBuilder.Set(owner.gameObject.AddComponent<CircularArea>(), ("_forestEntitiesLayerMask", (LayerMask)(1 << DefaultLayer)),
                ("_shrubBrgs", forest.ShrubBrg), ("_subVegtationBrgs", forest.SubVegetationBrg), ("_scaleZoneInputAction", scaleZone), ("_scaleInputSpeed", 1f));
            var forestInteractions = new Dictionary<Interaction, IForestInteraction>
            {
                [Interaction.Select] = SceneBuilder.Set(Add<SingleSelectInteraction>(Interaction.Select), ("_shrubBrg", forest.ShrubBrg), ("_subVegetationBrg", forest.SubVegetationBrg)),
                [Interaction.MultipleSelect] = SceneBuilder.Set(Add<MultipleSelectInteraction>(Interaction.MultipleSelect), ("_forestEntityBrg", forest.ShrubBrg)),
                [Interaction.MarkForCut] = marks[MarkType.Cut], [Interaction.MarkForLog] = marks[MarkType.Log],
                [Interaction.MarkForFuture] = marks[MarkType.Future], [Interaction.Unmark] = marks[MarkType.None],
                [Interaction.MeasureLine] = SceneBuilder.Set(Add<LineMeasureInteraction>(Interaction.MeasureLine), ("_secondaryInteractionAction", SceneBuilder.Action("Secondary", "<Mouse>/rightButton"))),
            };
            var circle = Add<CircleMeasureInteraction>(Interaction.MeasureCircle);
            forestInteractions[Interaction.MeasureCircle] = SceneBuilder.Set(circle, ("_circularArea", Area(circle)));
            var zone = Add<ZoneMarkInteraction>(Interaction.MarkZone);
            var equipment = Add<CreateEquipmentInteraction>(Interaction.EquipmentCreation);
            var groundInteractions = new Dictionary<Interaction, IGroundInteraction>
            {
                [Interaction.MarkZone] = SceneBuilder.Set(zone, ("_markType", MarkType.Cut), ("_circularArea", Area(zone))),
                [Interaction.PlantSingle] = SceneBuilder.Set(Add<SingleTreePlantInteraction>(Interaction.PlantSingle), ("_treePrefabs", Saplings())),
                [Interaction.EquipmentCreation] = SceneBuilder.Set(equipment, ("_equipmentPrefabs", Equipments()), ("_circularArea", Area(equipment))),
            };

            var line = Add<LineTreePlantInteraction>(Interaction.PlantLine);
            var scaler = SceneBuilder.Object("LineScaler", line.gameObject);
            SceneBuilder.Set(scaler.AddComponent<LineScaler>(), ("_handle1", Handle("Handle1", scaler)), ("_handle2", Handle("Handle2", scaler)));
            scaler.SetActive(false);
            var area = Add<AreaTreePlantInteraction>(Interaction.PlantArea);
            var fence = SceneBuilder.Object("FenceScaler", Add<CreateAreaInteraction>(Interaction.AreaCreation).gameObject);
            var fenceLine = SceneBuilder.Object("Fence", fence);
            SceneBuilder.Object("Trimmer", fenceLine);
            SceneBuilder.Set(fence.AddComponent<FenceScaler>(), ("Fence", fenceLine.transform), ("_handleTopRight", Handle("HandleTopRight", fence)),
                ("_handleBottomRight", Handle("HandleBottomRight", fence)), ("_handleBottomLeft", Handle("HandleBottomLeft", fence)), ("_handleTopLeft", Handle("HandleTopLeft", fence)),
                ("Height", 1f), ("_cubeRenderer", SceneBuilder.Renderer("Cube", fence)), ("_validColor", Color.green), ("_invalidColor", Color.red));
            fence.SetActive(false);
            var mapInteractions = new Dictionary<Interaction, IMapInteraction>
            {
                [Interaction.PlantLine] = SceneBuilder.Set(line, ("_saplingPrefab", SaplingPlaceholder())),
                [Interaction.PlantArea] = SceneBuilder.Set(area, ("_saplingPrefab", SaplingPlaceholder()), ("_camera", camera), ("_shapeTransforms",
                    Enum.GetValues(typeof(AreaPlantShape)).Cast<AreaPlantShape>().ToDictionary(s => s, s => SceneBuilder.Object(s.ToString(), area.gameObject).transform))),
                [Interaction.AreaCreation] = fence.GetComponentInParent<CreateAreaInteraction>(true),
            };
            SceneBuilder.Object("ForestUpdate", root).AddComponent<ForestUpdateInteraction>();
            SceneBuilder.Set(root.AddComponent<InteractionManager>(), ("_forestInteractionDictionary", forestInteractions), ("_groundInteractionDictionary", groundInteractions),
                ("_mapInteractionDictionary", mapInteractions), ("_cancelInteractionAction", SceneBuilder.Action("Cancel", "<Keyboard>/escape")));
            return marks;
        }

        /// <summary>The tool bar: a toggle per interaction in a toggle group, Select on; choosing one opens its action panel, if it has one.</summary>
        private static void BuildActionMenu(GameObject canvas)
        {
            var bar = SceneBuilder.Ui("ActionMenu", canvas);
            var group = bar.AddComponent<ToggleGroup>();
            SceneBuilder.Set(bar.AddComponent<ActionMenu>(),
                ("_interactionToggles", Enum.GetValues(typeof(Interaction)).Cast<Interaction>().ToDictionary(i => i, i => Toggle(i.ToString(), bar, i == Interaction.Select, group))),
                ("_actionSubPanels", new Dictionary<Interaction, ActionSubPanel>
                {
                    [Interaction.Select] = ActionSubPanel.SelectionInformation, [Interaction.MultipleSelect] = ActionSubPanel.SelectionInformation,
                    [Interaction.EquipmentCreation] = ActionSubPanel.EquipmentCreation, [Interaction.AreaCreation] = ActionSubPanel.AreaCreation,
                    [Interaction.PlantSingle] = ActionSubPanel.SinglePlant, [Interaction.PlantLine] = ActionSubPanel.LinePlant, [Interaction.PlantArea] = ActionSubPanel.AreaPlant,
                    [Interaction.MarkZone] = ActionSubPanel.ZoneMarking, [Interaction.MeasureCircle] = ActionSubPanel.CircleMeasure
                }));
        }

        /// <summary>
        /// The principal menu: its sub-panel toggles (Buttons) and, in Menu, the hidden sub-panels: Information (toggles and
        /// the plot, marking and inventory menus), Scenario, HistoIBP (histogram and IBP charts), Filter and Action (the tools' panels).
        /// </summary>
        private static void BuildPrincipalMenu(GameObject canvas, ForestScene.Parts forest, FilterManager filters)
        {
            var principal = SceneBuilder.Ui("PrincipalMenu", canvas);
            var buttons = SceneBuilder.Ui("Buttons", principal);
            var group = buttons.AddComponent<ToggleGroup>();
            group.allowSwitchOff = true;
            var menu = SceneBuilder.Ui("Menu", principal);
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
            SceneBuilder.Set(inventory.AddComponent<InventoryMenu>(), ("_treeSpeciesFilter", Filter<TreeSpecies>(inventory, "Species")), ("_zoneFilter", Zones(inventory)));
            var informationSubPanels = new Dictionary<InformationSubPanel, PanelData>
            {
                [InformationSubPanel.Plot] = new PanelData { GameObject = plotPanel, Toggle = Toggle("Plot", toggles, true) },
                [InformationSubPanel.Mark] = new PanelData { GameObject = Hidden("Mark", information, typeof(MarkingInformationMenu)), Toggle = Toggle("Mark", toggles) },
                [InformationSubPanel.Inventory] = new PanelData { GameObject = inventory, Toggle = Toggle("Inventory", toggles) },
            };

            var scenario = subPanels[SubPanel.Scenario].GameObject;
            var scroll = SceneBuilder.Ui("ScrollView", scenario);
            scroll.AddComponent<ScrollRectSnapper>();
            var activity = SceneBuilder.Prefab<ScenarioActivityUI>("ScenarioActivityUI", true,
                ("_scenarioActivityContentUIPrefab", SceneBuilder.Prefab<ScenarioActivityContentUI>("ScenarioActivityContentUI", true)));
            var activities = SceneBuilder.Ui("Activities", scroll).transform;
            SceneBuilder.Set(scroll.GetComponent<ScrollRect>(), ("_content", activities));
            SceneBuilder.Set(scenario.AddComponent<ScenarioUI>(), ("_scrollRect", scroll.GetComponent<ScrollRect>()), ("_scenarioActivityUIPrefab", activity),
                ("_scenarioActivityUIParent", activities), ("_topBarScenarioActivityText", SceneBuilder.Ui("TopBarScenarioActivityText", canvas).AddComponent<TextMeshProUGUI>()));

            var charts = subPanels[SubPanel.HistoIBP].GameObject;
            var histogram = SceneBuilder.Ui("Histogram", charts);
            SceneBuilder.Set(histogram.AddComponent<HistogramChart>(), ("_groupSize", 5f), ("_yAxisRoundStep", 5f), ("_categoryMaterials", Enumerable.Range(0, 10).Select(_ => new Material()).ToList()),
                ("_histogramDataProvider", SceneBuilder.Set(new TreeHistogramDataProvider(), ("_treeManager", forest.TreeManager), ("_treeProperty", nameof(TreeData.Height)),
                    ("_treeSpeciesFilter", Filter<TreeSpecies>(histogram, "Species")), ("_zoneFilter", Zones(histogram)))));
            var ibp = SceneBuilder.Ui("Ibp", charts).AddComponent<IbpChart>();
            var radar = SceneBuilder.Ui("RadarChart", ibp.gameObject).AddComponent<CanvasRadarChart>();
            radar.DataSource.AddCategory("silva", new Material());
            SceneBuilder.Set(ibp, ("_canvasRadarChart", radar), ("_groupMethodDictionary", new[] { ("Strates", "GetStratum"), ("Gros bois morts", "GetBigDeadTrees"), ("Bois morts au sol", "GetBigGroundDeadTrees"),
                ("Très gros bois vivants", "GetBigLivingTrees"), ("Dendro-microhabitats", "GetMicroHabitatCounter"), ("Essences", "GetNumberOfSpecies") }
                .Select(g => (g.Item1, (Func<int>)Delegate.CreateDelegate(typeof(Func<int>), ibp, g.Item2))).ToList()));

            var filter = subPanels[SubPanel.Filter].GameObject;
            filter.AddComponent<FilterUI>();
            SceneBuilder.Set(filters, ("_treeSpeciesFilter", Filter<TreeSpecies>(filter, "Species")));

            var action = subPanels[SubPanel.Action].GameObject;
            GameObject Tool<T>(ActionSubPanel panel) where T : Component => SceneBuilder.Ui(panel.ToString(), action).AddComponent<T>().gameObject;
            var actionSubPanels = new Dictionary<ActionSubPanel, GameObject>
            {
                [ActionSubPanel.SelectionInformation] = Tool<SelectionInformationMenu>(ActionSubPanel.SelectionInformation),
                [ActionSubPanel.EquipmentCreation] = Tool<EquipmentCreationUI>(ActionSubPanel.EquipmentCreation),
                [ActionSubPanel.AreaCreation] = Tool<AreaCreationUI>(ActionSubPanel.AreaCreation),
                [ActionSubPanel.SinglePlant] = SpeciesToggles(Tool<SingleTreePlantUI>(ActionSubPanel.SinglePlant)),
                [ActionSubPanel.LinePlant] = SpeciesToggles(Tool<LinePlantUI>(ActionSubPanel.LinePlant)),
                [ActionSubPanel.AreaPlant] = SpeciesToggles(Tool<AreaPlantUI>(ActionSubPanel.AreaPlant)),
                [ActionSubPanel.ZoneMarking] = Tool<ZoneMarkUI>(ActionSubPanel.ZoneMarking),
                [ActionSubPanel.CircleMeasure] = Tool<CircleMeasureUI>(ActionSubPanel.CircleMeasure),
            };
            SceneBuilder.Set(action.GetComponentInChildren<LinePlantUI>(true), ("_distanceChangeAction", SceneBuilder.Action("DistanceChange", "<Mouse>/scroll")));
            var selection = action.GetComponentInChildren<SelectionInformationMenu>(true);
            foreach (var field in typeof(SelectionInformationMenu).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(TMP_Text)).OrderBy(f => f.Name == "_speciesLabel"))
            {
                var row = field.Name == "_speciesLabel" ? selection.transform.Find("SpeciesText").gameObject : SceneBuilder.Ui(field.Name.Substring(1, 1).ToUpper() + field.Name.Substring(2), selection.gameObject);
                SceneBuilder.Set(selection, (field.Name, SceneBuilder.Ui(field.Name == "_speciesLabel" ? "Label" : "Value", row).AddComponent<TextMeshProUGUI>()));
            }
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
            SceneBuilder.Set(miniMap.AddComponent<MiniMap>(), ("_mapRectTransform", (object)miniMap.transform), ("_playerTransform", player));
            var legendItem = EngineLoop.NewPrefab("LegendItem");
            legendItem.AddComponent<RectTransform>();
            SceneBuilder.Ui("Color", legendItem).AddComponent<Image>();
            SceneBuilder.Ui("Label", legendItem).AddComponent<TextMeshProUGUI>();
            SceneBuilder.Set(go.AddComponent<MapGenerator>(), ("_computeShader", new ComputeShader()), ("_mapImage", image.AddComponent<RawImage>()), ("_miniMapImage", miniMap.AddComponent<RawImage>()),
                ("_zoneColorList", new List<Color> { new Color(0.6f, 0.8f, 0.4f), new Color(0.3f, 0.6f, 0.8f), new Color(0.3f, 0.6f, 0.8f), new Color(0.6f, 0.5f, 0.4f) }));
            return SceneBuilder.Set(go.AddComponent<Map>(), ("_mapImageParent", image.transform), ("_playerTransform", player), ("_legendItemPrefab", legendItem),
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
            var manager = SceneBuilder.Ui("QuestionPanels", canvas);
            Hidden("NumericalQuestionPanel", manager, typeof(NumericalQuestionPanel));
            SceneBuilder.Set(Hidden("MultiAnswerQuestionPanel", manager, typeof(MultiAnswerQuestionPanel)).GetComponent<MultiAnswerQuestionPanel>(),
                ("_answerElementPrefab", SceneBuilder.Prefab<MultiAnswerQuestionPanelElement>("AnswerElement", true)));
            SceneBuilder.Set(Hidden("FreeQuestionPanel", manager, typeof(FreeQuestionPanel)).GetComponent<FreeQuestionPanel>(),
                ("_actionMenuInputAction", SceneBuilder.Action("ActionMenu", "<Keyboard>/space")), ("_optionalEntitiesVisiblityInputAction", SceneBuilder.Action("OptionalEntitiesVisibility", "<Keyboard>/v")));
            var timer = SceneBuilder.Ui("Timer", manager);
            SceneBuilder.Set(manager.AddComponent<QuestionPanelManager>(), ("_timerObject", timer), ("_timerText", SceneBuilder.Ui("TimerText", timer).AddComponent<TextMeshProUGUI>()));
        }

        private static GameObject Hidden(string name, GameObject parent, Type component = null)
        {
            var go = SceneBuilder.Ui(name, parent);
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
            toggle.SetIsOnWithoutNotify(isOn);
            toggle.group = group;
            return toggle;
        }

        /// <summary>A filter with a toggle (on) per value of T, under a container of that name.</summary>
        private static Filter<T> Filter<T>(GameObject parent, string name) where T : Enum
        {
            var container = SceneBuilder.Ui(name, parent);
            return SceneBuilder.Set(new Filter<T>(), ("_toggleDictionary", Enum.GetValues(typeof(T)).Cast<T>().Where(v => v.ToString() != "Any")
                .ToDictionary(v => v, v => Toggle(v.ToString(), container, true))));
        }

        private static Filter<EdenTypeTools.LAND_TAG> Zones(GameObject parent) => Filter<EdenTypeTools.LAND_TAG>(parent, "Zones");

        /// <summary>A plant panel's species toggles, each naming its species with a SpeciesText.</summary>
        private static GameObject SpeciesToggles(GameObject panel)
        {
            var parent = SceneBuilder.Ui("Species", panel);
            foreach (TreeSpecies species in Enum.GetValues(typeof(TreeSpecies)))
            {
                var toggle = Toggle(species.ToString(), parent, species == TreeSpecies.Oak);
                var label = SceneBuilder.Ui("Label", toggle.gameObject);
                label.AddComponent<TextMeshProUGUI>();
                SceneBuilder.Set(label.AddComponent<SpeciesText>(), ("_treeSpecies", species));
            }
            SceneBuilder.Set(panel.GetComponents<MonoBehaviour>().Last(), ("_speciesToggleParent", parent.transform));
            return panel;
        }

        private static Transform Handle(string name, GameObject parent)
        {
            var renderer = SceneBuilder.Renderer(name, parent);
            SceneBuilder.Set(renderer.gameObject.AddComponent<RendererMaterialAccessor>(), ("_renderer", renderer), ("_colors", new List<Color> { Color.white, Color.yellow }));
            return renderer.transform;
        }

        private static Dictionary<TreeSpecies, Sapling> Saplings()
            => Enum.GetValues(typeof(TreeSpecies)).Cast<TreeSpecies>().ToDictionary(s => s, s => SceneBuilder.Prefab<Sapling>(s + "Sapling"));

        private static Dictionary<InternalEquipmentType, ForestEquipment> Equipments()
            => new[] { InternalEquipmentType.PicnicTable, InternalEquipmentType.Watchtower, InternalEquipmentType.Fence }
                .ToDictionary(e => e, e => SceneBuilder.Prefab<ForestEquipment>(e.ToString()));

        private static SaplingPlaceholder SaplingPlaceholder()
        {
            var prefab = EngineLoop.NewPrefab("SaplingPlaceholder");
            var validators = new List<IPlantPositionValidator> { prefab.AddComponent<MapLimitPlantPositionValidator>(), prefab.AddComponent<TreeCollisionPlantPositionValidator>() };
            prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            var renderer = prefab.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { new Material() };
            return SceneBuilder.Set(prefab.AddComponent<SaplingPlaceholder>(), ("_validMaterial", new Material()), ("_invalidMaterial", new Material()),
                ("_meshRenderer", renderer), ("_plantPositionValidators", validators));
        }

        private static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>(true);
    }
}
