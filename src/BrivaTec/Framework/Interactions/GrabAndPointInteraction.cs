/*
 * Makes a held object act as a pointer. While a hand is attached, each Update casts a ray up to
 * 100 units along the hand's forward direction, filtered by _layerMask, and draws it with the
 * LineRenderer. When the aim changes between a listed collider and anything else, the target
 * highlights are switched through MeshHighlighter. On release a final ray is cast, and if it hits
 * a listed collider that collider's index goes out through OnClickEnd.
 * GenerateInteractionHelperObjects creates an empty "_TargetPlacements" sibling, and
 * FillTargetCollidersList reads the list from its children.
 */
using UnityEngine;
using System.Collections.Generic;
using BrivaTec.Framework.Interaction.OpenXR;

namespace BrivaTec.Framework.Interactions
{
    [RequireComponent(typeof(LineRenderer))]
    public class GrabAndPointInteraction : BaseVRInteraction
    {
        [SerializeField]
        private List<Collider> _targetColliderList;
        /// <summary>
        /// These keys name the highlight materials passed to MeshHighlighter.SetObjectSelect for
        /// invalid and valid aim.
        /// </summary>
        [SerializeField]
        private string _invalidMaterialKey = "HighlightYellow";
        [SerializeField]
        private string _validMaterialKey = "HighlightGreen";
        [SerializeField]
        private LayerMask _layerMask;


        private Transform _hand;

        private LineRenderer _handLineRenderer;
        /// <summary>
        /// Remembers last frame's result, so highlights are changed only when the aim changes.
        /// </summary>
        private bool _isAimValid;
        private Ray _ray;
        private RaycastHit _hitInfo;

        private MeshHighlighter _meshHighlighter;

        private void Start()
        {
            _meshHighlighter = MeshHighlighter.Instance;
            _handLineRenderer = GetComponent<LineRenderer>();
            _handLineRenderer.widthMultiplier = 0.01f;
        }

        private void Update()
        {
            if (_hand)
            {
                _ray = new Ray(_hand.position, _hand.forward);
                _handLineRenderer.SetPosition(0, _hand.position);
                if (Physics.Raycast(_ray, out _hitInfo, 100, _layerMask))
                {
                    _handLineRenderer.SetPosition(1, _hitInfo.point);
                    if (_targetColliderList.Contains(_hitInfo.collider))
                    {
                        if (!_isAimValid)
                        {
                            // Clears the invalid-key highlight, then turns on the valid-key one;
                            // the branches below do the reverse.
                            SetHighlight(false, false);
                            SetHighlight(true, true);
                        }
                        _isAimValid = true;
                    }
                    else
                    {
                        if (_isAimValid)
                        {
                            SetHighlight(false, false);
                            SetHighlight(false, true);
                        }
                        _isAimValid = false;
                    }
                }
                else
                {
                    // With no hit, the line is drawn the full 100 units along the hand's forward
                    // direction.
                    _handLineRenderer.SetPosition(1, _hand.position + _hand.forward * 100);
                    if (_isAimValid)
                    {
                        SetHighlight(false, false);
                        SetHighlight(false, true);
                    }
                    _isAimValid = false;
                }
                // The hand transform is sent every frame while held, whether or not the aim is
                // valid.
                OnClickStay?.Invoke(_hand);
            }
        }

        public override void OnAttachedToHand(Transform hand)
        {
            _hand = hand;
            _handLineRenderer.enabled = true;
            // On grab every active target shows the invalid highlight, and OnClickBegin receives
            // -1.
            SetHighlight(false, true);
            OnClickBegin?.Invoke(-1f);
        }
        public override void OnDetachedFromHand(Transform hand)
        {
            _handLineRenderer.enabled = false;
            // Uses the hand passed in rather than the stored one; a miss or an unlisted collider
            // raises no event.
            _ray = new Ray(hand.transform.position, hand.transform.forward);
            if (Physics.Raycast(_ray, out _hitInfo, 100, _layerMask))
            {
                if (_targetColliderList.Contains(_hitInfo.collider))
                {
                    OnClickEnd?.Invoke((float)_targetColliderList.IndexOf(_hitInfo.collider));
                }
            }
            _hand = null;
            SetHighlight(false, false);
        }

        private void SetHighlight(bool valid, bool active)
        {
            // Colliders whose GameObject is inactive are skipped, so their highlight state stays
            // as it was.
            foreach (Collider col in _targetColliderList)
            {
                if (col.gameObject.activeSelf)
                {
                    _meshHighlighter.SetObjectSelect(transform, active, valid ? _validMaterialKey : _invalidMaterialKey, col.transform);
                }
            }
        }

        public override void GenerateInteractionHelperObjects()
        {
            base.GenerateInteractionHelperObjects();

            // If the list already has entries, no placements object is created.
            if (_targetColliderList.Count > 0)
                return;

            if (!transform.parent.Find(name + "_TargetPlacements"))
            {
                Transform go = new GameObject().transform;
                go.parent = transform.parent;
                go.name = name + "_TargetPlacements";
                go.localPosition = Vector3.zero;
                go.localRotation = Quaternion.identity;
            }
        }

        private void FillTargetCollidersList()
        {
            _targetColliderList.Clear();

            // Each child's Collider is added; a child without one adds null. If the placements
            // object is missing, Find returns null and this loop throws.
            foreach (Transform colPlacement in transform.parent.Find(name + "_TargetPlacements"))
            {
                _targetColliderList.Add(colPlacement.GetComponent<Collider>());
            }
        }

    }
}
