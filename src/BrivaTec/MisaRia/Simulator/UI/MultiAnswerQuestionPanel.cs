/*
 * Presents a question with a list of selectable answers built from a prefab, one element per entry
 * of question.Answers. The submit button is usable only while at least one element is selected.
 * Each element calls CheckAnswer when its toggle changes. Submit collects the content text of
 * every selected element, in creation order, into the session save under the scenario step index.
 * Show resolves the CameraManager on first use, so it must run before Minimize, Maximize or
 * Submit. Maximizing takes camera control away, and minimizing or submitting hands it back.
 */
using System.Collections.Generic;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Session;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Simulator.Cameras;
using UnityEngine.Events;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class MultiAnswerQuestionPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Text _statementText;
        [SerializeField] private Button _submitButton;

        [Space]
        [SerializeField] private MultiAnswerQuestionPanelElement _answerElementPrefab;
        [SerializeField] private Transform _answerElementParent;

        [Space]
        [SerializeField] private GameObject _maximizedPanel;
        [SerializeField] private GameObject _minimizedPanel;

        private CameraManager _cameraManager;

        /// <summary>
        /// Holds the answer elements in creation order, matching the children created under
        /// _answerElementParent.
        /// </summary>
        private List<MultiAnswerQuestionPanelElement> _answerElements = new();
        private int _scenarioStepIndex;
        private UnityAction _onSubmit;

        void Awake()
        {
            _submitButton.interactable = false;
            _submitButton.onClick.AddListener(Submit);
        }

        public void Show(int scenarioStepIndex, MultiAnswerQuestion question, UnityAction onSubmit)
        {
            _scenarioStepIndex = scenarioStepIndex;

            _statementText.text = question.Statement;

            // Removes the previous question's elements before building new ones, so the list never
            // holds elements of an earlier question.
            ClearAnswers();
            // Each new element starts unselected, so the button is reset to match.
            _submitButton.interactable = false;

            foreach (var answer in question.Answers)
            {
                InstantiateAnswer(answer.Content);
            }

            _onSubmit = onSubmit;

            if (_cameraManager == null)
            {
                _cameraManager = DependencyService.GetService<CameraManager>();
            }

            Maximize();

            gameObject.SetActive(true);
        }

        private void ClearAnswers()
        {
            _answerElements.Clear();
            _answerElementParent.DestroyAllChildren();
        }

        private void InstantiateAnswer(string content)
        {
            var answerElement = Instantiate(_answerElementPrefab, _answerElementParent);
            // The element calls CheckAnswer on each toggle change, which keeps the button state
            // current.
            answerElement.Configure(content, CheckAnswer);
            _answerElements.Add(answerElement);
        }

        private void CheckAnswer()
        {
            // Stops at the first selected element, since one selection is enough to allow
            // submitting.
            var atLeastOneAnswerSelected = false;

            foreach (var element in _answerElements)
            {
                if (element.IsSelected())
                {
                    atLeastOneAnswerSelected = true;
                    break;
                }
            }

            _submitButton.interactable = atLeastOneAnswerSelected;
        }

        private void Submit()
        {
            // With three answers where the first and third are selected, this yields a list of
            // those two contents in that order.
            var answers = new List<string>();

            foreach (var element in _answerElements)
            {
                if (element.IsSelected())
                {
                    answers.Add(element.GetContent());
                }
            }

            // Replaces whatever this step's slot held with the selected contents.
            Session.CurrentSession.Save.ScenarioQuestionnaireAnswers[_scenarioStepIndex] = answers;
            
            _cameraManager.AllowControl(true, this);

            gameObject.SetActive(false);
            // Invoked after the answers are saved and the panel is hidden.
            _onSubmit.Invoke();
        }

        public void Minimize()
        {
            _maximizedPanel.SetActive(false);
            _minimizedPanel.SetActive(true);
            _cameraManager.AllowControl(true, this);
        }
        
        public void Maximize()
        {
            _maximizedPanel.SetActive(true);
            _minimizedPanel.SetActive(false);
            _cameraManager.AllowControl(false, this);
        }
    }
}
