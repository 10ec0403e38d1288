/*
 * Edits one answer of a question. ReadData copies the answer's content and correctness into an
 * input field and a toggle, and WriteData copies them back, so edits reach the answer only when
 * WriteData is called. The double-click callback is ignored, and Up and Down do nothing.
 */
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.Cards
{
    public class AnswerCard : MonoBehaviour, ICard<Answer>
    {
        [SerializeField] private Toggle _toggle;
        [SerializeField] private Toggle _visualToggle;

        [Space]
        [SerializeField] private TMP_InputField _answerField;
        [SerializeField] private Toggle _correctToggle;

        private Answer _answer;
        
        public void LoadData(Answer answer, UnityAction<Answer> onClick, UnityAction<Answer> onDoubleClick)
        {
            // LoadData does not fill the fields; CardGroup.CreateCard calls ReadData right after
            // it.
            _answer = answer;

            // Clearing first leaves a single click handler after rebinding; it runs on both check
            // and uncheck.
            _toggle.onValueChanged.RemoveAllListeners();
            _toggle.onValueChanged.AddListener((_) => onClick(_answer));
        }

        public void ReadData()
        {
            gameObject.name = _answer.Content.Format();
            
            _answerField.text = _answer.Content.Format();
            _correctToggle.isOn = _answer.Correct;
        }

        public void WriteData()
        {
            _answer.Content = _answerField.text;
            _answer.Correct = _correctToggle.isOn;
        }
        
        public void Select(bool value)
        {
            // Both toggles are set without notification, so a selection made by the group fires no
            // click callback.
            _toggle.SetIsOnWithoutNotify(value);
            _visualToggle.SetIsOnWithoutNotify(value);
        }

        public bool Contains(Answer answer)
        {
            return _answer == answer;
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
