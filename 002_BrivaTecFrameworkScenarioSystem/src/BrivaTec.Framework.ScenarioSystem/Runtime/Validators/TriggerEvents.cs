using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.Framework.ScenarioSystem
{
    /// <summary>
    /// Raises an event when a collider enters the trigger of this object.
    /// </summary>
    public class TriggerEvents : MonoBehaviour
    {
        [SerializeField] private UnityEvent<Collider> _onTriggerEnterAction = new UnityEvent<Collider>();

        public UnityEvent<Collider> OnTriggerEnterAction => _onTriggerEnterAction;

        private void OnTriggerEnter(Collider other)
        {
            _onTriggerEnterAction.Invoke(other);
        }
    }
}
