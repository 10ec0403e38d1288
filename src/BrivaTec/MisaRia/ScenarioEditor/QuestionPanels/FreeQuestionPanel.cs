/*
 * Edits a free-answer question: its statement, its feedback, and a list of correction words shown
 * as selectable cards. LoadQuestion casts the incoming question. ReadQuestion copies the
 * question's fields into the inputs and rebuilds a local list of card data from its words.
 * WriteQuestion pulls the edited card contents back and replaces the question's words with that
 * list. One field tracks the selected card, and add, remove and unselect keep it in step with the
 * card group. Initialize must run before the read and edit methods, because they use the card
 * group it creates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrivaTec.MisaRia.ScenarioEditor.Cards;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using System.Collections.Generic;

namespace BrivaTec.MisaRia.ScenarioEditor.QuestionPanels
{

public class FreeQuestionPanel : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _statementField = null;
    [SerializeField]
    private TMP_InputField _feedbackField = null;

    [Space]
    [SerializeField]
    private Button _addCorrectionWordButton = null;
    [SerializeField]
    private Button _removeCorrectionWordButton = null;
    [SerializeField]
    private Button _clearCorrectionWordsButton = null;
    [SerializeField]
    private Button _unselectCorrectionWordsButton = null;

    [Space]
    [SerializeField]
    private Transform _correctionWordCardParent = null;
    [SerializeField]
    private GameObject _correctionWordCardPrefab = null;

    
    
    /// <summary>
    /// Set by LoadQuestion, whose cast throws InvalidCastException for any other IQuestion type.
    /// </summary>
    private FreeQuestion _question = null;

    private CorrectionWordCardData _selectedCorrectionWord = null;

    private CardGroup<CorrectionWordCardData> _correctionWordCardGroup;

    /// <summary>
    /// The question stores plain strings, so each word is wrapped in card data. This list, not the
    /// question, is what the cards edit until WriteQuestion copies it back.
    /// </summary>
    private List<CorrectionWordCardData> _correctionWords = new List<CorrectionWordCardData>();

    
    
    public void Initialize()
    {
        _correctionWordCardGroup = new CardGroup<CorrectionWordCardData>(
            _correctionWordCardParent, _correctionWordCardPrefab, SelectCorrectionWord);

        _addCorrectionWordButton.onClick.AddListener(AddCorrectionWord);
        _removeCorrectionWordButton.onClick.AddListener(RemoveSelectedCorrectionWord);
        _clearCorrectionWordsButton.onClick.AddListener(ClearCorrectionWords);
        _unselectCorrectionWordsButton.onClick.AddListener(UnselectCorrectionWords);
    }



    public void LoadQuestion(IQuestion question)
    {
        _question = (FreeQuestion)question;
    }



    public void ReadQuestion()
    {
        _statementField.text = _question.Statement.Format();
        _feedbackField.text = _question.Feedback.Format();

        _correctionWords.Clear();
        _correctionWordCardGroup.ClearCards();
        foreach (string correctionWord in _question.CorrectionWords)
        {
            var correctionWordData = new CorrectionWordCardData() { Content = correctionWord };
            _correctionWords.Add(correctionWordData);
            _correctionWordCardGroup.CreateCard(correctionWordData);
        }

        RefreshButtons();
    }



    public void WriteQuestion()
    {
        _question.Statement = _statementField.text;
        _question.Feedback = _feedbackField.text;
        
        // WriteCardData is called on each data object before its Content is read, so whatever it
        // stores there is what the question receives, in list order.
        _question.CorrectionWords.Clear();
        foreach (var correctionWordData in _correctionWords)
        {
            _correctionWordCardGroup.WriteCardData(correctionWordData);
            _question.CorrectionWords.Add(correctionWordData.Content);
        }
    }



    private void AddCorrectionWord()
    {
        // A new word starts with placeholder text and is selected at once, which enables the
        // remove button for it.
        var correctionWordData = new CorrectionWordCardData() { Content = "Vide" };

        _correctionWords.Add(correctionWordData);
        _correctionWordCardGroup.CreateCard(correctionWordData);
        SelectCorrectionWord(correctionWordData);
    }



    /// <summary>
    /// Used as the card group's selection callback. Passing null clears the field without touching
    /// the cards; UnselectCorrectionWords adds the card-group unselect.
    /// </summary>
    private void SelectCorrectionWord(CorrectionWordCardData correctionWord)
    {
        _selectedCorrectionWord = correctionWord;
        if (_selectedCorrectionWord != null)
        {
            _correctionWordCardGroup.SelectCard(_selectedCorrectionWord);
        }
        
        RefreshButtons();
    }



    private void UnselectCorrectionWords()
    {
        SelectCorrectionWord(null);
        _correctionWordCardGroup.UnselectCards();
    }



    /// <summary>
    /// RefreshButtons enables the remove button only while a word is selected.
    /// </summary>
    private void RemoveSelectedCorrectionWord()
    {
        _correctionWordCardGroup.RemoveCard(_selectedCorrectionWord);
        _correctionWords.Remove(_selectedCorrectionWord);
        UnselectCorrectionWords();
    }



    private void ClearCorrectionWords()
    {
        _correctionWordCardGroup.ClearCards();
        _correctionWords.Clear();
        // Unlike removal, clearing also empties the question's own word list immediately, rather
        // than waiting for WriteQuestion.
        _question.CorrectionWords.Clear();
        UnselectCorrectionWords();
    }



    private void RefreshButtons()
    {
        _removeCorrectionWordButton.interactable = _selectedCorrectionWord != null;
        _clearCorrectionWordsButton.interactable = !_correctionWords.IsNullOrEmpty();
    }
}

} // namespace BrivaTec.MisaRia.ScenarioEditor.QuestionPanels
