/*
 * Spawns hidden copies of a prefab at the positions returned by Spawner and draws them through one
 * UrpLitBRG per MeshRenderer found in the prefab. Init works in a fixed order: it builds the BRG
 * objects, then instantiates and deactivates the instances, then gives every BRG the same
 * transform list before initializing it. The _isInit flag turns repeated Init calls into no-ops.
 * SetCullingType forwards to the BRGs, and OnDestroy releases them.
 */
using Sirenix.OdinInspector;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Utilities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Generation
{
    public class GenericBrg : SerializedMonoBehaviour
    {
        #region Serialized Fields

        [SerializeField] private GameObject _prefab;

        #endregion Serialized Fields

        #region Private Fields and Properties

        private bool _isInit;
        private List<Transform> _transforms = new List<Transform>();
        private List<UrpLitBRG> _entityBrgs = new List<UrpLitBRG>();

        #endregion Private Fields and Properties

        #region Public Fields and Properties

        [field: SerializeField] public Spawner Spawner { get; set; }

        #endregion Public Fields and Properties

        #region Public Methods

        /// <summary>
        /// This affects only the BRGs that exist; before Init the list is empty and the call
        /// changes nothing.
        /// </summary>
        public void SetCullingType(CullingType cullingType)
        {
            foreach (UrpLitBRG entityBrg in _entityBrgs)
            {
                entityBrg.CullingType = cullingType;
            }
        }

        public void Init()
        {
            if (_isInit)
                return;

            foreach (var renderer in _prefab.GetComponentsInChildren<MeshRenderer>())
            {
                // Each renderer part gets its own BRG holding its mesh and shared materials, so a
                // prefab with three renderer parts yields three BRGs, each covering every
                // instance; each renderer needs a MeshFilter on the same object.
                var entityBrg = new UrpLitBRG()
                {
                    Mesh = renderer.GetComponent<MeshFilter>().sharedMesh,
                    Materials = renderer.sharedMaterials.ToList()
                };
                _entityBrgs.Add(entityBrg);
            }

            (List<Vector3> positions, List<Vector3> normals) = Spawner.Spawn(transform.position);

            for (var i = 0; i < positions.Count; i++)
            {
                var instance = Instantiate(_prefab, positions[i], Quaternion.identity, transform);

                // Positions and normals are paired by index, so each instance's up axis follows
                // the surface normal at its own spawn point.
                instance.transform.up = normals[i];
                _transforms.Add(instance.transform);
                // Inactive instances are not drawn by their own MeshRenderers; their transforms
                // stay in _transforms as placement data for the BRGs.
                instance.SetActive(false);
            }

            foreach (UrpLitBRG brg in _entityBrgs)
            {
                // All BRGs receive the same shared transform list, so their instance order
                // matches.
                brg.AddTransforms(_transforms, 0);
                brg.Init();
            }

            _isInit = true;
        }

        /// <summary>
        /// Calls ClearTransforms on each BRG and keeps the BRG objects themselves.
        /// </summary>
        private void ClearData()
        {
            foreach (UrpLitBRG urpLitBrg in _entityBrgs)
            {
                urpLitBrg.ClearTransforms();
            }
        }

        /// <summary>
        /// Releases every BRG created by Init.
        /// </summary>
        private void OnDestroy()
        {
            foreach (UrpLitBRG entityBrg in _entityBrgs)
            {
                entityBrg.Destroy();
            }
        }

        #endregion Public Methods
    }
}
