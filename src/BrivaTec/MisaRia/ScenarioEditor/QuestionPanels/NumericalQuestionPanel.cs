/*
 * Edits a numerical question whose correct answer is either one exact value or a range between two
 * bounds, chosen in a dropdown of CorrectionValidation values. The dropdown shows only the
 * matching input fields. ReadQuestion and WriteQuestion convert between the question's floats and
 * the text fields.
 */
using TMPro;
using UnityEngine;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;

namespace BrivaTec.MisaRia.ScenarioEditor.QuestionPanels
{

public class NumericalQuestionPanel : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _statementField = null;
    [SerializeField]
    private TMP_InputField _feedbackField = null;

    [SerializeField]
    private TMP_Dropdown _correctionValidationDropdown = null;

    [SerializeField]
    private TMP_InputField _exactValueField = null;

    [SerializeField]
    private GameObject _rangedValueObject = null;
    [SerializeField]
    private TMP_InputField _rangedValueXField = null;
    [SerializeField]
    private TMP_InputField _rangedValueYField = null;


    private NumericalQuestion _question = null;

    
    public void Initialize()
    {
        _correctionValidationDropdown.onValueChanged.AddListener(DisplayValueField);
        _correctionValidationDropdown.SetEnumOptions<CorrectionValidation>();

        // Called directly so the visible field matches the initial selection even if no change
        // event fired while the options were filled.
        DisplayValueField(_correctionValidationDropdown.value);
    }



    public void LoadQuestion(IQuestion question)
    {
        _question = (NumericalQuestion)question;
    }



    public void ReadQuestion()
    {
        _statementField.text = _question.Statement.Format();
        _feedbackField.text = _question.Feedback.Format();
        _correctionValidationDropdown.SetEnumValue(_question.CorrectionValidation);
        _exactValueField.text = _question.ExactValue.ToInvariantString();
        _rangedValueXField.text = _question.RangedValue.x.ToInvariantString();
        _rangedValueYField.text = _question.RangedValue.y.ToInvariantString();
    }



    public void WriteQuestion()
    {
        _question.Statement = _statementField.text;
        _question.Feedback = _feedbackField.text;
        _question.CorrectionValidation =
            _correctionValidationDropdown.GetEnumValue<CorrectionValidation>();
        // The exact value and both range bounds are written whatever mode is chosen, so text left
        // in a hidden field is stored too.
        _question.ExactValue = _exactValueField.text.ToFloat();
        _question.RangedValue = new Vector2(
            _rangedValueXField.text.ToFloat(),
            _rangedValueYField.text.ToFloat());
    }



    /// <summary>
    /// The dropdown index is cast directly to CorrectionValidation, so the option order must match
    /// the enum's values. Both fields are hidden first, so any value other than Exact or Ranged
    /// leaves all of them hidden; choosing Ranged shows only the two-bound object.
    /// </summary>
    private void DisplayValueField(int value)
    {
        _exactValueField.gameObject.SetActive(false);
        _rangedValueObject.SetActive(false);

        switch ((CorrectionValidation) value)
        {
        case CorrectionValidation.Exact:
            _exactValueField.gameObject.SetActive(true);
            break;
        case CorrectionValidation.Ranged:
            _rangedValueObject.SetActive(true);
            break;
        }
    }
}

} // namespace BrivaTec.MisaRia.ScenarioEditor.QuestionPanels
