/*
 * Displays a beacon as a read-only card showing its title, its position and the name of its
 * resource. WriteData, Up and Down do nothing, and the double-click callback is unused.
 */
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.Cards
{
    public class BeaconCard : MonoBehaviour, ICard<Beacon>
    {
        [SerializeField] private Toggle _toggle;
        
        [Space]
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _positionText;
        [SerializeField] private TMP_Text _resourceText;

        private Beacon _beacon;
        
        public void LoadData(Beacon beacon, UnityAction<Beacon> onClick, UnityAction<Beacon> onDoubleClick)
        {
            _beacon = beacon;

            // Clearing first keeps rebinding from stacking handlers. The lambda reads _beacon at
            // click time.
            _toggle.onValueChanged.RemoveAllListeners();
            _toggle.onValueChanged.AddListener((_) => onClick(_beacon));
        }

        public void ReadData()
        {
            gameObject.name = "BeaconCard";
            _titleText.text = _beacon.Title.Format();
            // Coordinates are shown raw: x 3 and y 7 give "Position : (3, 7)". A tree position is
            // passed to Format with the label prefix and gets " (arbre)" appended. Any other
            // PositionType keeps the previous position text.
            switch (_beacon.PositionType)
            {
                case PositionType.Coordinates:
                    _positionText.text = "Position : " + "(" + _beacon.Coordinates.x + ", " + _beacon.Coordinates.y + ")";
                    break;
                
                case PositionType.Tree:
                    _positionText.text = _beacon.Tree.Format("Position : ") + " (arbre)";
                    break;
            }
            // The prefix goes through Format together with the resource name.
            _resourceText.text = _beacon.ResourceName.Format("Ressource : ");
        }

        public void WriteData()
        {
        }
        
        public void Select(bool value)
        {
            _toggle.SetIsOnWithoutNotify(value);
        }

        public bool Contains(Beacon beacon)
        {
            return _beacon == beacon;
        }
        
        public void Up()
        {
        }

        public void Down()
        {
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
