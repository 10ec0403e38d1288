/*
 * Gives arrays LINQ-style counting, matching, first/last lookup and a printable form, each built
 * on a plain index loop over the array. Count, All and Any treat a null predicate as no match
 * instead of throwing. A null array throws in every method except ToStringFull, which prints
 * "null".
 */
using System;
using System.Text;

namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class ArrayLinqSubstituteExtension
	{
		#region Query

		public static int Count<T>(this T[] collection, Predicate<T> predicate)
		{
			// A null predicate yields 0 rather than an exception.
			if (predicate == null)
			{
				return 0;
			}

			int count = 0;
			for (int i = 0; i < collection.Length; i++)
			{
				if (predicate(collection[i]))
				{
					count += 1;
				}
			}

			return count;
		}

		public static bool All<T>(this T[] collection, Predicate<T> predicate)
		{
			// A null predicate gives false; an empty array with a real predicate gives true, since
			// no element fails the test.
			if (predicate == null)
			{
				return false;
			}

			for (int i = 0; i < collection.Length; i++)
			{
				if (!predicate(collection[i]))
				{
					return false;
				}
			}

			return true;
		}

		public static bool Any<T>(this T[] collection, Predicate<T> predicate)
		{
			if (predicate == null)
			{
				return false;
			}

			for (int i = 0; i < collection.Length; i++)
			{
				if (predicate(collection[i]))
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		#region Navigate

		public static T First<T>(this T[] array)
		{
			// An empty array throws IndexOutOfRangeException here; FirstOrDefault returns
			// default(T) instead.
			return array[0];
		}

		public static T FirstOrDefault<T>(this T[] collection)
		{
			if (collection.Length == 0) return default(T);
			return collection[0];
		}

		public static T FirstOrDefault<T>(this T[] collection, Predicate<T> predicate)
		{
			for (int i = 0; i < collection.Length; i++)
			{
				if (predicate(collection[i]))
				{
					return collection[i];
				}
			}

			return default(T);
		}

		public static T Last<T>(this T[] array)
		{
			return array[array.Length - 1];
		}

		public static T LastOrDefault<T>(this T[] collection)
		{
			if (collection.Length == 0) return default(T);
			return collection[collection.Length - 1];
		}

		public static T LastOrDefault<T>(this T[] collection, Predicate<T> predicate)
		{
			// Scans from the end, so the match nearest the end wins: {1, 4, 6} with an even-number
			// test returns 6.
			for (int i = collection.Length - 1; i >= 0; i--)
			{
				if (predicate(collection[i]))
				{
					return collection[i];
				}
			}

			return default(T);
		}

		#endregion

		#region ToString

		public static string ToStringFull<T>(this T[] collection)
		{
			if (collection == null)
			{
				return "null";
			}
			// An empty array prints "[]" with no inner spaces, while {1, 2} prints "[ 1, 2 ]".
			if (collection.Length == 0)
			{
				return "[]";
			}

			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("[ ");
			// Stops one short of the end so the separator only goes between items; the last item
			// is appended alone below. A null element throws on ToString.
			for (int i = 0; i < collection.Length - 1; i++)
			{
				stringBuilder.Append(collection[i].ToString());
				stringBuilder.Append(", ");
			}
			stringBuilder.Append(collection[collection.Length - 1].ToString());
			stringBuilder.Append(" ]");

			return stringBuilder.ToString();
		}

		#endregion
	}
}
