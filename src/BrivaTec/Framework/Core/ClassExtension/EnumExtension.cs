using System;
using System.ComponentModel;
using System.Reflection;

namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class EnumExtension
	{
		/// <summary>
		/// Returns the text of the value's [Description] attribute, or its name when it has none.
		/// </summary>
		public static string GetDescription(this Enum value)
		{
			// GetField by name finds nothing for combined flags or undefined numbers; these fall
			// back to ToString.
			FieldInfo field = value.GetType().GetField(value.ToString());
			DescriptionAttribute description = field?.GetCustomAttribute<DescriptionAttribute>();

			return description != null ? description.Description : value.ToString();
		}
	}
}
