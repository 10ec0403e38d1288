/*
 * Computes axis-aligned boxes for Unity objects. GetCorners expands a Bounds into its eight corner
 * points. GetTransformBounds merges the world bounds of every Renderer under a transform, falling
 * back to BoxColliders when the renderers give a zero-size box. An optional transform has its
 * rotation set to identity during the measurement and restored afterwards.
 */
using UnityEngine;

namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class BoundsExtension
	{
		public static Vector3[] GetCorners(this Bounds bounds)
		{
			var min = bounds.min;
			var max = bounds.max;

			// Index 0 is min and index 1 is max; the other six mix their components.
			var corners = new Vector3[]
			{
				min,
				max,
				new Vector3(min.x, min.y, max.z),
				new Vector3(min.x, max.y, min.z),
				new Vector3(max.x, min.y, min.z),
				new Vector3(min.x, max.y, max.z),
				new Vector3(max.x, min.y, max.z),
				new Vector3(max.x, max.y, min.z)
			};

			return corners;
		}

		public static Bounds GetTransformBounds(Transform transform, Transform excludeRotation = null, Transform excludeTransform = null)
		{
			Quaternion realRot = Quaternion.identity;
			if (excludeRotation)
			{
				realRot = excludeRotation.rotation;
				// Renderer bounds are world-aligned boxes, so a rotated object yields a larger
				// box; the rotation is zeroed before reading them and restored before returning.
				excludeRotation.rotation = Quaternion.identity;
			}

			bool initialized = false;
			Bounds resultBounds = new Bounds(transform.position, Vector3.zero);
			foreach(Renderer renderer in transform.GetComponentsInChildren<Renderer>())
			{
				if(excludeTransform == null || !renderer.transform.IsChildOf(excludeTransform))
				{
					// The first included renderer reseeds the box at its own position, so the
					// parent's position is not forced into the result.
					if (!initialized)
					{
						resultBounds = new Bounds(renderer.transform.position, Vector3.zero);
						initialized = true;
					}
					resultBounds.Encapsulate(renderer.bounds);
				}
			}

			// Reached when no renderer was included or all of them had zero size; a seed already
			// set by a renderer is kept and grown by the colliders.
			if(resultBounds.size.magnitude == 0)
			{
				foreach (BoxCollider collider in transform.GetComponentsInChildren<BoxCollider>())
				{
					if (excludeTransform == null || !collider.transform.IsChildOf(excludeTransform))
					{
						if (!initialized)
						{
							resultBounds = new Bounds(collider.transform.position, Vector3.zero);
							initialized = true;
						}
						resultBounds.Encapsulate(collider.bounds);
					}
				}
			}

			if (excludeRotation)
			{
				excludeRotation.rotation = realRot;
			}

			return resultBounds;
		}
	}
}
