/*
 * A scenario step that, once started, runs the base validator setup, switches on each object in
 * its list and raises OnStepFinish at once. Two private helpers keep the object list and a list of
 * hierarchy paths in step. One rebuilds the paths from the objects and skips null entries. The
 * other looks each path up in the scene and hides every object it finds, so StartStep can show it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace BrivaTec.Framework.ScenarioSystem
{
    [Serializable]
    public class ActivateObjectsStep : BaseScenarioStep
    {
        public List<GameObject> _objectToActivateList;

        public List<string> _objectToActivatePathList;

        /// <summary>
        /// GameObject.Find only finds active objects, so a path whose object is already inactive is
        /// dropped from the rebuilt list.
        /// </summary>
        void LoadObjectsToActivate()
        {
            _objectToActivateList.Clear();
            for (int i = 0; i < _objectToActivatePathList.Count; i++)
            {
                var gameObj = GameObject.Find(_objectToActivatePathList[i]);
                if (gameObj)
                {
                    _objectToActivateList.Add(gameObj);
                    gameObj.SetActive(false);
                }
                
            }
        }

        public override void StartStep()
        {
            base.StartStep();

            for (int i = 0; i < _objectToActivateList.Count; i++)
            {
                _objectToActivateList[i].SetActive(true);
            }

            OnStepFinish?.Invoke();
        }

        void UpdateObjectToActivate()
        {
            _objectToActivatePathList.Clear();
            for (int i = 0; i < _objectToActivateList.Count; i++)
            {
                if (_objectToActivateList[i] != null)
                {
                    var parent = _objectToActivateList[i].transform;
                    _objectToActivatePathList.Add(_objectToActivateList[i].name);

                    // Prepends each ancestor in turn, so Lamp under Room under Level becomes
                    // Level/Room/Lamp.
                    while (parent.parent)
                    {
                        parent = parent.parent;
                        _objectToActivatePathList[_objectToActivatePathList.Count - 1] = parent.name + "/" + _objectToActivatePathList[_objectToActivatePathList.Count - 1];
                    }
                }
            }
        }
    }
}
