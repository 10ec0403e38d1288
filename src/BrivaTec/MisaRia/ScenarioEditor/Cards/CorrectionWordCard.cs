/*
 * Wraps a correction word string in a small data class so it can be listed, selected and edited
 * through the card interface. ReadData fills the input field from Content, and WriteData writes
 * the field text back. The double-click callback is unused, and Up and Down do nothing.
 */
using BrivaTec.MisaRia.Common.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.Cards
{
    /// <summary>
    /// Being a class gives each word its own reference, so Contains, which compares with ==, tells
    /// apart two entries with the same text.
    /// </summary>
    public class CorrectionWordCardData
    {
        public string Content;
    }
    
    public class CorrectionWordCard : MonoBehaviour, ICard<CorrectionWordCardData>
    {
        [SerializeField] private Toggle _toggle;

        [Space]
        [SerializeField] private TMP_InputField _correctionWordField;

        private CorrectionWordCardData _correctionWord;
        
        public void LoadData(CorrectionWordCardData correctionWord, UnityAction<CorrectionWordCardData> onClick, UnityAction<CorrectionWordCardData> onDoubleClick)
        {
            _correctionWord = correctionWord;

            _toggle.onValueChanged.RemoveAllListeners();
            // Clearing first leaves one handler after rebinding. The lambda reads _correctionWord
            // at click time.
            _toggle.onValueChanged.AddListener((_) => onClick(_correctionWord));
        }

        public void ReadData()
        {
            gameObject.name = _correctionWord.Content.Format();
            _correctionWordField.text = _correctionWord.Content.Format();
        }

        public void WriteData()
        {
            // Edited text reaches the data object only when this is called.
            _correctionWord.Content = _correctionWordField.text;
        }
        
        public void Select(bool value)
        {
            _toggle.SetIsOnWithoutNotify(value);
        }

        public bool Contains(CorrectionWordCardData correctionWord)
        {
            return _correctionWord == correctionWord;
        }
        
        public void Up()
        {
        }

        public void Down()
        {
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
