/*
 * One row inside an activity entry, standing for a single question or task at a fixed scenario
 * step. Initialize stores the step index, the two status labels and the top bar text. UpdateStatus
 * then compares the session's next step with that index and picks a hidden, pending or finished
 * display.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class ScenarioActivityContentUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text _contentText;
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private Toggle _toggle;
        [SerializeField] private Color _unfinishedActivityContentColor;
        [SerializeField] private Color _finishedActivityContentColor;

        private int _stepIndex;

        private string _unfinishedText;
        private string _finishedText;

        private string _topBarContent;
        public string TopBarContent => _topBarContent;
        public int StepIndex => _stepIndex;

        /// <summary>
        /// The top bar text joins prefix and content, so "Question" with a statement "Q1" becomes
        /// "Question : Q1". The status labels fall back to the defaults unless the caller passes
        /// its own.
        /// </summary>
        public void Initialize(string prefix, string content, int stepIndex, string unfinishedText = "À faire", string finishedText = "Terminé")
        {
            _stepIndex = stepIndex;
            _unfinishedText = unfinishedText;
            _finishedText = finishedText;
            _topBarContent = prefix + " : " + content;
            _contentText.text = content;
        }

        /// <summary>
        /// For a row at step 5: a next step of 4 hides it, 5 shows it as pending with the toggle
        /// off, and 6 or more shows it finished with the toggle on.
        /// </summary>
        public void UpdateStatus(int nextStepIndex)
        {
            if (nextStepIndex < _stepIndex)
            {
                _contentText.color = _unfinishedActivityContentColor;
                _statusText.color = _unfinishedActivityContentColor;
                _statusText.text = _unfinishedText;
                _toggle.isOn = false;

                gameObject.SetActive(false);
            }
            else if (nextStepIndex == _stepIndex)
            {
                _contentText.color = _unfinishedActivityContentColor;
                _statusText.color = _unfinishedActivityContentColor;
                _statusText.text = _unfinishedText;
                _toggle.isOn = false;

                gameObject.SetActive(true);
            }
            else
            {
                _contentText.color = _finishedActivityContentColor;
                _statusText.color = _finishedActivityContentColor;
                _statusText.text = _finishedText;
                _toggle.isOn = true;

                gameObject.SetActive(true);
            }
        }
    }
}
