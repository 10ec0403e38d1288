/*
 * Builds a list of labelled toggles from id-to-text pairs and converts the checked ones back into
 * values. Read rebuilds every toggle from the possible values and checks those whose id is in the
 * selected list. Write returns the checked ids either as enum values or as an id-to-label
 * dictionary. The generic overloads map enum members to their integer values and descriptions, so
 * the ids round-trip through the enum.
 */
using UnityEngine;
using System.Collections.Generic;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Utilities;

namespace BrivaTec.MisaRia.ScenarioEditor.Elements
{

public class TextToggleList : MonoBehaviour
{
    [SerializeField]
    private TextToggle _textTogglePrefab = null;
    [SerializeField]
    private Transform _textToggleParent = null;

    [SerializeField]
    private MultiToggleGroup _multiToggleGroup = null;

    private List<TextToggle> _toggles = new List<TextToggle>();



    /// <summary>
    /// For an enum with members A = 0 and B = 2 and values [B], possibleValues becomes {0: A's
    /// description, 2: B's description} and ids becomes [2], so only the second toggle ends up
    /// checked.
    /// </summary>
    public void Read<T>(List<T> values) where T: System.Enum
    {
        var possibleValues = new Dictionary<int, string>();
        foreach (T possibleValue in System.Enum.GetValues(typeof(T)))
        {
            possibleValues[System.Convert.ToInt32(possibleValue)] = possibleValue.GetDescription();
        }
        
        List<int> ids = new List<int>();
        foreach (T value in values)
        {
            ids.Add(System.Convert.ToInt32(value));
        }
    
        Read(possibleValues, ids);
    }



    public void Read(Dictionary<int, string> possibleValues, List<int> values)
    {
        Instantiate(possibleValues);

        foreach (var textToggle in _toggles)
        {
            // SetIsOnWithoutNotify sets each toggle without firing onValueChanged, so loading does
            // not look like a user edit.
            textToggle.Toggle.SetIsOnWithoutNotify(values.Contains(textToggle.Id));
        }
    }



    public List<T> Write<T>() where T: System.Enum
    {
        List<T> values = new List<T>();

        foreach (var textToggle in _toggles)
        {
            if (textToggle.Toggle.isOn)
            {
                // Boxing the int and then unboxing it to T succeeds only when T's underlying type
                // is int; for other underlying types this cast throws.
                T value = (T)(object)textToggle.Id;
                values.Add(value);
            }
        }

        return values;
    }



    public Dictionary<int, string> Write()
    {
        Dictionary<int, string> values = new Dictionary<int, string>();

        foreach (var textToggle in _toggles)
        {
            if (textToggle.Toggle.isOn)
            {
                // Returns the labels currently shown, keyed by id, for checked entries only.
                values[textToggle.Id] = textToggle.Text.text;
            }
        }

        return values;
    }



    private void Instantiate(Dictionary<int, string> values)
    {
        // The list, the parent's children and the optional group are all cleared before new
        // toggles are created, so repeated reads do not pile up entries. The group is initialized
        // only after every toggle has been added.
        _toggles.Clear();
        _textToggleParent.DestroyAllChildren();
        _multiToggleGroup?.Clear();
        foreach (var (id, text) in values)
        {
            var textToggle = Instantiate(_textTogglePrefab, _textToggleParent);
            textToggle.Id = id;
            textToggle.Text.text = text;
            _toggles.Add(textToggle);
            _multiToggleGroup?.Add(textToggle.Toggle);
        }
        _multiToggleGroup?.Initialize();
    }
}

} // namespace BrivaTec.MisaRia.ScenarioEditor.Elements
