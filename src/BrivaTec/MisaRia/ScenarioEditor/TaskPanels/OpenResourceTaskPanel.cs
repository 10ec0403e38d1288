/*
 * Lets a task pick a resource from a dropdown. ReadTask builds a label-to-Id map from the online
 * resources when the session is connected, or from the local ones otherwise, then lists the labels
 * and selects the task's saved ResourceName. WriteTask looks the chosen label up in that map, so
 * ReadTask must run after LoadTask and before WriteTask.
 */
using TMPro;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;


namespace BrivaTec.MisaRia.ScenarioEditor.TaskPanels
{
    public class OpenResourceTaskPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown _resourceDropdown;

        private OpenResourceTask _task;
        /// <summary>
        /// Maps each display label to a resource Id; rebuilt on every ReadTask.
        /// </summary>
        private Dictionary<string, int> _resourcePossibleValues;

        public void LoadTask(ITask task)
        {
            _task = (OpenResourceTask)task;
        }

        public void ReadTask()
        {
            List<Resource> resources;
            if (CurrentSession.IsConnected())
            {
                resources = ResourceManager.OnlineResources;
            }
            else
            {
                resources = ResourceManager.LocalResources;
            }
            if (resources.Count > 0)
            {
                _resourcePossibleValues = new Dictionary<string, int>();
                foreach (Resource resource in resources)
                {
                    // A resource without a title is listed by its Id as text; for example, Id 7
                    // shows as "7". If two resources share a label, only the later Id is kept.
                    if (resource.Title.IsNullOrEmpty())
                    {
                        _resourcePossibleValues[resource.Id.ToString()] = resource.Id;
                    }
                    else
                    {
                        _resourcePossibleValues[resource.Title] = resource.Id;
                    }
                }
                _resourceDropdown.SetOptions(_resourcePossibleValues.Keys.ToList());
                _resourceDropdown.SetValue(_task.ResourceName);
            }
            else
            {
                // With no resources, a single default option maps to Id 0 so that WriteTask still
                // finds a key.
                _resourcePossibleValues = new Dictionary<string, int>()
                {
                    ["Par défaut"] = 0
                };
                _resourceDropdown.SetOptions(_resourcePossibleValues.Keys.ToList());
                _resourceDropdown.SetValue(_task.ResourceName);
            }
        }

        public void WriteTask()
        {
            // Stores both the Id and the label; ReadTask reselects the option by that label next
            // time.
            _task.ResourceId = _resourcePossibleValues[_resourceDropdown.GetValue()];
            _task.ResourceName = _resourceDropdown.GetValue();
        }
    }
}
