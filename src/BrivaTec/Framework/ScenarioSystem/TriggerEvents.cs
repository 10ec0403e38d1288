/*
 * Passes Unity's trigger enter and exit callbacks for this object on to two inspector-set events,
 * with the other collider as the argument. Unity sends these callbacks only when a trigger
 * collider is involved and one side has a Rigidbody.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.Framework.ScenarioSystem
{
    /// <summary>
    /// Raises an event when a collider enters or leaves the trigger of this object.
    /// </summary>
    public class TriggerEvents : MonoBehaviour
    {
        [SerializeField] private UnityEvent<Collider> _onTriggerEnterAction = new UnityEvent<Collider>();

        [SerializeField] private UnityEvent<Collider> _onTriggerExitAction = new UnityEvent<Collider>();

        public UnityEvent<Collider> OnTriggerEnterAction => _onTriggerEnterAction;

        public UnityEvent<Collider> OnTriggerExitAction => _onTriggerExitAction;

        private void OnTriggerEnter(Collider other)
        {
            _onTriggerEnterAction.Invoke(other);
        }

        private void OnTriggerExit(Collider other)
        {
            _onTriggerExitAction.Invoke(other);
        }
    }
}
