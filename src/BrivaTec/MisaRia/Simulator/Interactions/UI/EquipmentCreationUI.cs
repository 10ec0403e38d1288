/*
 * Panel that forwards rotation text, an equipment type index and the validate click to
 * CreateEquipmentInteraction. It opens and closes its sub-panel through PrincipalMenu.
 */
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.UI;
using TMPro;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions.UI
{
    public class EquipmentCreationUI : MonoBehaviour
    {
        [SerializeField] private PrincipalMenu _principalMenu;

        [SerializeField] private CreateEquipmentInteraction _createEquipmentInteraction;

        public void Show()
        {
            _principalMenu.OpenActionSubPanel(PrincipalMenu.ActionSubPanel.EquipmentCreation);
        }

        public void Hide()
        {
            _principalMenu.Close();
        }

        public void SetRotation(string s)
        {
            // float.Parse uses the current culture and throws FormatException on text that is not
            // a number.
            _createEquipmentInteraction.Rotation = float.Parse(s);
        }
        
        public void SetCurrentEquipment(int type)
        {
            // The index is cast straight to InternalEquipmentType, so it maps by the enum's
            // underlying values.
            _createEquipmentInteraction.CurrentEquipmentType = (InternalEquipmentType)type;
        }
        
        public void OnValidateClick()
        {
            _createEquipmentInteraction.CreateEquipment();
        }
    }
}
