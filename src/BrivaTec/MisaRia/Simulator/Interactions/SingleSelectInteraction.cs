/*
 * Keeps at most one selected forest entity, which may be a tree, a shrub or sub-vegetation.
 * Interact first clears the current selection. If the clicked entity was the one already selected,
 * it stops there, so a second click toggles the selection off. Otherwise it highlights the new
 * entity and shows its data in the information menu.
 */
using BrivaTec.MisaRia.Simulator.UI;
using UnityEngine;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Shrubs;
using BrivaTec.MisaRia.Simulator.SubVegetation;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    /// <summary>
    /// Selection simple d'un element de la foret.
    /// </summary>
    public class SingleSelectInteraction : MonoBehaviour, IForestInteraction
    {
        [SerializeField] private SelectionInformationMenu _selectionInformationMenu;
        [SerializeField] private TreeBrgManager _treeBrgManager;
        [SerializeField] private ForestEntityBrg _shrubBrg;
        [SerializeField] private ForestEntityBrg _subVegetationBrg;

        /// <summary>
        /// Null when nothing is selected; Deselect then matches no case and only hides the menu.
        /// </summary>
        private IForestEntityData _selectedForestEntityData;

        private void Deselect()
        {
            // Trees are unflagged through the tree manager; shrubs and sub-vegetation are
            // unhighlighted through their own ForestEntityBrg.
            switch (_selectedForestEntityData)
            {
                case TreeData treeData:
                    _treeBrgManager.SetSelectValue(treeData, false);
                    break;
                case ShrubData shrubData:
                    _shrubBrg.DeHighlight(shrubData);
                    break;
                case SubVegetationData subVegetationData:
                    _subVegetationBrg.DeHighlight(subVegetationData);
                    break;
            }

            _selectedForestEntityData = null;
            _selectionInformationMenu.Hide();
        }

        public void Interact(IForestEntity forestEntity)
        {
            // Compared before Deselect clears the field, so a second click on the selected entity
            // leaves nothing selected.
            bool isSameEntity = _selectedForestEntityData == forestEntity.Data;
            Deselect();

            if (isSameEntity)
            {
                return;
            }

            // Data of any other type is still stored and shown in the menu, but gets no highlight.
            switch (forestEntity.Data)
            {
                case TreeData treeData:
                    _treeBrgManager.SetSelectValue(treeData, true);
                    break;
                case ShrubData shrubData:
                    _shrubBrg.Highlight(shrubData, Color.white);
                    break;
                case SubVegetationData subVegetationData:
                    _subVegetationBrg.Highlight(subVegetationData, Color.white);
                    break;
            }

            _selectedForestEntityData = forestEntity.Data;
            _selectionInformationMenu.ShowInfo(_selectedForestEntityData);
        }

        public void SecondaryInteract(IForestEntity forestEntity)
        {
        }

        public void CancelInteraction()
        {
            Deselect();
        }

        public void OnForestUpdate()
        {
            Deselect();
        }
    }
}
