/*
 * Gives Dictionary LINQ-style counting, matching, first-pair lookup and a printable form, all
 * walking the dictionary with foreach. Each wraps the dictionary's struct enumerator so it can be
 * used directly in foreach. "First" means the first pair the dictionary's enumeration yields.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class DictionnaryLinqSubstituteExtension
	{
		/// <summary>
		/// Meant for foreach (var kv in dict.Each()); foreach binds to GetEnumerator, MoveNext and
		/// Current by pattern, so no IEnumerator interface is involved.
		/// </summary>
		public static GCFreeEnumerator<K, V> Each<K, V>(this Dictionary<K, V> collection)
		{
			return new GCFreeEnumerator<K, V>(collection);
		}

		#region Query

		public static int Count<K, V>(this Dictionary<K, V> collection, Predicate<KeyValuePair<K, V>> predicate)
		{
			// A null predicate yields 0, as in the array version.
			if (predicate == null)
			{
				return 0;
			}

			int count = 0;
			foreach (KeyValuePair<K, V> item in collection)
			{
				if (predicate(item))
				{
					count += 1;
				}
			}

			return count;
		}

		public static bool All<K, V>(this Dictionary<K, V> collection, Predicate<KeyValuePair<K, V>> predicate)
		{
			// A null predicate gives false; an empty dictionary with a real predicate gives true.
			if (predicate == null)
			{
				return false;
			}

			foreach (KeyValuePair<K, V> item in collection)
			{
				if (!predicate(item))
				{
					return false;
				}
			}

			return true;
		}

		public static bool Any<K, V>(this Dictionary<K, V> collection, Predicate<KeyValuePair<K, V>> predicate)
		{
			if (predicate == null)
			{
				return false;
			}

			foreach (KeyValuePair<K, V> item in collection)
			{
				if (predicate(item))
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		#region Navigate

		public static KeyValuePair<K, V> FirstOrDefault<K, V>(this Dictionary<K, V> collection)
		{
			// An empty dictionary yields a pair holding the default key and default value.
			foreach (KeyValuePair<K, V> item in collection)
			{
				return item;
			}

			return default(KeyValuePair<K, V>);
		}

		public static KeyValuePair<K, V> FirstOrDefault<K, V>(this Dictionary<K, V> collection, Predicate<KeyValuePair<K, V>> predicate)
		{
			foreach (KeyValuePair<K, V> item in collection)
			{
				if (predicate(item))
				{
					return item;
				}
			}

			return default(KeyValuePair<K, V>);
		}

		#endregion

		#region ToString

		public static string ToStringFull<K, V>(this Dictionary<K, V> collection)
		{
			if (collection == null)
			{
				return "null";
			}
			if (collection.Count <= 0)
			{
				return "{}";
			}

			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("{ ");
			foreach(var item in collection)
			{
				stringBuilder.Append(item.Key.ToString());
				stringBuilder.Append("=");
				stringBuilder.Append(item.Value.ToString());
				stringBuilder.Append(", ");
			}
			// Drops the trailing ", " after the last pair: "{ a=1, b=2, " becomes "{ a=1, b=2"
			// before " }" is added.
			stringBuilder.Remove(stringBuilder.Length - 2, 2);
			stringBuilder.Append(" }");

			return stringBuilder.ToString();
		}

		#endregion

		public struct GCFreeEnumerator<K, V>
		{
			/// <summary>
			/// Not readonly, so MoveNext advances this mutable struct in place instead of a copy.
			/// </summary>
			Dictionary<K, V>.Enumerator enumerator;

			public GCFreeEnumerator(Dictionary<K, V> collection)
			{
				enumerator = collection.GetEnumerator();
			}

			public KeyValuePair<K, V> Current => enumerator.Current;

			public GCFreeEnumerator<K, V> GetEnumerator()
			{
				// Returns a copy of the struct; foreach advances that copy, leaving this
				// instance's position unchanged.
				return this;
			}

			/// <summary>
			/// The dictionary's enumerator throws InvalidOperationException if the dictionary is
			/// modified during iteration.
			/// </summary>
			public bool MoveNext()
			{
				return enumerator.MoveNext();
			}
		}
	}
}
