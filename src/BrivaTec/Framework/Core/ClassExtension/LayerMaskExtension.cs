using UnityEngine;

namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class LayerMaskExtension
	{
		public static bool ContainsLayer(this LayerMask layerMask, int layer)
		{
			// layer must be 0 to 31. C# masks the shift count, so 32 tests layer 0.
			return (layerMask.value & (1 << layer)) != 0;
		}
	}
}
