/*
 * Serves as the Unity UI panel for the parcel editor's edition mode. Most handlers read a widget
 * and forward the value to the singleton parcelEditorManager: selection shape, size and object
 * filters, marks, actions, planting and beacon text. A second part shows and edits the tree
 * species parameters held in a native catalog reached through EdenInterface pointers. Awake builds
 * one toggle and one dropdown option per TreeSpecies value, in the same order, before loading
 * species 0 into the fields. Species widgets only change labels; onUpdateSpeciesValues validates
 * and writes every field, then reloads the fields.
 */
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYVARO.MisaRia.ParcelEditor
{
    public class parcelEditorMenuEdition : parcelEditorSubMenu
    {
        #region members
        [Header("Parcel update Management"), SerializeField]
        TMP_InputField _inputFieldNbYears;

        [Header("Parcel selection Management"), SerializeField]
        GameObject _rootSizeSelection;

        [SerializeField]
        TMP_Text _textSizeSelection;

        [SerializeField]
        Slider _sliderSizeSelection;
        
        [SerializeField]
        Toggle _toggleSelectionTree;

        [SerializeField]
        Toggle _toggleSelectionShrub;

        [SerializeField]
        Toggle _toggleSelectionGroundTrunk;

        [SerializeField]
        Toggle _toggleSelectionStump;

        [SerializeField]
        Toggle _toggleSelectionSubVeg;

        [SerializeField]
        Toggle _toggleSelectionBeacon;

        [Header("Parcel plant Management"), SerializeField]
        TMP_InputField _inputFieldPlantTreeAgeMin;

        [SerializeField]
        TMP_InputField _inputFieldPlantTreeAgeMax;
        
        [SerializeField]
        TMP_Text _textDistPlant;

        [SerializeField]
        RectTransform _rootTreeSpecies;

        [SerializeField]
        GameObject _prefabSpeciesCheck;

        /// <summary>
        /// One toggle per TreeSpecies value, filled by initTreeSpecies in enum order; onPlant turns
        /// a toggle's list index back into a TreeSpecies.
        /// </summary>
        List<Toggle> _speciesToggle;

        [Header("Beacon Management"), SerializeField]
        TMP_InputField _inputFieldBeaconTag;

        [SerializeField]
        TMP_InputField _inputFieldBeaconContent;

        [Header("Species Management"), SerializeField]
        TMP_Dropdown _dropdownSpecies;
        [SerializeField]
        TMP_Text _textSpeciesCompaction;
        [SerializeField]
        Slider _sliderSpeciesCompaction;
        [SerializeField]
        TMP_Text _textSpeciesSingularity;
        [SerializeField]
        Slider _sliderSpeciesSingularity;
        [SerializeField]
        TMP_Text _textSpeciesMicroHabitat;
        [SerializeField]
        Slider _sliderSpeciesMicroHabitat;
        [SerializeField]
        TMP_InputField _inputSpeciesLifeMin;
        [SerializeField]
        TMP_InputField _inputSpeciesLifeMax;
        [SerializeField]
        TMP_InputField _inputSpeciesRegenWeight;
        [SerializeField]
        Toggle _toggleSpeciesSciaphilic;
        [SerializeField]
        TMP_InputField _inputSpeciesTemplateDiameter;
        [SerializeField]
        TMP_InputField _inputSpeciesTemplateHeight;
        [SerializeField]
        TMP_InputField _inputSpeciesBranchDensity;
        [SerializeField]
        TMP_InputField _inputSpeciesBranchLife;
        [SerializeField]
        TMP_InputField _inputSpeciesBranchAngle;
        [SerializeField]
        TMP_InputField _inputSpeciesBranchAffaissement;
        [SerializeField]
        TMP_InputField _inputSpeciesFloorA;
        [SerializeField]
        TMP_InputField _inputSpeciesFloorB;
        [SerializeField]
        TMP_InputField _inputSpeciesFloorC;
        /// <summary>
        /// Growth-point age fields, read by index in parallel with _inputSpeciesGrowthSpeed; both
        /// lists need an entry for each growth point the species code reads or writes.
        /// </summary>
        [SerializeField]
        List<TMP_InputField> _inputSpeciesGrowthAge;
        [SerializeField]
        List<TMP_InputField> _inputSpeciesGrowthSpeed;
        [SerializeField]
        TMP_InputField _inputSpeciesShapeMinMag;
        [SerializeField]
        TMP_InputField _inputSpeciesShapeMaxMag;
        [SerializeField]
        TMP_InputField _inputSpeciesShapeMinF1;
        [SerializeField]
        TMP_InputField _inputSpeciesShapeMaxF1;
        [SerializeField]
        TMP_InputField _inputSpeciesShapeMinF2;
        [SerializeField]
        TMP_InputField _inputSpeciesShapeMaxF2;

        /// <summary>
        /// Set by the first instance whose Awake runs; later instances do not replace it.
        /// </summary>
        static parcelEditorMenuEdition _instance;
        #endregion

        #region methods
        /// <summary>
        /// Returns null until an instance has run Awake.
        /// </summary>
        public static parcelEditorMenuEdition getInstance()
        {
            return _instance;
        }

        void Awake()
        {
            // Runs first so the dropdown already has its options when value 0 is selected and
            // loaded just below.
            initTreeSpecies();

            if (_instance == null)
            {
                _instance = this;
            }
            // Starts the beacon fields empty without raising their change listeners.
            updateBeaconValues("", "");
            _dropdownSpecies.value = 0;
            // Setting the dropdown value does not by itself load the species fields, so species 0
            // is loaded explicitly.
            updateSpeciesFields(0);
        }

        void OnEnable()
        {
            // Entering and leaving edition mode follows the panel's active state through OnEnable
            // and OnDisable.
            parcelEditorManager.getInstance().setEditionMode(true);
            // Only the side-panel resize is guarded by a null check; the manager call above is
            // not.
            if (parcelEditorMenu.getInstance()!=null)
            {
                parcelEditorMenu.getInstance().setSidePanelSize(getPanelWidth());
            }
        }

        void OnDisable()
        {
            parcelEditorManager.getInstance().setEditionMode(false);
        }

        public void addSizeToSelectionSize(float sizeAdd)
        {
            // Unity's Slider clamps the new value to its min and max and raises its change event
            // when the value changes, so repeated calls stop at the slider's limits.
            _sliderSizeSelection.value = _sliderSizeSelection.value + sizeAdd;
        }

        public void onChangeSelectionType(int type)
        {
            // The int from the UI is cast straight to the enum; the size controls are shown only
            // for SQUARE and CIRCLE, and a value matching none of the four cases leaves their
            // visibility unchanged.
            parcelEditorCursorManager.CURSOR_TYPE choosedType = (parcelEditorCursorManager.CURSOR_TYPE)type;
            parcelEditorManager.getInstance().setSelectionType(choosedType);
            switch (choosedType)
            {
                case parcelEditorCursorManager.CURSOR_TYPE.SQUARE:
                case parcelEditorCursorManager.CURSOR_TYPE.CIRCLE:
                    _rootSizeSelection.SetActive(true);
                    break;
                case parcelEditorCursorManager.CURSOR_TYPE.CELL:
                case parcelEditorCursorManager.CURSOR_TYPE.LINE:
                    _rootSizeSelection.SetActive(false);
                    break;
            }
        }

        public void onChangeSelectionSize(float size)
        {
            // The label shows half a metre more than the value sent to the manager: a slider at 2
            // displays "2.5m" while setSelectionSize receives 2.
            _textSizeSelection.text = (size + 0.5f).ToString("F1") + "m";
            parcelEditorManager.getInstance().setSelectionSize(size);
        }

        public void onChangePlantDist(float size)
        {
            // Unlike the selection size, this label shows the raw value: 1.25 displays as "1.3m"
            // with one decimal.
            _textDistPlant.text = size.ToString("F1") + "m";
            parcelEditorManager.getInstance().setDistMinPlantation(size);
        }

        public void onClickButtonUpdateYear()
        {
            // An empty field leaves nbYears at 0, and only a positive count reaches the manager,
            // so 0 or negative entries do nothing.
            int nbYears = 0;
            if (_inputFieldNbYears.text != "")
            {
                nbYears = int.Parse(_inputFieldNbYears.text);
            }
            if (nbYears > 0)
            {
                parcelEditorManager.getInstance().updateParcelYear(nbYears);
            }
        }

        public void onToggleSelectionObject()
        {
            // All six filter toggles are sent together on every change, so the manager always gets
            // the full set of flags rather than just the one that changed.
            parcelEditorManager.getInstance().setSelectionObjects(_toggleSelectionTree.isOn, _toggleSelectionShrub.isOn, _toggleSelectionGroundTrunk.isOn,
                _toggleSelectionStump.isOn, _toggleSelectionSubVeg.isOn, _toggleSelectionBeacon.isOn);
        }

        public void onMark(int markId)
        {
            // Ids 0 to 6 map in order to None, Keep, Cut, Skid, Unblock, Log and Full, each sent
            // with false as the second argument; onAction id 1 sends the Log mark with true
            // instead.
            switch (markId)
            {
                case 0:
                    parcelEditorManager.getInstance().setMarkSelection(EdenInterface.MarkTypeNone(), false);
                    break;
                case 1:
                    parcelEditorManager.getInstance().setMarkSelection(EdenInterface.MarkTypeKeep(), false);
                    break;
                case 2:
                    parcelEditorManager.getInstance().setMarkSelection(EdenInterface.MarkTypeCut(), false);
                    break;
                case 3:
                    parcelEditorManager.getInstance().setMarkSelection(EdenInterface.MarkTypeSkid(), false);
                    break;
                case 4:
                    parcelEditorManager.getInstance().setMarkSelection(EdenInterface.MarkTypeUnblock(), false);
                    break;
                case 5:
                    parcelEditorManager.getInstance().setMarkSelection(EdenInterface.MarkTypeLog(), false);
                    break;
                case 6:
                    parcelEditorManager.getInstance().setMarkSelection(EdenInterface.MarkTypeFull(), false);
                    break;
                default:
                    Debug.Log("unknow action");
                    break;
            }
        }

        public void onAction(int actionId)
        {
            // Ids 0 to 2 run thinning with reload, the Log mark with true, and beacon planting;
            // any other id only logs a message.
            switch (actionId)
            {
                case 0:
                    parcelEditorManager.getInstance().applyThinningAndReload();
                    break;
                case 1:
                    parcelEditorManager.getInstance().setMarkSelection(EdenInterface.MarkTypeLog(), true);
                    break;
                case 2:
                    parcelEditorManager.getInstance().plantBeacon();
                    break;
                default:
                    Debug.Log("unknow action");
                    break;
            }
        }

        public void checkNbYears()
        {
            // Rewrites the minimum-age field to "0" when it is not an integer or is negative; the
            // change is made without notifying listeners.
            if (!int.TryParse(_inputFieldPlantTreeAgeMin.text, out int ageMin) || ageMin < 0)
            {
                _inputFieldPlantTreeAgeMin.SetTextWithoutNotify("0");
            }
        }

        public void onPlant()
        {
            // Collects the checked species by list index; the cast to TreeSpecies assumes the enum
            // values match the order initTreeSpecies created the toggles in.
            List<TreeSpecies> selectedSpecies = new List<TreeSpecies>();
            for(int i = 0; i < _speciesToggle.Count; i++)
            {
                if (_speciesToggle[i].isOn)
                {
                    selectedSpecies.Add((TreeSpecies)i);
                }
            }
            // Unparsable ages are sent as 0; no ordering between min and max is enforced here.
            parcelEditorManager.getInstance().plantTree(selectedSpecies, int.TryParse(_inputFieldPlantTreeAgeMin.text, out int ageMin) ? ageMin : 0, int.TryParse(_inputFieldPlantTreeAgeMax.text, out int ageMax) ? ageMax : 0);
        }

        public void updateBeaconValues(string tag, string content)
        {
            // SetTextWithoutNotify fills the fields without invoking their listeners, so loading a
            // beacon's values does not echo them back through onEditBeacon.
            _inputFieldBeaconTag.SetTextWithoutNotify(tag);
            _inputFieldBeaconContent.SetTextWithoutNotify(content);
        }

        public void onEditBeacon()
        {
            // Sends both texts as they stand, empty strings included.
            parcelEditorManager.getInstance().setBeaconValues(_inputFieldBeaconTag.text, _inputFieldBeaconContent.text);
        }
        
        public void onDropDownSpecies(int value)
        {
            // Only reloads the fields from the catalog; any unsaved edits to the previously shown
            // species are overwritten.
            updateSpeciesFields(value);
        }

        public void onChangeSpeciesCompaction(float value)
        {
            // Only the label changes here; the native value is written only when
            // onUpdateSpeciesValues runs. A slider at 0.456 shows "46%".
            _textSpeciesCompaction.text = (value * 100).ToString("F0") + "%"; 
        }

        public void onChangeSpeciesSingularity(float value)
        {
            _textSpeciesSingularity.text = (value * 100).ToString("F0") + "%";
        }

        public void onChangeSpeciesMicroHabitat(float value)
        {
            _textSpeciesMicroHabitat.text = (value * 100).ToString("F0") + "%";
        }

        public void onUpdateSpeciesValues()
        {
            // Runs the full validate, write and reload cycle for the species currently selected in
            // the dropdown.
            updateSpecies();
        }

#region private
        void initTreeSpecies()
        {
            _speciesToggle = new List<Toggle>();
            List<string> lstSpecies = new List<string>();
            // Enumerates TreeSpecies in declaration order, so toggle index, dropdown index and
            // catalog index used by GroupElement all refer to the same species.
            foreach (TreeSpecies s in Enum.GetValues(typeof(TreeSpecies)))
            {
                string speciesName = s.GetDescription();
                GameObject speciesCheck = Instantiate(_prefabSpeciesCheck, _rootTreeSpecies);
                // The prefab needs a child named "Text" carrying a TMP_Text, otherwise Find
                // returns null and the GetComponent call throws.
                speciesCheck.transform.Find("Text").GetComponent<TMP_Text>().text = speciesName;
                _speciesToggle.Add(speciesCheck.GetComponent<Toggle>());
                lstSpecies.Add(speciesName);
            }

            // Options are appended, so calling this more than once would duplicate the dropdown
            // entries.
            _dropdownSpecies.AddOptions(lstSpecies);
        }

        void updateSpeciesFields(int idSpecies)
        {
            // Looks up the species in the native catalog by dropdown index; the same
            // index-to-species rule holds in updateSpecies.
            IntPtr catalog = EdenParcelManager.TreeCatalog();
            IntPtr species = EdenInterface.GroupElement(catalog, idSpecies);

            float compaction = EdenInterface.TreeSpeciesCompactionLimit(species);
            // Every widget is set without notification so that loading values does not run the
            // onChange handlers; labels are therefore written by hand right after each slider.
            _sliderSpeciesCompaction.SetValueWithoutNotify(compaction);
            _textSpeciesCompaction.text = (compaction * 100).ToString("F0") + "%";

            float singularity = EdenInterface.TreeSpeciesFeatureProb(species);
            _sliderSpeciesSingularity.SetValueWithoutNotify(singularity);
            _textSpeciesSingularity.text = (singularity * 100).ToString("F0") + "%";

            float micro = EdenInterface.TreeSpeciesMicroHabitatProb(species);
            _sliderSpeciesMicroHabitat.SetValueWithoutNotify(micro);
            _textSpeciesMicroHabitat.text = (micro * 100).ToString("F0") + "%";

            int ageMin; 
            int ageMax;
            // Lifetime bounds come back through out parameters and are shown as plain integers.
            EdenInterface.TreeSpeciesLiftime(species, out ageMin, out ageMax);
            _inputSpeciesLifeMin.SetTextWithoutNotify(ageMin.ToString());
            _inputSpeciesLifeMax.SetTextWithoutNotify(ageMax.ToString());

            float regenWeight = EdenInterface.TreeSpeciesRegenerationWeigth(species);
            _inputSpeciesRegenWeight.SetTextWithoutNotify(regenWeight.ToString("F2"));

            bool sciaphilic = EdenInterface.TreeSpeciesSciaphilic(species);
            _toggleSpeciesSciaphilic.SetIsOnWithoutNotify(sciaphilic);

            float templateDiameter;
            float templateHeight;
            EdenInterface.TreeSpeciesTemplate(species, out templateDiameter, out templateHeight);
            _inputSpeciesTemplateDiameter.SetTextWithoutNotify(templateDiameter.ToString("F2"));
            _inputSpeciesTemplateHeight.SetTextWithoutNotify(templateHeight.ToString("F2"));

            float branchingDensity;
            float branchingLife;
            float branchingAngle;
            float branchingSagging;
            EdenInterface.TreeSpeciesBranching(species, out branchingDensity, out branchingLife, out branchingAngle, out branchingSagging);
            _inputSpeciesBranchDensity.SetTextWithoutNotify(branchingDensity.ToString("F2"));
            _inputSpeciesBranchLife.SetTextWithoutNotify(branchingLife.ToString("F2"));
            _inputSpeciesBranchAngle.SetTextWithoutNotify(branchingAngle.ToString("F2"));
            _inputSpeciesBranchAffaissement.SetTextWithoutNotify(branchingSagging.ToString("F2"));

            // One adaptation value per land type, shown in FloorA, FloorB and FloorC in the order
            // wetland, lowland, mountain; updateSpecies writes them back in the same mapping.
            float adaptationFloorWetland = EdenInterface.TreeSpeciesLandTypeAdaptation(species, EdenInterface.LandTypeWetland());
            float adaptationFloorLowland = EdenInterface.TreeSpeciesLandTypeAdaptation(species, EdenInterface.LandTypeLowland());
            float adaptationFloorMountain = EdenInterface.TreeSpeciesLandTypeAdaptation(species, EdenInterface.LandTypeMountain());
            _inputSpeciesFloorA.SetTextWithoutNotify(adaptationFloorWetland.ToString("F2"));
            _inputSpeciesFloorB.SetTextWithoutNotify(adaptationFloorLowland.ToString("F2"));
            _inputSpeciesFloorC.SetTextWithoutNotify(adaptationFloorMountain.ToString("F2"));

            int age = 0;
            float speed = 0;

            // The count of growth points comes from EdenInterface, and each index reads one age
            // and one speed into the matching entries of the two field lists.
            for (int i = 0; i < EdenInterface.NumHeightGrowthPoint(); i++)
            {
                EdenInterface.TreeSpeciesHeightGrowth(species, i, out age, out speed);
                // age is an int, so "F0" prints it as a whole number without decimals.
                _inputSpeciesGrowthAge[i].SetTextWithoutNotify(age.ToString("F0"));
                _inputSpeciesGrowthSpeed[i].SetTextWithoutNotify(speed.ToString("F2"));
            }

            float minMag;
            float maxMag;
            float minF1;
            float maxF1;
            float minF2;
            float maxF2;
            // Six shape bounds are read in one call as three min/max pairs and shown with two
            // decimals.
            EdenInterface.TreeSpeciesShape(species, out minMag, out maxMag, out minF1, out maxF1, out minF2, out maxF2);
            _inputSpeciesShapeMinMag.SetTextWithoutNotify(minMag.ToString("F2"));
            _inputSpeciesShapeMaxMag.SetTextWithoutNotify(maxMag.ToString("F2"));
            _inputSpeciesShapeMinF1.SetTextWithoutNotify(minF1.ToString("F2"));
            _inputSpeciesShapeMaxF1.SetTextWithoutNotify(maxF1.ToString("F2"));
            _inputSpeciesShapeMinF2.SetTextWithoutNotify(minF2.ToString("F2"));
            _inputSpeciesShapeMaxF2.SetTextWithoutNotify(maxF2.ToString("F2"));
        }

        void updateSpecies()
        {
            IntPtr catalog = EdenParcelManager.TreeCatalog();
            // Writes go to the species currently selected in the dropdown, not necessarily the one
            // last loaded by another path.
            int id = _dropdownSpecies.value;
            IntPtr species = EdenInterface.GroupElement(catalog, id);

            // Slider values are written as they are; the sliders' own ranges are their only bound.
            EdenInterface.TreeSpeciesSetCompactionLimit(species, _sliderSpeciesCompaction.value);
            EdenInterface.TreeSpeciesSetFeatureProb(species, _sliderSpeciesSingularity.value);
            EdenInterface.TreeSpeciesSetMicroHabitatProb(species, _sliderSpeciesMicroHabitat.value);

            // TryParse sets the value to 0 on failure, so an empty or invalid field counts as 0
            // before clamping; for example min "-3" and max "abc" become 0 and 0.
            int.TryParse(_inputSpeciesLifeMin.text, out int ageMin);
            if (ageMin < 0)
            {
                ageMin = 0;
            }
            int.TryParse(_inputSpeciesLifeMax.text, out int ageMax);
            // Raising max to min keeps the pair ordered: min 80 and max 50 are stored as 80 and
            // 80.
            if (ageMax < ageMin)
            {
                ageMax = ageMin;
            }
            EdenInterface.TreeSpeciesSetLiftime(species, ageMin, ageMax);

            // Regeneration weight is clamped to the range 0 to 1: "1.7" is stored as 1 and "-0.2"
            // as 0.
            float.TryParse(_inputSpeciesRegenWeight.text, out float regenWeight);
            if (regenWeight < 0f)
            {
                regenWeight = 0f;
            }
            if (regenWeight > 1f)
            {
                regenWeight = 1f;
            }
            EdenInterface.TreeSpeciesSetRegenerationWeight(species, regenWeight);

            bool sciaphilic = _toggleSpeciesSciaphilic.isOn;
            EdenInterface.TreeSpeciesSetSciaphilic(species, sciaphilic);

            float.TryParse(_inputSpeciesTemplateDiameter.text, out float templateDiameter);
            // Template diameter and height have a floor of 0.01, so a blank field stores 0.01
            // rather than 0.
            if (templateDiameter < 0.01f)
            {
                templateDiameter = 0.01f;
            }
            float.TryParse(_inputSpeciesTemplateHeight.text, out float templateHeight);
            if (templateHeight < 0.01f)
            {
                templateHeight = 0.01f;
            }
            EdenInterface.TreeSpeciesSetTemplate(species, templateDiameter, templateHeight);

            // Density, life and angle are only kept non-negative; sagging is also capped at 1.
            float.TryParse(_inputSpeciesBranchDensity.text, out float branchingDensity);
            if (branchingDensity < 0f)
            {
                branchingDensity = 0f;
            }
            float.TryParse(_inputSpeciesBranchLife.text, out float branchingLife);
            if (branchingLife < 0f)
            {
                branchingLife = 0f;
            }
            float.TryParse(_inputSpeciesBranchAngle.text, out float branchingAngle);
            if (branchingAngle < 0f)
            {
                branchingAngle = 0f;
            }
            float.TryParse(_inputSpeciesBranchAffaissement.text, out float branchingSagging);
            if (branchingSagging < 0f)
            {
                branchingSagging = 0f;
            }
            if (branchingSagging > 1f)
            {
                branchingSagging = 1f;
            }
            EdenInterface.TreeSpeciesSetBranching(species, branchingDensity, branchingLife, branchingAngle, branchingSagging);

            // Each land-type adaptation is clamped to the range 0 to 1 before the three are
            // written.
            float.TryParse(_inputSpeciesFloorA.text, out float landFloorWetland);
            if (landFloorWetland < 0f)
            {
                landFloorWetland = 0f;
            }
            if (landFloorWetland > 1f)
            {
                landFloorWetland = 1f;
            }
            float.TryParse(_inputSpeciesFloorB.text, out float landFloorLowland);
            if (landFloorLowland < 0f)
            {
                landFloorLowland = 0f;
            }
            if (landFloorLowland > 1f)
            {
                landFloorLowland = 1f;
            }
            float.TryParse(_inputSpeciesFloorC.text, out float landFloorMountain);
            if (landFloorMountain < 0f)
            {
                landFloorMountain = 0f;
            }
            if (landFloorMountain > 1f)
            {
                landFloorMountain = 1f;
            }
            EdenInterface.TreeSpeciesSetLandTypeAdaptation(species, EdenInterface.LandTypeWetland(), landFloorWetland);
            EdenInterface.TreeSpeciesSetLandTypeAdaptation(species, EdenInterface.LandTypeLowland(), landFloorLowland);
            EdenInterface.TreeSpeciesSetLandTypeAdaptation(species, EdenInterface.LandTypeMountain(), landFloorMountain);

            int age = 0, oldAge = 0;
            float speed = 0;
            // Ages are forced to be non-decreasing across points: entries 10, 5, 20 are stored as
            // 10, 10, 20. A negative first age is kept, since oldAge starts at 0 only for
            // comparison with later points. Speeds below 0 become 0.
            for (int i = 0; i < 5; i++)
            {
                int.TryParse(_inputSpeciesGrowthAge[i].text, out age);
                if(age < oldAge)
                {
                    age = oldAge;
                }
                oldAge = age;
                float.TryParse(_inputSpeciesGrowthSpeed[i].text, out speed);
                if (speed < 0)
                {
                    speed = 0;
                }
                EdenInterface.TreeSpeciesSetHeightGrowth(species, i, age, speed);
            }

            // Each minimum is kept non-negative and each maximum raised to its minimum: MinMag 2
            // with MaxMag 1 is stored as 2 and 2.
            float.TryParse(_inputSpeciesShapeMinMag.text, out float minMag);
            if (minMag < 0f)
            {
                minMag = 0f;
            }
            float.TryParse(_inputSpeciesShapeMaxMag.text, out float maxMag);
            if (maxMag < minMag)
            {
                maxMag = minMag;
            }
            float.TryParse(_inputSpeciesShapeMinF1.text, out float minF1);
            if (minF1 < 0f)
            {
                minF1 = 0f;
            }
            float.TryParse(_inputSpeciesShapeMaxF1.text, out float maxF1);
            if (maxF1 < minF1)
            {
                maxF1 = minF1;
            }
            float.TryParse(_inputSpeciesShapeMinF2.text, out float minF2);
            if (minF2 < 0f)
            {
                minF2 = 0f;
            }
            float.TryParse(_inputSpeciesShapeMaxF2.text, out float maxF2);
            if (maxF2 < minF2)
            {
                maxF2 = minF2;
            }
            EdenInterface.TreeSpeciesSetShape(species, minMag, maxMag, minF1, maxF1, minF2, maxF2);

            // Reloads from the catalog so the fields show the stored, clamped values instead of
            // what was typed.
            updateSpeciesFields(id);
        }
#endregion
#endregion
    }
}
