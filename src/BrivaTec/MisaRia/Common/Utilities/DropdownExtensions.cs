using System;
using System.Collections.Generic;
using BrivaTec.Framework.Core.ClassExtension;
using TMPro;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Extension for dropdown validation validation.
    /// </summary>
    public static class DropdownExtensions
    {
        /// <summary>
        /// Sets the options of the dropdown with all the values of
        /// the desired enum <typeparamref name="T"/>.
        /// The descriptions of those values will be used.
        /// </summary>
        /// <param name="dropdown">Dropdown to modify.</param>
        public static void SetEnumOptions<T>(this TMP_Dropdown dropdown) where T : Enum
        {
            // Existing options are replaced, not merged.
            dropdown.options.Clear();

            // Option index i holds the i-th value of Enum.GetValues. SetEnumValue and GetEnumValue
            // also treat that index as the enum's numeric value.
            foreach (T entry in Enum.GetValues(typeof(T)))
            {
                dropdown.options.Add(new TMP_Dropdown.OptionData() { text = entry.GetDescription() });
            }

            // The selected index is kept, and the caption is redrawn from the new list.
            dropdown.RefreshShownValue();
        }
        
        /// <summary>
        /// Sets the options of the dropdown.
        /// </summary>
        /// <param name="dropdown">Dropdown to modify.</param>
        /// <param name="options">New set of possible values.</param>
        public static void SetOptions(this TMP_Dropdown dropdown, List<string> options)
        {
            dropdown.options.Clear();

            foreach (string entry in options)
            {
                dropdown.options.Add(new TMP_Dropdown.OptionData() { text = entry });
            }

            dropdown.RefreshShownValue();
        }

        /// <summary>
        /// Sets the current value of the dropdown based on an enum.
        /// </summary>
        /// <param name="dropdown">Dropdown to modify.</param>
        /// <param name="value">Value to select.</param>
        public static void SetEnumValue<T>(this TMP_Dropdown dropdown, T value) where T : Enum
        {
            dropdown.captionText.text = value.GetDescription();
            // The unboxing cast works only for int-backed enums. The numeric value must equal the
            // option index, so values must run 0, 1, 2 and so on with no gaps.
            dropdown.value = (int)(object)value;
        }

        /// <summary>
        /// Searches for an option matching the desired value,
        /// and select it if found.
        /// </summary>
        /// <param name="dropdown">Dropdown to modify.</param>
        /// <param name="value">Desired value.</param>
        public static void SetValue(this TMP_Dropdown dropdown, string value)
        {
            if (dropdown.options.Count < 1)
            {
                return;
            }

            for (int i = 0; i < dropdown.options.Count; i++)
            {
                if (dropdown.options[i].text == value)
                {
                    // Selects without raising onValueChanged.
                    dropdown.SetValueWithoutNotify(i);
                    return;
                }
            }

            // With no matching text, the first option is selected, also without notifying
            // listeners.
            dropdown.SetValueWithoutNotify(0);
        }
        
        /// <summary>
        /// Gets the current selected value from an enum.
        /// </summary>
        /// <returns>Selected value.</returns>
        public static T GetEnumValue<T>(this TMP_Dropdown dropdown) where T : Enum
        {
            // This is the reverse of SetEnumValue. Index 2 becomes the enum value 2, whether or
            // not that value is defined.
            return (T)Enum.ToObject(typeof(T), dropdown.value);
        }
        
        /// <summary>
        /// Gets the current selected value from strings.
        /// </summary>
        /// <returns>Selected value if found, else null.</returns>
        public static string GetValue(this TMP_Dropdown dropdown)
        {
            if (dropdown.options.Count < 1)
            {
                // An empty list gives null instead of an index error.
                return null;
            }

            return dropdown.options[dropdown.value].text;
        }
    }
}
