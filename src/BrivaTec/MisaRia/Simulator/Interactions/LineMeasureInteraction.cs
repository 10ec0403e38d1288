/*
 * Measures the distance between two trees. A normal click picks the first tree, and a click while
 * the secondary action is held picks the second. Once both are set, a line is drawn one unit above
 * their bases with a distance label at its midpoint. Each tree has its own highlight colour.
 * Cancelling clears both trees and deactivates this object, and a forest update does the same.
 */
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Trees;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class LineMeasureInteraction : MonoBehaviour, IForestInteraction
    {
        [SerializeField] private TreeBrgManager _treeBrgManager;
        [SerializeField] private TMP_Text _distanceText;
        [SerializeField] private LineRenderer _lineRenderer;
        [SerializeField] private InputActionReference _secondaryInteractionAction;
        
        private Tree _firstTree;
        private Tree _secondTree;
        
        public void Interact(IForestEntity forestEntity)
        {
            if (forestEntity is not Tree tree)
            {
                return;
            }
            
            // The secondary action counts as held when its value is about 1. Any other value
            // selects the first tree.
            if (Mathf.Approximately(_secondaryInteractionAction.action.ReadValue<float>(), 1f))
            {
                SelectSecondTree(forestEntity); 
            }
            else
            {
                SelectFirstTree(tree);
            }
        }

        private void SelectFirstTree(Tree tree)
        {
            if (_firstTree)
            {
                // Only the previous tree's highlight is cleared; the second tree's highlight is
                // kept.
                _treeBrgManager.DeHighlight(_firstTree, false);
            }
            _treeBrgManager.Highlight(tree, TreeHighlightColorType.MeasureFrom);
            _firstTree = tree;
            
            // The line and label appear only when both ends are chosen. The object is reactivated
            // because a cancel turns it off.
            if (_secondTree)
            {
                gameObject.SetActive(true);
                _lineRenderer.SetPosition(0, _firstTree.transform.position + Vector3.up);
                _lineRenderer.SetPosition(1, _secondTree.transform.position + Vector3.up);

                UpdateText();
            }
        }
        
        private void UpdateText()
        {
            // The distance is taken between the tree base positions and passed with a " m" suffix.
            // It does not use the raised line points.
            TMP_IntegerText.SetText(_distanceText, Vector3.Distance(_firstTree.transform.position, _secondTree.transform.position), "", " m", 2);
            // The label sits at the midpoint of the raised line.
            _distanceText.transform.position = (_lineRenderer.GetPosition(0) + _lineRenderer.GetPosition(1)) * 0.5f;
        }
        
        private void SelectSecondTree(IForestEntity forestEntity)
        {
            if (forestEntity is not Tree tree)
            {
                return;
            }
            
            if (_secondTree)
            {
                _treeBrgManager.DeHighlight(_secondTree, false);
            }
            _treeBrgManager.Highlight(tree, TreeHighlightColorType.MeasureTo);
            _secondTree = tree;

            if (_firstTree)
            {
                gameObject.SetActive(true);
                _lineRenderer.SetPosition(0, _firstTree.transform.position + Vector3.up);
                _lineRenderer.SetPosition(1, _secondTree.transform.position + Vector3.up);
                
                UpdateText();
            }
        }

        public void CancelInteraction()
        {
            if (_firstTree)
            {
                _treeBrgManager.DeHighlight(_firstTree, false);
                _firstTree = null;
            }

            if (_secondTree)
            {
                _treeBrgManager.DeHighlight(_secondTree, false);
                _secondTree = null;
            }

            // Deactivating this object hides the line and label until both trees are selected
            // again.
            gameObject.SetActive(false);
        }

        public void OnForestUpdate()
        {
            CancelInteraction();
        }
    }
}
