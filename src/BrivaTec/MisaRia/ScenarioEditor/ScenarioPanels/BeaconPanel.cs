/*
 * Edits the beacons of a scenario through a list of cards and a form for the selected beacon.
 * LoadScenario keeps the scenario's own list instance, so adding, removing and clearing beacons
 * change the scenario directly. Initialize must run before ReadScenario, because it creates the
 * card group that ReadScenario fills. Form edits are copied back into the selected beacon only
 * when the selection changes or WriteScenario is called. Resource options come from the online or
 * the local resource list, depending on whether the session is connected.
 */
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.ScenarioEditor.Cards;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.ScenarioPanels
{
    public class BeaconPanel : MonoBehaviour
    {
        [SerializeField]
        GameObject _beaconParameterPanel;

        [Space]
        [SerializeField]
        Button _addBeaconButton;

        [SerializeField]
        Button _removeBeaconButton;

        [SerializeField]
        Button _clearBeaconsButton;

        [SerializeField]
        Button _unselectBeaconsButton;

        [Space]
        [SerializeField]
        TMP_InputField _idField;

        [SerializeField]
        TMP_InputField _titleField;

        [SerializeField]
        TMP_InputField _descriptionField;

        [SerializeField]
        TMP_Dropdown _positionTypeDropdown;

        [SerializeField]
        GameObject _coordinatesObject;

        [SerializeField]
        TMP_InputField _coordinatesXField;

        [SerializeField]
        TMP_InputField _coordinatesYField;

        [SerializeField]
        TMP_InputField _treeField;

        [SerializeField]
        TMP_Dropdown _resourceDropdown;

        [Space]
        [SerializeField]
        Transform _beaconCardParent;

        [SerializeField]
        GameObject _beaconCardPrefab;


        /// <summary>
        /// Replaced by the scenario's list in LoadScenario; until then this empty list is what the
        /// panel edits.
        /// </summary>
        List<Beacon> _beacons = new List<Beacon>();

        /// <summary>
        /// Null when nothing is selected; while set, the form fields hold this beacon's values,
        /// which may not yet be written back.
        /// </summary>
        Beacon _selectedBeacon;
        CardGroup<Beacon> _beaconCardGroup;

        /// <summary>
        /// Maps each dropdown label to a resource id; it is rebuilt on every read, and
        /// WriteSelectedBeacon looks up the current label here.
        /// </summary>
        Dictionary<string, int> _resourcePossibleValues;


        /// <summary>
        /// SelectBeacon becomes the card click callback. The final DisplayPositionField call makes
        /// the visible position fields match the dropdown's starting value, which no change event
        /// reports.
        /// </summary>
        public void Initialize()
        {
            _beaconCardGroup = new CardGroup<Beacon>(_beaconCardParent, _beaconCardPrefab, SelectBeacon);

            _addBeaconButton.onClick.AddListener(AddBeacon);
            _removeBeaconButton.onClick.AddListener(RemoveSelectedBeacon);
            _clearBeaconsButton.onClick.AddListener(TryClearBeacons);
            _unselectBeaconsButton.onClick.AddListener(UnselectBeacons);

            _positionTypeDropdown.SetEnumOptions<PositionType>();
            _positionTypeDropdown.onValueChanged.AddListener(DisplayPositionField);
            DisplayPositionField(_positionTypeDropdown.value);
        }

        public void LoadScenario(Scenario scenario)
        {
            // Stores the list instance rather than a copy.
            _beacons = scenario.Beacons;
        }

        public void ReadScenario()
        {
            _beaconCardGroup.ClearCards();

            foreach (Beacon beacon in _beacons)
            {
                _beaconCardGroup.CreateCard(beacon);
            }

            // Unselecting hides the form and refreshes the buttons.
            UnselectBeacons();
        }

        /// <summary>
        /// Flushes edits made to the selected beacon since it was selected; without this they would
        /// not reach the scenario.
        /// </summary>
        public void WriteScenario()
        {
            if (_selectedBeacon != null)
            {
                WriteSelectedBeacon();
            }
        }


        void AddBeacon()
        {
            List<Resource> resources;

            if (CurrentSession.IsConnected())
            {
                resources = ResourceManager.OnlineResources;
            }
            else
            {
                resources = ResourceManager.LocalResources;
            }

            int resourceId;
            string resourceName;

            // With no resources, the beacon gets id 0 and the same label as the fallback option in
            // ReadSelectedBeaconResource, so the dropdown can show it.
            if (resources.Count > 0)
            {
                resourceId = resources.First().Id;
                resourceName = resources.First().Title;
            }
            else
            {
                resourceId = 0;
                resourceName = "Par défaut";
            }

            Beacon beacon = new Beacon
            {
                ID = "Nouveau",
                Title = "Nouveau",
                Description = "Vide",
                PositionType = PositionType.Coordinates,
                Coordinates = Vector2.zero,
                Tree = "Vide",
                ResourceId = resourceId,
                ResourceName = resourceName
            };
            _beacons.Add(beacon);
            // The card must exist before SelectBeacon, which asks the card group to highlight it.
            _beaconCardGroup.CreateCard(beacon);

            SelectBeacon(beacon);
        }

        void SelectBeacon(Beacon beacon)
        {
            // The Contains check skips writing the form into a beacon that has already been
            // removed. For example, RemoveSelectedBeacon takes the beacon out of the list before
            // calling UnselectBeacons.
            if (_selectedBeacon != null && _beacons.Contains(_selectedBeacon))
            {
                WriteSelectedBeacon();
            }

            _selectedBeacon = beacon;

            if (_selectedBeacon != null)
            {
                _beaconCardGroup.SelectCard(_selectedBeacon);
                ReadSelectedBeacon();
            }
            else
            {
                _beaconParameterPanel.SetActive(false);
            }

            RefreshButtons();
        }

        void UnselectBeacons()
        {
            SelectBeacon(null);
            _beaconCardGroup.UnselectCards();
        }

        void ReadSelectedBeacon()
        {
            // These values come from the beacon held in _selectedBeacon, which callers set before
            // this runs.
            _idField.text = _selectedBeacon.ID.Format();
            _titleField.text = _selectedBeacon.Title.Format();
            _descriptionField.text = _selectedBeacon.Description.Format();
            _positionTypeDropdown.SetEnumValue(_selectedBeacon.PositionType);
            _coordinatesXField.text = _selectedBeacon.Coordinates.x.ToInvariantString();
            _coordinatesYField.text = _selectedBeacon.Coordinates.y.ToInvariantString();
            _treeField.text = _selectedBeacon.Tree.Format();

            ReadSelectedBeaconResource();
            _beaconParameterPanel.SetActive(true);
        }

        void ReadSelectedBeaconResource()
        {
            List<Resource> resources;

            if (CurrentSession.IsConnected())
            {
                resources = ResourceManager.OnlineResources;
            }
            else
            {
                resources = ResourceManager.LocalResources;
            }

            if (resources.Count > 0)
            {
                // Resources with an empty title are labelled by their id as text. Duplicate titles
                // overwrite each other, so two resources titled "Carte" with ids 3 and 7 produce
                // one option, "Carte", that maps to 7.
                _resourcePossibleValues = new Dictionary<string, int>();
                foreach (Resource resource in resources)
                {
                    if (resource.Title.IsNullOrEmpty())
                    {
                        _resourcePossibleValues[resource.Id.ToString()] = resource.Id;
                    }
                    else
                    {
                        _resourcePossibleValues[resource.Title] = resource.Id;
                    }
                }

                _resourceDropdown.SetOptions(_resourcePossibleValues.Keys.ToList());
                // The beacon's stored name picks the option, not its id.
                _resourceDropdown.SetValue(_selectedBeacon.ResourceName);
            }
            else
            {
                // With no resources, the only option is the fallback label mapped to id 0.
                _resourcePossibleValues = new Dictionary<string, int>()
                {
                    { "Par défaut", 0 }
                };

                _resourceDropdown.SetOptions(_resourcePossibleValues.Keys.ToList());
                _resourceDropdown.SetValue(_selectedBeacon.ResourceName);
            }
        }

        void WriteSelectedBeacon()
        {
            _selectedBeacon.ID = _idField.text;
            _selectedBeacon.Title = _titleField.text;
            _selectedBeacon.Description = _descriptionField.text;
            _selectedBeacon.PositionType = _positionTypeDropdown.GetEnumValue<PositionType>();
            // The coordinates are parsed from the field text with ToFloat, the counterpart of the
            // invariant formatting used when reading.
            _selectedBeacon.Coordinates = new Vector2(_coordinatesXField.text.ToFloat(), _coordinatesYField.text.ToFloat());
            _selectedBeacon.Tree = _treeField.text;
            // The dropdown options are exactly the keys of the map, so the current label resolves
            // to an id.
            _selectedBeacon.ResourceId = _resourcePossibleValues[_resourceDropdown.GetValue()];
            _selectedBeacon.ResourceName = _resourceDropdown.GetValue();

            if (_selectedBeacon != null && _beacons.Contains(_selectedBeacon))
            {
                // Refreshes the card so that it shows the values just written.
                _beaconCardGroup.ReadCardData(_selectedBeacon);
            }
        }

        void RemoveSelectedBeacon()
        {
            // The remove button is interactable only while a beacon is selected, as RefreshButtons
            // sets it.
            _beaconCardGroup.RemoveCard(_selectedBeacon);
            _beacons.Remove(_selectedBeacon);

            UnselectBeacons();
        }

        void TryClearBeacons()
        {
            // ClearBeacons runs only if the user confirms in the choice panel.
            ChoicePanel.Instance.Show("Nettoyer les balises", "Voulez-vous supprimer toutes les balises de ce scénario ? Cette opération est irréversible.", ClearBeacons);
        }

        void ClearBeacons()
        {
            _beaconCardGroup.ClearCards();
            _beacons.Clear();

            UnselectBeacons();
        }

        /// <summary>
        /// The dropdown index is cast to PositionType, which relies on the options being in enum
        /// order as SetEnumOptions sets them. Both fields are hidden first, so any other type shows
        /// neither.
        /// </summary>
        void DisplayPositionField(int value)
        {
            _coordinatesObject.SetActive(false);
            _treeField.gameObject.SetActive(false);

            switch ((PositionType)value)
            {
                case PositionType.Coordinates:
                    _coordinatesObject.SetActive(true);
                    break;

                case PositionType.Tree:
                    _treeField.gameObject.SetActive(true);
                    break;
            }
        }

        void RefreshButtons()
        {
            _removeBeaconButton.interactable = _selectedBeacon != null;
            // This runs on every selection change, and add, remove and clear all end in one, so
            // the clear button tracks whether the list is empty.
            _clearBeaconsButton.interactable = !_beacons.IsNullOrEmpty();
        }
    }
}
