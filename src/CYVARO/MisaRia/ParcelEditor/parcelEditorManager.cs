/*
 * Builds and edits a forest parcel in a Unity scene through the Eden simulator bindings. It writes
 * the input map images into a ground-texture folder and asks EdenParcelManager to make, seed and
 * age the parcel. The result is saved to a working file and reloaded for display. One
 * MonoBehaviour, reached through a static instance, holds all editor state. Each frame, Update
 * either advances the simulation by one year or, when the camera allows keyboard use, handles
 * camera keys and cursor selection. Selected cells live in Eden's selection map as cells equal to
 * _selectionMapValue, which the marking, planting, beacon and tile-drawing methods all read back,
 * and online load and save exchange zipped parcel files through ParcelRequester.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Text;
using System.IO;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.Shrubs;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Common.Lms;
using System.IO.Compression;

namespace CYVARO.MisaRia.ParcelEditor {
    /// <summary>
    /// Manager of the editor of parcel
    /// Handling input/interface for the edition of a parcel
    /// </summary>
    public class parcelEditorManager : MonoBehaviour
    {
        /// <summary>
        /// Builds and updates the displayed forest. Loading, partial updates, cell lookups of trees
        /// and shrubs and every highlight call go through it.
        /// </summary>
        [SerializeField]
        parcelEditorPlotInitializer _plotInitializer;
        /// <summary>
        /// Camera controller. Its keyboardAllowed answer decides each frame whether camera keys and
        /// selection run, and its Camera component casts the mouse ray onto the terrain.
        /// </summary>
        [SerializeField]
        parcelEditorCamManager _parcelEditorCam;

        //Root object of the editor menu
        [SerializeField]
        GameObject _parcelEditorMenuRoot;

        //Root object of the login menu
        [SerializeField]
        GameObject _parcelEditorLoginMenuRoot;

        //Path of the maps used for the creation
        Dictionary<INPUT_MAP_TYPE, string> _imagesPath;
        /// <summary>
        /// File name each map type is written under inside _folderMap, filled by initInputMapName.
        /// _imagesPath holds the source path per type; an empty source path makes generation write
        /// a black image for that type instead of copying one.
        /// </summary>
        Dictionary<INPUT_MAP_TYPE, string> _inputMapName;

        //Parameter of creation
        int _parcelWidth;
        /// <summary>
        /// Width and height are in the same units as _tileSize. Generation divides them by
        /// _tileSize to size the default black images, so 100 / 0.5 gives 200 pixels per side.
        /// </summary>
        int _parcelHeight;
        float _tileSize;
        /// <summary>
        /// Only the difference max minus min reaches MakeParcel, as the height range, while the
        /// water height goes separately to ParcelSetWaterLevel.
        /// </summary>
        float _parcelMinHeight;
        float _parcelMaxHeight;
        float _parcelWaterHeight;

        //Parameter of population
        int _popAge;
        int _popDensity;
        /// <summary>
        /// Micro-habitat and singularity are percentages: both are divided by 100 before they reach
        /// Eden, so 25 becomes 0.25.
        /// </summary>
        int _popMicroHab;
        int _popSingularity;
        int _popNbSeed;
        /// <summary>
        /// Set from a menu index in setParcelPop. It is turned into Eden's native mode value only
        /// when a parcel or terrain is generated.
        /// </summary>
        EdenTypeTools.REGENERATION_MODE _popRegenerationMode;

        //Name of the final folder with all the maps. Is set to 'Data/GroundTextures/[_mapName]
        string _folderMap;
        /// <summary>
        /// Last folder name of _folderMap. While it is empty, searchImagesRefInFolder does nothing
        /// and generation falls back to the name Default.
        /// </summary>
        string _mapName;

        //Bool for the update popup
        bool _shouldUpdateAdvancePopup;
        /// <summary>
        /// Yearly advance counters. manageUpdatePopup runs one simulated year per frame while
        /// current is below goal, so a goal of 30 takes 30 frames plus one closing frame that
        /// reloads the parcel.
        /// </summary>
        int _currentAdvanceUpdate;
        int _goalAdvanceUpdate;

        //Edition mode
        bool _editionMode;
        /// <summary>
        /// Filters for the entity kinds that marking and mark display act on. All start true in
        /// Awake and are replaced together by setSelectionObjects.
        /// </summary>
        bool _editionSelectionTree;
        bool _editionSelectionShrub;
        bool _editionSelectionTrunk;
        bool _editionSelectionStump;
        bool _editionSelectionSubVeg;
        bool _editionSelectionBeacon;
        [SerializeField]
        parcelEditorCursorManager _cursor;

        /// <summary>
        /// Last cell under the mouse, kept so the cursor is only moved when the hovered cell
        /// changes.
        /// </summary>
        uint _oldMouseU;
        uint _oldMouseV;

        /// <summary>
        /// Tree or shrub picked by a single-cell selection. It is kept so its highlight can later
        /// be removed or turned back into a mark colour, and it is cleared on every load and
        /// partial update.
        /// </summary>
        TreeData _selectedTree;
        ShrubData _selectedShrub;
        [Header("Root transform for panel with tile info")]
        [SerializeField]
        SelectionInformationMenu _infoMenuSelection;

        //Root transform for the highlight tiles prefab
        public Transform _rootSelectedTiles;
        /// <summary>
        /// Prefab instantiated under _rootSelectedTiles once for every selected cell, each time the
        /// selection markers are rebuilt.
        /// </summary>
        public GameObject _selectionTileRenderer;
        /// <summary>
        /// Switched on and off together with edition mode.
        /// </summary>
        public overlayCamManager _overlayCam;
        public Transform _rootMarkedTiles;
        /// <summary>
        /// Marker prefabs indexed by mark type in showMarkedTile: 0 none, 1 keep, 2 cut, 3 skid, 4
        /// unblock, 5 log, 6 full. With a shorter list, the kinds past its end show no marker.
        /// </summary>
        public List<GameObject> _marksPrefabs;

        /// <summary>
        /// Value written into Eden's selection map for a selected cell, while 0 is written to
        /// deselect. Every reader compares cells against this exact value, and the MarkRegion calls
        /// receive it as the region to act on.
        /// </summary>
        uint _selectionMapValue = 200;

        /// <summary>
        /// Record which entity kinds changed since the last partial update. partialUpdateParcel
        /// passes them to the plot initializer and then resets them.
        /// </summary>
        bool _treeMarked;
        bool _shrubMarked;
        bool _trunkMarked;
        bool _stumpMarked;
        bool _subVegMarked;
        bool _beaconMarked;

        //Last point of line, to make more precise line possible
        int _lastLineU;
        /// <summary>
        /// A value of -1 means no line start is pending. manageSelectionLine stores the first point
        /// here and draws the segment when the second point arrives.
        /// </summary>
        int _lastLineV;

        //Distance minimum between tree for random plantation
        float _distMinForPlantation;

        /// <summary>
        /// Relative folders under the working directory. The recent folder holds the working save
        /// that every refresh reloads, lastVersion on close, and the online download and upload
        /// area.
        /// </summary>
        static string _groundBaseFolder = "Data/GroundTextures";
        static string _dataBaseFolder = "Data";
        static string _forestBaseFolder = "Data/Plots";
        static string _recentBaseFolder = "Data/RecentJS";

        /// <summary>
        /// One entry per input map image. Awake enumerates the values to give both dictionaries one
        /// key per type.
        /// </summary>
        public enum INPUT_MAP_TYPE {
            ELEVATION,
            WATER_MASK,
            BOULDERS_MASK,
            PATHS_MASK,
            LAND,
            SELECTION,
            COMPACTION,
            DECOMPACTING
        }

        /// <summary>
        /// Only one parcelEditorManager is allowed
        /// </summary>
        static parcelEditorManager _instance;

        /// <summary>
        /// Returns the first instance whose Awake ran, since a later instance does not replace it.
        /// The value is null before any Awake has run.
        /// </summary>
        public static parcelEditorManager getInstance() {
            return _instance;
        }

        /// <summary>
        /// Init class
        /// </summary>
        private void Awake() {
            // Eden's log file is set before any other Eden call in the editor.
            EdenInterface.SetLogFile("", "edenDebugLog.txt");
            if (_instance == null){
                _instance = this;
            }
            
            _imagesPath = new Dictionary<INPUT_MAP_TYPE, string>();
            _inputMapName = new Dictionary<INPUT_MAP_TYPE, string>();
            // Every map type gets an entry in both dictionaries, so later indexing with any
            // INPUT_MAP_TYPE finds a key; empty paths mean no source image yet.
            foreach (INPUT_MAP_TYPE map in Enum.GetValues(typeof(INPUT_MAP_TYPE))) {
                _imagesPath.Add(map,"");
                _inputMapName.Add(map, "");
            }
            _mapName = "";
            // Until a map name is chosen, the folder points at the Default subfolder, the same
            // name generation falls back to.
            _folderMap = getGroundBaseFolder() + "/Default";
            initInputMapName();

            // Only the height gets a start value here; the other size fields keep their defaults
            // until setParcelSize sets them.
            _parcelHeight = 100;

            _shouldUpdateAdvancePopup = false;

            _editionMode = false;
            // The cell cursor is the starting shape, and the six filters below all start enabled.
            setSelectionType(parcelEditorCursorManager.CURSOR_TYPE.CELL);
            _editionSelectionTree = true;
            _editionSelectionShrub = true;
            _editionSelectionTrunk = true;
            _editionSelectionStump = true;
            _editionSelectionSubVeg = true;
            _editionSelectionBeacon = true;

            _treeMarked = false;
            _shrubMarked = false;
            _trunkMarked = false;
            _stumpMarked = false;
            _subVegMarked = false;
            _beaconMarked = false;

            // Hides the tile info panel. The edition menu is touched only if its instance already
            // exists.
            clearSelectedInfo();
            
            _distMinForPlantation = 5;

            // The editor menu stays hidden and the login menu shown until the login answer arrives
            // through connectionAllowed or connectionNotAllowed.
            _parcelEditorMenuRoot.SetActive(false);
            _parcelEditorLoginMenuRoot.SetActive(true);
        }

        /// <summary>
        /// Update class at each frame
        /// </summary>
        void Update()
        {
            //With the advance popup, ignore inputs
            if(_shouldUpdateAdvancePopup){
                // While a yearly advance runs, each frame advances one year and all camera and
                // selection input is skipped.
                manageUpdatePopup();
                return;
            }

            // The camera's keyboard permission gates the camera keys, and manageSelection uses the
            // same flag to hide the cursor.
            bool allowed = _parcelEditorCam.keyboardAllowed();
            if (allowed){
                managePlotInputs();
            }
            
            manageSelection(allowed);
        }

        public static string getGroundBaseFolder() {
            return _groundBaseFolder;
        }

        public static string getDataBaseFolder() {
            return _dataBaseFolder;
        }

        public static string getForestBaseFolder() {
            return _forestBaseFolder;
        }

        public static string getForestRecentFolder() {
            return _recentBaseFolder;
        }

        /// <summary>
        /// Called when the user leave the parcel editor
        /// </summary>
        public void closeParcelEditor() {
            // Creates the recent folder if needed, saves the current Eden parcel there as
            // lastVersion, then quits. Inside the Unity editor, Application.Quit has no effect.
            Directory.CreateDirectory(_recentBaseFolder);
            EdenParcelManager.Save(_recentBaseFolder + "/lastVersion");
            Application.Quit();
        }

        /// <summary>
        /// Enable online UI elements
        /// Called from login manager when response of connection is true
        /// </summary>
        public void connectionAllowed() {
            // Both login outcomes open the editor menu and hide the login menu; only the
            // online-element flag differs.
            _parcelEditorMenuRoot.SetActive(true);
            _parcelEditorLoginMenuRoot.SetActive(false);
            parcelEditorMenu.getInstance().enableOnlineElement(true);
        }

        /// <summary>
        /// Disable online UI elements
        /// Called from login manager when response of connection is false
        /// </summary>
        public void connectionNotAllowed() {
            _parcelEditorMenuRoot.SetActive(true);
            _parcelEditorLoginMenuRoot.SetActive(false);
            parcelEditorMenu.getInstance().enableOnlineElement(false);
        }

        /// <summary>
        /// Set the reference path for a specified map type
        /// </summary>
        /// <param name="map">Map type</param>
        /// <param name="imageRefPath">Path of images</param>
        public void setImageRefPath(INPUT_MAP_TYPE map, string imageRefPath) {
            // Overwrites the source path for one map type. An empty path makes the next generation
            // write a black image for that type.
            _imagesPath[map] = imageRefPath;
        }

        public string getImageRefPath(INPUT_MAP_TYPE map) {
            return _imagesPath[map];
        }

        /// <summary>
        /// Stores the size and height settings for the next generation; nothing is sent to Eden
        /// here.
        /// </summary>
        public void setParcelSize(int width, int height, float tileSize, float minHeight, float maxHeight, float waterHeight) {
            _parcelWidth = width;
            _parcelHeight = height;
            _tileSize = tileSize;
            _parcelMinHeight = minHeight;
            _parcelMaxHeight = maxHeight;
            _parcelWaterHeight = waterHeight;
        }

        /// <summary>
        /// Maps a menu index to a regeneration mode: 0 None, 1 Uniform, 2 Weighted, 3 Proportional.
        /// Any other value falls back to Weighted.
        /// </summary>
        public void setParcelPop(int age, int density, int microHab, int singularity, int nbSeed, int rege) {
            _popAge = age;
            _popDensity = density;
            _popMicroHab = microHab;
            _popSingularity = singularity;
            _popNbSeed = nbSeed;
            switch (rege) {
                case 0:
                    _popRegenerationMode = EdenTypeTools.REGENERATION_MODE.None;
                    break;
                case 1:
                    _popRegenerationMode = EdenTypeTools.REGENERATION_MODE.Uniform;
                    break;
                case 2:
                    _popRegenerationMode = EdenTypeTools.REGENERATION_MODE.Weighted;
                    break;
                case 3:
                    _popRegenerationMode = EdenTypeTools.REGENERATION_MODE.Proportional;
                    break;
                default:
                    _popRegenerationMode = EdenTypeTools.REGENERATION_MODE.Weighted;
                    break;
            }
        }

        /// <summary>
        /// Create the final parcel files and init a parcel edition
        /// </summary>
        public void generateParcel() {
            //Create directory if not exist
            Directory.CreateDirectory(_recentBaseFolder);

            //Set map name with a default value if it's none
            if (_mapName == ""){
                _mapName = "Default";
            }
            // The folder is rebuilt from the ground base folder and the map name. Any folder set
            // through setFolderMaps is replaced here by Data/GroundTextures/<name>.
            _folderMap = getGroundBaseFolder() + "/" + _mapName;
            Directory.CreateDirectory(_folderMap);
            
            //Create default image for all unset map type
            int nbTileWidth = (int)(_parcelWidth / _tileSize);
            // Tile counts are truncated to int, so a width of 100 with a tile size of 0.3 gives
            // 333 pixels.
            int nbTileHeight = (int)(_parcelHeight / _tileSize);
            // The black image is built once and its PNG bytes are reused for every map type that
            // has no source.
            Texture2D blackPic = new Texture2D(nbTileWidth, nbTileHeight);
            for(int h=0 ; h<nbTileHeight ; h++) {
                for(int w=0 ; w<nbTileWidth ; w++) {
                    blackPic.SetPixel(w, h, Color.black);
                }
            }
            blackPic.Apply();
            byte[] blackPicData = blackPic.EncodeToPNG();

            //For each map, create the image in defined map folder or copy it if he exists
            foreach (KeyValuePair<INPUT_MAP_TYPE, string> map in _imagesPath) {
                // The target is the fixed file name for the map type inside the folder, for
                // example Data/GroundTextures/Default/elevation.png.
                string path = _folderMap +"/"+ _inputMapName[map.Key];
                string pathRef = map.Value;
                if (pathRef == "") {
                    File.WriteAllBytes(path, blackPicData);
                }
                else {
                    // The copy is skipped when the source already is the target, because File.Copy
                    // onto the same file raises an IOException. Otherwise, overwrite true replaces
                    // any existing file.
                    if(pathRef != path) {
                        File.Copy(pathRef, path, true);
                    }
                }
            }

            //test if the maps are inthe expected folder named mapName
            searchImagesRefInFolder();

            //Update menu of parcel creation
            parcelEditorMenuCreation.getInstance().updateMapPath();
            
            // Asks Eden for each mode's native value instead of using the C# enum numbers, with
            // Weighted as the fallback.
            int regeMode = 0;
            switch (_popRegenerationMode) {
                case EdenTypeTools.REGENERATION_MODE.None:
                    regeMode = EdenInterface.RegenerationModeNone();
                    break;
                case EdenTypeTools.REGENERATION_MODE.Uniform:
                    regeMode = EdenInterface.RegenerationModeUniform();
                    break;
                case EdenTypeTools.REGENERATION_MODE.Weighted:
                    regeMode = EdenInterface.RegenerationModeWeighted();
                    break;
                case EdenTypeTools.REGENERATION_MODE.Proportional:
                    regeMode = EdenInterface.RegenerationModeProportional();
                    break;
                default:
                    regeMode = EdenInterface.RegenerationModeWeighted();
                    break;

            }
            // The parcel must exist before the water level, seeds and species weights are set on
            // it. The height range is max minus min, so 420 and 380 give 40, and singularity 25
            // becomes 0.25.
            EdenParcelManager.MakeParcel(_folderMap, _parcelMaxHeight-_parcelMinHeight, regeMode, 100u, _popSingularity/100.0f);
            EdenParcelManager.ParcelSetWaterLevel(_parcelWaterHeight);

            //Add trees for each tree specie
            foreach(TreeSpecies ts in Enum.GetValues(typeof(TreeSpecies))) {
                // Seed counts per species come from the creation menu, and species with a count of
                // zero are skipped.
                uint nbTree = (uint)parcelEditorMenuCreation.getInstance().getNbTree(ts);
                if(nbTree > 0) {
                    EdenParcelManager.ParcelSpreadSeeds(EdenTypeTools.getTreeSpecieName(ts), nbTree);
                }
            }
            // Walks Eden's tree catalog. Each species gets regeneration weight 1 if the menu
            // enables regeneration for it, else 0, and every species gets the same micro-habitat
            // probability.
            var group = EdenParcelManager.TreeCatalog();
            int nbGroup = EdenInterface.GroupSize(group);
            for (int g = 0 ; g < nbGroup ; g++) {
                IntPtr element = EdenInterface.GroupElement(group, g);
                // A 30-character buffer is filled by the native call, and the name is mapped back
                // to a TreeSpecies to look up the menu flag.
                StringBuilder specieName = new StringBuilder(30);
                EdenInterface.TreeSpeciesName(element, specieName, 30);
                if (parcelEditorMenuCreation.getInstance().getRegeTree(EdenTypeTools.getTreeSpecieFromName(specieName.ToString()))) {
                    EdenInterface.TreeSpeciesSetRegenerationWeight(element, 1.0f);
                }
                else {
                    EdenInterface.TreeSpeciesSetRegenerationWeight(element, 0.0f);
                }
                EdenInterface.TreeSpeciesSetMicroHabitatProb(element, _popMicroHab / 100.0f);
            }

            // The seeded state is saved to the working file before ageing starts.
            EdenParcelManager.Save(_recentBaseFolder + "/working");

            // Starts the yearly advance. Update then calls manageUpdatePopup, which runs _popAge
            // years one per frame and finally saves and reloads the working file.
            _shouldUpdateAdvancePopup = true;
            _currentAdvanceUpdate = 0;
            _goalAdvanceUpdate = _popAge;
        }

        /// <summary>
        /// Create the final parcel files and init a parcel edition
        /// </summary>
        public void generateTerrain() {
            //Create directory if not exist
            Directory.CreateDirectory(_recentBaseFolder);

            //Set map name with a default value if it's none
            if (_mapName == "") {
                _mapName = "Default";
            }
            // Same folder and black-image preparation as generateParcel.
            _folderMap = getGroundBaseFolder() + "/" + _mapName;
            Directory.CreateDirectory(_folderMap);

            //Create default image for all unset map type
            int nbTileWidth = (int)(_parcelWidth / _tileSize);
            int nbTileHeight = (int)(_parcelHeight / _tileSize);
            Texture2D blackPic = new Texture2D(nbTileWidth, nbTileHeight);
            for (int h = 0; h < nbTileHeight; h++) {
                for (int w = 0; w < nbTileWidth; w++) {
                    blackPic.SetPixel(w, h, Color.black);
                }
            }
            blackPic.Apply();
            byte[] blackPicData = blackPic.EncodeToPNG();
            
            //For each map, create the image in defined map folder or copy it if he exists
            foreach (KeyValuePair<INPUT_MAP_TYPE, string> map in _imagesPath) {
                string path = _folderMap + "/" + _inputMapName[map.Key];
                string pathRef = map.Value;
                if(pathRef == "") {
                    File.WriteAllBytes(path, blackPicData);
                }
                else {
                    if (pathRef != path) {
                        File.Copy(pathRef, path, true);
                    }
                }
            }

            //test if the maps are inthe expected folder named mapName
            searchImagesRefInFolder();

            //Update menu of parcel creation
            parcelEditorMenuCreation.getInstance().updateMapPath();

            int regeMode = 0;
            switch (_popRegenerationMode) {
                case EdenTypeTools.REGENERATION_MODE.None:
                    regeMode = EdenInterface.RegenerationModeNone();
                    break;
                case EdenTypeTools.REGENERATION_MODE.Uniform:
                    regeMode = EdenInterface.RegenerationModeUniform();
                    break;
                case EdenTypeTools.REGENERATION_MODE.Weighted:
                    regeMode = EdenInterface.RegenerationModeWeighted();
                    break;
                case EdenTypeTools.REGENERATION_MODE.Proportional:
                    regeMode = EdenInterface.RegenerationModeProportional();
                    break;
                default:
                    regeMode = EdenInterface.RegenerationModeWeighted();
                    break;

            }
            // Same parcel creation and species setup as generateParcel, but no seeds are spread.
            EdenParcelManager.MakeParcel(_folderMap, _parcelMaxHeight-_parcelMinHeight, regeMode, 100u, _popSingularity/100.0f);
            EdenParcelManager.ParcelSetWaterLevel(_parcelWaterHeight);

            var group = EdenParcelManager.TreeCatalog();
            int nbGroup = EdenInterface.GroupSize(group);
            for (int g = 0 ; g < nbGroup ; g++) {
                IntPtr element = EdenInterface.GroupElement(group, g);
                StringBuilder specieName = new StringBuilder(30);
                EdenInterface.TreeSpeciesName(element, specieName, 30);
                if (parcelEditorMenuCreation.getInstance().getRegeTree(EdenTypeTools.getTreeSpecieFromName(specieName.ToString()))) {
                    EdenInterface.TreeSpeciesSetRegenerationWeight(element, 1.0f);
                }
                else {
                    EdenInterface.TreeSpeciesSetRegenerationWeight(element, 0.0f);
                }
                EdenInterface.TreeSpeciesSetMicroHabitatProb(element, _popMicroHab / 100.0f);
            }

            EdenParcelManager.Save(_recentBaseFolder + "/working");

            // No ageing follows: the advance flag is cleared, and the working file is saved and
            // fully reloaded at once.
            _shouldUpdateAdvancePopup = false;
            refreshParcel(true);
        }

        /// <summary>
        /// Spread the seeds of each tree specie on the parcel and start the growth
        /// </summary>
        public void populate() {
            //Add trees for each tree specie
            foreach(TreeSpecies ts in Enum.GetValues(typeof(TreeSpecies))) {
                // Seeds the current parcel with the menu counts. The growth itself happens in the
                // following advance of _popAge years, one year per frame.
                uint nbTree = (uint)parcelEditorMenuCreation.getInstance().getNbTree(ts);
                if(nbTree != 0) {
                    EdenParcelManager.ParcelSpreadSeeds(EdenTypeTools.getTreeSpecieName(ts), nbTree);
                }
            }

            EdenParcelManager.Save(_recentBaseFolder + "/working");

            _shouldUpdateAdvancePopup = true;
            _currentAdvanceUpdate = 0;
            _goalAdvanceUpdate = _popAge;
        }
        
        /// <summary>
        /// Import different trees and shrubs from a csv file created with the file manager
        /// </summary>
        /// <param name="fileName">Path of imported file</param>
        public void importTrees(string fileName) {
            // Imported entities go into the current Eden parcel, then a save and full reload shows
            // them. Any pending yearly advance is cancelled.
            EdenParcelManager.ImportTrees(fileName);
            EdenParcelManager.Save(_recentBaseFolder + "/working");
            
            _shouldUpdateAdvancePopup = false;
            refreshParcel(true);
        }

        /// <summary>
        /// Load a parcel in the editor
        /// </summary>
        /// <param name="parcelPath"></param>
        public void loadParcel(string parcelPath) {
            // The previous tree and shrub selections are cleared before the plot is rebuilt from
            // the file, and marked entities are then highlighted again.
            _selectedTree = null;
            _selectedShrub = null;
            _plotInitializer.LoadPlot(parcelPath);
            refreshMarksHighLight();
            
            // Edition controls are enabled only after the plot has been loaded.
            parcelEditorMenu.getInstance().enableParcelEdition(true);
        }

        public void loadParcelOnline(int idOnlineParcel, string nameOnlineParcel) {
            Debug.Log("Try to load : "+idOnlineParcel.ToString()+" : "+nameOnlineParcel);
            // The download runs in the background through Forget, so this method returns before
            // the parcel is loaded.
            loadParcelOnlineTask(idOnlineParcel, nameOnlineParcel).Forget();
        }

        public async UniTask addParcelOnline(string nameNewParcel) {
            Debug.Log("Add a new parcel online : "+nameNewParcel);
            // Creates a server-side parcel and uploads the current one into it.
            await addParcel(nameNewParcel);
        }
        public async UniTaskVoid saveCurrentParcelOnline(int idOnlineParcel, string nameOnlineParcel) {
            // Uploads the current parcel over an existing online parcel.
            await saveParcelOnline(idOnlineParcel, nameOnlineParcel);
        }

        /// <summary>
        /// Partially update the displayed forest with the marked elements
        /// </summary>
        private void partialUpdateParcel() {
            // Passes the kinds flagged since the last update so only those are rebuilt, then
            // clears the flags so the next update starts fresh.
            _selectedTree = null;
            _selectedShrub = null;
            _plotInitializer.partialUpdateForest(
                _treeMarked,
                _trunkMarked,
                _stumpMarked,
                _shrubMarked,
                _subVegMarked
            );
            _treeMarked = false;
            _trunkMarked = false;
            _stumpMarked = false;
            _shrubMarked = false;
            _subVegMarked = false;
        }

        /// <summary>
        /// Save a parcel in the editor
        /// </summary>
        /// <param name="parcelPath"></param>
        public void saveParcel(string parcelPath) {
            // Writes the current Eden parcel to the given path.
            EdenParcelManager.Save(parcelPath);
        }

        /// <summary>
        /// Set the files of maps references for the generation, called from file manager
        /// </summary>
        /// <param name="folder">String path of map folders</param>
        public void setFolderMaps(string folder) {
            // Makes the path relative by cutting out the working directory, then drops one leading
            // separator. For example, <cwd>/Data/GroundTextures/Forest becomes
            // Data/GroundTextures/Forest.
            _folderMap = folder.Replace(Directory.GetCurrentDirectory(), "");
            if (_folderMap.StartsWith('/') || _folderMap.StartsWith('\\')) {
                _folderMap = _folderMap.RemoveFromBegin(1);
            }
            // The count passed to RemoveFromBegin is the index just after the last slash or
            // backslash; with no separator, LastIndexOfAny gives -1, so the count is 0.
            _mapName = _folderMap.RemoveFromBegin(_folderMap.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            // Then picks up any expected map files already present in that folder.
            searchImagesRefInFolder();
        }

        public string getFolderMaps() {
            return _folderMap;
        }

        /// <summary>
        /// Getter for the lenght of the generated parcel
        /// </summary>
        /// <returns>Float for the current parcel height</returns>
        public float getParcelLenght() {
            // Returns the stored height as the parcel length.
            return _parcelHeight;
        }

        /// <summary>
        /// Enable or disable the edition mode of parcel
        /// </summary>
        /// <param name="toEdit">If it has to enable or disable</param>
        public void setEditionMode(bool toEdit) {
            // Entering edition switches the camera to multiple interaction and shows the cursor.
            // Leaving it also deselects every cell in Eden's selection map, rebuilds the tile
            // markers and hides the info panel.
            _editionMode = toEdit;
            _overlayCam.enableCam(_editionMode);
            if (_editionMode) {
                _parcelEditorCam.setInteractionMode(INTERACTION_MODE.MULTIPLE);
                _cursor.enable(true);
            }
            else {
                _parcelEditorCam.setInteractionMode(INTERACTION_MODE.SINGLE);
                _cursor.enable(false);
                EdenInterface.MapUnset(EdenParcelManager.SelectionMap(), _selectionMapValue);
                refreshSelectionnedTiles();
                clearSelectedInfo();
            }
        }

        /// <summary>
        /// Set the shape of the cursor selection
        /// </summary>
        /// <param name="type">Type selected in menu</param>
        public void setSelectionType(parcelEditorCursorManager.CURSOR_TYPE type) {
            // Choosing LINE resets the pending start point, so the next click begins a new
            // segment.
            _cursor.setType(type);
            if(type == parcelEditorCursorManager.CURSOR_TYPE.LINE) {
                _lastLineU = -1;
                _lastLineV = -1;
            }
        }

        /// <summary>
        /// Set the size of cursor selection
        /// </summary>
        /// <param name="size">Float for the size of cursor</param>
        public void setSelectionSize(float size) {
            // Forwards the size to the cursor; square and circle selections read it back.
            _cursor.setSize(size);
        }

        /// <summary>
        /// Filters which objects have to be selected
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="shrub"></param>
        /// <param name="trunk"></param>
        /// <param name="stump"></param>
        /// <param name="subveg"></param>
        /// <param name="beacon"></param>
        public void setSelectionObjects(bool tree, bool shrub, bool trunk, bool stump, bool subveg, bool beacon) {
            // These filters steer setMarkSelection and showMarkedTile. Beacon text writes in
            // setBeaconValues do not read them.
            _editionSelectionTree = tree;
            _editionSelectionShrub = shrub;
            _editionSelectionTrunk = trunk;
            _editionSelectionStump = stump;
            _editionSelectionSubVeg = subveg;
            _editionSelectionBeacon = beacon;
        }

        /// <summary>
        /// Update the parcel over a number of year
        /// </summary>
        /// <param name="nbYear"></param>
        public void updateParcelYear(int nbYear) {
            // Only schedules the advance; Update then runs one year per frame until nbYear years
            // are done. A value of 0 or less goes to the closing branch on the next frame, which
            // just saves and reloads.
            _shouldUpdateAdvancePopup = true;
            _currentAdvanceUpdate = 0;
            _goalAdvanceUpdate = nbYear;
        }

        /// <summary>
        /// Set the minimum distance between trees if they're planted randomly on the parcel
        /// </summary>
        /// <param name="dist"></param>
        public void setDistMinPlantation(float dist) {
            _distMinForPlantation = dist;
        }

        /// <summary>
        /// Init the files name for each map type
        /// </summary>
        void initInputMapName() {
            // These names are both the files written by generation and the files
            // searchImagesRefInFolder looks for.
            _inputMapName[INPUT_MAP_TYPE.ELEVATION] = "elevation.png";
            _inputMapName[INPUT_MAP_TYPE.WATER_MASK] = "water.mask.png";
            _inputMapName[INPUT_MAP_TYPE.BOULDERS_MASK] = "boulder.mask.png";
            _inputMapName[INPUT_MAP_TYPE.PATHS_MASK] = "paths.mask.png";
            _inputMapName[INPUT_MAP_TYPE.LAND] = "land.png";
            _inputMapName[INPUT_MAP_TYPE.SELECTION] = "selection.png";
            _inputMapName[INPUT_MAP_TYPE.COMPACTION] = "compaction.png";
            _inputMapName[INPUT_MAP_TYPE.DECOMPACTING] = "decompacting.png";
        }

        void clearSelectedInfo() {
            // Hides the info panel and passes empty tag and text to the beacon fields. The null
            // check covers calls made before the edition menu instance exists, such as from Awake.
            _infoMenuSelection.gameObject.SetActive(false);
            if(parcelEditorMenuEdition.getInstance() != null) {
                parcelEditorMenuEdition.getInstance().updateBeaconValues("", "");
            }
        }

        //Test if the folder set have all the correct files needed
        void searchImagesRefInFolder() {
            // Does nothing without a map name or a folder. For each map type whose file exists in
            // the folder, checked under the working directory, the stored path becomes the
            // relative folder path. Types whose file is missing keep their previous path.
            if (_mapName == "") {
                return;
            }

            if (_folderMap == "") {
                return;
            }

            foreach(INPUT_MAP_TYPE map in _inputMapName.Keys) {
                if (File.Exists(Directory.GetCurrentDirectory() + "/" + _folderMap + "/" + _inputMapName[map])) {
                    _imagesPath[map] = _folderMap + "/" + _inputMapName[map];
                }
            }
        }

        /// <summary>
        /// Manager for the popup that appears after an update of year
        /// </summary>
        void manageUpdatePopup() {
            // Runs one simulated year per frame, so the popup can show progress such as year 3 of
            // 10. Pending marks are committed after each year.
            if(_currentAdvanceUpdate < _goalAdvanceUpdate) {
                _currentAdvanceUpdate += 1;

                EdenParcelManager.Update(1);
                EdenParcelManager.CommitMarks();

                parcelEditorMenu.getInstance().showMainMenu(0, false, false);
                parcelEditorMenu.getInstance().updateAgePopup(true, _currentAdvanceUpdate, _goalAdvanceUpdate);
            }
            else {
                // Closing frame: the counter resets, the main menu and popup are restored, and the
                // parcel is saved and fully reloaded before input handling resumes.
                _currentAdvanceUpdate = 0;
                parcelEditorMenu.getInstance().showMainMenu(0, true, false);
                parcelEditorMenu.getInstance().updateAgePopup(false, _currentAdvanceUpdate, _goalAdvanceUpdate);

                refreshParcel();
                _shouldUpdateAdvancePopup = false;
            }
        }
        
        /// <summary>
        /// Manage inputs for the cam movements, so with a parcel already created
        /// </summary>
        void managePlotInputs() {
            // R resets the camera position, and O switches the projection through the camera
            // manager.
            if (Keyboard.current.rKey.wasPressedThisFrame){
                _parcelEditorCam.resetCamPos();
            }
            if (Keyboard.current.oKey.wasPressedThisFrame) {
                _parcelEditorCam.switchOrtho();
            }
        }

        /// <summary>
        /// Manage selection tools and apply his input
        /// </summary>
        void manageSelection(bool allowInputs) {
            // The cursor is hidden outside edition mode and when the camera blocks the keyboard.
            // The early returns skip all selection input in both cases.
            if(!_editionMode) {
                _cursor.enable(false);
                return;
            }

            if (!allowInputs) {
                _cursor.enable(false);
                return;
            }
            
            _cursor.enable(true);

            //Manage changing size
            manageSelectionInputs();
        }

        void manageSelectionInputs() {
            //Right mouse button with the scroll changes the selection size
            bool rightMouseButtonPressed = Mouse.current.rightButton.isPressed;
            float scrollValue = Mouse.current.scroll.ReadValue().y;

            if (rightMouseButtonPressed) {
               if (scrollValue > 0) {
                    scrollValue = -1;
               } else if (scrollValue < 0) {
                    scrollValue = 1;
               }
                parcelEditorMenuEdition.getInstance().addSizeToSelectionSize(scrollValue);
            }
            
            // The ray is cast from the editor camera through the mouse, limited to 200 units and
            // to the Terrain layer.
            Ray ray = _parcelEditorCam.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);

            int layerMask = LayerMask.GetMask("Terrain");

            //Filter position for moving cursor
            if (Physics.Raycast(ray, out RaycastHit hit, 200, layerMask)){
                Vector3 hitPoint = hit.point;
                // The hit point is turned into a cell (u,v) and back into that cell's center, so
                // the cursor snaps to cell centers. LocationCenter returns x, z, then the height
                // y, which are reordered into the Vector3.
                EdenParcelManager.PositionLocation(hitPoint.x, hitPoint.z, out uint u, out uint v);
                EdenParcelManager.LocationCenter(u, v, out float cx, out float cz, out float cy);
                if (_oldMouseU != u || _oldMouseV != v) {
                    _oldMouseU = u;
                    _oldMouseV = v;

                    _cursor.setPosition(new Vector3(cx,cy,cz));
                }
            }
            else {
                // Missing the terrain hides the cursor, which also stops the click and arrow
                // handling below.
                _cursor.enable(false);
            }
            
            // Ctrl held removes cells instead of adding them. Shift held keeps the current
            // selection instead of replacing it.
            if(_cursor.isEnable()) {
                if (Mouse.current.leftButton.wasPressedThisFrame) {
                    // For a line, the press records the start point and the release records the
                    // end point, so one drag draws one segment.
                    if(_cursor.getType() == parcelEditorCursorManager.CURSOR_TYPE.LINE) {
                        _cursor.startLine();
                    }

                    addLookedToSelection(!Keyboard.current.ctrlKey.isPressed, !Keyboard.current.shiftKey.isPressed);
                }
                if (Mouse.current.leftButton.wasReleasedThisFrame) {
                    if (_cursor.getType() == parcelEditorCursorManager.CURSOR_TYPE.LINE) {
                        _cursor.stopLine();
                        addLookedToSelection(!Keyboard.current.ctrlKey.isPressed, !Keyboard.current.shiftKey.isPressed);
                    }
                }
                // Arrow keys nudge the cursor by half a unit along x or z and apply the selection
                // again at the new spot.
                if (Keyboard.current.leftArrowKey.wasPressedThisFrame) {
                    _cursor.addPosition(new Vector3(-.5f, 0.0f, .0f));
                    addLookedToSelection(!Keyboard.current.ctrlKey.isPressed, !Keyboard.current.shiftKey.isPressed);
                }
                if (Keyboard.current.rightArrowKey.wasPressedThisFrame) {
                    _cursor.addPosition(new Vector3(.5f, 0.0f, .0f));
                    addLookedToSelection(!Keyboard.current.ctrlKey.isPressed, !Keyboard.current.shiftKey.isPressed);
                }
                if (Keyboard.current.upArrowKey.wasPressedThisFrame) {
                    _cursor.addPosition(new Vector3(.0f, 0.0f, .5f));
                    addLookedToSelection(!Keyboard.current.ctrlKey.isPressed, !Keyboard.current.shiftKey.isPressed);
                }
                if (Keyboard.current.downArrowKey.wasPressedThisFrame) {
                    _cursor.addPosition(new Vector3(.0f, 0.0f, -.5f));
                    addLookedToSelection(!Keyboard.current.ctrlKey.isPressed, !Keyboard.current.shiftKey.isPressed);
                }
            }
            
            //Clear selected trees and shrubs
            if (Keyboard.current.deleteKey.wasPressedThisFrame) {
                // Delete applies the log mark to the filtered kinds in the selected region and
                // commits it immediately. It then drops the highlight and info panel.
                setMarkSelection(EdenInterface.MarkTypeLog(), true);
                removeHighlightCurrentSelection();
                clearSelectedInfo();
            }

            //Clear selected tiles
            if (Keyboard.current.escapeKey.wasPressedThisFrame) {
                // Escape deselects every cell, rebuilds the tile markers, and removes the
                // highlight and info panel.
                EdenInterface.MapUnset(EdenParcelManager.SelectionMap(), _selectionMapValue);
                refreshSelectionnedTiles();
                removeHighlightCurrentSelection();
                clearSelectedInfo();
            }
            // F1 opens the help through the main menu.
            if (Keyboard.current.f1Key.wasPressedThisFrame) {
                parcelEditorMenu.getInstance().showHelp();
            }

        }

        /// <summary>
        /// With reset on, the info panel and highlight go away first. The map is emptied only when
        /// resetting and adding, so Ctrl without Shift removes the shape from the existing
        /// selection. Afterwards, the tile markers are rebuilt from the whole map.
        /// </summary>
        void addLookedToSelection(bool toAdd, bool resetSelection = true) {
            if (resetSelection) {
                _infoMenuSelection.gameObject.SetActive(false);
                removeHighlightCurrentSelection();
            }
            if(resetSelection && toAdd) {
                EdenInterface.MapUnset(EdenParcelManager.SelectionMap(), _selectionMapValue);
            }
            switch (_cursor.getType()){
                case parcelEditorCursorManager.CURSOR_TYPE.SQUARE:
                    manageSelectionSquare(toAdd);
                    break;
                case parcelEditorCursorManager.CURSOR_TYPE.CIRCLE:
                    manageSelectionCircle(toAdd);
                    break;
                case parcelEditorCursorManager.CURSOR_TYPE.CELL:
                    manageSelectionSingle(toAdd);
                    break;
                case parcelEditorCursorManager.CURSOR_TYPE.LINE:
                    manageSelectionLine(toAdd);
                    break;
            }
            refreshSelectionnedTiles();
        }

        /// <summary>
        /// Corners lie half the cursor size from its center, and the far corner is pulled in by
        /// 0.01 so an edge exactly on a cell border does not take the next cell. For example,
        /// center 10 and size 4 covers 8 to 11.99 on each axis. Removing writes 0.
        /// </summary>
        void manageSelectionSquare(bool toAdd) {
            Vector2 center = _cursor.getPosition();
            float size = _cursor.getSize();
            EdenParcelManager.PositionLocation(center.x - size / 2, center.y - size / 2, out uint x1, out uint y1);
            EdenParcelManager.PositionLocation(center.x + size / 2 - 0.01f, center.y + size / 2 - 0.01f, out uint x2, out uint y2);
            if (toAdd) {
                EdenInterface.MapPokeRectangle(EdenParcelManager.SelectionMap(), _selectionMapValue, x1, y1, x2, y2);
            } else {
                EdenInterface.MapPokeRectangle(EdenParcelManager.SelectionMap(), 0, x1, y1, x2, y2);
            }
        }

        /// <summary>
        /// The radius comes from converting the size itself as if it were a position into cell
        /// coordinates, then halving the second coordinate with integer division. If the size gives
        /// 7, the radius is 3 cells.
        /// </summary>
        void manageSelectionCircle(bool toAdd) {
            Vector2 center = _cursor.getPosition();
            float size = _cursor.getSize();
            EdenParcelManager.PositionLocation(center.x, center.y, out uint tx, out uint ty);
            EdenParcelManager.PositionLocation(size, size, out uint x, out uint y);
            if (toAdd) {
                EdenInterface.MapPokeCircle(EdenParcelManager.SelectionMap(), _selectionMapValue, tx, ty, y / 2);
            } else {
                EdenInterface.MapPokeCircle(EdenParcelManager.SelectionMap(), 0, tx, ty, y / 2);
            }
        }

        /// <summary>
        /// The first call stores the start cell. The second call draws from it to the current cell
        /// and clears the stored start.
        /// </summary>
        void manageSelectionLine(bool toAdd) {
            Vector2 pos = _cursor.getPosition();
            EdenParcelManager.PositionLocation(pos.x, pos.y, out uint u, out uint v);

            if(_lastLineU == -1) {
                _lastLineU = (int)u;
                _lastLineV = (int)v;
            }
            else {
                selectLine(_lastLineU, _lastLineV, (int)u, (int)v, toAdd);
                _lastLineU = -1;
                _lastLineV = -1;
            }
        }

        /// <summary>
        /// Steps from (x1,y1) to (x2,y2), poking one cell per step with a zero-radius circle. For
        /// (0,0) to (4,2) the error starts at 2 and marks (0,0), (1,1), (2,1), (3,2) and (4,2):
        /// each time the error reaches the length, a diagonal step is taken, otherwise a straight
        /// step.
        /// </summary>
        void selectLine(int x1, int y1, int x2, int y2, bool toAdd) {
            int dx = x2 - x1;
            int dy = y2 - y1;

            int incX = 0;
            int incY = 0;
            int incX2 = 0;
            int incY2 = 0;

            if (dx < 0)
                incX = -1;
            else if (dx > 0)
                incX = 1;
            if (dy < 0)
                incY = -1;
            else if (dy > 0)
                incY = 1;
            if (dx < 0)
                incX2 = -1;
            else if (dx > 0)
                incX2 = 1;

            int length = Math.Abs(dx);
            int shortestSide = Math.Abs(dy);
            // When |dy| is at least |dx|, y becomes the long axis, and straight steps move along y
            // only. Equal sides give diagonal steps throughout.
            if (length <= shortestSide) {
                length = Math.Abs(dy);
                shortestSide = Math.Abs(dx);
                if (dy < 0)
                    incY2 = -1;
                else if (dy > 0)
                    incY2 = 1;
                incX2 = 0;
            }

            int ltsField = length >> 1;

            // The loop runs length + 1 times, so both end cells are included.
            for (int i = 0; i <= length; i++) {
                if (toAdd) {
                    EdenInterface.MapPokeCircle(EdenParcelManager.SelectionMap(), _selectionMapValue, (uint)x1, (uint)y1, 0);
                }
                else {
                    EdenInterface.MapPokeCircle(EdenParcelManager.SelectionMap(), 0, (uint)x1, (uint)y1, 0);
                }
                ltsField += shortestSide;

                if (ltsField >= length) {
                    ltsField -= length;
                    x1 += incX;
                    y1 += incY;
                }
                else {
                    x1 += incX2;
                    y1 += incY2;
                }
                
            }
        }

        /// <summary>
        /// Shows the info panel for the cell and selects or deselects only that cell. It then reads
        /// the content map there to choose what to highlight and which Eden group gives the beacon
        /// tag and text.
        /// </summary>
        void manageSelectionSingle(bool toAdd) {
            Vector2 pos = _cursor.getPosition();
            EdenParcelManager.PositionLocation(pos.x, pos.y, out uint x, out uint y);
            
            //Show info of tiles targeted
            _infoMenuSelection.gameObject.SetActive(true);
            _infoMenuSelection.ShowInfo(x, y);

            if (toAdd) {
                EdenInterface.MapPokeCircle(EdenParcelManager.SelectionMap(), _selectionMapValue, x, y, 0);
            } else {
                EdenInterface.MapPokeCircle(EdenParcelManager.SelectionMap(), 0, x, y, 0);
            }

            //Get the element under the selection
            uint mapType = EdenInterface.MapPeek(EdenParcelManager.ContentMap(), x, y);

            //Setup the texts of beacons information
            removeHighlightCurrentSelection();
            if (mapType == EdenInterface.ContentTypeTree()) {
                _selectedTree = _plotInitializer.getTree(x, y);
                if(_selectedTree != null) {
                    _plotInitializer.hightLight(_selectedTree, true);
                }
                updateBeaconMenu(EdenParcelManager.TreeGroup(), x, y);
            } else if (mapType == EdenInterface.ContentTypeShrub()) {
                _selectedShrub = _plotInitializer.getShrub(x, y);
                if(_selectedShrub != null) {
                    _plotInitializer.hightLight(_selectedShrub, true);
                }
                updateBeaconMenu(EdenParcelManager.ShrubGroup(), x, y);
            } else if (mapType == EdenInterface.ContentTypeGroundTrunk()) {
                updateBeaconMenu(EdenParcelManager.GroundTrunkGroup(), x, y);
            } else if (mapType == EdenInterface.ContentTypeStump()) {
                updateBeaconMenu(EdenParcelManager.StumpGroup(), x, y);
            } else if (mapType == EdenInterface.ContentTypeBeacon()) {
                updateBeaconMenu(EdenParcelManager.BeaconGroup(), x, y);
            }
            else {
                // Any other content passes empty tag and text to the beacon fields.
                parcelEditorMenuEdition.getInstance().updateBeaconValues("", "");
            }
        }

        /// <summary>
        /// The tag is read into a 50-character buffer and the text into a 500-character buffer,
        /// with those sizes passed to the native calls.
        /// </summary>
        void updateBeaconMenu(IntPtr grp, uint x, uint y) {
            StringBuilder tag = new StringBuilder(50);
            StringBuilder content = new StringBuilder(500);
            EdenInterface.EntityTag(EdenEntityTools.getEntity(grp, x, y), tag, 50);
            EdenInterface.EntityText(EdenEntityTools.getEntity(grp, x, y), content, 500);
            parcelEditorMenuEdition.getInstance().updateBeaconValues(tag.ToString(), content.ToString());
        }
        
        /// <summary>
        /// Remove highlight of selected tree and shrub
        /// </summary>
        void removeHighlightCurrentSelection() {
            // A selected tree or shrub carrying one of the six thinning marks is recoloured with
            // that mark's colour instead of losing its highlight, so deselecting does not hide a
            // mark. An unmarked one is unhighlighted. The selection references themselves are
            // kept.
            if(_selectedTree != null) {
                int mark = EdenInterface.EntityMark(EdenEntityTools.getEdenTree(_selectedTree.Position));
                if (mark != EdenInterface.MarkTypeCut()
                    && mark != EdenInterface.MarkTypeKeep()
                    && mark != EdenInterface.MarkTypeLog()
                    && mark != EdenInterface.MarkTypeUnblock()
                    && mark != EdenInterface.MarkTypeFull()
                    && mark != EdenInterface.MarkTypeSkid()) {
                    
                    _plotInitializer.hightLight(_selectedTree, false);
                }
                else {
                    _plotInitializer.hightLight(_selectedTree, getColorMark(mark));
                }
            }
            if(_selectedShrub != null) {
                int mark = EdenInterface.EntityMark(EdenEntityTools.getEdenShrub(_selectedShrub.Position));
                if (mark != EdenInterface.MarkTypeCut()
                    && mark != EdenInterface.MarkTypeKeep()
                    && mark != EdenInterface.MarkTypeUnblock()
                    && mark != EdenInterface.MarkTypeFull()
                    && mark != EdenInterface.MarkTypeLog()
                    && mark != EdenInterface.MarkTypeSkid()) {

                    _plotInitializer.hightLight(_selectedShrub, false);
                }
                else {
                    _plotInitializer.hightLight(_selectedShrub, getColorMark(mark));
                }
            }
        }

        /// <summary>
        /// Asks the plot initializer to colour every marked tree and shrub.
        /// </summary>
        void refreshMarksHighLight() {
            _plotInitializer.hightLightMarkedTreesAndShrubs();
        }

        /// <summary>
        /// Places a marker prefab on each selected cell whose content passes the filters, and tints
        /// the tree or shrub there with the mark colour. An existing marker on the cell, named
        /// mark_&lt;x&gt;|&lt;y&gt;, is destroyed first, so marking again replaces it.
        /// </summary>
        void showMarkedTile(int mark) {
            if (_rootMarkedTiles == null) {
                return;
            }
            int indexPrefab = -1;
            Color c = getColorMark(mark);
            if (mark == EdenInterface.MarkTypeNone()) {
                indexPrefab = 0;
            }
            else if (mark == EdenInterface.MarkTypeKeep()) {
                indexPrefab = 1;
            }
            else if (mark == EdenInterface.MarkTypeCut()) {
                indexPrefab = 2;
            }
            else if (mark == EdenInterface.MarkTypeSkid()) {
                indexPrefab = 3;
            }
            else if (mark == EdenInterface.MarkTypeUnblock()) {
                indexPrefab = 4;
            }
            else if (mark == EdenInterface.MarkTypeLog()) {
                indexPrefab = 5;
            }
            else if (mark == EdenInterface.MarkTypeFull()) {
                indexPrefab = 6;
            }
            // Unknown marks keep index -1, and indexes past the prefab list show nothing.
            if (indexPrefab < 0 || indexPrefab >= _marksPrefabs.Count) {
                return;
            }

            // Scans the whole selection map, so the cost grows with map area.
            uint mapWidth = EdenInterface.MapWidth(EdenParcelManager.SelectionMap());
            uint mapHeight = EdenInterface.MapHeight(EdenParcelManager.SelectionMap());
            for (uint x = 0 ; x < mapWidth ; x++) {
                for (uint y = 0 ; y < mapHeight ; y++) {
                    if (EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), x, y) == _selectionMapValue) {
                        uint mt = EdenInterface.MapPeek(EdenParcelManager.ContentMap(), x, y);
                        if ((_editionSelectionTree && mt == EdenInterface.ContentTypeTree())
                            || (_editionSelectionShrub && mt == EdenInterface.ContentTypeShrub())
                            || (_editionSelectionStump && mt == EdenInterface.ContentTypeStump())
                            || (_editionSelectionTrunk && mt == EdenInterface.ContentTypeGroundTrunk())
                            || (_editionSelectionSubVeg && ((mt == EdenInterface.ContentTypeHerbaceous1()) || (mt == EdenInterface.ContentTypeHerbaceous2()) || (mt == EdenInterface.ContentTypeRubus1())||(mt == EdenInterface.ContentTypeRubus2())))
                            || (_editionSelectionBeacon && mt == EdenInterface.ContentTypeBeacon())) {
                            string childName = "mark_" + x.ToString() + "|" + y.ToString();
                            var alreadyExisting = _rootMarkedTiles.Find(childName);
                            if (alreadyExisting != null) {
                                Destroy(alreadyExisting.gameObject);
                            }
                            GameObject markTileRenderer = Instantiate(_marksPrefabs[indexPrefab], _rootMarkedTiles);
                            EdenParcelManager.LocationCenter(x, y, out float cx, out float cz, out float cy);
                            markTileRenderer.name = childName;
                            markTileRenderer.transform.localPosition = new Vector3(cx, cy, cz);
                            if (_editionSelectionTree) {
                                TreeData selectedTree = _plotInitializer.getTree(x, y);
                                if(selectedTree != null) {
                                    _plotInitializer.hightLight(selectedTree, c);
                                }
                            }
                            if (_editionSelectionShrub) {
                                ShrubData selectedShrub = _plotInitializer.getShrub(x, y);
                                if(selectedShrub != null) {
                                    _plotInitializer.hightLight(selectedShrub, c);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// childCount is read once. Destroy takes effect at the end of the frame, so the children
        /// stay in place and the indexes stay valid during the loop.
        /// </summary>
        void removeAllMarks() {
            int childCount = _rootMarkedTiles.childCount;
            for(int c = 0 ; c < childCount ; c++) {
                Destroy(_rootMarkedTiles.GetChild(c).gameObject);
            }
        }

        /// <summary>
        /// Always saves the Eden state to the working file first. The default full reload rebuilds
        /// the display from that file, while false rebuilds only the kinds flagged since the last
        /// update.
        /// </summary>
        void refreshParcel(bool forceReload = true) {
            Directory.CreateDirectory(_recentBaseFolder);
            EdenParcelManager.Save(_recentBaseFolder + "/working");
            if (forceReload) {
                loadParcel(_recentBaseFolder + "/working");
            }
            else {
                partialUpdateParcel();
            }
            refreshMarksHighLight();
        }

        /// <summary>
        /// Destroys all selection markers and creates one per cell holding the selection value. A
        /// 200 by 200 map means 40,000 peeks per rebuild.
        /// </summary>
        void refreshSelectionnedTiles() {
            if (_rootSelectedTiles == null) {
                return;
            }
            int childCount = _rootSelectedTiles.childCount;
            for (int i = 0 ; i < childCount ; i++) {
                Destroy(_rootSelectedTiles.GetChild(i).gameObject);
            }
            uint mapWidth = EdenInterface.MapWidth(EdenParcelManager.SelectionMap());
            uint mapHeight = EdenInterface.MapHeight(EdenParcelManager.SelectionMap());
            for (uint x = 0 ; x < mapWidth ; x++) {
                for (uint y = 0 ; y < mapHeight ; y++) {
                    if (EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), x, y) == _selectionMapValue) {
                        GameObject selectedtile = Instantiate(_selectionTileRenderer, _rootSelectedTiles);
                        EdenParcelManager.LocationCenter(x, y, out float cx, out float cz, out float cy);
                        selectedtile.transform.localPosition = new Vector3(cx, cy, cz);
                    }
                }
            }
        }

        /// <summary>
        /// Commits pending marks into the simulation, saves and reloads the working file, then
        /// removes the marker objects.
        /// </summary>
        public void applyThinningAndReload() {
            EdenParcelManager.CommitMarks();
            refreshParcel();
            removeAllMarks();
        }

        /// <summary>
        /// Applies a mark to each filtered kind in the selected region. Without shouldApplyNow, the
        /// marks stay pending and markers are drawn as a preview; with it, they are committed and
        /// the parcel reloaded at once. Marking trees also flags trunks and stumps for the partial
        /// update.
        /// </summary>
        public void setMarkSelection(int mark, bool shouldApplyNow = false) {
            bool modificationNeeded = false;
            bool reloadNeeded = false;

            if (!shouldApplyNow) {
                showMarkedTile(mark);
            }

            if (_editionSelectionTree) {
                EdenParcelManager.MarkRegionTrees(_selectionMapValue, mark);
                modificationNeeded = true;
                reloadNeeded = true;
                _treeMarked = true;
                _trunkMarked = true;
                _stumpMarked = true;
            }
            if (_editionSelectionShrub) {
                EdenParcelManager.MarkRegionShrubs(_selectionMapValue, mark);
                modificationNeeded = true;
                reloadNeeded = true;
                _shrubMarked = true;
            }
            if (_editionSelectionTrunk) {
                EdenParcelManager.MarkRegionGroundTrunks(_selectionMapValue, mark);
                modificationNeeded = true;
                reloadNeeded = true;
                _trunkMarked = true;
            }
            if (_editionSelectionStump) {
                EdenParcelManager.MarkRegionStumps(_selectionMapValue, mark);
                modificationNeeded = true;
                reloadNeeded = true;
                _stumpMarked = true;
            }
            if (_editionSelectionSubVeg) {
                // Sub-vegetation gets no marks. For cut, skid or log, herbaceous and Rubus cells
                // in the selection are set to empty directly in the content map, and other marks
                // leave them alone. This change needs a reload but no commit.
                if(mark == EdenInterface.MarkTypeCut() || mark == EdenInterface.MarkTypeSkid() || mark == EdenInterface.MarkTypeLog()) {
                    uint width = EdenInterface.MapWidth(EdenParcelManager.SelectionMap());
                    uint height = EdenInterface.MapHeight(EdenParcelManager.SelectionMap());
                    uint et1 = EdenInterface.ContentTypeHerbaceous1();
                    uint et2 = EdenInterface.ContentTypeHerbaceous2();
                    uint et3 = EdenInterface.ContentTypeRubus1();
                    uint et4 = EdenInterface.ContentTypeRubus2();
                    for(uint u = 0 ; u < width ; u++) {
                        for (uint v = 0 ; v < height ; v++) {
                            if (EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), u, v) == _selectionMapValue) {
                                uint ct = EdenInterface.MapPeek(EdenParcelManager.ContentMap(), u, v);
                                if (ct == et1 || ct == et2 || ct == et3 || ct == et4) {
                                    EdenInterface.MapPoke(EdenParcelManager.ContentMap(), EdenInterface.ContentTypeEmpty(), u, v);
                                }
                            }
                        }
                    }
                    reloadNeeded = true;
                    _subVegMarked = true;
                }
            }
            if (_editionSelectionBeacon) {
                EdenParcelManager.MarkRegionBeacons(_selectionMapValue, mark);
                modificationNeeded = true;
                reloadNeeded = true;
                _beaconMarked = true;
            }

            // Commits only when a MarkRegion call ran, and reloads whenever anything changed.
            if (modificationNeeded && shouldApplyNow) {
                EdenParcelManager.CommitMarks();
            }
            if (reloadNeeded && shouldApplyNow) {
                refreshParcel();
                removeAllMarks();
            }
        }

        /// <summary>
        /// Does nothing for an empty species list. Otherwise, it collects the empty selected cells
        /// column by column, with u outer and v inner, and plants trees in that order.
        /// </summary>
        public void plantTree(List<TreeSpecies> species, int ageMin, int ageMax) {
            int speciesCount = species.Count;
            if (speciesCount == 0) {
                return;
            }

            List<uint> emptyCellU = new List<uint>();
            List<uint> emptyCellV = new List<uint>();

            uint mapWidth = EdenInterface.MapWidth(EdenParcelManager.SelectionMap());
            uint mapHeight = EdenInterface.MapHeight(EdenParcelManager.SelectionMap());
            for (uint u = 0 ; u < mapWidth ; u++) {
                for (uint v = 0 ; v < mapHeight ; v++) {
                    uint sm = EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), u, v);
                    uint ct = EdenInterface.MapPeek(EdenParcelManager.ContentMap(), u, v);
                    if (sm == _selectionMapValue && ct == EdenInterface.ContentTypeEmpty()) {
                        emptyCellU.Add(u);
                        emptyCellV.Add(v);
                    }
                }
            }

            bool oneTreeCreated = false;
            List<uint> createdTreeU = new List<uint>();
            List<uint> createdTreeV = new List<uint>();

            int toCreateNbTree = emptyCellU.Count;
            for(int t = 0 ; t < toCreateNbTree ; t++) {
                bool tooCloseToPlantedTree = false;

                // A cell is skipped when its cell distance to any tree planted in this call, times
                // 0.5, is below _distMinForPlantation. With a minimum of 5, cells closer than 10
                // cells apart are skipped. Trees already on the parcel are not checked.
                for (int createdCount = createdTreeU.Count, c = 0; c < createdCount; c++) {
                    if (Vector2.Distance(new Vector2(emptyCellU[t], emptyCellV[t]), new Vector2(createdTreeU[c], createdTreeV[c])) * 0.5f
                        < _distMinForPlantation) {
                        
                        tooCloseToPlantedTree = true;
                        break;
                    }
                }

                if (!tooCloseToPlantedTree) {
                    int speciesIndex = UnityEngine.Random.Range(0, speciesCount);
                    // Random.Range with ints excludes its maximum, so the + 1 makes ageMax
                    // inclusive: ages 10 to 20 can give 20.
                    int age = UnityEngine.Random.Range(ageMin, ageMax + 1);
                    EdenParcelManager.LocationCenter(emptyCellU[t], emptyCellV[t], out float cx, out float cz, out float cy);
                    EdenParcelManager.InsertTree(EdenTypeTools.getTreeSpecieName(species[speciesIndex]), age, cx, cz);
                    createdTreeU.Add(emptyCellU[t]);
                    createdTreeV.Add(emptyCellV[t]);
                    oneTreeCreated = true;
                    _treeMarked = true;
                }
            }
            // The working file is saved and reloaded only if at least one tree was inserted.
            if (oneTreeCreated) {
                refreshParcel();
            }
        }

        /// <summary>
        /// Inserts one beacon at the center of each empty selected cell. This method does not
        /// refresh the display.
        /// </summary>
        public void plantBeacon() {
            uint mapWidth = EdenInterface.MapWidth(EdenParcelManager.SelectionMap());
            uint mapHeight = EdenInterface.MapHeight(EdenParcelManager.SelectionMap());
            for (uint u = 0 ; u < mapWidth ; u++) {
                for (uint v = 0 ; v < mapHeight ; v++) {
                    uint sm = EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), u, v);
                    uint ct = EdenInterface.MapPeek(EdenParcelManager.ContentMap(), u, v);
                    if (sm == _selectionMapValue && ct == EdenInterface.ContentTypeEmpty()) {
                        EdenParcelManager.LocationCenter(u, v, out float cx, out float cz, out float cy);
                        EdenParcelManager.InsertBeacon(cx, cz);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the same tag and text to each entity in the five groups whose cell is selected,
        /// regardless of the selection filters.
        /// </summary>
        public void setBeaconValues(string tag, string content) {
            applyBeaconValue(EdenParcelManager.TreeGroup(), tag, content);
            applyBeaconValue(EdenParcelManager.GroundTrunkGroup(), tag, content);
            applyBeaconValue(EdenParcelManager.StumpGroup(), tag, content);
            applyBeaconValue(EdenParcelManager.ShrubGroup(), tag, content);
            applyBeaconValue(EdenParcelManager.BeaconGroup(), tag, content);
        }

        /// <summary>
        /// EntityLocation with index 0 and 1 gives the entity's cell u and v, which are checked
        /// against the selection map.
        /// </summary>
        void applyBeaconValue(IntPtr grp, string tag, string content) {
            for (int g = EdenInterface.GroupSize(grp), e = 0 ; e < g ; e++) {
                IntPtr element = EdenInterface.GroupElement(grp, e);
                uint locU = EdenInterface.EntityLocation(element, 0);
                uint locV = EdenInterface.EntityLocation(element, 1);
                if (EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), locU, locV) == _selectionMapValue) {
                    EdenInterface.EntitySetText(element, content);
                    EdenInterface.EntitySetTag(element, tag);
                }
            }
        }

        /// <summary>
        /// Ask the server to crate a new parcel
        /// </summary>
        /// <param name="nameParcel"></param>
        /// <returns></returns>
        async UniTask addParcel(string nameParcel) {
            // The server is asked for a new id first, then the current parcel is uploaded under
            // that id and name. The local Parcel only carries the two values.
            Parcel newParcel = default(Parcel);
            int newParcelId = await ParcelRequester.CreateParcel(ParcelEditorSession.Token);
            newParcel.Id = newParcelId;
            newParcel.Name = nameParcel;
            await saveParcelOnline(newParcel.Id, newParcel.Name);
        }

        /// <summary>
        /// Get the parcel version from server
        /// </summary>
        /// <param name="id"></param>
        /// <param name="nameParcel"></param>
        /// <returns></returns>
        async UniTaskVoid loadParcelOnlineTask(int id, string nameParcel) {
            // Fetches the parcel record, then downloads its zip from the record's file URL.
            Parcel downloadParcel = await ParcelRequester.GetParcel(ParcelEditorSession.Token, id);

            //Recuperer le file sur le serveur + extraire avec le nom dans le buffer
            byte[] fileContent = await ParcelRequester.DownloadFile(ParcelEditorSession.Token, downloadParcel.File.Url);

            //Put content in temporary file
            string tmpFolder = _recentBaseFolder + "/online";
            // The zip is written to the online folder, replacing any file of the same name. It is
            // then extracted into online/tmp with overwrite on.
            Directory.CreateDirectory(tmpFolder);

            string newZipFile = tmpFolder + "/" + downloadParcel.File.FileName;
            if (File.Exists(newZipFile)) {
                File.Delete(newZipFile);
            }
            File.WriteAllBytes(newZipFile, fileContent);
            ZipFile.ExtractToDirectory(newZipFile, tmpFolder + "//tmp", true);

            //Charger la dernier version local cote serveur (Load Plot du file extraction Recup le path de extraction)
            loadParcel(tmpFolder +"//tmp//"+ downloadParcel.File.FileName.Replace(".zip",".json"));
        }

        /// <summary>
        /// Save the current parcel on server
        /// </summary>
        /// <param name="id"></param>
        /// <param name="nameParcel"></param>
        /// <returns></returns>
        async UniTask saveParcelOnline(int id, string nameParcel) {
            //Faire save du plot (un buffer de sauvegarde) avec en specifiant le path avec le nom de la parcel comme nom de fichier
            string tmpFolder = _recentBaseFolder + "/online/tmp";
            // The tmp folder is emptied first, so the zip contains only this parcel's json.
            if (Directory.Exists(tmpFolder)) {
                Directory.Delete(tmpFolder, true);
            }
            Directory.CreateDirectory(tmpFolder);

            // The json is named after the parcel, which matches the zip name expected when it is
            // loaded back.
            EdenParcelManager.Save(tmpFolder + "/" + nameParcel + ".json");

            Parcel parcelInfo = default(Parcel);
            parcelInfo.Name = nameParcel;
            parcelInfo.File.Url = nameParcel;
            // Size is GlobalArea times 0.0001, truncated to int, so 25,000 gives 2. Density is the
            // basal area per hectare, truncated.
            parcelInfo.Size =(int)(EdenParcelManager.GlobalArea() * 0.0001f);
            parcelInfo.SettlementAge = EdenParcelManager.Date();
            parcelInfo.Density =(int)EdenParcelManager.BasalAreaPerHa();

            string tmpPathToZIP = _recentBaseFolder + "/online/tmp";
            string newZipFile = _recentBaseFolder + "/online/" + nameParcel + ".zip";
            // An older zip of the same name is deleted first, then the tmp folder is zipped.
            if (File.Exists(newZipFile)) {
                File.Delete(newZipFile);
            }
            ZipFile.CreateFromDirectory(tmpPathToZIP, newZipFile);
            byte[] fileContent = await File.ReadAllBytesAsync(newZipFile);
            // The zip bytes are uploaded under the id as <name>.zip, together with the summary
            // values.
            await ParcelRequester.UpdateParcel(ParcelEditorSession.Token, id, fileContent, (nameParcel +".zip"), parcelInfo);
        }

        /// <summary>
        /// Fixed colour per mark: none black, keep blue, cut red, skid yellow, log green, unblock
        /// cyan, full magenta. Any other value also gives black. Used for highlights and marker
        /// tints.
        /// </summary>
        public static Color getColorMark(int mark) {
            if (mark == EdenInterface.MarkTypeNone()) {
                return Color.black;
            }
            else if (mark == EdenInterface.MarkTypeKeep()) {
                return Color.blue;
            }
            else if (mark == EdenInterface.MarkTypeCut()) {
                return Color.red;
            }
            else if (mark == EdenInterface.MarkTypeSkid()) {
                return Color.yellow;
            }
            else if (mark == EdenInterface.MarkTypeLog()) {
                return Color.green;
            }
            else if (mark == EdenInterface.MarkTypeUnblock()) {
                return Color.cyan;
            }
            else if (mark == EdenInterface.MarkTypeFull()) {
                return Color.magenta;
            }
            return Color.black;
        }
    }
}
