using TMPro;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Since a cariage return (\r) is sent when typing multiple lines,
    /// the normal way to handle submit of single-line input field can't be used
    /// (the field will be cleared but a cariage return will be added).
    /// This component remove all cariage returns from the input field
    /// to get the behavior desired.
    /// </summary>
    [RequireComponent(typeof(TMP_InputField))]
    public class MultiLineInputFieldFix : MonoBehaviour
    {
        /// <summary>
        /// Reference to the input field component.
        /// </summary>
        private TMP_InputField _inputField;
        
        /// <summary>
        /// Gets component references and add listeners.
        /// </summary>
        private void Awake()
        {
            _inputField = GetComponent<TMP_InputField>();
            // Registered once in Awake, so every later edit to the field is filtered.
            _inputField.onValueChanged.AddListener(RemoveCarriageReturns);
        }
        
        /// <summary>
        /// Removes unwanted carriage returns (\r) from the text.
        /// </summary>
        private void RemoveCarriageReturns(string content)
        {
            // The assignment is itself a value change. Once no \r is left, Replace returns the
            // same text and the field stays as it is.
            _inputField.text = content.Replace("\r", string.Empty);
        }
    }
}
