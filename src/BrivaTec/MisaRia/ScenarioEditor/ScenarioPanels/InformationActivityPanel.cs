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
        [field: SerializeField] private Button _backButton;
        [field: SerializeField] private TMP_Text _activityTitleText;
        [field: Space()]
        [field: SerializeField] private TMP_InputField _titleField;
        [field: SerializeField] private TMP_InputField _textField;
        [field: SerializeField] private TMP_InputField _ImageField;
        [field: SerializeField] private TMP_InputField _resourceField;
        [field: Space()]
        [field: SerializeField] private UnityEvent _onBack;

        public UnityEvent OnBack => _onBack;
        
        private InformationActivity _activity;

        public void Initialize()
        {
            _backButton.onClick.AddListener(() => { OnBack.Invoke(); });
        }
        
        public void LoadActivity(IActivity activity)
        {
            _activity = (InformationActivity)activity;
        }
        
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
