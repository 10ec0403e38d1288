/*
 * Marks the forest entities inside a sphere around a chosen point and highlights them through the
 * renderer for their kind. Show places a decal marker and runs UpdateMarkedEntities. That method
 * tells listeners the old set is leaving, clears it, gathers colliders with an overlap query,
 * highlights the new set and then notifies listeners again. While the marker is active and scaling
 * is enabled, Update reads a scale input and changes AreaRadius, whose setter resizes the decal
 * and remarks at once. Hide and OnForestUpdate end the marking, with or without undoing the
 * highlights.
 */
using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Shrubs;
using BrivaTec.MisaRia.Simulator.SubVegetation;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class CircularArea : Sirenix.OdinInspector.SerializedMonoBehaviour
    {
        [Header("Marking")]
        [SerializeField] private DecalProjector _markerObject;
        [SerializeField] private LayerMask _forestEntitiesLayerMask;
        [Tooltip("Used to orient the marker object on the terrain")]
        [SerializeField] private UnityEngine.Terrain _terrain;

        [Header("Renderers")]
        [SerializeField] private TreeBrgManager _treeBrgManager;
        [SerializeField] private ForestEntityBrg _shrubBrgs;
        [SerializeField] private ForestEntityBrg _subVegtationBrgs;
        [SerializeField] private TreeHighlightColorType _highlightColorType;

        [Header("Scale")]
        [SerializeField] private bool _isScalable;
        [SerializeField] private InputActionReference _scaleZoneInputAction;
        [SerializeField] private float _scaleInputSpeed;

        [SerializeField] private float _areaRadius = 5;
        /// <summary>
        /// Entities currently highlighted. MarkEntity keeps each one at most once, so an entity
        /// with several colliders inside the sphere appears here only once.
        /// </summary>
        private readonly List<IForestEntity> _markedEntities = new();
        private Vector3 _markPosition;
        public float AreaRadius
        {
            get => _areaRadius;
            // The decal's width and height take the diameter while its projection depth is kept,
            // so a radius of 5 gives a 10 by 10 marker. The marked set is rebuilt on every change.
            set { _areaRadius = value; _markerObject.size = new Vector3(_areaRadius * 2, _areaRadius * 2, _markerObject.size.z); UpdateMarkedEntities(); }
        }

        /// <summary>
        /// Reused buffer for the overlap query; Physics.OverlapSphereNonAlloc stores at most as
        /// many colliders as its 2048 slots.
        /// </summary>
        private Collider[] _forestEntitiesInZone = new Collider[2048];
        /// <summary>
        /// Raw collider hit count of the last query. It can exceed the size of _markedEntities once
        /// duplicates, invisible entities and colliders without IForestEntity are dropped.
        /// </summary>
        private int _markedEntitiesCount;

        public System.Action<List<IForestEntity>, bool> OnForestEntitiesMarkChange { get; set; }

        private void Start()
        {
            _markerObject.size = new Vector3(_areaRadius * 2, _areaRadius * 2, _markerObject.size.z);
        }

        private void Update()
        {
            if (_isScalable && _markerObject.gameObject.activeSelf)
            {
                ScaleZone();
            }
        }

        private void ScaleZone()
        {
            // The vertical axis of the scale input is made frame-rate independent: an input of 1
            // at speed 2 over a 0.02 s frame adds 0.04 to the radius.
            float input = _scaleZoneInputAction.action.ReadValue<Vector2>().y * _scaleInputSpeed * Time.deltaTime;
            // A change that would bring the radius to zero or below is ignored entirely: radius
            // 0.5 with input -0.6 stays 0.5.
            if (input == 0 || AreaRadius + input <= 0) { return; }
            AreaRadius += input;
        }

        private void MarkEntity(IForestEntity forestEntity)
        {
            if (forestEntity == null) { return; }
            if (!forestEntity.IsVisible) { return; }
            if (_markedEntities.Contains(forestEntity)) { return; }
            _markedEntities.Add(forestEntity);

            if (forestEntity is Trees.Tree tree)
            {
                _treeBrgManager.Highlight(tree, _highlightColorType);
            }
            else if (forestEntity is Shrub shrub)
            {
                _shrubBrgs.Highlight(shrub.Data, Color.red);
            }
            else if (forestEntity is SubVegetation.SubVegetation subVegetation)
            {
                _subVegtationBrgs.Highlight(subVegetation.Data, Color.red);
            }
        }

        private void UnmarkAll()
        {
            int i = 0;
            while (_markedEntities.Count != 0)
            {
                // Always takes the last element, which UnmarkEntity removes, so each pass shrinks
                // the list by one.
                UnmarkEntity(_markedEntities[^1]);
                i++;
                if (i > 1000) { Debug.LogError("Infinite loop at CircularArea.Hide"); }
            }

            _markedEntitiesCount = 0;
        }

        private void UnmarkEntity(IForestEntity forestEntity)
        {
            // Removal comes before the visibility check, so hidden entities still leave the list
            // even though there is nothing to de-highlight.
            _markedEntities.Remove(forestEntity);
            if (!forestEntity.IsVisible) { return; }

            if (forestEntity is Trees.Tree tree)
            {
                _treeBrgManager.DeHighlight(tree);
            }
            else if (forestEntity is Shrub shrub)
            {
                _shrubBrgs.DeHighlight(shrub.Data);
            }
            else if (forestEntity is SubVegetation.SubVegetation subVegetation)
            {
                _subVegtationBrgs.DeHighlight(subVegetation.Data);
            }
        }

        public void Show(Vector3 position)
        {
            _markerObject.gameObject.SetActive(true);
            // Only the decal is raised 9 units above the point; the marking sphere stays centered
            // on the given position.
            _markerObject.transform.position = position + Vector3.up * 9;
            _markPosition = position;
            UpdateMarkedEntities();
        }

        private void UpdateMarkedEntities()
        {
            // Listeners get the same list instance both times. It is emptied right after this call
            // and refilled before the second one, so it should only be read during the callback.
            OnForestEntitiesMarkChange?.Invoke(_markedEntities, false);
            UnmarkAll();
            _markedEntitiesCount = Physics.OverlapSphereNonAlloc(_markPosition, AreaRadius,
                    _forestEntitiesInZone, (int)_forestEntitiesLayerMask);
            for (int i = 0; i < _markedEntitiesCount; i++)
            {
                MarkEntity(_forestEntitiesInZone[i].GetComponent<IForestEntity>());
            }
            OnForestEntitiesMarkChange?.Invoke(_markedEntities, true);
        }

        public void Hide(bool unmarkEntities = true)
        {
            _markerObject.gameObject.SetActive(false);

            if (unmarkEntities)
            {
                OnForestEntitiesMarkChange?.Invoke(_markedEntities, false);
                UnmarkAll();
            }
            else
            {
                // Forgets the marked entities without de-highlighting them or notifying listeners,
                // so their highlights remain.
                _markedEntities.Clear();
            }
        }

        public void OnForestUpdate()
        {
            // Drops the marked set without any renderer or listener calls.
            _markedEntities.Clear();
            _markedEntitiesCount = 0;
        }
    }
}
