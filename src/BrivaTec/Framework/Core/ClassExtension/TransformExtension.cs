using UnityEngine;

namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class TransformExtension
	{
		public static void DestroyAllChildren(this Transform transform)
		{
			foreach (Transform child in transform)
			{
				// Destroy takes effect after the frame, so the children still exist when this
				// returns.
				Object.Destroy(child.gameObject);
			}
		}
	}
}
