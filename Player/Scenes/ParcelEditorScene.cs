/*
 * Builds the parcel editor scene in code. It builds the forest first and wires it, then creates
 * the editor object, whose plot initializer points at each forest manager and BRG. Next come the
 * cameras, the cursor with its shapes, and a canvas holding the login panel and the hidden editor
 * menu. The last step is one SceneBuilder.Set that gives the manager every reference. Controls are
 * made by small helpers that name a UI object and attach a listener. Panels find their own
 * controls by child name through Child, so each lookup comes after the SceneBuilder call that
 * fills that panel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CYVARO.MisaRia.ParcelEditor;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MisaRia.Player
{
    /// <summary>
    /// Scene "ParcelEditor": the forest (ForestScene, its references filled within it) with the editor's terrain
    /// manager; the camera looking down on the parcel (tagged MainCamera) and its overlay camera; the selection
    /// cursor (square, circle, cell and line shapes); the roots of the selected and marked tiles and their prefabs
    /// (a mark prefab per mark type); the editor manager; and a canvas with the login panel (connect, load, offline)
    /// and the editor menu, hidden until the login: a toggle per panel (Création, Fichier, Édition) over the side
    /// panel that holds them (hidden until chosen), the help panel, the "N années sur M" pop-up and the quit button.
    /// Each control calls the panel method that its name says, as the scene file's persistent listeners do.
    /// </summary>
    public static class ParcelEditorScene
    {
        /// <summary>
        /// Array order is the mark index, from None = 0 to Full = 6. The mark buttons pass that
        /// index to onMark, and _marksPrefabs follows the same order, so button i and prefab i
        /// stand for the same mark.
        /// </summary>
        private static readonly string[] MarkNames = { "None", "Keep", "Cut", "Skid", "Unblock", "Log", "Full" };

        public static void Build()
        {
            // The forest parts are built first, because the plot initializer below takes each of
            // them.
            var forest = ForestScene.Build();
            SceneBuilder.Wire();
            new GameObject("EventSystem").AddComponent<EventSystem>();

            var editor = SceneBuilder.Object("ParcelEditor");
            var manager = editor.AddComponent<parcelEditorManager>();
            // Each forest manager and BRG goes to its own field: the shrub BRG to
            // _shrubBrgManager, the sub-vegetation BRG to _subVegeBrgManager, and so on.
            var plot = SceneBuilder.Events(SceneBuilder.Set(editor.AddComponent<parcelEditorPlotInitializer>(), ("_silvaTerrain", forest.SilvaTerrain),
                ("_treeManager", forest.TreeManager), ("_deadTreeManager", forest.DeadTrees), ("_stumpManager", forest.Stumps), ("_shrubManager", forest.Shrubs),
                ("_subVegetationManager", forest.SubVegetation), ("_treeBrgManager", forest.TreeBrgManager), ("_shrubBrgManager", forest.ShrubBrg),
                ("_deadTreeBrgManager", forest.DeadTreeBrg), ("_stumpBrgManager", forest.StumpBrg), ("_subVegeBrgManager", forest.SubVegetationBrg)));

            var eye = SceneBuilder.Object("Camera");
            // The tag lets Camera.main find this camera, which PlayerHost's "point" command needs.
            eye.tag = "MainCamera";
            eye.AddComponent<Camera>();
            var overlay = SceneBuilder.Object("OverlayCamera", eye);
            // The overlay camera is a child of the main camera and starts disabled.
            overlay.AddComponent<Camera>().enabled = false;
            var cursor = SceneBuilder.Object("Cursor");
            var shapes = SceneBuilder.Object("Shapes", cursor);
            // Makes a renderer under the Shapes root and returns its GameObject for one of the
            // cursor fields.
            GameObject Shape(string name) => SceneBuilder.Renderer(name, shapes).gameObject;

            var canvas = SceneBuilder.Ui("Canvas");
            var login = SceneBuilder.Ui("LoginPanel", canvas);
            // Loading from the login panel calls manager.connectionAllowed through _onLoad, while
            // the offline button calls connectionNotAllowed.
            var onLoad = new UnityEvent();
            onLoad.AddListener(manager.connectionAllowed);
            SceneBuilder.Fill(SceneBuilder.Set(login.AddComponent<parcelEditorLoginPanel>(), ("_onLoad", onLoad)), null);
            Button("OfflineButton", login, manager.connectionNotAllowed);
            // The menu starts hidden and shows only after the login, as the overview describes.
            var menu = Hidden("EditorMenu", canvas);
            // BuildMenu returns the edition panel, and the selection information below is built
            // inside it.
            var edition = BuildMenu(menu, manager);

            // The manager gets the cursor manager holding four shapes, the selected and marked
            // tile roots, one selection tile prefab and seven mark prefabs.
            SceneBuilder.Set(manager, ("_plotInitializer", plot), ("_parcelEditorCam", eye.AddComponent<parcelEditorCamManager>()), ("_parcelEditorMenuRoot", menu),
                ("_parcelEditorLoginMenuRoot", login), ("_infoMenuSelection", BuildSelectionInformation(edition)),
                ("_cursor", SceneBuilder.Set(cursor.AddComponent<parcelEditorCursorManager>(), ("_rootCursor", shapes.transform), ("_cursorSquare", Shape("Square")),
                    ("_cursorCircle", Shape("Circle")), ("_cursorCell", Shape("Cell")), ("_cursorLine", Shape("Line")))),
                ("_rootSelectedTiles", SceneBuilder.Object("SelectedTiles").transform), ("_selectionTileRenderer", Tile("SelectedTile")),
                ("_overlayCam", overlay.AddComponent<overlayCamManager>()), ("_rootMarkedTiles", SceneBuilder.Object("MarkedTiles").transform),
                ("_marksPrefabs", MarkNames.Select(m => Tile("Mark" + m)).ToList()));
        }

        /// <summary>The editor menu's toggles, panels, help, pop-up and quit button; returns the edition panel.</summary>
        private static GameObject BuildMenu(GameObject menu, parcelEditorManager manager)
        {
            // The toggles sit in a group, and the side panel below holds the panels that the
            // toggles choose between.
            var toggles = SceneBuilder.Ui("Toggles", menu);
            var group = toggles.AddComponent<ToggleGroup>();
            // Lets every toggle be off at once, so the side panel can show no panel.
            group.allowSwitchOff = true;
            var side = SceneBuilder.Ui("SidePanel", menu);
            var creation = BuildCreation(side);
            var file = BuildFile(side);
            var edition = BuildEdition(side);
            // Object names are ASCII ("Creation", "File", "Edition"), while the labels keep the
            // accented text. The list follows the array order, so labels[2] is the Édition label.
            var labels = new[] { "Création", "Fichier", "Édition" }.Select(name =>
            {
                var toggle = SceneBuilder.Ui(name == "Création" ? "Creation" : name == "Fichier" ? "File" : "Edition", toggles).AddComponent<Toggle>();
                toggle.group = group;
                var label = SceneBuilder.Ui("Label", toggle.gameObject).AddComponent<TextMeshProUGUI>();
                label.text = name;
                return label;
            }).ToList();
            // The help panel starts hidden, and its close button hides it again.
            var help = Hidden("HelpPanel", menu);
            SceneBuilder.Ui("Text", help).AddComponent<TextMeshProUGUI>().text = "Clic : sélectionner, Maj : ajouter, Ctrl : retirer, Échap : tout désélectionner, Suppr : supprimer, R : recentrer, O : orthographique";
            Button("CloseButton", help, () => help.SetActive(false));
            // The pop-up starts hidden and is filled before being passed to the menu as
            // _popupUpdateAge.
            var popup = Hidden("AdvancePopup", menu).AddComponent<advancePopupManager>();
            SceneBuilder.Fill(popup, null);
            Button("QuitButton", menu, manager.closeParcelEditor);
            // MenuPanel.PARCEL maps to the creation panel, INFOS to the file panel and CHARTS to
            // the edition panel. The inspector and action dictionaries are empty.
            // _toggleParcelEdition is the Toggle on the Édition label's parent.
            SceneBuilder.Set(menu.AddComponent<parcelEditorMenu>(), ("_sidePanel", side), ("_helpPanel", help), ("_togglesMenu", group), ("_popupUpdateAge", popup),
                ("_mainMenuPanels", new Dictionary<MenuPanel, GameObject> { [MenuPanel.PARCEL] = creation, [MenuPanel.INFOS] = file, [MenuPanel.CHARTS] = edition }),
                ("_inspectorMenuPanels", new Dictionary<InfoSubType, GameObject>()), ("_actionMenuPanels", new Dictionary<ActionSubType, GameObject>()),
                ("_toggleParcelEdition", labels[2].transform.parent.GetComponent<Toggle>()), ("_toggleParcelEditionText", labels[2]), ("_menuFile", file.GetComponent<parcelEditorMenuFile>()));
            return edition;
        }

        /// <summary>The creation panel: sizes, heights, map folder and images, population and the species table (a line prefab per species).</summary>
        private static GameObject BuildCreation(GameObject side)
        {
            // SliderDensity is looked up under the line prefab, so the prefab needs that child.
            // The slider is capped at 100 and kept to whole numbers.
            var line = SceneBuilder.Prefab<essenceLineManager>("EssenceLine", true);
            var density = Child<Slider>(line, "SliderDensity");
            density.maxValue = 100f;
            density.wholeNumbers = true;
            // Each line's density slider reports to the line's own handler.
            density.onValueChanged.AddListener(line.onUpdateValueSlider);
            var panel = Hidden("Creation", side);
            var creation = SceneBuilder.Set(panel.AddComponent<parcelEditorMenuCreation>(), ("_lineTreeSpeciesPrefab", line.gameObject),
                ("_colorEssenceA", new Color(0.9f, 0.9f, 0.85f)), ("_colorEssenceB", new Color(0.8f, 0.85f, 0.8f)));
            // Fill runs before the Child lookups below, which expect the panel's controls to
            // exist.
            SceneBuilder.Fill(creation, null);
            // Defaults are set without notify, so no handler runs while the scene is built. The
            // five Pop fields also revalidate the population parameters when editing ends.
            foreach (var (name, text) in new[] { ("ParcelWidth", "100"), ("ParcelHeight", "100"), ("ParcelCelSize", "0.5"), ("ParcelHeightMin", "0"), ("ParcelHeightMax", "10"),
                ("ParcelHeightWater", "0"), ("PopAge", "30"), ("PopDensity", "500"), ("PopMicroHab", "10"), ("PopSingularity", "10"), ("PopNbSeed", "5") })
            {
                var input = Child<TMP_InputField>(creation, "InputField" + name);
                input.SetTextWithoutNotify(text);
                if (name.StartsWith("Pop"))
                {
                    input.onEndEdit.AddListener(_ => creation.onValidatePopParam());
                }
            }
            Child<TMP_Dropdown>(creation, "DropDownMapType").onValueChanged.AddListener(creation.onDropMapType);
            var regeneration = Child<TMP_Dropdown>(creation, "DropDownPopRegeType");
            // Four options. Value 2, "Pondérée", is set without notify.
            regeneration.AddOptions(new List<string> { "Aucune", "Uniforme", "Pondérée", "Proportionnelle" });
            regeneration.SetValueWithoutNotify(2);
            Child<Button>(creation, "PopulateButton").onClick.AddListener(creation.onParcelPopulate);
            Child<Button>(creation, "LoadTreesButton").onClick.AddListener(creation.onParcelLoadTrees);
            // These three buttons are made directly on the panel, unlike the controls that Child
            // finds.
            Button("FolderMapButton", panel, creation.onClickFolderMap);
            Button("RefImageButton", panel, creation.onClickRefImage);
            Button("GenerateButton", panel, creation.onParcelGeneration);
            return panel;
        }

        /// <summary>The file panel: local load and save, and the online elements with their load and save pop-ups (a line prefab each).</summary>
        private static GameObject BuildFile(GameObject side)
        {
            // The panel starts hidden. BuildMenu later takes its parcelEditorMenuFile component
            // for _menuFile.
            var panel = Hidden("File", side);
            var file = panel.AddComponent<parcelEditorMenuFile>();
            Button("LoadButton", panel, file.onClickLoadParcel);
            Button("SaveButton", panel, file.onClickSaveParcel);
            var online = SceneBuilder.Ui("OnlineElements", panel);
            Button("LoadOnlineButton", online, file.onClickLoadOnline);
            Button("SaveOnlineButton", online, file.onClickSaveOnline);
            // The load and save pop-ups are not hidden here. Each has its own ValidateButton and
            // CancelButton, so those names repeat under different parents.
            var load = SceneBuilder.Ui("LoadPopup", panel);
            Button("ValidateButton", load, file.onOnlineLoadValidate);
            Button("CancelButton", load, file.onOnlineLoadCancel);
            var save = SceneBuilder.Ui("SavePopup", panel);
            var name = SceneBuilder.Ui("NameAddParcel", save).AddComponent<TMP_InputField>();
            Button("AddButton", save, file.onAddParcelOnline);
            Button("ValidateButton", save, file.onOnlineSaveValidate);
            Button("CancelButton", save, file.onOnlineSaveCancel);
            // A line prefab whose Button calls onClicLoad when loading is true and onClicSave
            // otherwise.
            plotLineManager Line(string prefab, bool loading)
            {
                var line = SceneBuilder.Prefab<plotLineManager>(prefab, true);
                line.gameObject.AddComponent<Button>().onClick.AddListener(loading ? line.onClicLoad : line.onClicSave);
                return line;
            }
            // Each pop-up's list goes into its own "Content" child.
            SceneBuilder.Set(file, ("_loadPopup", load), ("_savePopup", save), ("_contentLoadPopup", SceneBuilder.Ui("Content", load).transform),
                ("_contentSavePopup", SceneBuilder.Ui("Content", save).transform), ("_nameAddParcel", name), ("_rootOnlineElements", online),
                ("_prefabLinePlotLoading", Line("LoadLine", true).gameObject), ("_prefabLinePlotSaving", Line("SaveLine", false).gameObject));
            return panel;
        }

        /// <summary>
        /// The edition panel: years, selection (shape, size, kinds), marks and actions, planting (species check prefab,
        /// ages, distance), beacon tag and text, and the species parameters (five growth points).
        /// </summary>
        private static GameObject BuildEdition(GameObject side)
        {
            // The panel starts hidden. The species-check prefab gets a RectTransform, a Toggle and
            // a "Text" child with a text component.
            var panel = Hidden("Edition", side);
            var edition = panel.AddComponent<parcelEditorMenuEdition>();
            var check = EngineLoop.NewPrefab("SpeciesCheck");
            check.AddComponent<RectTransform>();
            check.AddComponent<Toggle>();
            SceneBuilder.Ui("Text", check).AddComponent<TextMeshProUGUI>();
            var sizeRoot = SceneBuilder.Ui("SizeSelection", panel);
            // The size slider has a maximum of 20 and starts at 4.
            var size = Slider("SliderSizeSelection", sizeRoot, 20f, 4f, edition.onChangeSelectionSize);
            List<TMP_InputField> Growth(string name)
                => Enumerable.Range(0, 5).Select(i => SceneBuilder.Ui($"{name}{i}", panel).AddComponent<TMP_InputField>()).ToList();
            SceneBuilder.Set(edition, ("_prefabSpeciesCheck", check), ("_rootSizeSelection", sizeRoot), ("_sliderSizeSelection", size),
                ("_textSizeSelection", SceneBuilder.Ui("TextSizeSelection", sizeRoot).AddComponent<TextMeshProUGUI>()),
                ("_inputSpeciesGrowthAge", Growth("InputSpeciesGrowthAge")), ("_inputSpeciesGrowthSpeed", Growth("InputSpeciesGrowthSpeed")));
            // Runs after Set, so the references given above are in place. Every Child lookup on
            // this panel comes after it.
            SceneBuilder.Fill(edition, null);
            // The size selection is hidden only after the panel has been filled.
            sizeRoot.SetActive(false);

            var shape = SceneBuilder.Ui("SelectionType", panel).AddComponent<TMP_Dropdown>();
            shape.AddOptions(new List<string> { "Carré", "Cercle", "Cellule", "Ligne" });
            // Value 2 is "Cellule", set without notify.
            shape.SetValueWithoutNotify(2);
            shape.onValueChanged.AddListener(edition.onChangeSelectionType);
            // All six selection kinds start on, and any change calls one shared handler.
            foreach (var toggle in new[] { "Tree", "Shrub", "GroundTrunk", "Stump", "SubVeg", "Beacon" }.Select(k => Child<Toggle>(edition, "ToggleSelection" + k)))
            {
                toggle.SetIsOnWithoutNotify(true);
                toggle.onValueChanged.AddListener(_ => edition.onToggleSelectionObject());
            }
            Child<TMP_InputField>(edition, "InputFieldNbYears").SetTextWithoutNotify("10");
            Button("UpdateYearButton", panel, edition.onClickButtonUpdateYear);
            for (int i = 0; i < MarkNames.Length; i++)
            {
                // Copies i so that each button keeps its own index. The loop variable is shared by
                // every iteration, so capturing it directly would give every lambda the final
                // value, 7.
                int mark = i;
                Button("Mark" + MarkNames[i], panel, () => edition.onMark(mark));
            }
            // Action indices: 0 applies the thinning, 1 deletes and 2 plants a beacon.
            Button("ApplyThinningButton", panel, () => edition.onAction(0));
            Button("DeleteButton", panel, () => edition.onAction(1));
            Button("PlantBeaconButton", panel, () => edition.onAction(2));
            var ageMin = Child<TMP_InputField>(edition, "InputFieldPlantTreeAgeMin");
            // Plant ages default to 5 for the minimum and 10 for the maximum. Ending an edit of
            // the minimum calls checkNbYears.
            ageMin.SetTextWithoutNotify("5");
            ageMin.onEndEdit.AddListener(_ => edition.checkNbYears());
            Child<TMP_InputField>(edition, "InputFieldPlantTreeAgeMax").SetTextWithoutNotify("10");
            // The planting distance slider has a maximum of 20 and starts at 5.
            Slider("SliderDistPlant", panel, 20f, 5f, edition.onChangePlantDist);
            Button("PlantButton", panel, edition.onPlant);
            Button("EditBeaconButton", panel, edition.onEditBeacon);
            Child<TMP_Dropdown>(edition, "DropdownSpecies").onValueChanged.AddListener(edition.onDropDownSpecies);
            Child<Slider>(edition, "SliderSpeciesCompaction").onValueChanged.AddListener(edition.onChangeSpeciesCompaction);
            Child<Slider>(edition, "SliderSpeciesSingularity").onValueChanged.AddListener(edition.onChangeSpeciesSingularity);
            Child<Slider>(edition, "SliderSpeciesMicroHabitat").onValueChanged.AddListener(edition.onChangeSpeciesMicroHabitat);
            Button("UpdateSpeciesButton", panel, edition.onUpdateSpeciesValues);
            return panel;
        }

        /// <summary>
        /// The tile information (001 SelectionInformationMenu) in the edition panel: the tile texts, then each title and
        /// root (hidden until shown) with the texts declared after it; a micro-habitat text sits in a row of its own,
        /// which the code shows or hides.
        /// </summary>
        private static SelectionInformationMenu BuildSelectionInformation(GameObject edition)
        {
            // Walks the non-public instance fields that SelectionInformationMenu declares, and
            // relies on them coming back in declaration order. A GameObject field opens a group,
            // and the text fields after it are placed inside that group.
            var menu = SceneBuilder.Ui("SelectionInformation", edition).AddComponent<SelectionInformationMenu>();
            var parent = menu.gameObject;
            foreach (var field in typeof(SelectionInformationMenu).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // The object name drops the field name's first character and capitalizes the
                // second, so "_treeRoot" becomes "TreeRoot".
                string name = char.ToUpperInvariant(field.Name[1]) + field.Name.Substring(2);
                if (field.FieldType == typeof(GameObject))
                {
                    var group = Hidden(name, menu.gameObject);
                    // Only a group whose name ends in "Root" becomes the parent for later texts.
                    // Any other GameObject field is made as a hidden child of the menu, and the
                    // parent stays unchanged.
                    parent = name.EndsWith("Root") ? group : parent;
                    SceneBuilder.Set(menu, (field.Name, group));
                    continue;
                }
                // Under TreeMicroHabitatRoot, a text named "XText" gets its own row named "X".
                // Everywhere else, texts go straight into the current parent.
                var row = parent.name == "TreeMicroHabitatRoot" ? SceneBuilder.Ui(name.Replace("Text", ""), parent) : parent;
                SceneBuilder.Set(menu, (field.Name, SceneBuilder.Ui(name, row).AddComponent<TextMeshProUGUI>()));
            }
            return menu;
        }

        /// <summary>
        /// Find looks up the named child under the panel. A missing child makes Find return null,
        /// and GetComponent then throws.
        /// </summary>
        private static T Child<T>(Component panel, string name) where T : Component => panel.transform.Find(name).GetComponent<T>();

        private static GameObject Hidden(string name, GameObject parent)
        {
            var go = SceneBuilder.Ui(name, parent);
            go.SetActive(false);
            return go;
        }

        private static Button Button(string name, GameObject parent, UnityAction onClick)
        {
            var button = SceneBuilder.Ui(name, parent).AddComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// maxValue is set before the value, because Unity's Slider clamps to its default maximum
        /// of 1, which would turn 4 into 1.
        /// </summary>
        private static Slider Slider(string name, GameObject parent, float max, float value, UnityAction<float> onChange)
        {
            var slider = SceneBuilder.Ui(name, parent).AddComponent<Slider>();
            slider.maxValue = max;
            slider.SetValueWithoutNotify(value);
            slider.onValueChanged.AddListener(onChange);
            return slider;
        }

        /// <summary>A tile prefab: a plain renderer in place of the highlight quad.</summary>
        private static GameObject Tile(string name)
        {
            // The "Mesh" renderer is the tile prefab's only part.
            var prefab = EngineLoop.NewPrefab(name);
            SceneBuilder.Renderer("Mesh", prefab);
            return prefab;
        }
    }
}
