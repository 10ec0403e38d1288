/*
 * Applies one configured mark type to a clicked tree. It sets the matching flag on the tree's
 * data, highlights the tree and reports the mark to the marker service. Init must be called before
 * Interact, because the marker is fetched there.
 */
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class MarkInteraction : MonoBehaviour, IForestInteraction
    {
        /// <summary>
        /// Chosen per instance, so each mark mode is a separate component.
        /// </summary>
        [SerializeField] private MarkType _markType;
        [SerializeField] private TreeBrgManager _treeBrgManager;

        private IMarker _marker;

        public void Init()
        {
            _marker = DependencyService.GetService<IMarker>();
        }
        
        public void Interact(IForestEntity forestEntity)
        {
            if (forestEntity is not Tree tree)
            {
                return;
            }
            
            switch (_markType)
            {
                // None clears all three flags, removes the mark from the service and the
                // highlight, then returns without calling MarkTree.
                case MarkType.None:
                {
                    tree.TreeData.IsMarkedForCut = false;
                    tree.TreeData.IsMarkedForLog = false;
                    tree.TreeData.IsMarkedForFuture = false;
                    _marker.Unmark(tree);
                    _treeBrgManager.DeHighlight(tree, true);
                    return;
                }
                case MarkType.Cut:
                {
                    // Setting one flag leaves the others as they were, so a tree can carry several
                    // marks at once. The highlight shows the most recent mark.
                    tree.TreeData.IsMarkedForCut = true;
                    _treeBrgManager.Highlight(tree, TreeHighlightColorType.MarkForCut);
                    break;
                }
                case MarkType.Log:
                {
                    tree.TreeData.IsMarkedForLog = true;
                    _treeBrgManager.Highlight(tree, TreeHighlightColorType.MarkForLog);
                    break;
                }
                case MarkType.Future:
                {
                    tree.TreeData.IsMarkedForFuture = true;
                    _treeBrgManager.Highlight(tree, TreeHighlightColorType.MarkForFuture);
                    break;
                }
            }
            
            // Reached only for Cut, Log and Future, and for any mark type no case handles.
            _marker.MarkTree(tree, _markType);
        }

        public void CancelInteraction()
        {
            
        }

        public void OnForestUpdate()
        {
            
        }
    }
}
