/*
 * One activity entry in the scenario list, covering StepDuration steps starting at StartStepIndex.
 * UpdateStatus maps the session's next step onto four states: upcoming and hidden, in progress,
 * awaiting validation on the range's last step, and validated once past it. Rows for its questions
 * or tasks are created under this entry through InstantiateContentUI, but the caller updates their
 * status separately.
 */
using UnityEngine;
using UnityEngine.UI;
using BrivaTec.Framework.Core.ClassExtension;
using TMPro;
using BrivaTec.MisaRia.Simulator.Session;
using BrivaTec.MisaRia.Common.Data;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class ScenarioActivityUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private Toggle _toggle;
        [SerializeField] private TMP_Text _contentText;
        [SerializeField] private Color _unfinishedActivityContentColor;
        [SerializeField] private Color _finishedActivityContentColor;

        [Space]
        [SerializeField] private ScenarioActivityContentUI _scenarioActivityContentUIPrefab;
        [SerializeField] private Transform _scenarioActivityContentUIParent;

        private int _startStepIndex;
        private int _stepDuration;

        /// <summary>
        /// Includes the prefix added in Initialize.
        /// </summary>
        public string TopBarContent => _titleText.text;
        public int StartStepIndex => _startStepIndex;
        public int StepDuration => _stepDuration;

        public void Initialize(string prefix, string title, string content, int startStepIndex, int stepDuration)
        {
            _startStepIndex = startStepIndex;
            _stepDuration = stepDuration;

            _titleText.text = prefix + " : " + title;
            _contentText.text = content;
        }

        /// <summary>
        /// For start 3 and duration 4: step 2 hides the entry, steps 3 to 5 are in progress, step 6
        /// awaits validation, and 7 or more is validated. With a duration of 1, the first step
        /// already awaits validation.
        /// </summary>
        public void UpdateStatus(int nextStepIndex)
        {
            if (nextStepIndex < _startStepIndex)
            {
                _statusText.color = _unfinishedActivityContentColor;
                _statusText.text = "Activité à venir";
                _toggle.isOn = false;

                gameObject.SetActive(false);
            }
            else if (nextStepIndex < _startStepIndex + _stepDuration - 1)
            {
                _statusText.color = _unfinishedActivityContentColor;
                _statusText.text = "Activité en cours";
                _toggle.isOn = false;

                gameObject.SetActive(true);
            }
            else if(nextStepIndex == _startStepIndex + _stepDuration - 1)
            {
                _statusText.color = _unfinishedActivityContentColor;
                _statusText.text = "Activité en attente de validation";
                _toggle.isOn = false;

                gameObject.SetActive(true);
            }
            else
            {
                _statusText.color = _finishedActivityContentColor;
                _statusText.text = "Activité validée";
                _toggle.isOn = true;

                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The returned row is not initialized yet; the caller must call its Initialize.
        /// </summary>
        public ScenarioActivityContentUI InstantiateContentUI()
        {
            return Instantiate(_scenarioActivityContentUIPrefab, _scenarioActivityContentUIParent);
        }
    }
}
