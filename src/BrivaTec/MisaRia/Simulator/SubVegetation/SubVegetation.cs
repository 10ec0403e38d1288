/*
 * A ground-cover plant placed on the terrain. Start shrinks any BoxCollider to zero size.
 * ApplyData moves the plant to its SubVegetationData position, tilts it so its up axis follows the
 * terrain normal at that point, and spins it by a random angle about that axis. ApplyData reads
 * the terrain through TerrainReference.Instance, so that object must have woken first.
 */
using BrivaTec.Framework.Interaction;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Terrain;
using UnityEngine;
using Random = UnityEngine.Random;


namespace BrivaTec.MisaRia.Simulator.SubVegetation
{
    
    public class SubVegetation : MonoBehaviour, IForestEntity
    {
        
        public SubVegetationData SubVegetationData { get; set; }
        private BoxCollider _collider;
        public int VariationIndex { get; set; }
        public bool IsVisible { get; set; }
        public GameObject GameObject => gameObject;

        public IForestEntityData Data
        {
            get => SubVegetationData;
            set => SubVegetationData = value as SubVegetationData;
        }

        private UnityEngine.Terrain _terrain;

        private void Start()
        {
            _collider = GetComponent<BoxCollider>();

            if (_collider != null)
            {
                // A zero-size box keeps the collider component but gives it no volume.
                _collider.size = Vector3.zero;
            }
        }

        /// <summary>
        /// Click callback, logs the clicked object.
        /// </summary>
        /// <param name="arg0"></param>
        private void ShowUI(object arg0)
        {
            Debug.Log($"Clicked {name}");
        }

        public void DeactivateAllRenderers()
        {
            var lodGroup = GetComponent<LODGroup>();
        
            if (lodGroup)
            {
                lodGroup.enabled = false;
            }
        
            var renderers = GetComponentsInChildren<Renderer>();
        
            foreach (var renderer in renderers)
            {
                renderer.enabled = false;
            }
        }

        public void ApplyData()
        {
            _terrain = TerrainReference.Instance.Terrain;
            transform.position = SubVegetationData.Position;
            var terrainPosition = _terrain.transform.position;
            // World positions are converted to 0–1 terrain coordinates, as GetInterpolatedNormal
            // expects; for example, x = 250 on a terrain at x = 0 that is 500 wide gives 0.5.
            var normalisedX = (transform.position.x - terrainPosition.x) / _terrain.terrainData.size.x;
            var normalisedZ = (transform.position.z - terrainPosition.z) / _terrain.terrainData.size.z;
            transform.up = _terrain.terrainData.GetInterpolatedNormal(normalisedX, normalisedZ);
            transform.Rotate(transform.up, Random.Range(0, 360), Space.World);
        }
    }
}
