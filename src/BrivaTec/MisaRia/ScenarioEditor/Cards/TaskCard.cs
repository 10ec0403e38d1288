/*
 * Displays one ITask as a toggleable card that shows its type description and statement, tinted by
 * the task's color. LoadData must run before ReadData. Up and Down reorder the card among its
 * siblings, and Destroy removes its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.Common.Data;
using Color = UnityEngine.Color;
using UnityEngine.Events;
using BrivaTec.Framework.Core.ClassExtension;

namespace BrivaTec.MisaRia.ScenarioEditor.Cards
{
    public class TaskCard : MonoBehaviour, ICard<ITask>
    {
        private Color _originalColor = Color.clear;

        [SerializeField] private Toggle _toggle;
        [SerializeField] private Image _background;

        [Space]
        [SerializeField] private TMP_Text _typeText;
        [SerializeField] private TMP_Text _dataText;

        private ITask _task;

        public void LoadData(ITask task, UnityAction<ITask> onClick, UnityAction<ITask> onDoubleClick)
        {
            _task = task;
            _toggle.onValueChanged.RemoveAllListeners();
            // Callbacks are cleared before rebinding so that reloading the card does not stack
            // them.
            _toggle.onValueChanged.AddListener((bool _) => onClick.Invoke(_task));
        }

        public void ReadData()
        {
            if(_originalColor == Color.clear)
                _originalColor = _background.color;
            
            gameObject.name = nameof(TaskCard);
            
            _background.color = _originalColor * _task.GetColor();
            _typeText.text = _task.Type.GetDescription();
            _typeText.color = _task.GetColor();
            _dataText.text = _task.GetStatement();
        }

        public void WriteData()
        {
        }

        public void Select(bool value)
        {
            _toggle.SetIsOnWithoutNotify(value);
        }

        public bool Contains(ITask task)
        {
            return _task == task;
        }

        public void Up()
        {
            // Moves the card one slot earlier among its parent's children, which is the order
            // Unity UI lays out and draws them in.
            transform.SetSiblingIndex(transform.GetSiblingIndex() - 1);
        }

        public void Down()
        {
            transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
        }

        public void Destroy()
        {
            // Because it takes an argument, this call binds to the inherited static Object.Destroy
            // rather than to this method. Unity defers the removal until after the current Update
            // loop.
            Destroy(gameObject);
        }
    }
}
