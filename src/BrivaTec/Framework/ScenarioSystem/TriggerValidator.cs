/*
 * Validates a step when anything enters a trigger. StartCheck activates the trigger object and
 * listens for enters. The first enter, from any collider, deactivates the object and raises
 * OnValidate.
 */
using System;
using UnityEngine;

namespace BrivaTec.Framework.ScenarioSystem
{
    public class TriggerValidator : IStepValidator
    {
        [SerializeField] private TriggerEvents _triggerEvents = null;

        private bool _isValidated = false;

        public void StartCheck()
        {
            _triggerEvents.gameObject.SetActive(true);
            _triggerEvents.OnTriggerEnterAction.AddListener(CheckCollider);
        }

        private void CheckCollider(Collider other)
        {
            _triggerEvents.gameObject.SetActive(false);
            OnValidate?.Invoke();
        }

        public Action OnValidate { get; set; }
    }
}
