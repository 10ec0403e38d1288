/*
 * Edits an EventActivity through a Unity UI panel: its title, statement and duration, plus a tree
 * cut and a shrub cut, each either one cut shared by all species or a separate cut per species.
 * ReadActivity copies the activity into working state (a shared cut, plus one cut and an enabled
 * flag for every species enum value) and fills the widgets; WriteActivity saves the widgets and
 * copies the working state back. Toggle and dropdown listeners route through SelectTreeCut or
 * SelectShrubCut, which save the parameter fields into the cut shown before the change and then
 * load the cut now selected. Call Initialize once, then LoadActivity and ReadActivity before any
 * WriteActivity or widget change.
 */
using System.Collections.Generic;
using System.Linq;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.ScenarioEditor.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.ScenarioPanels
{
    public class EventActivityPanel : MonoBehaviour
    {
        [SerializeField] private Button _backButton;
        [SerializeField] private TMP_Text _activityTitleText;
        [Space]
        [SerializeField] private TMP_InputField _titleField;
        [SerializeField] private TMP_InputField _statementField;
        [SerializeField] private TMP_InputField _durationField;
        [Space]
        [SerializeField] private Toggle _useCutForAllTreesToggle;
        [SerializeField] private GameObject _addTreeCutObject;
        [SerializeField] private Toggle _addTreeCutToggle;
        [SerializeField] private TMP_Dropdown _treeSpeciesDropdown;
        [Space]
        [SerializeField] private GameObject _treeCutParametersObject;
        [SerializeField] private TextToggleList _treeZonesTextToggleList;
        [SerializeField] private TMP_InputField _ageRangeXField;
        [SerializeField] private TMP_InputField _ageRangeYField;
        [SerializeField] private TMP_InputField _diameterRangeXField;
        [SerializeField] private TMP_InputField _diameterRangeYField;
        [SerializeField] private TMP_InputField _sizeRangeXField;
        [SerializeField] private TMP_InputField _sizeRangeYField;
        [SerializeField] private TMP_Dropdown _deerProtectionDropdown;
        [SerializeField] private Slider _treeCutRateSlider;
        [SerializeField] private TMP_Text _treeCutRateUnit;
        [Space]
        [SerializeField] private Toggle _useCutForAllShrubsToggle;
        [SerializeField] private GameObject _addShrubCutObject;
        [SerializeField] private Toggle _addShrubCutToggle;
        [SerializeField] private TMP_Dropdown _shrubSpeciesDropdown;
        [Space]
        [SerializeField] private GameObject _shrubCutParametersObject;
        [SerializeField] private TextToggleList _shrubZonesTextToggleList;
        [SerializeField] private Slider _shrubCutRateSlider;
        [SerializeField] private TMP_Text _shrubCutRateUnit;
        [Space]
        [SerializeField] private UnityEvent _onBack;

        /// <summary>
        /// Exposes the serialized _onBack event, which the back button wired in Initialize invokes.
        /// </summary>
        public UnityEvent OnBack => _onBack;
        
        /// <summary>
        /// Set by LoadActivity; every other method reads or writes through it, so LoadActivity must
        /// come first.
        /// </summary>
        private EventActivity _activity;
        
        /// <summary>
        /// Working copy of the shared tree cut; WriteActivity stores it back into the activity.
        /// </summary>
        private TreeCut _cutForAllTrees;
        /// <summary>
        /// Holds a cut for every TreeSpecies value, including disabled ones, so a species that is
        /// disabled and then re-enabled gets back its last edited parameters; only enabled species
        /// are written back.
        /// </summary>
        private Dictionary<TreeSpecies, TreeCut> _cutForEachTree;
        /// <summary>
        /// Enabled flag per species: true when the activity already had a cut for it, or when the
        /// add toggle was switched on while it was selected.
        /// </summary>
        private Dictionary<TreeSpecies, bool> _stateForEachTree;
        /// <summary>
        /// The three previous fields record which cut the parameter fields currently show: the
        /// shared cut, a species cut, or none. WriteTreeCut and ReadTreeCut use them instead of the
        /// live widgets, because by the time a listener runs the widgets already show the new
        /// selection.
        /// </summary>
        private bool _previousUseCutForAllTreesToggleValue;
        private bool _previousAddTreeCutToggleValue;
        private TreeSpecies _previousTreeSpeciesDropdownValue;
        
        /// <summary>
        /// Shrub counterparts of the tree fields above, used in the same way.
        /// </summary>
        private ShrubCut _cutForAllShrubs;
        private Dictionary<ShrubSpecies, ShrubCut> _cutForEachShrub;
        private Dictionary<ShrubSpecies, bool> _stateForEachShrub;
        private bool _previousUseCutForAllShrubsToggleValue;
        private bool _previousAddShrubCutToggleValue;
        private ShrubSpecies _previousShrubSpeciesDropdownValue;
        
        /// <summary>
        /// Every toggle or dropdown change ends in SelectTreeCut or SelectShrubCut; the slider
        /// listeners only refresh the percent label.
        /// </summary>
        public void Initialize()
        {
            _backButton.onClick.AddListener(() => { OnBack.Invoke(); });
            
            // The dropdowns are filled from their enums here, before ReadActivity selects entries
            // by casting an enum value to an index.
            _treeSpeciesDropdown.SetEnumOptions<TreeSpecies>();
            _shrubSpeciesDropdown.SetEnumOptions<ShrubSpecies>();
            _deerProtectionDropdown.SetEnumOptions<DeerProtectionChoice>();

            _useCutForAllTreesToggle.onValueChanged.AddListener((_) => { SelectTreeCut(); });
            _addTreeCutToggle.onValueChanged.AddListener((_) => { AddTreeCut(); });
            _treeSpeciesDropdown.onValueChanged.AddListener((_) => { ChangeTreeCut(); });
            _treeCutRateSlider.onValueChanged.AddListener(ReadTreeCutRateSliderUnit);
            
            _useCutForAllShrubsToggle.onValueChanged.AddListener((_) => { SelectShrubCut(); });
            _addShrubCutToggle.onValueChanged.AddListener((_) => { AddShrubCut(); });
            _shrubSpeciesDropdown.onValueChanged.AddListener((_) => { ChangeShrubCut(); });
            _shrubCutRateSlider.onValueChanged.AddListener(ReadShrubCutRateSliderUnit);
        }
        
        /// <summary>
        /// The explicit cast throws InvalidCastException if the activity is not an EventActivity.
        /// </summary>
        public void LoadActivity(IActivity activity)
        {
            _activity = (EventActivity)activity;
        }
        
        /// <summary>
        /// Rebuilds all working state from the activity, so panel edits not yet written are
        /// dropped.
        /// </summary>
        public void ReadActivity()
        {
            _activityTitleText.text = _activity.Title;
            _activityTitleText.color = _activity.GetColor();
            
            _titleField.text = _activity.Title;
            _statementField.text = _activity.Statement;
            _durationField.text = _activity.Duration.ToInvariantString();

            _cutForAllTrees = _activity.CutForAllTrees;
            _cutForEachTree = new Dictionary<TreeSpecies, TreeCut>();
            _stateForEachTree = new Dictionary<TreeSpecies, bool>();
            
            // Every enum value gets an entry. Species the activity already cuts keep their cut and
            // are marked enabled; the others get a default cut (all three zones, ranges 0 to 1, 50
            // % rate) and stay disabled.
            foreach (TreeSpecies species in System.Enum.GetValues(typeof(TreeSpecies)))
            {
                if (_activity.CutForEachTree.ContainsKey(species))
                {
                    _cutForEachTree[species] = _activity.CutForEachTree[species];
                    _stateForEachTree[species] = true;
                }
                else
                {
                    _cutForEachTree[species] = new TreeCut()
                    {
                        Zones = new List<Zone>{ Zone.Flat, Zone.Humid, Zone.Slope },
                        AgeRange = new Vector2(0, 1),
                        DiameterRange = new Vector2(0, 1),
                        SizeRange = new Vector2(0, 1),
                        DeerProtectionChoice = DeerProtectionChoice.Everything,
                        CutRate = 0.5f
                    };
                    _stateForEachTree[species] = false;
                }
            }

            // Widgets are set without notify so that no listener runs while the working state is
            // only half loaded.
            _useCutForAllTreesToggle.SetIsOnWithoutNotify(_activity.UseCutForAllTrees);
            if (_activity.CutForEachTree.Count > 0)
            {
                // Preselects the first species the activity already cuts, using the enum's integer
                // value as the dropdown index; with no species cuts, the dropdown keeps its
                // earlier selection and the add toggle is off.
                _treeSpeciesDropdown.SetValueWithoutNotify((int)_activity.CutForEachTree.First().Key);
                _addTreeCutToggle.SetIsOnWithoutNotify(true);
            }
            else
            {
                _addTreeCutToggle.SetIsOnWithoutNotify(false);
            }
            // Passing false skips WriteTreeCut: the previous fields still describe the panel
            // before this load, so writing would store stale field text into a cut.
            SelectTreeCut(false);
            
            // Same steps as for trees; shrub cuts hold only zones and a rate.
            _cutForAllShrubs = _activity.CutForAllShrubs;
            _cutForEachShrub = new Dictionary<ShrubSpecies, ShrubCut>();
            _stateForEachShrub = new Dictionary<ShrubSpecies, bool>();
            
            foreach (ShrubSpecies species in System.Enum.GetValues(typeof(ShrubSpecies)))
            {
                if (_activity.CutForEachShrub.ContainsKey(species))
                {
                    _cutForEachShrub[species] = _activity.CutForEachShrub[species];
                    _stateForEachShrub[species] = true;
                }
                else
                {
                    _cutForEachShrub[species] = new ShrubCut()
                    {
                        Zones = new List<Zone>{ Zone.Flat, Zone.Humid, Zone.Slope },
                        CutRate = 0.5f                        
                    };
                    _stateForEachShrub[species] = false;
                }
            }

            _useCutForAllShrubsToggle.SetIsOnWithoutNotify(_activity.UseCutForAllShrubs);
            if (_activity.CutForEachShrub.Count > 0)
            {
                _shrubSpeciesDropdown.SetValueWithoutNotify((int)_activity.CutForEachShrub.First().Key);
                _addShrubCutToggle.SetIsOnWithoutNotify(true);
            }
            else
            {
                _addShrubCutToggle.SetIsOnWithoutNotify(false);
            }
            SelectShrubCut(false);
        }

        /// <summary>
        /// Requires ReadActivity to have run first, because it reads the working dictionaries and
        /// the previous fields.
        /// </summary>
        public void WriteActivity()
        {
            // Saves the visible parameter fields into their cut first; otherwise edits made since
            // the last toggle or dropdown change would be lost.
            WriteTreeCut();
            _activity.Title = _titleField.text;
            _activity.Statement = _statementField.text;
            _activity.Duration = _durationField.text.ToInt();
            
            _activity.UseCutForAllTrees = _useCutForAllTreesToggle.isOn;
            _activity.CutForAllTrees = _cutForAllTrees;
            // Rebuilt from scratch so that a species disabled in the panel is removed from the
            // activity; cuts of disabled species stay only in the panel.
            _activity.CutForEachTree = new Dictionary<TreeSpecies, TreeCut>(); 

            foreach (TreeSpecies species in System.Enum.GetValues(typeof(TreeSpecies)))
            {
                if (_stateForEachTree[species])
                {
                    _activity.CutForEachTree[species] = _cutForEachTree[species];
                }
            }
            
            WriteShrubCut();
            
            _activity.UseCutForAllShrubs = _useCutForAllShrubsToggle.isOn;
            _activity.CutForAllShrubs = _cutForAllShrubs;
            _activity.CutForEachShrub = new Dictionary<ShrubSpecies, ShrubCut>(); 

            foreach (ShrubSpecies species in System.Enum.GetValues(typeof(ShrubSpecies)))
            {
                if (_stateForEachShrub[species])
                {
                    _activity.CutForEachShrub[species] = _cutForEachShrub[species];
                }
            }
        }

        /// <summary>
        /// Runs when the add toggle changes and records the new enabled state for the species in
        /// the dropdown. When switching on, the previous add value is false, so SelectTreeCut
        /// writes nothing and shows the stored cut. When switching off, the fields are saved into
        /// that species' cut before the block is hidden.
        /// </summary>
        private void AddTreeCut()
        {
            TreeSpecies species = _treeSpeciesDropdown.GetEnumValue<TreeSpecies>();
            _stateForEachTree[species] = _addTreeCutToggle.isOn;
            SelectTreeCut();
        }

        /// <summary>
        /// Runs when the species changes. It shows the new species' enabled state without notify,
        /// so AddTreeCut does not also run. SelectTreeCut then saves the fields under the old
        /// species, which _previousTreeSpeciesDropdownValue still holds, before loading the new
        /// one.
        /// </summary>
        private void ChangeTreeCut()
        {
            TreeSpecies species = _treeSpeciesDropdown.GetEnumValue<TreeSpecies>();
            _addTreeCutToggle.SetIsOnWithoutNotify(_stateForEachTree[species]);
            SelectTreeCut();
        }

        /// <summary>
        /// Order matters: write using the old previous values, then update them from the widgets,
        /// then read. The parameters block shows when the shared cut is in use or the selected
        /// species is enabled; the add-cut controls hide while the shared cut is in use.
        /// </summary>
        private void SelectTreeCut(bool writeCurrentCut = true)
        {
            if (writeCurrentCut) WriteTreeCut();
            
            if (_useCutForAllTreesToggle.isOn)
            {
                _addTreeCutObject.SetActive(false);
                _treeCutParametersObject.gameObject.SetActive(true);
            }
            else
            {
                _addTreeCutObject.SetActive(true);
                _treeCutParametersObject.gameObject.SetActive(_addTreeCutToggle.isOn);
            }

            _previousUseCutForAllTreesToggleValue = _useCutForAllTreesToggle.isOn;
            _previousAddTreeCutToggleValue = _addTreeCutToggle.isOn;
            _previousTreeSpeciesDropdownValue = _treeSpeciesDropdown.GetEnumValue<TreeSpecies>();
            
            ReadTreeCut();
        }

        /// <summary>
        /// Leaves the fields untouched when no cut is selected or the shared cut is null; in the
        /// first case the parameters block is hidden anyway.
        /// </summary>
        private void ReadTreeCut()
        {
            TreeCut treeCut = null;
            
            if (_previousUseCutForAllTreesToggleValue)
            {
                treeCut = _cutForAllTrees;
            } 
            else if (_previousAddTreeCutToggleValue)
            {
                treeCut = _cutForEachTree[_previousTreeSpeciesDropdownValue];
            }
            
            if (treeCut == null) return;
            
            _treeZonesTextToggleList.Read<Zone>(treeCut.Zones);
            _ageRangeXField.text = treeCut.AgeRange.x.ToInvariantString();
            _ageRangeYField.text = treeCut.AgeRange.y.ToInvariantString();
            _diameterRangeXField.text = treeCut.DiameterRange.x.ToInvariantString();
            _diameterRangeYField.text = treeCut.DiameterRange.y.ToInvariantString();
            _sizeRangeXField.text = treeCut.SizeRange.x.ToInvariantString();
            _sizeRangeYField.text = treeCut.SizeRange.y.ToInvariantString();
            _deerProtectionDropdown.SetEnumValue(treeCut.DeerProtectionChoice);
            // CutRate is a fraction and the slider works in whole percent, so 0.5 gives 50 and
            // 0.347 gives 35. Setting value fires the slider listener only if the value changes,
            // so the label is refreshed explicitly on the next line.
            _treeCutRateSlider.value = (int)System.Math.Round(treeCut.CutRate * 100);
            ReadTreeCutRateSliderUnit(_treeCutRateSlider.value);
        }

        /// <summary>
        /// Truncates the slider value to whole percent before formatting, while the shrub version
        /// rounds.
        /// </summary>
        private void ReadTreeCutRateSliderUnit(float value)
        {
            _treeCutRateUnit.text = ((int)value).Format(" %", " %");
        }
        
        /// <summary>
        /// Builds a new cut from the widgets and puts it in the slot the previous fields point to,
        /// replacing the stored object rather than editing it. If neither the shared cut nor a
        /// species cut was showing, the result is dropped. A slider at 50 gives CutRate 0.5, since
        /// the float value is divided by 100.
        /// </summary>
        private void WriteTreeCut()
        {
            TreeCut treeCut = new TreeCut()
            {
                Zones = _treeZonesTextToggleList.Write<Zone>(),
                AgeRange = new Vector2(_ageRangeXField.text.ToFloat(), _ageRangeYField.text.ToFloat()),
                DiameterRange = new Vector2(_diameterRangeXField.text.ToFloat(), _diameterRangeYField.text.ToFloat()),
                SizeRange = new Vector2(_sizeRangeXField.text.ToFloat(), _sizeRangeYField.text.ToFloat()),
                DeerProtectionChoice = _deerProtectionDropdown.GetEnumValue<DeerProtectionChoice>(),
                CutRate = _treeCutRateSlider.value / 100
            };

            if (_previousUseCutForAllTreesToggleValue) _cutForAllTrees = treeCut;
            else if (_previousAddTreeCutToggleValue) _cutForEachTree[_previousTreeSpeciesDropdownValue] = treeCut;
        }

        /// <summary>
        /// AddShrubCut, ChangeShrubCut and SelectShrubCut mirror the tree versions and keep the
        /// same write, update, read order.
        /// </summary>
        private void AddShrubCut()
        {
            ShrubSpecies species = _shrubSpeciesDropdown.GetEnumValue<ShrubSpecies>();
            _stateForEachShrub[species] = _addShrubCutToggle.isOn;
            SelectShrubCut();
        }

        private void ChangeShrubCut()
        {
            ShrubSpecies species = _shrubSpeciesDropdown.GetEnumValue<ShrubSpecies>();
            _addShrubCutToggle.SetIsOnWithoutNotify(_stateForEachShrub[species]);
            SelectShrubCut();
        }

        private void SelectShrubCut(bool writeCurrentCut = true)
        {
            if (writeCurrentCut) WriteShrubCut();
            
            if (_useCutForAllShrubsToggle.isOn)
            {
                _addShrubCutObject.SetActive(false);
                _shrubCutParametersObject.gameObject.SetActive(true);
            }
            else
            {
                _addShrubCutObject.SetActive(true);
                _shrubCutParametersObject.gameObject.SetActive(_addShrubCutToggle.isOn);
            }

            _previousUseCutForAllShrubsToggleValue = _useCutForAllShrubsToggle.isOn;
            _previousAddShrubCutToggleValue = _addShrubCutToggle.isOn;
            _previousShrubSpeciesDropdownValue = _shrubSpeciesDropdown.GetEnumValue<ShrubSpecies>();
            
            ReadShrubCut();
        }

        /// <summary>
        /// Same as ReadTreeCut, except the slider is set without notify and the label is refreshed
        /// directly.
        /// </summary>
        private void ReadShrubCut()
        {
            ShrubCut shrubCut = null;
            
            if (_previousUseCutForAllShrubsToggleValue)
            {
                shrubCut = _cutForAllShrubs;
            } 
            else if (_previousAddShrubCutToggleValue)
            {
                shrubCut = _cutForEachShrub[_previousShrubSpeciesDropdownValue];
            }
            
            if (shrubCut == null) return;
            
            _shrubZonesTextToggleList.Read<Zone>(shrubCut.Zones);
            _shrubCutRateSlider.SetValueWithoutNotify((int)System.Math.Round(shrubCut.CutRate * 100));
            ReadShrubCutRateSliderUnit(_shrubCutRateSlider.value);
        }

        private void ReadShrubCutRateSliderUnit(float value)
        {
            _shrubCutRateUnit.text = ((int)System.Math.Round(value)).Format(" %", " %");
        }
        
        /// <summary>
        /// Same as WriteTreeCut, for the shrub zones and rate only.
        /// </summary>
        private void WriteShrubCut()
        {
            ShrubCut shrubCut = new ShrubCut()
            {
                Zones = _shrubZonesTextToggleList.Write<Zone>(),
                CutRate = _shrubCutRateSlider.value / 100
            };

            if (_previousUseCutForAllShrubsToggleValue) _cutForAllShrubs = shrubCut;
            else if (_previousAddShrubCutToggleValue) _cutForEachShrub[_previousShrubSpeciesDropdownValue] = shrubCut;
        }
    }
}
