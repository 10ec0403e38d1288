/*
 * Serializable settings for a 2D box cast, with the origin stored relative to parentTransform.
 */
using UnityEngine;

namespace BrivaTec.Framework.Core.ClassExtension
{
	[System.Serializable]
	public struct BoxCastParameters
	{
		public Transform parentTransform;
		public Vector2 localOriginPosition;
		public Vector2 size;
		public float angle;
		public Vector2 direction;
		public float distance;
		public LayerMask layerMask;
		[Header("For debug. Use 0 for alpha to not use debug code")]
		public Color debugColor;

		public Vector2 GetWorldOrigin()
		{
			// Applies the parent's position, rotation and scale; the z of the result is dropped.
			return parentTransform.TransformPoint(localOriginPosition);
		}
	}
}
