/*
 * A single selectable answer row. Configure sets its text, clears the toggle without firing
 * listeners, and forwards every later toggle change to the given callback. IsSelected and
 * GetContent let the owning panel read the choice.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class MultiAnswerQuestionPanelElement : MonoBehaviour
    {
        [SerializeField] private Toggle _selectedToggle;
        [SerializeField] private TMP_Text _contentText;

        public void Configure(string content, UnityAction onToggled)
        {
            _contentText.text = content;

            _selectedToggle.SetIsOnWithoutNotify(false);

            _selectedToggle.onValueChanged.AddListener(_ =>
            {
                onToggled();
            });
        }

        public bool IsSelected()
        {
            return _selectedToggle.isOn;
        }

        public string GetContent()
        {
            return _contentText.text;
        }
    }
}
