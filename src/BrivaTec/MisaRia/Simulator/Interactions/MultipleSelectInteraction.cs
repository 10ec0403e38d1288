/*
 * Keeps a multi-selection of trees or shrubs, never both at once: selecting one kind first clears
 * the other. Each click toggles the entity's data in its list, updates its highlight through
 * TreeBrgManager or ForestEntityBrg, and then shows or hides the information menu depending on
 * what remains. Cancelling or a forest update clears both lists.
 */
using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Shrubs;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.UI;
using UnityEngine;
using Tree = BrivaTec.MisaRia.Simulator.Trees.Tree;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    /// <summary>
    /// Selection multiple d'arbres ou d'arbustes.
    /// </summary>
    public class MultipleSelectInteraction : MonoBehaviour, IForestInteraction
    {
        [SerializeField] private SelectionInformationMenu _selectionInformationMenu;
        [SerializeField] private TreeBrgManager _treeBrgManager;
        [SerializeField] private ForestEntityBrg _forestEntityBrg;

        /// <summary>
        /// The lists hold data objects rather than scene components, so membership and removal
        /// compare TreeData or ShrubData.
        /// </summary>
        private readonly List<TreeData> _selectedTreesData = new List<TreeData>();
        private readonly List<ShrubData> _selectedShrubDatas = new List<ShrubData>();

        /// <summary>
        /// Unflags every listed tree before clearing the list. The menu is hidden even when the
        /// list was already empty.
        /// </summary>
        private void DeselectTrees()
        {
            foreach (TreeData treeData in _selectedTreesData)
            {
                _treeBrgManager.SetSelectValue(treeData, false);
            }

            _selectedTreesData.Clear();
            _selectionInformationMenu.Hide();
        }

        private void DeselectShrubs()
        {
            foreach (ShrubData shrubData in _selectedShrubDatas)
            {
                _forestEntityBrg.DeHighlight(shrubData);
            }

            _selectedShrubDatas.Clear();
            _selectionInformationMenu.Hide();
        }

        private void SelectTree(Tree tree)
        {
            // Clearing shrubs hides the menu, so each branch below must show it again if any trees
            // remain.
            DeselectShrubs();

            // A second click on a selected tree removes it. The menu then shows the remaining
            // trees, or hides once the last one is gone.
            if (_selectedTreesData.Contains(tree.TreeData))
            {
                _treeBrgManager.SetSelectValue(tree.TreeData, false);
                _selectedTreesData.Remove(tree.TreeData);

                if (_selectedTreesData.Count == 0)
                {
                    _selectionInformationMenu.Hide();
                }
                else
                {
                    _selectionInformationMenu.ShowTreesInfo(_selectedTreesData);
                }
            }
            else
            {
                _selectedTreesData.Add(tree.TreeData);
                _selectionInformationMenu.ShowTreesInfo(_selectedTreesData);
                _treeBrgManager.SetSelectValue(tree.TreeData, true);
            }
        }

        /// <summary>
        /// Mirror of SelectTree for shrubs: it clears trees, and shrubs are highlighted in white
        /// instead of being flagged as selected.
        /// </summary>
        private void SelectShrub(Shrub shrub)
        {
            DeselectTrees();

            if (_selectedShrubDatas.Contains(shrub.ShrubData))
            {
                _forestEntityBrg.DeHighlight(shrub.ShrubData);
                _selectedShrubDatas.Remove(shrub.ShrubData);

                if (_selectedShrubDatas.Count == 0)
                {
                    _selectionInformationMenu.Hide();
                }
                else
                {
                    _selectionInformationMenu.ShowShrubInfo(_selectedShrubDatas);
                }
            }
            else
            {
                _selectedShrubDatas.Add(shrub.ShrubData);
                _selectionInformationMenu.ShowShrubInfo(_selectedShrubDatas);
                _forestEntityBrg.Highlight(shrub.ShrubData, Color.white);
            }
        }

        public void Interact(IForestEntity forestEntity)
        {
            // Entities that are neither a Tree nor a Shrub are ignored.
            if (forestEntity is Tree tree)
            {
                SelectTree(tree);
            }
            else if (forestEntity is Shrub shrub)
            {
                SelectShrub(shrub);
            }
        }

        /// <summary>
        /// This mode has no secondary action.
        /// </summary>
        public void SecondaryInteract(IForestEntity forestEntity)
        {
        }

        public void CancelInteraction()
        {
            DeselectTrees();
            DeselectShrubs();
        }

        public void OnForestUpdate()
        {
            DeselectTrees();
            DeselectShrubs();
        }
    }
}
