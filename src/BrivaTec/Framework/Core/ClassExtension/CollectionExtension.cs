using System.Collections.Generic;

namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class CollectionExtension
	{
		/// <summary>
		/// Also true for a null collection, so it can be called on a null reference.
		/// </summary>
		public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
		{
			return collection == null || collection.Count == 0;
		}
	}
}
