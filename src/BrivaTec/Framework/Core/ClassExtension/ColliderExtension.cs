/*
 * Reads the world size and world center of 2D colliders; a private helper rotates a point around a
 * pivot.
 */
using UnityEngine;

namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class ColliderExtension
	{
		public static Vector3 GetWorldSize(this Collider2D collider)
		{
			return collider.bounds.size;
		}

		public static Vector2 GetColliderWorldCenterPosition(this Collider2D collider)
		{
			Transform tr = collider.GetComponent<Transform>();
			// The offset is local, so the object's scale, rotation and position are all applied to
			// it.
			return tr.TransformPoint(collider.offset);
		}

		static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
		{
			// Point (1,0,0), pivot at the origin and angles (0,0,90) give (0,1,0).
			Vector3 direction = point - pivot;

			direction = Quaternion.Euler(angles) * direction;

			point = direction + pivot;
			return point;
		}
	}
}
