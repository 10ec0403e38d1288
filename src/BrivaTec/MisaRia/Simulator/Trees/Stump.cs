/*
 * Places and hides a stump object from its StumpData record. ApplyData sets the scale from
 * diameter and height and moves the object to the record's position, while DeactivateAllRenderers
 * turns off the LOD group and all child renderers. StumpData must be assigned, through Data or
 * directly, before ApplyData runs.
 */
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Terrain;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class Stump : MonoBehaviour, IForestEntity
    {
        public int VariationIndex { get; set; }
        public GameObject GameObject => gameObject;
        public StumpData StumpData { get; set; }
        public bool IsVisible { get; set; }
        public IForestEntityData Data
        {
            get => StumpData;
            set => StumpData = value as StumpData;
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
            // Example: a Diameter of 0.8 gives an x and z scale of 2; Height is used unchanged as
            // the y scale.
            transform.localScale = new Vector3(StumpData.Diameter / .4f, StumpData.Height,
                StumpData.Diameter / .4f);
            transform.position = StumpData.Position;
        }
    }
}
