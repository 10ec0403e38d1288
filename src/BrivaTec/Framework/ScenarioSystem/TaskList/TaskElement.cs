/*
 * One task row in the task list UI. It shows a text, toggles an image indicator and shows a state
 * icon chosen from a per-state sprite map.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.Framework.ScenarioSystem.TaskList
{
    public class TaskElement : SerializedMonoBehaviour
    {
        [SerializeField]
        private TMP_Text _text;

        [SerializeField]
        private Image _stateImage;
        
        [SerializeField]
        private Image _stateBGImage;

        [SerializeField]
        private Dictionary<TaskState, Sprite> _taskStateSprites;

        private TaskState _taskState;

        public void SetText(string text)
        {
            _text.text = text;
        }

        public void SetTaskHasImage(bool value)
        {
            // Looks for a direct child named ImageIcon; the prefab must contain it or this call
            // throws.
            transform.Find("ImageIcon").gameObject.SetActive(value);
        }
        
        public void SetState(TaskState state)
        {
            _taskState = state;

            // States without a sprite hide the icon. Only Succeeded changes the background,
            // turning it green.
            if (_taskStateSprites.ContainsKey(state))
            {
                _stateImage.sprite = _taskStateSprites[state];
                _stateImage.gameObject.SetActive(true);
            }
            else
            {
                _stateImage.gameObject.SetActive(false);
            }

            if (state == TaskState.Succeeded)
                _stateBGImage.color = new Color(0.01f, 0.64f, 0f);
        }
    }
}
