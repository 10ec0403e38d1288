/*
 * Handles a numerical question the same way as the free-text panel. The statement is shown, submit
 * stays disabled until the input holds text, and Submit stores the raw input string as a
 * one-element list in the session save under the step index. Show caches the CameraManager on
 * first use and maximizes the panel, which takes camera control away. Minimize and Submit return
 * it. Submit hides the panel before invoking the caller's callback.
 */
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Simulator.Cameras;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Session;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class NumericalQuestionPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Text _statementText;
        [SerializeField] private TMP_InputField _answerInputField;
        [SerializeField] private Button _submitButton;

        [Space]
        [SerializeField] private GameObject _maximizedPanel;
        [SerializeField] private GameObject _minimizedPanel;

        private CameraManager _cameraManager;

        private int _scenarioStepIndex;
        private string _answer;
        private UnityAction _onSubmit;

        void Awake()
        {
            // Each edit re-checks whether the input is non-empty, which drives the submit button.
            _answerInputField.onValueChanged.AddListener(CheckAnswer);
            _submitButton.interactable = false;
            _submitButton.onClick.AddListener(Submit);
        }

        public void Show(int scenarioStepIndex, NumericalQuestion question, UnityAction onSubmit)
        {
            _scenarioStepIndex = scenarioStepIndex;

            _statementText.text = question.Statement;
            // Clears the previous answer so each question starts empty.
            _answerInputField.text = "";

            _onSubmit = onSubmit;

            if (_cameraManager == null)
            {
                _cameraManager = DependencyService.GetService<CameraManager>();
            }

            Maximize();

            gameObject.SetActive(true);
        }

        private void CheckAnswer(string content)
        {
            _submitButton.interactable = !content.IsNullOrEmpty();
        }

        private void Submit()
        {
            // Stores the input string as typed, with no parsing here. This replaces whatever the
            // step's slot held.
            Session.CurrentSession.Save.ScenarioQuestionnaireAnswers[_scenarioStepIndex] = new()
            {
                _answerInputField.text,
            };

            // Camera control is returned before the panel is hidden and the callback runs.
            _cameraManager.AllowControl(true, this);

            gameObject.SetActive(false);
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
