/*
 * Shows one activity as a selectable card in a list. The owning card group calls LoadData to bind
 * the activity and its callbacks, and LoadData then calls ReadData, which fills the title, the
 * tint and a summary that depends on the activity's type. Select changes the toggle without
 * raising its event, so selection driven by the group does not loop back into the click handler.
 * Up and Down move the card one slot among its siblings. WriteData does nothing because the card
 * has no editable fields.
 */
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.Cards
{
    public class ActivityCard : MonoBehaviour, ICard<IActivity>
    {
        [SerializeField] private Toggle _toggle;
        
        [SerializeField] private Image _background;

        [Space]
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _dataText;

        private IActivity _activity;
        /// <summary>
        /// Color.clear means the background colour has not been captured yet; the prefab's colour
        /// is stored on the first ReadData.
        /// </summary>
        private Color _originalColor = Color.clear;
        
        public void LoadData(IActivity activity, UnityAction<IActivity> onClick, UnityAction<IActivity> onDoubleClick)
        {
            _activity = activity;

            // Clearing first leaves only one click handler when a card is rebound. The lambda
            // reads _activity at click time and runs on both check and uncheck.
            _toggle.onValueChanged.RemoveAllListeners();
            _toggle.onValueChanged.AddListener((_) => onClick(_activity));
            _toggle.GetOrAddComponent<DoubleClickHandler>().OnDoubleClick.AddListener(() => onDoubleClick(_activity));
            
            ReadData();
        }

        public void ReadData()
        {
            // Tinting always starts from the captured colour, so repeated reads don't compound. A
            // white background (1,1,1,1) times an activity colour (1,0.5,0,1) gives (1,0.5,0,1) on
            // every read, not (1,0.25,0,1) on the second.
            if (_originalColor == Color.clear)
            {
                _originalColor = _background.color;
            }
            
            gameObject.name = "ActivityCard";
            _background.color = _originalColor * _activity.GetColor();
            _titleText.text = _activity.Type.GetDescription() + " : " + _activity.Title.Format();
            _titleText.color = _activity.GetColor();
            
            // Activity types not matched below leave _dataText unchanged.
            switch (_activity)
            {
                case InformationActivity informationActivityData:
                    _dataText.text = informationActivityData.Text;
                    break;
                
                case QuestionnaireActivity questionnaireActivityData:
                    _dataText.text = questionnaireActivityData.Questions.Count.Format(" question", " questions");
                    break;
                
                case InstructionActivity instructionActivityData:
                    _dataText.text = instructionActivityData.Tasks.Count.Format(" tâche", " tâches");
                    break;

                case EventActivity eventActivityData:
                    _dataText.text = eventActivityData.Statement;
                    break;
            }
        }

        public void WriteData()
        {
        }
        
        public void Select(bool value)
        {
            _toggle.SetIsOnWithoutNotify(value);
        }

        public bool Contains(IActivity activity)
        {
            return _activity == activity;
        }
        
        public void Up()
        {
            transform.SetSiblingIndex(transform.GetSiblingIndex() - 1);
        }

        public void Down()
        {
            transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
