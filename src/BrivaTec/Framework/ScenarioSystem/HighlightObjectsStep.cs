/*
 * A scenario step that highlights its objects through MeshHighlighter with a chosen material ID
 * while it waits to be validated, and raises OnStepFinish right after starting. A listener on
 * OnStepValidate removes the highlight. Private helpers keep the object list and a list of
 * hierarchy paths in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.Framework.ScenarioSystem
{
    [Serializable]
    public class HighlightObjectsStep : BaseScenarioStep
    {
        public List<GameObject> _objectToHighlightList = null;

        public List<string> _objectToHighlightPathList = null;

        public string _highlightMaterialID;

        void LoadObjectsToHighlight()
        {
            _objectToHighlightList.Clear();
            for (int i = 0; i < _objectToHighlightPathList.Count; i++)
            {
                var gameObj = GameObject.Find(_objectToHighlightPathList[i]);
                if (gameObj)
                {
                    _objectToHighlightList.Add(gameObj);
                    gameObj.SetActive(false);
                }
                
            }
        }

        public override void StartStep()
        {
            HighlightObjects(true);
            // Added before base.StartStep, since the validator may fire during that call and the
            // highlight must then be cleared.
            OnStepValidate.AddListener(() => { HighlightObjects(false); });

            base.StartStep();
            OnStepFinish?.Invoke();
        }


        void HighlightObjects(bool value)
        {
            for (int i = 0; i < _objectToHighlightList.Count; i++)
            {
                MeshHighlighter.Instance.SetObjectSelect(_objectToHighlightList[i].transform, value,
                    _highlightMaterialID);
            }
        }
        
        void UpdateObjectToHighlight()
        {
            _objectToHighlightPathList.Clear();
            for (int i = 0; i < _objectToHighlightList.Count; i++)
            {
                if (_objectToHighlightList[i] != null)
                {
                    var parent = _objectToHighlightList[i].transform;
                    _objectToHighlightPathList.Add(_objectToHighlightList[i].name);

                    // Walks up to the root and prepends each parent's name, giving paths such as
                    // Level/Room/Lamp that GameObject.Find accepts.
                    while (parent.parent)
                    {
                        parent = parent.parent;
                        _objectToHighlightPathList[_objectToHighlightPathList.Count - 1] = parent.name + "/" + _objectToHighlightPathList[_objectToHighlightPathList.Count - 1];
                    }
                }
            }
        }
    }
}
