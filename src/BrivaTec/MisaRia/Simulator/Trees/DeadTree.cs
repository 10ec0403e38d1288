/*
 * Positions and hides a dead-tree object from its DeadTreeData record. ApplyData turns the
 * record's diameter, length, azimuth and zenith into scale, rotation and position, so the data
 * must be assigned before it runs. DeactivateAllRenderers turns off the LOD group and every child
 * renderer.
 */
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Terrain;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class DeadTree : MonoBehaviour, IForestEntity
    {
        public int VariationIndex { get; set; }
        public GameObject GameObject => gameObject;
        public DeadTreeData DeadTreeData { get; set; }
        public bool IsVisible { get; set; }
        public IForestEntityData Data
        {
            get => DeadTreeData;
            set => DeadTreeData = value as DeadTreeData;
        }

        public void DeactivateAllRenderers()
        {
            var lodGroup = GetComponent<LODGroup>();
            if (lodGroup)
            {
                lodGroup.enabled = false;
            }
            var rendererComponents = GetComponentsInChildren<Renderer>();
            foreach (var rc in rendererComponents)
            {
                rc.enabled = false;
            }
        }

        public void ApplyData()
        {
            var terrainData = TerrainReference.Instance.Terrain;
            // Example: Diameter 0.5 and Length 10 give a scale of (2, 4, 2).
            transform.localScale = new Vector3(DeadTreeData.Diameter * 4f, DeadTreeData.Length / 2.5f,
                DeadTreeData.Diameter * 4f);
            transform.rotation = Quaternion.identity;
            transform.Rotate(0, -DeadTreeData.Azimuth, 0);
            transform.Rotate(0, 0, -DeadTreeData.Zenith);
            transform.Rotate(0, -90, 0);
            // The rotations apply in local space. The centre is placed half a length along the
            // tilted up axis, so Position marks one end of the trunk.
            transform.position = DeadTreeData.Position + transform.up * DeadTreeData.Length / 2f;
        }
    }
}
