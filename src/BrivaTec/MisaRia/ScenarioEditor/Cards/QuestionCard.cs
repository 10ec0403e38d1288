/*
 * Shows a question as a read-only card with its type label and statement, both tinted by the
 * question's colour. CardGroup binds it with LoadData and then fills it with ReadData. Up and Down
 * move it one slot among its siblings, and WriteData does nothing. Select changes the toggle
 * without raising the click callback.
 */
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.Cards
{
    public class QuestionCard : MonoBehaviour, ICard<IQuestion>
    {
        [SerializeField] private Toggle _toggle;
        
        [SerializeField] private Image _background;

        [Space]
        [SerializeField] private TMP_Text _typeText;
        [SerializeField] private TMP_Text _statementText;

        private IQuestion _question;
        /// <summary>
        /// Color.clear means not yet captured; the prefab's background colour is stored on the
        /// first ReadData.
        /// </summary>
        private Color _originalColor = Color.clear;

        
        public void LoadData(IQuestion question, UnityAction<IQuestion> onClick, UnityAction<IQuestion> onDoubleClick)
        {
            _question = question;

            _toggle.onValueChanged.RemoveAllListeners();
            // Clearing first keeps rebinding from stacking handlers. The double-click callback is
            // not used.
            _toggle.onValueChanged.AddListener((_) => onClick(_question));
        }

        public void ReadData()
        {
            // The tint is always applied to the captured colour, so a grey background
            // (0.8,0.8,0.8,1) times a colour (0,1,0,1) stays (0,0.8,0,1) however often ReadData
            // runs.
            if (_originalColor == Color.clear)
            {
                _originalColor = _background.color;
            }
            
            gameObject.name = "QuestionCard";
            _background.color = _originalColor * _question.GetColor();
            _typeText.text = _question.Type.GetDescription();
            _typeText.color = _question.GetColor();
            _statementText.text = _question.Statement.Format();
        }

        public void WriteData()
        {
        }
        
        public void Select(bool value)
        {
            _toggle.SetIsOnWithoutNotify(value);
        }

        public bool Contains(IQuestion question)
        {
            return _question == question;
        }
        
        public void Up()
        {
            // A sibling move changes the card's place in the parent's child order and so its
            // display position.
            transform.SetSiblingIndex(transform.GetSiblingIndex() - 1);
        }

        public void Down()
        {
            transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
