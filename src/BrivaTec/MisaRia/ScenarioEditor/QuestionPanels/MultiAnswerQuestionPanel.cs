/*
 * Edits a multiple-answer question: its statement, its feedback and its answers shown as
 * selectable cards. The cards are bound directly to the question's Answer objects, so adding,
 * removing or clearing changes the question at once. WriteQuestion therefore only copies the
 * statement, the feedback and each card's edits into its answer. Initialize creates the card group
 * and wires the buttons, LoadQuestion casts the question, and ReadQuestion rebuilds the cards from
 * it. Clearing all answers asks for confirmation first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrivaTec.MisaRia.ScenarioEditor.Cards;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;

namespace BrivaTec.MisaRia.ScenarioEditor.QuestionPanels
{

public class MultiAnswerQuestionPanel : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _statementField = null;
    [SerializeField]
    private TMP_InputField _feedbackField = null;

    [Space]
    [SerializeField]
    private Button _addAnswerButton = null;
    [SerializeField]
    private Button _removeAnswerButton = null;
    [SerializeField]
    private Button _clearAnswersButton = null;
    [SerializeField]
    private Button _unselectAnswersButton = null;

    [Space]
    [SerializeField]
    private Transform _answerCardParent = null;
    [SerializeField]
    private GameObject _answerCardPrefab = null;

    
    
    private MultiAnswerQuestion _question = null;

    private Answer _selectedAnswer = null;

    private CardGroup<Answer> _answerCardGroup;

    
    
    public void Initialize()
    {
        _answerCardGroup = new CardGroup<Answer>(
            _answerCardParent, _answerCardPrefab, SelectAnswer);

        _addAnswerButton.onClick.AddListener(AddAnswer);
        _removeAnswerButton.onClick.AddListener(RemoveSelectedAnswer);
        _clearAnswersButton.onClick.AddListener(TryClearAnswers);
        _unselectAnswersButton.onClick.AddListener(UnselectAnswers);
    }



    public void LoadQuestion(IQuestion question)
    {
        _question = (MultiAnswerQuestion)question;
    }



    public void ReadQuestion()
    {
        _statementField.text = _question.Statement.Format();
        _feedbackField.text = _question.Feedback.Format();
        
        _answerCardGroup.ClearCards();
        foreach (Answer answer in _question.Answers)
        {
            _answerCardGroup.CreateCard(answer);
        }

        RefreshButtons();
    }



    public void WriteQuestion()
    {
        _question.Statement = _statementField.text;
        _question.Feedback = _feedbackField.text;
        
        foreach (Answer answer in _question.Answers)
        {
            _answerCardGroup.WriteCardData(answer);
        }
    }



    private void AddAnswer()
    {
        var answer = new Answer() { Content = "Vide", Correct = false };

        // The answer is added to the question immediately and given a card, then selected so the
        // remove button becomes enabled.
        _question.Answers.Add(answer);
        _answerCardGroup.CreateCard(answer);
        SelectAnswer(answer);
    }



    /// <summary>
    /// Used as the card group's selection callback; null clears the selection without touching the
    /// cards.
    /// </summary>
    private void SelectAnswer(Answer answer)
    {
        _selectedAnswer = answer;
        if (_selectedAnswer != null)
        {
            _answerCardGroup.SelectCard(_selectedAnswer);
        }
        
        RefreshButtons();
    }



    private void UnselectAnswers()
    {
        SelectAnswer(null);
        _answerCardGroup.UnselectCards();
    }



    /// <summary>
    /// The same object is removed from both the cards and the question so the two stay matched;
    /// afterwards nothing is selected.
    /// </summary>
    private void RemoveSelectedAnswer()
    {
        _answerCardGroup.RemoveCard(_selectedAnswer);
        _question.Answers.Remove(_selectedAnswer);
        UnselectAnswers();
    }



    private void TryClearAnswers()
    {
        ChoicePanel.Instance.Show(
            "Nettoyer les réponses",
            "Voulez-vous supprimer toutes les propositions de réponse à cette question ? Cette opération est irréversible.",
            ClearAnswers);
    }



    /// <summary>
    /// Runs only after confirmation in TryClearAnswers, and empties both the cards and the
    /// question's answers.
    /// </summary>
    private void ClearAnswers()
    {
        _answerCardGroup.ClearCards();
        _question.Answers.Clear();
        UnselectAnswers();
    }



    private void RefreshButtons()
    {
        _removeAnswerButton.interactable = _selectedAnswer != null;
        // The clear button is enabled only while the question has at least one answer.
        _clearAnswersButton.interactable = !_question.Answers.IsNullOrEmpty();
    }
}

} // namespace BrivaTec.MisaRia.ScenarioEditor.QuestionPanels
