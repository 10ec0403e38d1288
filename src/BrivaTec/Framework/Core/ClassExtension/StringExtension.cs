namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class StringExtension
	{
		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Returns the string without its last <paramref name="count"/> characters.
		/// </summary>
		public static string RemoveFromEnd(this string value, int count)
		{
			// count must be 0 to Length or Substring throws; a null string also throws.
			return value.Substring(0, value.Length - count);
		}

		/// <summary>
		/// Returns the string without its first <paramref name="count"/> characters.
		/// </summary>
		public static string RemoveFromBegin(this string value, int count)
		{
			// A count equal to Length gives an empty string; a larger count throws.
			return value.Substring(count);
		}
	}
}
