/*
 * Snaps a selector to one of several preset local rotations, choosing the one whose direction best
 * matches the grabbing hand's orientation. Start turns each preset Euler rotation into a world
 * direction by rotating _localSelectorDirection by the preset and then by the parent's rotation.
 * While a hand is attached, Update projects the chosen hand axis onto the plane spanned by the
 * first two presets and picks the preset with the largest dot product. It then applies that
 * preset's rotation and sends the preset's index through OnClickStay. Detaching sends the last
 * index through OnClickEnd.
 */
namespace BrivaTec.Framework.Interaction.OpenXR
{
    using System.Collections.Generic;
    using UnityEngine;

    public sealed class ButtonRotateInteraction : BaseVRInteraction
    {
        [SerializeField] private Vector3 _localSelectorDirection = Vector3.up;

        private float _lerpValue;

        private Transform _handTransform;

        /// <summary>
        /// Update reads entries 0 and 1 to define the plane, so at least two entries are needed.
        /// </summary>
        [SerializeField] private List<RotationWorldAxis> _rotationWorldAxisList;

        [System.Serializable]
        private class RotationWorldAxis
        {
            public Vector3 Rotation;
            public Vector3 WorldVector { get; set; }
        }

        [Tooltip("The direction of the hand that should be used in comparision with the axes")]
        [SerializeField] private Axe _handComparsionDirection = Axe.Up;

        void Start()
        {
            foreach (var item in _rotationWorldAxisList)
            {
                // World directions are computed once here, so they don't follow later rotations of
                // the parent.
                item.WorldVector = _targetTransform.parent.rotation * Quaternion.Euler(item.Rotation) * _localSelectorDirection;
            }

            if (_targetTransform == null)
            {
                _targetTransform = transform;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (_handTransform)
            {
                Vector3 handAxis = Vector3.zero;
                switch (_handComparsionDirection)
                {
                    case Axe.Right:
                        handAxis = _handTransform.right;
                        break;
                    case Axe.Up:
                        handAxis = _handTransform.up;
                        break;
                    case Axe.Forward:
                        handAxis = _handTransform.forward;
                        break;
                    case Axe.RightNegative:
                        handAxis = -_handTransform.right;
                        break;
                    case Axe.UpNegative:
                        handAxis = -_handTransform.up;
                        break;
                    case Axe.ForwardNegative:
                        handAxis = -_handTransform.forward;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }

                // The cross product of the first two preset directions is the normal of their
                // plane. Removing the hand axis's component along that normal leaves only the part
                // that can line up with presets in the plane.
                Vector3 handAxisProjectedOnDrive = Vector3.ProjectOnPlane(handAxis, Vector3.Cross(_rotationWorldAxisList[0].WorldVector, _rotationWorldAxisList[1].WorldVector));


                // This is an argmax over dot products, and ties keep the earlier index. For
                // example, dots of 0.2, 0.9 and -0.4 pick index 1.
                float max = float.MinValue;
                int maxIndex = 0;
                for (int i = 0; i < _rotationWorldAxisList.Count; i++)
                {
                    float dotProjAndAxis = Vector3.Dot(handAxisProjectedOnDrive, _rotationWorldAxisList[i].WorldVector);
                    if (dotProjAndAxis > max)
                    {
                        max = dotProjAndAxis;
                        maxIndex = i;
                    }
                }
                // The value reported to listeners is the preset index stored as a float, not an
                // interpolation factor.
                _lerpValue = maxIndex;

                _targetTransform.localEulerAngles = _rotationWorldAxisList[maxIndex].Rotation;

                OnClickStay.Invoke(_lerpValue);
            }

        }

        public override void OnAttachedToHand(Transform hand)
        {
            if (!enabled)
                return;

            base.OnAttachedToHand(hand);

            _handTransform = hand;
        }

        /// <summary>
        /// The hand is cleared before the enabled check, so Update stops rotating even when the
        /// component is disabled.
        /// </summary>
        public override void OnDetachedFromHand(Transform hand)
        {
            _handTransform = null;
            IsInHand = false;
            if (!enabled)
                return;

            OnClickEnd?.Invoke(_lerpValue);
        }

        /// <summary>
        /// Logs the world directions of the first two presets, using the parent's current rotation.
        /// </summary>
        void DrawVectors()
        {
            Vector3 upVector = _targetTransform.parent.rotation * Quaternion.Euler(_rotationWorldAxisList[0].Rotation) * _localSelectorDirection;
            Vector3 pinchVector = _targetTransform.parent.rotation * Quaternion.Euler(_rotationWorldAxisList[1].Rotation) * _localSelectorDirection;

            Debug.Log(upVector.ToString() + "  --  " + pinchVector.ToString());
        }

    }

}
