/*
 * Set gives every MeshRenderer on _targetObject and its active descendants the shadow casting mode
 * _castType, except on transforms listed in _transformsToIgnore.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class SetShadowCastType : MonoBehaviour
{
        [SerializeField] private GameObject _targetObject;
        /// <summary>
        /// Only a listed transform itself is skipped; its children are still changed.
        /// </summary>
        [SerializeField] private List<Transform> _transformsToIgnore;
        
        [SerializeField] private ShadowCastingMode _castType;

        public void Set()
        {
                // GetComponentsInChildren includes _targetObject itself but, without
                // includeInactive, leaves out inactive descendants.
                var childrens = _targetObject.GetComponentsInChildren<Transform>();

                foreach (var t in childrens)
                {
                        // Only MeshRenderer is matched, so SkinnedMeshRenderers keep their mode.
                        if (t.GetComponent<MeshRenderer>() && !_transformsToIgnore.Contains(t))
                        {
                                t.GetComponent<MeshRenderer>().shadowCastingMode = _castType;
                        } 
                }
        }
}
