/*
 * Backs the parcel creation panel. It reads terrain size, height range, water level and population
 * settings from input fields and passes them to the parcelEditorManager singleton to generate
 * terrain, populate it or import trees. At Start it fills the map type dropdown from
 * INPUT_MAP_TYPE and builds one essenceLineManager row per TreeSpecies. Folder, image and tree
 * files are chosen through SimpleFileBrowser dialogs whose callbacks store the path on the
 * manager. Height settings round-trip through a ground.ini file in the maps folder: it is written
 * before each generation or population and read back when the folder changes.
 */
using System.Collections.Generic;
using UnityEngine;
using BrivaTec.MisaRia.Common.Data;
using TMPro;
using UnityEngine.UI;
using SimpleFileBrowser;
using CYVARO.MisaRia.ParcelEditor;
using System.IO;

namespace CYVARO.MisaRia.ParcelEditor
{
    public class parcelEditorMenuCreation : parcelEditorSubMenu
    {

        [Header("Parcel size management")]
        [SerializeField] TMP_InputField _inputFieldParcelWidth;
        [SerializeField] TMP_InputField _inputFieldParcelHeight;
        [SerializeField] TMP_InputField _inputFieldParcelCelSize;
        [SerializeField] TMP_InputField _inputFieldParcelHeightMin;
        [SerializeField] TMP_InputField _inputFieldParcelHeightMax;
        [SerializeField] TMP_InputField _inputFieldParcelHeightWater;

        [Header("Folder maps")]
        [SerializeField] TMP_Text _textFolderMap;

        [Header("Images management")]
        [SerializeField] TMP_Dropdown _dropDownMapType;
        [SerializeField] RawImage _imageRef;
        
        [Header("Population management")]
        [SerializeField] TMP_InputField _inputFieldPopAge;
        [SerializeField] TMP_InputField _inputFieldPopDensity;
        [SerializeField] TMP_InputField _inputFieldPopMicroHab;
        [SerializeField] TMP_InputField _inputFieldPopSingularity;
        [SerializeField] TMP_InputField _inputFieldPopNbSeed;
        [SerializeField] TMP_Dropdown _dropDownPopRegeType;
        [SerializeField] Button _populateButton;
        [SerializeField] Button _loadTreesButton;

        [Header("Tree species management")]
        [SerializeField] RectTransform _rootTreeArray;
        [SerializeField] GameObject _lineTreeSpeciesPrefab;
        /// <summary>
        /// One row per TreeSpecies value, filled in Start; before Start runs this is null, so the
        /// density and regeneration getters below cannot be used.
        /// </summary>
        private Dictionary<TreeSpecies, essenceLineManager> _essences;

        /// <summary>
        /// Alternating background colours for the species rows.
        /// </summary>
        public Color _colorEssenceA;
        public Color _colorEssenceB;


        private static parcelEditorMenuCreation _instance;
        public static parcelEditorMenuCreation getInstance()
        {
            return _instance;
        }
        // Start is called before the first frame update
        void Start()
        {            
            // Set in Start rather than Awake, so getInstance returns null to anything that calls
            // it during Awake; only the first instance is kept.
            if(_instance==null)
            {
                _instance = this;
            }

            List<string> opts = new List<string>();
            // Options follow Enum.GetValues order, which is sorted by underlying value; casting
            // the dropdown index back to INPUT_MAP_TYPE elsewhere matches only when the values run
            // 0, 1, 2 and so on.
            foreach(parcelEditorManager.INPUT_MAP_TYPE mapType in System.Enum.GetValues(typeof(parcelEditorManager.INPUT_MAP_TYPE))) 
            {
                opts.Add(mapType.ToString());
            }
            _dropDownMapType.AddOptions(opts);

            _essences = new Dictionary<TreeSpecies, essenceLineManager>();
            var useColorA = true;
            foreach(TreeSpecies species in System.Enum.GetValues(typeof(TreeSpecies))) 
            {
                // Flipped before use, so the first row gets colour B, the second colour A, and so
                // on.
                useColorA = !useColorA;
                var line = GameObject.Instantiate(_lineTreeSpeciesPrefab,_rootTreeArray);
                // Parsed again for every row; if the field's text is not an integer, int.Parse
                // throws and the list build stops.
                var density = int.Parse(_inputFieldPopDensity.text);
                line.GetComponent<essenceLineManager>().initLine(useColorA?_colorEssenceA:_colorEssenceB, species,false,0,density);
                _essences.Add(species,line.GetComponent<essenceLineManager>());

            }

            // Stay disabled until onParcelGeneration has run once.
            _populateButton.interactable = false;
            _loadTreesButton.interactable = false;
        }

        public void updateMapPath()
        {
            _textFolderMap.text = parcelEditorManager.getInstance().getFolderMaps();
            // Set without notify, so onDropMapType does not fire; the preview for type 0 is
            // applied explicitly on the next line, and the heights are then reloaded from
            // ground.ini.
            _dropDownMapType.SetValueWithoutNotify(0);
            applyTexture((parcelEditorManager.INPUT_MAP_TYPE)(_dropDownMapType.value));
            updateFromGroundIni();
        }

        protected override int getPanelWidth()
        {
            return 951;
        }
        
        /// <summary>
        /// The share left for one species is 100 minus the densities of all other rows; for
        /// example, other rows at 30 and 25 leave 45. Nothing here clamps the result, so it goes
        /// below zero when the others exceed 100.
        /// </summary>
        public float getAvailableDensity(TreeSpecies specie)
        {
            var total = 0f;
            foreach (var pair in _essences)
            {
                if(pair.Key!=specie)
                {
                    total += pair.Value.getDensity();
                }
            }

            return 100-total; 
        }
        
        /// <summary>
        /// Scales the population density field by the row's density over 100, then truncates to
        /// int.
        /// </summary>
        public int getNbTree(TreeSpecies specie)
        {
            var nbTreesMax = int.Parse(_inputFieldPopDensity.text);
            return (int)((_essences[specie].getDensity() / 100) * nbTreesMax);
        }
        /// <summary>
        /// The result comes only from the row's shouldRegen flag.
        /// </summary>
        public bool getRegeTree(TreeSpecies specie)
        {
            var nbTreesMax = int.Parse(_inputFieldPopDensity.text);
            return _essences[specie].shouldRegen();
        }

        

        public void onClickFolderMap()
        {
            FileBrowser.SetFilters(false);
            // A quick link is added on every click, pointing at the same ground base folder that
            // the dialog opens in, under the current working directory.
            FileBrowser.AddQuickLink("Grounds",Directory.GetCurrentDirectory()+ "/" + parcelEditorManager.getGroundBaseFolder(),null);
            FileBrowser.ShowLoadDialog( onLoadFolderMaps, onDialogCancel, FileBrowser.PickMode.Folders, false, Directory.GetCurrentDirectory() + "/" + parcelEditorManager.getGroundBaseFolder(), null, "Choisir dossier", "Choisir" );
        }
        /// <summary>
        /// An empty first path is ignored. Otherwise the folder is stored and its ground.ini is
        /// loaded. updateMapPath then resets the preview to map type 0 and reads ground.ini a
        /// second time.
        /// </summary>
        private void onLoadFolderMaps(string[] paths)
        {
            if (paths[0] == "")
                return;
            parcelEditorManager.getInstance().setFolderMaps(paths[0]);
            updateFromGroundIni();
            updateMapPath();
        }

        /// <summary>
        /// PNG-only picker; the chosen file becomes the reference image for whichever map type the
        /// dropdown currently shows.
        /// </summary>
        public void onClickRefImage()
        {
            FileBrowser.SetFilters( true, new FileBrowser.Filter( "Images Files", ".png") );

            FileBrowser.SetDefaultFilter(".png");
            FileBrowser.SetExcludedExtensions( System.Array.Empty<string>() );
            FileBrowser.AddQuickLink("Datas",Directory.GetCurrentDirectory()+ "/" + parcelEditorManager.getDataBaseFolder(),null);
            FileBrowser.ShowLoadDialog( onLoadImage, onDialogCancel, FileBrowser.PickMode.Files, false, Directory.GetCurrentDirectory() + "/" + parcelEditorManager.getDataBaseFolder(), null, "Charger image", "Charger" );
        }
        private void onLoadImage(string[] paths)
        {
            if (paths[0] == "")
                return;
            parcelEditorManager.getInstance().setImageRefPath((parcelEditorManager.INPUT_MAP_TYPE)(_dropDownMapType.value), paths[0]);
            applyTexture((parcelEditorManager.INPUT_MAP_TYPE)(_dropDownMapType.value));
        }

        private void onLoadTrees(string[] paths)
        {
            // Returns on an empty path; otherwise the import is left entirely to the manager.
            if (paths[0] == "")
                return;
            parcelEditorManager.getInstance().importTrees(paths[0]);
        }
        
        /// <summary>
        /// Every field is parsed before anything is saved or sent, so one unparsable field throws
        /// before ground.ini is written or the manager changes. Size and population are set on the
        /// manager before generateTerrain is called.
        /// </summary>
        public void onParcelGeneration()
        {   
            
            var parcelWidth = int.Parse(_inputFieldParcelWidth.text);
            var parcelHeight= int.Parse(_inputFieldParcelHeight.text);
            
            var cellSize= float.Parse(_inputFieldParcelCelSize.text);

            var parcelHeightMin = float.Parse(_inputFieldParcelHeightMin.text);
            var parcelHeightMax = float.Parse(_inputFieldParcelHeightMax.text);
            var parcelHeightWater = float.Parse(_inputFieldParcelHeightWater.text);


            var popAge= int.Parse(_inputFieldPopAge.text);
            var popDensity= int.Parse(_inputFieldPopDensity.text);
            var popMicroHab = int.Parse(_inputFieldPopMicroHab.text);
            var popSingularity= int.Parse(_inputFieldPopSingularity.text);
            var popNbSeed = int.Parse(_inputFieldPopNbSeed.text);
            var popRegeType = _dropDownPopRegeType.value;
            
            saveGroundIni();
            parcelEditorManager.getInstance().setParcelSize(parcelWidth,parcelHeight,cellSize,parcelHeightMin,parcelHeightMax,parcelHeightWater);

            parcelEditorManager.getInstance().setParcelPop(popAge,popDensity,popMicroHab,popSingularity,popNbSeed,popRegeType);

            parcelEditorManager.getInstance().generateTerrain();

            // Enabled after the first generation; nothing here disables them again.
            _populateButton.interactable = true;
            _loadTreesButton.interactable = true;
        }
        /// <summary>
        /// Repeats the parse, save and set sequence of onParcelGeneration so that any field edits
        /// made since then reach the manager, then calls populate instead of generateTerrain.
        /// </summary>
        public void onParcelPopulate()
        {
            var parcelWidth = int.Parse(_inputFieldParcelWidth.text);
            var parcelHeight= int.Parse(_inputFieldParcelHeight.text);
            
            var cellSize= float.Parse(_inputFieldParcelCelSize.text);

            var parcelHeightMin = float.Parse(_inputFieldParcelHeightMin.text);
            var parcelHeightMax = float.Parse(_inputFieldParcelHeightMax.text);
            var parcelHeightWater = float.Parse(_inputFieldParcelHeightWater.text);


            var popAge= int.Parse(_inputFieldPopAge.text);
            var popDensity= int.Parse(_inputFieldPopDensity.text);
            var popMicroHab = int.Parse(_inputFieldPopMicroHab.text);
            var popSingularity= int.Parse(_inputFieldPopSingularity.text);
            var popNbSeed = int.Parse(_inputFieldPopNbSeed.text);
            var popRegeType = _dropDownPopRegeType.value;
            
            saveGroundIni();
            parcelEditorManager.getInstance().setParcelSize(parcelWidth,parcelHeight,cellSize,parcelHeightMin,parcelHeightMax,parcelHeightWater);

            parcelEditorManager.getInstance().setParcelPop(popAge,popDensity,popMicroHab,popSingularity,popNbSeed,popRegeType);

            parcelEditorManager.getInstance().populate();
        }

        public void onParcelLoadTrees()
        {
            // Picker limited to .trees files; the chosen file goes to onLoadTrees.
            FileBrowser.SetFilters( true, new FileBrowser.Filter( "Trees Files", ".trees") );

            FileBrowser.SetDefaultFilter(".trees");
            FileBrowser.SetExcludedExtensions( System.Array.Empty<string>() );
            FileBrowser.AddQuickLink("Datas",Directory.GetCurrentDirectory()+ "/" + parcelEditorManager.getDataBaseFolder(),null);
            FileBrowser.ShowLoadDialog( onLoadTrees, onDialogCancel, FileBrowser.PickMode.Files, false, Directory.GetCurrentDirectory() + "/" + parcelEditorManager.getDataBaseFolder(), null, "Charger arbres", "Charger" );
        }

        public void onDropMapType(int value)
        {
            // The preview follows the newly selected map type.
            applyTexture((parcelEditorManager.INPUT_MAP_TYPE)value);
        }
        /// <summary>
        /// Clamps each population field and writes it back. Age has a floor of 0, density is kept
        /// within 0..5000, _inputFieldPopMicroHab and _inputFieldPopSingularity within 0..100, and
        /// the seed count within 0..20; for example, a density of 7200 becomes 5000. The clamped
        /// density is then pushed to every species row.
        /// </summary>
        public void onValidatePopParam()
        {   
            var popAge= int.Parse(_inputFieldPopAge.text);
            if(popAge < 0)
            {
                popAge = 0;
            }
            _inputFieldPopAge.text = popAge.ToString();

            var popDensity= int.Parse(_inputFieldPopDensity.text);
            if(popDensity < 0)
            {
                popDensity = 0;
            }
            if(popDensity > 5000)
            {
                popDensity = 5000;
            }
            _inputFieldPopDensity.text = popDensity.ToString();
            
            var popMicroHab = int.Parse(_inputFieldPopMicroHab.text);
            if(popMicroHab < 0)
            {
                popMicroHab = 0;
            }
            if(popMicroHab > 100)
            {
                popMicroHab = 100;
            }
            _inputFieldPopMicroHab.text = popMicroHab.ToString();
            
            
            var popSingularity= int.Parse(_inputFieldPopSingularity.text);
            if(popSingularity < 0)
            {
                popSingularity = 0;
            }
            if(popSingularity > 100)
            {
                popSingularity = 100;
            }
            _inputFieldPopSingularity.text = popSingularity.ToString();
            
            
            var popNbSeed = int.Parse(_inputFieldPopNbSeed.text);
            if(popNbSeed < 0)
            {
                popNbSeed = 0;
            }
            if(popNbSeed > 20)
            {
                popNbSeed = 20;
            }
            _inputFieldPopNbSeed.text = popNbSeed.ToString();

            foreach (var pair in _essences)
            {
                pair.Value.setNbTree(popDensity);
            }
        }

        /// <summary>
        /// Cancelling any dialog leaves the stored paths and the preview as they were.
        /// </summary>
        private void onDialogCancel()
        {

        }

        private void applyTexture(parcelEditorManager.INPUT_MAP_TYPE map)
        {
            var path = parcelEditorManager.getInstance().getImageRefPath(map);
            // The previous preview texture is destroyed before a new one is made, so replaced
            // textures do not accumulate; an empty path leaves the preview blank.
            Destroy(_imageRef.texture);
            if(path != "")
            {
                byte[] bytes = File.ReadAllBytes(path);
                // Created at 1x1; LoadImage resizes it to the image's own dimensions.
                Texture2D tex = new Texture2D(1,1);
                tex.LoadImage(bytes);  
                // Only the ELEVATION map sets the terrain size, as pixels times cell size
                // truncated to int; a 512x256 image with cell size 2 gives width 1024 and height
                // 512.
                if(map == parcelEditorManager.INPUT_MAP_TYPE.ELEVATION)
                {
                    var cellSize= float.Parse(_inputFieldParcelCelSize.text);
                    updateSizeTerrain((int)(tex.width * cellSize) , (int)(tex.height * cellSize));
                }
                _imageRef.texture = tex;
            }
            else
            {
                _imageRef.texture = null;
            }
        }

        private void updateSizeTerrain(int width, int heigth)
        {
            // Written without notify, so the fields' change handlers do not fire.
            _inputFieldParcelWidth.SetTextWithoutNotify(width.ToString());
            _inputFieldParcelHeight.SetTextWithoutNotify(heigth.ToString());
        }

        /// <summary>
        /// Reads KEY|value lines: HMIN, HMAX and WATER override the defaults 0, 1.8 and 0.5, lines
        /// without '|' are skipped, and a repeated key keeps its last value. If the file does not
        /// exist, the fields are left unchanged.
        /// </summary>
        private void updateFromGroundIni()
        {
            if(File.Exists(parcelEditorManager.getInstance().getFolderMaps() +"/ground.ini"))
            {
                float min = 0f;
                float max = 1.8f;
                float water = 0.5f;
                var lines = File.ReadAllLines(parcelEditorManager.getInstance().getFolderMaps() +"/ground.ini");
                foreach (var line in lines)
                {
                    var values = line.Split('|');
                    if(values.Length>1)
                    {
                        if(values[0] == "HMIN")
                        {
                            min = float.Parse(values[1]);
                        }
                        if(values[0] == "HMAX")
                        {
                            max = float.Parse(values[1]);
                        }
                        if(values[0] == "WATER")
                        {
                            water = float.Parse(values[1]);
                        }
                    }
                }

                _inputFieldParcelHeightMin.SetTextWithoutNotify(min.ToString());
                _inputFieldParcelHeightMax.SetTextWithoutNotify(max.ToString());
                _inputFieldParcelHeightWater.SetTextWithoutNotify(water.ToString());
            }
        }
        /// <summary>
        /// Writes the three height fields as raw text, in the KEY|value format that
        /// updateFromGroundIni reads, and overwrites the file each time.
        /// </summary>
        private void saveGroundIni()
        {
            string mapContents = "";
            mapContents += "HMIN" + "|"+ _inputFieldParcelHeightMin.text +"\n"; 
            mapContents += "HMAX" + "|"+ _inputFieldParcelHeightMax.text +"\n"; 
            mapContents += "WATER" + "|"+ _inputFieldParcelHeightWater.text +"\n";
            // Creates the maps folder first so the write does not fail when the folder is missing.
            Directory.CreateDirectory(parcelEditorManager.getInstance().getFolderMaps());
            File.WriteAllText(parcelEditorManager.getInstance().getFolderMaps() +"/ground.ini", mapContents);
        }
    }

    
}
