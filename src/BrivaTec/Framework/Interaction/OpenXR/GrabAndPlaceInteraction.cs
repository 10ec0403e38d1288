/*
 * Lets a held object be placed at one of several target trigger colliders, reports which target it
 * touches as a float index, and highlights the targets through MeshHighlighter. The trigger
 * callbacks keep TouchedColliderIndex and _isPlacementValid up to date while the object is held.
 * They can also require set axes of the object and the target to face the same way. Attaching
 * turns on the invalid highlight, and staying in a valid target swaps it for the valid one.
 * Detaching reports the index through OnClickEnd, clears the highlights and resets the index to
 * -1. With _interactOnHover set, entering a valid target ends the grab at once, as if the hand had
 * let go.
 */
namespace BrivaTec.Framework.Interaction.OpenXR
{
    using System.Collections.Generic;
    using UnityEngine;

    public class GrabAndPlaceInteraction : BaseVRInteraction
    {
        [SerializeField] private List<Collider> _targetColliderList;
        
        /// <summary>
        /// These material keys are passed to MeshHighlighter for invalid and valid placement.
        /// </summary>
        [SerializeField] private string _invalidMaterialKey = "HighlightYellow";
        [SerializeField] private string _validMaterialKey = "HighlightGreen";
        [SerializeField] bool _shouldHighlight =true;
        [Tooltip("Validate interaction when the object is enters the target trigger")]
        [SerializeField] private bool _interactOnHover;
        /// <summary>
        /// Index into _targetColliderList of the target currently touched, where -1 means none.
        /// </summary>
        int _touchedColliderIndex = -1;
        [SerializeField] private bool _shouldUpdateHighlightOnClickStay = false;

        [Tooltip("Leave empty if the mesh that should be highlighted is in this transform")]
        [SerializeField] private Transform _meshToHighlightTransform;

        [SerializeField] private bool _checkDirection;

        /// <summary>
        /// One axis comparison: the dot product of the object's axis and the collider's axis must
        /// be above DotProductThreshold. For example, 0.9 allows about 25 degrees between the two
        /// axes.
        /// </summary>
        public class DirectionCheck
        {
            public Axe ObjectAxe;
            public Axe ColliderAxe;
            [Tooltip("Used to check if the object face the same direction as the target collider")]
            public float DotProductThreshold;
        }

        /// <summary>
        /// Keyed by index in _targetColliderList. A missing key or a null list means no direction
        /// rule applies to that target.
        /// </summary>
        [SerializeField] private Dictionary<int, List<DirectionCheck>> _directionChecks;

        /// <summary>
        /// True while the held object is in a target that passes the direction check. It decides
        /// which highlight is shown.
        /// </summary>
        bool _isPlacementValid;
        bool _isAttachedToHand;

        public bool InteractOnHover { get => _interactOnHover; set => _interactOnHover = value; }
        public List<Collider> TargetColliderList => _targetColliderList;
        public int TouchedColliderIndex { get => _touchedColliderIndex; set => _touchedColliderIndex = value; }

        MeshHighlighter _meshHighlighter;

        void Start()
        {
            if (_meshToHighlightTransform == null)
            {
                _meshToHighlightTransform = transform;
            }

            // The highlighter is fetched once from its static instance. If it is absent,
            // SetHighlight does nothing.
            _meshHighlighter = MeshHighlighter.Instance;
        }

        public override void OnAttachedToHand(Transform hand)
        {
            if (enabled)
            {
                base.OnAttachedToHand(hand);
                // All active targets are highlighted as invalid until a valid placement is found.
                SetHighlight(false, true);
                _isAttachedToHand = true;
            }
        }

        public override void OnDetachedFromHand(Transform hand)
        {
            IsInHand = false;
            if (enabled)
            {
                // The index is reported before it is reset, so -1 means the object was released
                // away from any valid target.
                OnClickEnd?.Invoke((float)TouchedColliderIndex);
                SetHighlight(false, false);
                TouchedColliderIndex = -1;
                _isAttachedToHand = false;
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            // A collider matches directly when it is in the list and not on layer 10. It can also
            // match through its parent's collider, so a child collider of a target counts as that
            // target.
            if ((other.gameObject.layer != 10 && _targetColliderList.Contains(other)) ||
                (other.transform.parent && _targetColliderList.Contains(other.transform.parent.GetComponent<Collider>())))
            {
                // Direct membership wins; otherwise the index comes from the parent's collider.
                int index = _targetColliderList.Contains(other) ? _targetColliderList.IndexOf(other) : _targetColliderList.IndexOf(other.transform.parent.GetComponent<Collider>());
                // The direction check uses the entering collider's own transform, even when the
                // match came through its parent.
                if (CheckDirection(index, other.transform))
                {
                    TouchedColliderIndex = index;

                    if (_interactOnHover)
                    {
                        // Ends the grab from code with the collider passed as the hand, so
                        // OnClickEnd reports the index just set.
                        OnDetachedFromHand(other.transform);
                    }
                }
            }
        }

        public void OnTriggerStay(Collider other)
        {
            // Unlike OnTriggerEnter, only exact list members count here, and only while the object
            // is held.
            if (_isAttachedToHand && _targetColliderList.Contains(other))
            {
                int index = _targetColliderList.IndexOf(other);
                if (CheckDirection(index, other.transform))
                {
                    // Highlights change only when placement switches between valid and invalid.
                    // The old highlight is turned off before the new one is turned on.
                    if (!_isPlacementValid)
                    {
                        SetHighlight(false, false);
                        SetHighlight(true, true);
                    }
                    _isPlacementValid = true;
                    TouchedColliderIndex = index;
                }
                else
                {
                    if (_isPlacementValid)
                    {
                        SetHighlight(true, false);
                        SetHighlight(false, true);
                    }
                    _isPlacementValid = false;
                    TouchedColliderIndex = -1;
                }

                // Sent every physics step while the object is held inside a target, carrying the
                // index or -1.
                OnClickStay?.Invoke((float)TouchedColliderIndex);
            }
        }

        public void OnTriggerExit(Collider other)
        {
            // A child collider is resolved to its parent's collider, unless it is itself a target
            // or has no parent.
            Collider target = _targetColliderList.Contains(other) || !other.transform.parent ? other : other.transform.parent.GetComponent<Collider>();
            // Only leaving the target currently recorded clears the state. Exiting some other
            // target keeps the current index.
            if (_targetColliderList.Contains(target) && TouchedColliderIndex == _targetColliderList.IndexOf(target))
            {
                if (_isAttachedToHand && _isPlacementValid)
                {
                    SetHighlight(true, false);
                    SetHighlight(false, true);
                }
                _isPlacementValid = false;
                TouchedColliderIndex = -1;
            }
        }

        /// <summary>
        /// Applies the chosen material key to this object's highlight mesh for each target. Turning
        /// on skips inactive targets, while turning off covers all of them.
        /// </summary>
        void SetHighlight(bool valid, bool active)
        {
            if (_meshHighlighter && _shouldHighlight)
            {
                foreach (var collider in _targetColliderList)
                {
                    if (!active || collider.gameObject.activeSelf)//only highlight active targets
                    {
                        _meshHighlighter.SetObjectSelect(_meshToHighlightTransform, active, valid ? _validMaterialKey : _invalidMaterialKey, collider.transform);
                    }
                }
            }
        }

        /// <summary>
        /// Every configured check must pass. With _checkDirection off, or with no entry for the
        /// index, the result is true.
        /// </summary>
        bool CheckDirection(int colliderIndex, Transform colliderTransform)
        {
            if (!_checkDirection)
            {
                return true;
            }

            if (_directionChecks != null && _directionChecks.ContainsKey(colliderIndex))
            {
                List<DirectionCheck> directionChecks = _directionChecks[colliderIndex];

                if (directionChecks == null)
                {
                    return true;
                }

                for (int i = 0; i < directionChecks.Count; i++)
                {
                    Vector3 objectAxis = Vector3.zero;
                    Vector3 colliderAxis = Vector3.zero;

                    switch (directionChecks[i].ObjectAxe)
                    {
                        case Axe.Right:
                            objectAxis = _targetTransform.right;
                            break;
                        case Axe.Up:
                            objectAxis = _targetTransform.up;
                            break;
                        case Axe.Forward:
                            objectAxis = _targetTransform.forward;
                            break;
                        case Axe.RightNegative:
                            objectAxis = -_targetTransform.right;
                            break;
                        case Axe.UpNegative:
                            objectAxis = -_targetTransform.up;
                            break;
                        case Axe.ForwardNegative:
                            objectAxis = -_targetTransform.forward;
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException();
                    }

                    switch (directionChecks[i].ColliderAxe)
                    {
                        case Axe.Right:
                            colliderAxis = colliderTransform.right;
                            break;
                        case Axe.Up:
                            colliderAxis = colliderTransform.up;
                            break;
                        case Axe.Forward:
                            colliderAxis = colliderTransform.forward;
                            break;
                        case Axe.RightNegative:
                            colliderAxis = -colliderTransform.right;
                            break;
                        case Axe.UpNegative:
                            colliderAxis = -colliderTransform.up;
                            break;
                        case Axe.ForwardNegative:
                            colliderAxis = -colliderTransform.forward;
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException();
                    }
                    // A dot product equal to the threshold counts as failing.
                    if (Vector3.Dot(objectAxis, colliderAxis) <= directionChecks[i].DotProductThreshold)
                    {
                        return false;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// When no targets are set, and no such sibling exists yet, creates an empty sibling named
        /// after this object plus "_TargetPlacements" at the parent's origin.
        /// FillTargetCollidersList reads that sibling's children as targets.
        /// </summary>
        public override void GenerateInteractionHelperObjects()
        {
            base.GenerateInteractionHelperObjects();

            if (TargetColliderList?.Count > 0)
            {
                return;
            }

            if (!transform.parent.Find(name + "_TargetPlacements"))
            {
                Transform target = new GameObject().transform;
                target.parent = transform.parent;
                target.name = name + "_TargetPlacements";
                target.localPosition = Vector3.zero;
                target.localRotation = Quaternion.identity;
            }
        }

        public override bool ShouldShowUIOnSelectExit()
        {
            return false;
        }

        /// <summary>
        /// Replaces the list with the Collider on each child of the placements sibling. A child
        /// without a Collider adds a null entry.
        /// </summary>
        void FillTargetCollidersList()
        {
            _targetColliderList.Clear();
            foreach (Transform child in transform.parent.Find(name + "_TargetPlacements"))
            {
                _targetColliderList.Add(child.GetComponent<Collider>());
            }
        }

        /// <summary>
        /// Update the highlight
        /// </summary>
        public void UpdateHighlight()
        {
            // Turns the invalid highlight off and then on again, so it reflects targets whose
            // active state has changed.
            SetHighlight(false, false);
            SetHighlight(false, true);
        }

        /// <summary>
        /// Set the current selected target index to -1
        /// </summary>
        public void ClearCollider()
        {
            // Resets only the index; _isPlacementValid and the highlights keep their current
            // state.
            _touchedColliderIndex = -1;
        }
    }

}
