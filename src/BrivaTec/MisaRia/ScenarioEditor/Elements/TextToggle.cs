/*
 * Holds a label, a toggle and an integer id for one selectable entry. TextToggleList sets the id
 * and text after instantiating it, and reads them back to know which entries are checked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.Elements
{

public class TextToggle : MonoBehaviour
{
    public TMP_Text Text
    {
        get { return _text; }
    }

    public Toggle Toggle
    {
        get { return _toggle; }
    }

    public int Id
    {
        get { return _id;}
        set { _id = value;}
    }



    [SerializeField]
    private TMP_Text _text = null;
    [SerializeField]
    private Toggle _toggle = null;

    private int _id = 0;
}

} // namespace BrivaTec.MisaRia.ScenarioEditor.Elements
