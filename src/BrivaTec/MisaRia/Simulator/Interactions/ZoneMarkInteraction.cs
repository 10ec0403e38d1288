/*
 * Marks trees for cutting inside a circular zone chosen on the ground. Init must run first to
 * fetch the marker and area-creator services. Interact shows the CircularArea at the clicked
 * point; its change event marks or unmarks each reported tree and updates a list that feeds
 * ZoneMarkUI's totals. ConfirmMarking creates the area with the chosen entity filters and keeps
 * the marks, while CancelInteraction undoes them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    /// <summary>
    /// Marque les arbres par zone.
    /// </summary>
    public class ZoneMarkInteraction : MonoBehaviour, IGroundInteraction
    {
        [Header("Marking")]
        [SerializeField] private Eden.MarkType _markType;
        [SerializeField] private CircularArea _circularArea;
        [SerializeField] private ZoneMarkUI _zoneMarkUI;

        /// <summary>
        /// These filters are passed to the area creator on confirmation. MarkTrees also decides
        /// whether the tree marks survive confirmation.
        /// </summary>
        public bool MarkTrees { get; set; } = true;
        public bool MarkShrubs { get; set; } = true;
        public bool MarkSubVegetation { get; set; } = true;
        public bool MarkStumps { get; set; } = true;
        public bool MarkDeadTrees { get; set; } = true;

        private Vector3 _zonePosition;
        private Eden.IMarker _marker;
        private Eden.IAreaCreator _areaCreator;
        /// <summary>
        /// Trees marked for the current zone, kept so their marks can be undone and so the UI can
        /// total them.
        /// </summary>
        private List<Trees.Tree> _markedTrees = new List<Trees.Tree>();

        public void Init()
        {
            _marker = Framework.Core.DependencyService.GetService<Eden.IMarker>();
            _areaCreator = Framework.Core.DependencyService.GetService<Eden.IAreaCreator>();
        }

        private void Start()
        {
            _circularArea.OnForestEntitiesMarkChange += OnForestEntitiesUpdated;
        }

        private void OnForestEntitiesUpdated(List<ForestEntities.IForestEntity> markedEntities, bool isMarked)
        {
            foreach (ForestEntities.IForestEntity entity in markedEntities)
            {
                // Only trees are marked here; other entity kinds in the event are ignored.
                if (entity is Trees.Tree tree)
                {
                    if (isMarked)
                    {
                        _marker.MarkTree(tree, _markType);
                        _markedTrees.Add(tree);
                        // The cut flag on the tree's data is kept in step with the marker, both
                        // when marking and when unmarking.
                        tree.TreeData.IsMarkedForCut = true;
                    }
                    else
                    {
                        _marker.Unmark(tree);
                        _markedTrees.Remove(tree);
                        tree.TreeData.IsMarkedForCut = false;
                    }
                }
            }

            _zoneMarkUI.UpdateText(_markedTrees);
        }

        private void UnmarkTrees()
        {
            foreach (Trees.Tree tree in _markedTrees)
            {
                _marker.Unmark(tree);
                tree.TreeData.IsMarkedForCut = false;
            }

            _markedTrees.Clear();
        }

        public void ConfirmMarking()
        {
            // When trees are excluded, the preview marks are removed before the area is created.
            if (!MarkTrees)
            {
                UnmarkTrees();
            }

            _circularArea.Hide(!MarkTrees);
            _areaCreator.CreateCircleArea(_zonePosition.x, _zonePosition.z, _circularArea.AreaRadius, new Eden.AreaSelectParameters
            {
                SelectStumps = MarkStumps,
                SelectDeadTrees = MarkDeadTrees,
                SelectShrubs = MarkShrubs,
                SelectTrees = MarkTrees,
                SelectSubVegetation = MarkSubVegetation
            }, false);

            // The confirmed marks stay: a later cancel has nothing to undo
            _markedTrees.Clear();
        }

        public void Interact(Vector3 position)
        {
            // Starts a fresh list for the new zone. Trees in the old list are dropped without
            // being unmarked.
            _markedTrees.Clear();
            _circularArea.Show(position);
            _zonePosition = position;
            _zoneMarkUI.Show();
        }

        public void CancelInteraction()
        {
            UnmarkTrees();
            _circularArea.Hide(true);
            _zoneMarkUI.Hide();
        }

        /// <summary>
        /// Notifies the area and hides the panel. Unlike CancelInteraction, it does not unmark any
        /// trees.
        /// </summary>
        public void OnForestUpdate()
        {
            _circularArea.OnForestUpdate();
            _zoneMarkUI.Hide();
        }
    }
}
