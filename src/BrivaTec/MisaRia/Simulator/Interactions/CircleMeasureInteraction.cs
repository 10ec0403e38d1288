/*
 * Shows a circular measuring area centred on a clicked tree, with the tree highlighted and a
 * measuring panel shown. Interact toggles the selection on and off. The Radius setter resizes the
 * circle. A forest update clears the whole selection.
 */
using Sirenix.OdinInspector;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Interactions.UI;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class CircleMeasureInteraction : SerializedMonoBehaviour, IForestInteraction
    {
        [SerializeField] private TreeBrgManager _treeBrgManager;
        [SerializeField] private CircularArea _circularArea;
        [SerializeField] private CircleMeasureUI _measureUI;

        public float Radius
        {
            get => _circularArea.AreaRadius;
            set
            {
                // When no tree is selected, the new radius is dropped and the circle keeps its old
                // size.
                if (!_currentTree)
                {
                    return;
                }

                // The highlight is removed and applied again around the resize, so it is refreshed
                // after the area changes.
                _treeBrgManager.DeHighlight(_currentTree, false);
                _circularArea.AreaRadius = value;
                _treeBrgManager.Highlight(_currentTree, TreeHighlightColorType.MeasureFrom);
            } 
        }

        /// <summary>
        /// The tree the circle is centred on, or null when nothing is being measured.
        /// </summary>
        private Tree _currentTree;

        public void Interact(IForestEntity forestEntity)
        {
            if (forestEntity is not Tree tree)
            {
                return;
            }

            // Clicking the tree that is already selected ends the measurement: the circle,
            // highlight and panel are hidden.
            if (_currentTree == tree)
            {
                _circularArea.Hide();
                _treeBrgManager.DeHighlight(tree, false);
                _measureUI.Hide();
                _currentTree = null;
                return;
            }
            
            // When switching to a different tree, only the highlight of the previous tree needs
            // clearing, because the circle is simply moved by Show.
            if (_currentTree)
            {
                _treeBrgManager.DeHighlight(_currentTree, false);
            }
            _circularArea.Show(tree.transform.position);
            _treeBrgManager.Highlight(tree, TreeHighlightColorType.MeasureFrom);
            _measureUI.Show();
            _currentTree = tree;
        }

        public void SecondaryInteract(IForestEntity forestEntity)
        {
        }

        /// <summary>
        /// Only the panel is hidden here, so the circle, the highlight and _currentTree stay in
        /// place.
        /// </summary>
        public void CancelInteraction()
        {
            _measureUI.Hide();
        }

        public void OnForestUpdate()
        {
            if (!_currentTree)
            {
                return;
            }
            
            _treeBrgManager.DeHighlight(_currentTree, false);
            _circularArea.Hide();
            _measureUI.Hide();
            _currentTree = null;
        }
    }
}
