/*
 * Keeps a start pose and an end pose (position and rotation) for a BaseVRInteraction. The poses
 * are either typed in directly or copied from the two helper transforms _startTransform and
 * _endTransform. UpdateStartPose and UpdateEndPose read those transforms in local or world space
 * according to the _useLocal flags. Start then replaces all-zero rotations with identity and, for
 * local positions, converts both positions to world points through _targetTransform. When
 * _useTransfromsDirectly is set, Update copies the poses again every frame.
 * GenerateInteractionHelperObjects builds a sibling "_Limitation" object with "Min" and "Max"
 * children to act as the helpers, and the three public edit methods swap or mirror them and then
 * read the poses again.
 */
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using BrivaTec.Framework.Interaction.OpenXR;

namespace BrivaTec.Framework.Interaction
{
    public class BaseInteractionWithStartEndTransforms : BaseVRInteraction
    {
        [Tooltip("Drag transforms to update position and rotation values")]
        public Transform _startTransform;
        public Transform _endTransform;
        [Tooltip("use _startTransform and _endTransform for position and rotation values")]
        [SerializeField] protected bool _useTransfromsDirectly = false;

        [Space(10)]

        [SerializeField] protected Vector3 _startPosition;
        [SerializeField] protected Vector3 _endPosition;
        /// <summary>
        /// A Quaternion field that was never set is (0,0,0,0), which is not a usable rotation, so
        /// Start replaces it with identity.
        /// </summary>
        [SerializeField] protected Quaternion _startRotation;
        [SerializeField] protected Quaternion _endRotation;

        [SerializeField] protected bool _useLocalRotation;
        [SerializeField] protected bool _useLocalPosition;

        public Vector3 StartPosition { get => _startPosition; set => _startPosition = value; }
        public Vector3 EndPosition { get => _endPosition; set => _endPosition = value; }
        public Quaternion StartRotation { get => _startRotation; set => _startRotation = value; }
        public Quaternion EndRotation { get => _endRotation; set => _endRotation = value; }

        private void UpdateStartPose()
        {
            // Needs _startTransform to be assigned; with no transform assigned, reading its
            // position throws.
            _startPosition = _useLocalPosition ? _startTransform.localPosition : _startTransform.position;
            _startRotation = _useLocalRotation ? _startTransform.localRotation : _startTransform.rotation;
        }
        private void UpdateEndPose()
        {
            _endPosition = _useLocalPosition ? _endTransform.localPosition : _endTransform.position;
            _endRotation = _useLocalRotation ? _endTransform.localRotation : _endTransform.rotation;
        }
        private void ReapplyTransforms()
        {
            // Each update reads only its own transform, so calling end before start changes
            // nothing.
            UpdateEndPose();
            UpdateStartPose();
        }

        protected virtual void Start()
        {
            if (_startRotation.x == 0 && _startRotation.y == 0 && _startRotation.z == 0 && _startRotation.w == 0)
            {
                _startRotation = Quaternion.identity;
            }
            if (_endRotation.x == 0 && _endRotation.y == 0 && _endRotation.z == 0 && _endRotation.w == 0)
            {
                _endRotation = Quaternion.identity;
            }
            // Falls back to this object's transform, so the TransformPoint calls below always have
            // a frame of reference.
            if(_targetTransform == null)
            {
                _targetTransform = transform;
            }

            // Example: a start offset of (0, 0.1, 0) on an unrotated, unscaled target at world (1,
            // 0, 0) becomes the world point (1, 0.1, 0).
            if (_useLocalPosition)
            {
                _startPosition = _targetTransform.TransformPoint(_startPosition);
                _endPosition = _targetTransform.TransformPoint(_endPosition);
            }
        }
        protected virtual void Update()
        {
            // Here positions are always copied in world space, while rotations still follow
            // _useLocalRotation.
            if (_useTransfromsDirectly)
            {
                _startPosition = _startTransform.position;
                _endPosition = _endTransform.position;
                _startRotation = _useLocalRotation ? _startTransform.localRotation : _startTransform.rotation;
                _endRotation = _useLocalRotation ? _endTransform.localRotation : _endTransform.rotation;
            }
        }

        public override void GenerateInteractionHelperObjects()
        {
            base.GenerateInteractionHelperObjects();

            // Needs a parent. If a "_Limitation" sibling with this name already exists, nothing is
            // built and the helper references and poses are left as they are, so repeated calls do
            // not create duplicates.
            Transform go = transform.parent.Find(name + "_Limitation");
            if (!go)
            {
                go = new GameObject().transform;
                go.parent = transform.parent;
                go.name = name + "_Limitation";
                go.localPosition = Vector3.zero;
                go.localRotation = Quaternion.identity;

                GameObject min = new GameObject();
                min.transform.name = "Min";
                min.transform.parent = go;
                // Min and Max both start at this object's world position, so the start and end
                // poses match until one of them is moved in the scene.
                min.transform.position = transform.position;
                min.transform.localRotation = Quaternion.identity;
                _startTransform = min.transform;
                UpdateStartPose();

                GameObject max = new GameObject();
                max.transform.name = "Max";
                max.transform.parent = go;
                max.transform.position = transform.position;
                max.transform.localRotation = Quaternion.identity;

                _endTransform = max.transform;
                UpdateEndPose();
            }
        }

        public void InvertStartEndTransforms()
        {
            // Swaps only the references, so each scene object keeps its place; the stored poses
            // are then read again from the swapped helpers.
            Transform temp = _startTransform;
            _startTransform = _endTransform;
            _endTransform = temp;
            ReapplyTransforms();
        }

        public void InvertInteraction()
        {
            // Unlike InvertStartEndTransforms, this moves the helper objects themselves,
            // exchanging their world positions and Euler angles. The temporaries are Vector3
            // values, so they keep the old start values while it is overwritten.
            Vector3 tempPosition = new Vector3(_startTransform.position.x, _startTransform.position.y, _startTransform.position.z);
            Vector3 tempRotation = new Vector3(_startTransform.eulerAngles.x, _startTransform.eulerAngles.y, _startTransform.eulerAngles.z);
            _startTransform.position = new Vector3(_endTransform.position.x, _endTransform.position.y, _endTransform.position.z);
            _startTransform.eulerAngles = new Vector3(_endTransform.eulerAngles.x, _endTransform.eulerAngles.y, _endTransform.eulerAngles.z);
            _endTransform.position = tempPosition;
            _endTransform.eulerAngles= tempRotation;
            ReapplyTransforms();
        }

        public void ContinueRotationDirection()
        {
            Quaternion temp = _startTransform.rotation;
            _startTransform.rotation = _endTransform.rotation;
            _endTransform.rotation = temp;
            // After the rotations are exchanged, the start helper is turned 2 extra degrees about
            // its Euler Z before the poses are read again.
            _startTransform.eulerAngles= new Vector3(_startTransform.eulerAngles.x, _startTransform.eulerAngles.y, _startTransform.eulerAngles.z + 2);
            ReapplyTransforms();
        }
    }
}
