/*
 * Edits an InformationActivity's title, text, image and resource strings through input fields:
 * ReadActivity fills the fields and header from the activity set by LoadActivity, WriteActivity
 * copies the field text back, and the back button raises OnBack.
 */
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.ScenarioPanels
{
    public class InformationActivityPanel : MonoBehaviour
    {
        [SerializeField] private Button _backButton;
        [SerializeField] private TMP_Text _activityTitleText;
        [Space]
        [SerializeField] private TMP_InputField _titleField;
        [SerializeField] private TMP_InputField _textField;
        [SerializeField] private TMP_InputField _ImageField;
        [SerializeField] private TMP_InputField _resourceField;
        [Space]
        [SerializeField] private UnityEvent _onBack;

        public UnityEvent OnBack => _onBack;
        
        private InformationActivity _activity;

        public void Initialize()
        {
            _backButton.onClick.AddListener(() => { OnBack.Invoke(); });
        }
        
        /// <summary>
        /// Throws InvalidCastException for any other activity type, and must run before
        /// ReadActivity or WriteActivity.
        /// </summary>
        public void LoadActivity(IActivity activity)
        {
            _activity = (InformationActivity)activity;
        }
        
        /// <summary>
        /// Each string passes through the Format extension before display, and WriteActivity stores
        /// the field text as shown rather than the original values.
        /// </summary>
        public void ReadActivity()
        {
            _activityTitleText.text = _activity.Title.Format();
            _activityTitleText.color = _activity.GetColor();
            
            _titleField.text = _activity.Title.Format();
            _textField.text = _activity.Text.Format();
            _ImageField.text = _activity.Image.Format();
            _resourceField.text = _activity.Resource.Format();
        }
        
        public void WriteActivity()
        {
            _activity.Title = _titleField.text;
            _activity.Text = _textField.text;
            _activity.Image = _ImageField.text;
            _activity.Resource = _resourceField.text;
        }
    }
}
