/*
 * Each frame casts a ray forward from this object, up to _maxDistance against _layerMask, and
 * keeps _targetTransform shown at the hit point plus the world-space _offset, hiding it when
 * nothing is hit.
 */
using UnityEngine;

public class ObjectProjector : MonoBehaviour
{
    [SerializeField] private Transform _targetTransform;
    [SerializeField] private LayerMask _layerMask;

    [SerializeField] private float _maxDistance;
    
    [SerializeField] private Vector3 _offset;
    
    private void Update()
    {
        if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, _maxDistance, _layerMask))
        {
            // The activeSelf checks skip SetActive when the state already matches.
            if (!_targetTransform.gameObject.activeSelf)
            {
                _targetTransform.gameObject.SetActive(true);
            }
            
            _targetTransform.position = hit.point + _offset;
        }
        else
        {
            if (_targetTransform.gameObject.activeSelf)
            {
                _targetTransform.gameObject.SetActive(false);
            }
        }
    }
}
