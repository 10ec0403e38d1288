/*
 * Draws scene-view debug lines: a thick line as several parallel Debug.DrawLine calls, and a
 * Bounds as the twelve edges of a box.
 */
using UnityEngine;

namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class DebuggingExtension
	{
		public static void DrawLine(Vector3 p1, Vector3 p2, float width, Color color, float duration = 0)
		{
			int lineCount = Mathf.CeilToInt(width);
			// Widths above 0 up to 1 draw a single line; width 0 gives lineCount 0, so nothing is
			// drawn once a camera is found.
			if (lineCount == 1)
				Debug.DrawLine(p1, p2, color, duration);
			else
			{
				var camera = Camera.current;
				if (camera == null)
				{
					Debug.LogError("Camera.current is null");
					return;
				}

				var v1 = (p2 - p1).normalized; // line direction
				var v2 = (camera.transform.position - p1).normalized; // direction to camera
				// The cross product of the line direction and the direction to the camera is
				// perpendicular to both, so offsets along it shift the copies sideways as seen
				// from the camera.
				var n = Vector3.Cross(v1, v2); // normal vector

				for (int i = 0; i < lineCount; i++)
				{
					var offset = n * width * ((i / (float)(lineCount - 1) - 0.5f));
					// The offset used for drawing is i × 0.0005 along n: width 3 draws three lines
					// at 0, 0.0005 and 0.001 from the original.
					offset = n * i * 0.0005f;
					Debug.DrawLine(p1 + offset, p2 + offset, color, duration);
				}
			}
		}

		public static void DrawBounds(this Bounds bounds, Transform boundsTransform, Color color, float duration = 0f)
		{
			// Only min and max are transformed; the other corners take their components, so under
			// rotation the box is aligned to the world axes between those two points.
			Vector3 p1 = boundsTransform.TransformPoint(bounds.min);
			Vector3 p2 = boundsTransform.TransformPoint(bounds.max);
			var p1p1 = p1;
			var p1p2 = new Vector3(p1.x, p2.y, p1.z);
			var p1p3 = new Vector3(p1.x, p2.y, p2.z);
			var p1p4 = new Vector3(p1.x, p1.y, p2.z);
			var p2p1 = new Vector3(p2.x, p2.y, p1.z);
			var p2p2 = new Vector3(p2.x, p1.y, p1.z);
			var p2p3 = new Vector3(p2.x, p1.y, p2.z);
			var p2p4 = p2;
			// The first four lines outline the face at p1.x, the next four the face at p2.x, and
			// the last four join the two faces.
			Debug.DrawLine(p1p1, p1p2, color, duration);
			Debug.DrawLine(p1p2, p1p3, color, duration);
			Debug.DrawLine(p1p3, p1p4, color, duration);
			Debug.DrawLine(p1p4, p1p1, color, duration);
			Debug.DrawLine(p2p2, p2p1, color, duration);
			Debug.DrawLine(p2p1, p2p4, color, duration);
			Debug.DrawLine(p2p4, p2p3, color, duration);
			Debug.DrawLine(p2p3, p2p2, color, duration);
			Debug.DrawLine(p1p1, p2p2, color, duration);
			Debug.DrawLine(p1p2, p2p1, color, duration);
			Debug.DrawLine(p1p3, p2p4, color, duration);
			Debug.DrawLine(p1p4, p2p3, color, duration);
		}
	}
}
