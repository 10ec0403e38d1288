using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.ScenarioEditor.Cards;
using BrivaTec.MisaRia.ScenarioEditor.QuestionPanels;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.ScenarioPanels
{
    /// <summary>
    /// Attachée au panneau pour la configuration des activités de type questionnaire.
    /// <br/> Permet de remplir le titre, les questions, le nombre d'essais, la durée du chronomètre et le seuil de réussite.
    /// </summary>
    public class QuestionnaireActivityPanel : MonoBehaviour
    {
        /// <summary>
        /// Le bouton de retour.
        /// </summary>
        [SerializeField] private Button _backButton;
        
        /// <summary>
        /// Le titre de l'activité affichée dans le panneau.
        /// </summary>
        [SerializeField] private TMP_Text _activityTitleText;
        /// <summary>
        /// Le panneau affichant des questions à choix multiples.
        /// </summary>
        [Space]
        [SerializeField] private MultiAnswerQuestionPanel _multiAnswerQuestionPanel;
        /// <summary>
        /// Le panneau affichant des questions à réponses numériques.
        /// </summary>
        [SerializeField] private NumericalQuestionPanel _numericalQuestionPanel;
        /// <summary>
        /// Le panneau affichant des questions à réponses libres.
        /// </summary>
        [SerializeField] private FreeQuestionPanel _freeQuestionPanel;
        
        /// <summary>
        /// Le champ pour renseigner le titre.
        /// </summary>
        [Space]
        [SerializeField] private TMP_InputField _titleField;
        /// <summary>
        /// Le champ pour renseigner les minutes de la minuterie.
        /// </summary>
        [SerializeField] private TMP_InputField _timerMinuteField;
        /// <summary>
        /// Le champ pour renseigner les secondes de la minuterie.
        /// </summary>
        [SerializeField] private Slider _timerSecondSlider;
        /// <summary>
        /// L'unité de mesure de la barre de sélection des secondes.
        /// <br/> Affiche la valeur du filtre avec l'unité sélectionnée.
        /// </summary>
        [SerializeField] private TMP_Text _timerSecondUnit;
        /// <summary>
        /// Le champ de texte pour renseigner le nombre d'essais autorisées.
        /// </summary>
        [SerializeField] private TMP_InputField _triesField;
        /// <summary>
        /// Le champ pour renseigner le taux de réussite.
        /// </summary>
        [SerializeField] private Slider _completionRateSlider;
        /// <summary>
        /// L'unité de mesure de la barre de sélection du taux de réussite.
        /// <br/> Affiche la valeur du filtre avec l'unité sélectionnée.
        /// </summary>
        [SerializeField] private TMP_Text _completionRateUnit;
        
        /// <summary>
        /// Le menu déroulant permettant de sélectionner le type de question à ajouter.
        /// </summary>
        [Space]
        [SerializeField] private TMP_Dropdown _questionTypeDropdown;
        /// <summary>
        /// Le bouton permettant d'ajouter une nouvelle question.
        /// </summary>
        [SerializeField] private Button _addQuestionButton;
        /// <summary>
        /// Le bouton permettant de monter d'un cran la question sélectionnée.
        /// </summary>
        [SerializeField] private Button _upQuestionButton;
        /// <summary>
        /// Le bouton permettant de descendre d'un cran la question sélectionnée.
        /// </summary>
        [SerializeField] private Button _downQuestionButton;
        /// <summary>
        /// Le bouton permettant de supprimer la question sélectionnée.
        /// </summary>
        [SerializeField] private Button _removeQuestionButton;
        /// <summary>
        /// Le bouton permettant de supprimer toutes les questions de l'activité.
        /// </summary>
        [SerializeField] private Button _clearQuestionsButton;
        /// <summary>
        /// Le bouton permettant de déselectionner la question sélectionnée.
        /// </summary>
        [SerializeField] private Button _unselectQuestionsButton;
        
        /// <summary>
        /// Le panneau des questions.
        /// </summary>
        [Space]
        [SerializeField] private Transform _questionCardParent;
        /// <summary>
        /// Le panneau d'une question.
        /// </summary>
        [SerializeField] private GameObject _questionCardPrefab;
        
        /// <summary>
        /// Déclenché lors du clic sur le bouton de retour.
        /// </summary>
        [Space]
        [SerializeField] private UnityEvent _onBack;
        
        /// <summary>
        /// L'activité de type questionnaire en cours d'édition.
        /// </summary>
        private QuestionnaireActivity _activity;
        
        /// <summary>
        /// La question de l'activité actuellement sélectionnée dans le gestionnaire des questions.
        /// </summary>
        private IQuestion _selectedQuestion;
        
        /// <summary>
        /// Déclenché lors du clic sur le bouton de retour.
        /// </summary>
        public UnityEvent OnBack => _onBack;
        
        /// <summary>
        /// Groupe de cartes pour les questions.
        /// </summary>
        private CardGroup<IQuestion> _questionCardGroup;

        /// <summary>
        /// Appelée pour initialiser dès le lancement du programme.
        /// </summary>
        public void Initialize()
        {
            // Clicking a card routes to SelectQuestion, so a change of selection first saves the
            // question being left.
            _questionCardGroup = new CardGroup<IQuestion>
                (_questionCardParent, _questionCardPrefab, SelectQuestion, null, false);
            
            _backButton.onClick.AddListener(() => _onBack.Invoke());
            
            _questionTypeDropdown.SetEnumOptions<QuestionType>();
            
            _addQuestionButton.onClick.AddListener(AddQuestion);
            _upQuestionButton.onClick.AddListener(UpSelectedQuestion);
            _downQuestionButton.onClick.AddListener(DownSelectedQuestion);
            _removeQuestionButton.onClick.AddListener(RemoveSelectedQuestion);
            _clearQuestionsButton.onClick.AddListener(TryClearQuestions);
            _unselectQuestionsButton.onClick.AddListener(UnselectQuestions);
            
            // These keep the unit labels in step with the sliders. Setting Slider.value in
            // ReadActivity fires them only when the value actually changes.
            _timerSecondSlider.onValueChanged.AddListener(DisplayTimerSecondText);
            _completionRateSlider.onValueChanged.AddListener(DisplayCompletionRateText);
            
            // Each question sub-panel is initialized once, here, before any question is loaded
            // into it.
            _multiAnswerQuestionPanel.Initialize();
            _numericalQuestionPanel.Initialize();
            _freeQuestionPanel.Initialize();
        }
        
        /// <summary>
        /// Charge les données d'une activité pour les afficher dans le panneau.
        /// </summary>
        /// <param name="activity"></param>
        public void LoadActivity(IActivity activity)
        {
            // The cast throws InvalidCastException unless the activity is a QuestionnaireActivity.
            // This must run before ReadActivity and WriteActivity.
            _activity = (QuestionnaireActivity)activity;
        }
        
        /// <summary>
        /// Lit les données de l'activité courante pour les afficher dans le panneau.
        /// </summary>
        public void ReadActivity()
        {
            _activityTitleText.text = _activity.Title.Format();
            _activityTitleText.color = _activity.GetColor();
                
            _titleField.text = _activity.Title.Format();
            // The timer is split into a minutes text field and a seconds slider.
            _timerMinuteField.text = _activity.Timer.Minutes.ToInvariantString();
            // The slider clamps the value to its configured min and max.
            _timerSecondSlider.value = _activity.Timer.Seconds;
            _triesField.text = _activity.Tries.ToInvariantString();
            // The completion rate is kept as the slider's float, clamped to the slider range.
            _completionRateSlider.value = _activity.CompletionRate;

            // Cards are cleared before being rebuilt, so reading the same activity twice does not
            // duplicate them.
            _questionCardGroup.ClearCards();
            foreach (IQuestion question in _activity.Questions)
            {
                _questionCardGroup.CreateCard(question);
            }
            // Unselecting hides every question sub-panel and recomputes the buttons for the new
            // list.
            UnselectQuestions();
        }

        /// <summary>
        /// Sauvegarde les données du panneau pour les appliquer sur l'activité courante.
        /// </summary>
        public void WriteActivity()
        {
            _activity.Title = _titleField.text;
            _activity.Timer.Minutes = _timerMinuteField.text.ToInt();
            // The cast truncates toward zero, so a slider at 42.7 stores 42 seconds.
            _activity.Timer.Seconds = (int)_timerSecondSlider.value;
            _activity.Tries = _triesField.text.ToInt();
            _activity.CompletionRate = _completionRateSlider.value;
            
            // Edits still held in the open question sub-panel reach the question only here or on a
            // selection change.
            if (_selectedQuestion != null)
            {
                WriteSelectedQuestion();
            }
        }
        
        /// <summary>
        /// Applique le bouton pour ajouter une nouvelle question dans le panneau.
        /// <br/> Le type de question généré dépend du type sélectionné dans le menu déroulant.
        /// </summary>
        private void AddQuestion()
        {
            IQuestion question = null;
            // A dropdown value with no case leaves question null, and nothing is added.
            switch (_questionTypeDropdown.GetEnumValue<QuestionType>())
            {
                case QuestionType.MultiAnswer:
                    // New questions start with "Vide" as statement and feedback, and an empty
                    // answer list.
                    question = new MultiAnswerQuestion()
                    {
                        Type = QuestionType.MultiAnswer,
                        Statement = "Vide",
                        Feedback = "Vide",
                        Answers = new()
                    };
                    break;
                case QuestionType.Numerical:
                    // A new numerical question starts in exact mode with 0 as the exact value and
                    // a zero range.
                    question = new NumericalQuestion()
                    {
                        Type = QuestionType.Numerical,
                        Statement = "Vide",
                        Feedback = "Vide",
                        CorrectionValidation = CorrectionValidation.Exact,
                        ExactValue = 0,
                        RangedValue = Vector2.zero
                    };
                    break;
                case QuestionType.Free:
                    question = new FreeQuestion()
                    {
                        Type = QuestionType.Free,
                        Statement = "Vide",
                        Feedback = "Vide",
                        CorrectionWords = new()
                    };
                    break;
            }
            
            if (question == null)
            {
                return;
            }

            // The question is added to the model before its card is created, then selected so its
            // sub-panel opens at once.
            _activity.Questions.Add(question);
            _questionCardGroup.CreateCard(question);
            SelectQuestion(question);
        }

        /// <summary>
        /// Gère la sélection d'une question, met à jour le gestionnaire des questions et met à jour les panneaux d'édition.
        /// </summary>
        /// <param name="question"></param>
        private void SelectQuestion(IQuestion question)
        {
            // The write-back only happens if the previous question is still in this activity's
            // list. After a remove, a clear or a new activity, the sub-panel holds data for a
            // question that is no longer in the list.
            if (_selectedQuestion != null && _activity.Questions.Contains(_selectedQuestion))
            {
                WriteSelectedQuestion();
            }
            
            _selectedQuestion = question;
            if (_selectedQuestion != null)
            {
                // Order matters: LoadQuestion binds the sub-panel, ReadQuestion fills its fields,
                // and only then is the sub-panel shown.
                _questionCardGroup.SelectCard(_selectedQuestion);
                LoadSelectedQuestion();
                ReadSelectedQuestion();
                LoadSelectedQuestionPanel();
            }
            else
            {
                UnloadAllPanels();
            }
            
            RefreshButtons();
        }
        
        /// <summary>
        /// Déselectionne la question courante, cache tous les panneaux d'édition de questions.
        /// </summary>
        private void UnselectQuestions()
        {
            SelectQuestion(null);
            // SelectQuestion(null) never touches the cards, so the highlight has to be cleared
            // here.
            _questionCardGroup.UnselectCards();
        }

        /// <summary>
        /// Charge une question sélectionnée pour l'affichage correspondant.
        /// </summary>
        private void LoadSelectedQuestion()
        {
            switch (_selectedQuestion.Type)
            {
                case QuestionType.MultiAnswer:
                    _multiAnswerQuestionPanel.LoadQuestion(_selectedQuestion);
                    break;
                case QuestionType.Numerical:
                    _numericalQuestionPanel.LoadQuestion(_selectedQuestion);
                    break;
                case QuestionType.Free:
                    _freeQuestionPanel.LoadQuestion(_selectedQuestion);
                    break;
            }
        }

        /// <summary>
        /// Lit les données de la question courante pour les afficher dans le panneau correspondant.
        /// </summary>
        private void ReadSelectedQuestion()
        {
            switch (_selectedQuestion.Type)
            {
                case QuestionType.MultiAnswer:
                    _multiAnswerQuestionPanel.ReadQuestion();
                    break;
                case QuestionType.Numerical:
                    _numericalQuestionPanel.ReadQuestion();
                    break;
                case QuestionType.Free:
                    _freeQuestionPanel.ReadQuestion();
                    break;
            }
        }

        /// <summary>
        /// Sauvegarde les données du panneau pour les appliquer sur la question courante.
        /// </summary>
        private void WriteSelectedQuestion()
        {
            switch (_selectedQuestion.Type)
            {
                case QuestionType.MultiAnswer:
                    _multiAnswerQuestionPanel.WriteQuestion();
                    break;
                case QuestionType.Numerical:
                    _numericalQuestionPanel.WriteQuestion();
                    break;
                case QuestionType.Free:
                    _freeQuestionPanel.WriteQuestion();
                    break;
            }
            
            // The card redraws from the question after the write, so its summary shows the edited
            // values.
            _questionCardGroup.ReadCardData(_selectedQuestion);
        }

        /// <summary>
        /// Applique le bouton pour monter la question sélectionnée de l'activité courante dans la liste des questions.
        /// </summary>
        private void UpSelectedQuestion()
        {
            // Requires a selected question that is not at index 0; RefreshButtons disables the
            // button there. Example: [Q1, Q2, Q3] with Q2 selected becomes [Q2, Q1, Q3].
            int index = _activity.Questions.IndexOf(_selectedQuestion);
            _activity.Questions[index] = _activity.Questions[index - 1];
            _activity.Questions[index - 1] = _selectedQuestion;
            
            _questionCardGroup.UpCard(_selectedQuestion);
            
            RefreshButtons();
        }
        
        /// <summary>
        /// Applique le bouton pour descendre la question sélectionnée de l'activité courante dans la liste des questions.
        /// </summary>
        private void DownSelectedQuestion()
        {
            // Requires a selected question that is not last. Example: [Q1, Q2, Q3] with Q2
            // selected becomes [Q1, Q3, Q2].
            int index = _activity.Questions.IndexOf(_selectedQuestion);
            _activity.Questions[index] = _activity.Questions[index + 1];
            _activity.Questions[index + 1] = _selectedQuestion;
            
            _questionCardGroup.DownCard(_selectedQuestion);
            
            RefreshButtons();
        }

        /// <summary>
        /// Applique le bouton pour supprimer la question sélectionnée de l'activité courante dans la liste des questions.
        /// </summary>
        private void RemoveSelectedQuestion()
        {
            // The question is removed before unselecting, so the Contains check in SelectQuestion
            // skips writing into it.
            _questionCardGroup.RemoveCard(_selectedQuestion);
            _activity.Questions.Remove(_selectedQuestion);
            
            UnselectQuestions();
        }

        /// <summary>
        /// Applique le bouton pour vider la liste des questions de l'activité courante.
        /// <br/> Affiche une boîte de dialogue pour confirmer l'action.
        /// </summary>
        private void TryClearQuestions()
        {
            // ClearQuestions runs only if the user confirms the dialog.
            ChoicePanel.Instance.Show
                ("Nettoyer les questions", "Voulez-vous supprimer toutes les questions de ce questionnaire ? " +
                                           "Cette opération est irréversible.", ClearQuestions);
        }
        
        /// <inheritdoc cref="TryClearQuestions" />
        private void ClearQuestions()
        {
            _questionCardGroup.ClearCards();
            _activity.Questions.Clear();
            
            UnselectQuestions();
        }
        
        /// <summary>
        /// Charge le panneau d'édition de question correspondant au type de la question courante.
        /// </summary>
        private void LoadSelectedQuestionPanel()
        {
            // Everything is hidden first, so at most one question sub-panel is visible.
            UnloadAllPanels();

            switch (_selectedQuestion.Type)
            {
                case QuestionType.MultiAnswer:
                    _multiAnswerQuestionPanel.gameObject.SetActive(true);
                    break;
                case QuestionType.Numerical:
                    _numericalQuestionPanel.gameObject.SetActive(true);
                    break;
                case QuestionType.Free:
                    _freeQuestionPanel.gameObject.SetActive(true);
                    break;
            }
        }
        
        /// <summary>
        /// Cache tous les panneaux d'édition de question.
        /// </summary>
        private void UnloadAllPanels()
        {
            _multiAnswerQuestionPanel.gameObject.SetActive(false);
            _numericalQuestionPanel.gameObject.SetActive(false);
            _freeQuestionPanel.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Met à jour les interactions des boutons en fonction du contexte actuel.
        /// </summary>
        private void RefreshButtons()
        {
            bool isSelectedQuestion = _selectedQuestion != null;
            // With a single question its index is both 0 and Count - 1, so up and down are both
            // disabled.
            _upQuestionButton.interactable = isSelectedQuestion && _activity.Questions.IndexOf(_selectedQuestion) != 0;
            _downQuestionButton.interactable = isSelectedQuestion &&
                                               _activity.Questions.IndexOf(_selectedQuestion) !=
                                               _activity.Questions.Count - 1;
            _removeQuestionButton.interactable = isSelectedQuestion;
            // IsNullOrEmpty also treats a null question list as empty.
            _clearQuestionsButton.interactable = !_activity.Questions.IsNullOrEmpty();
        }
        
        /// <summary>
        /// Affiche la valeur de la barre de sélection des secondes dans le visualisateur de filtre.
        /// <br/> L'unité s'actualise entre la formulation singulière ou plurielle en fonction de la valeur.
        /// </summary>
        /// <param name="value"></param>
        private void DisplayTimerSecondText(float value)
        {
            // The cast truncates, so 59.9 shows as 59. Format chooses the singular or plural unit
            // from that integer.
            _timerSecondUnit.text = ((int)value).Format(" seconde", " secondes");
        }
        
        /// <summary>
        /// Affiche la valeur de la barre de sélection du taux de réussite dans le visualisateur de filtre.
        /// <br/> L'unité s'actualise avec le symbole de pourcentage.
        /// </summary>
        /// <param name="value"></param>
        private void DisplayCompletionRateText(float value)
        {
            // Both forms are the same, so the percent sign shows whatever the value.
            _completionRateUnit.text = ((int)value).Format(" %", " %");
        }
    }
}
