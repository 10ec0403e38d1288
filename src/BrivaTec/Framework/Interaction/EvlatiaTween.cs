using UnityEngine;

namespace BrivaTec.Framework.Interaction
{
    /// <summary>
    /// Creates the tweens of the interactions: each one a component on the object that it moves.
    /// </summary>
    public static class EvlatiaTween
    {
        /// <summary>
        /// A rotation of the target by that angle around a local axis, over that many seconds, once played.
        /// </summary>
        public static TransformRotator InstantiateTween(Transform target, float angle, Vector3 axis, float seconds)
        {
            // Each call adds another component, so repeated calls stack rotators on one object.
            TransformRotator rotator = target.gameObject.AddComponent<TransformRotator>();
            rotator.Init(angle, axis, seconds);
            return rotator;
        }
    }
}
