/*
 * Fits the enclosure's visuals to the terrain once, in Start. Each post cylinder is dropped to the
 * terrain height under it and given a thin footprint. Each quad's four vertices are then moved to
 * span between its two poles as a band.
 */
using System;
using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.Terrain;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class EnclosureVisual : MonoBehaviour
    {
        [SerializeField] private List<Transform> _cylinders;
        [SerializeField] private List<QuadPoles> _quadPoles;

        private UnityEngine.Terrain _terrain;
        private void Start()
        {
            _terrain = TerrainReference.Instance.Terrain;
            foreach (var cylinder in _cylinders)
            {
                Vector3 pos = cylinder.transform.position;
                pos = new Vector3(pos.x, _terrain.SampleHeight(pos), pos.z);
                cylinder.transform.position = pos;
                var localScale = cylinder.transform.localScale;
                // Dividing 0.1 by this object's scale cancels that scale for a direct child: under
                // an x scale of 20, the local 0.005 renders 0.1 wide.
                localScale = new Vector3(0.1f / transform.localScale.x, localScale.y, 0.1f / transform.localScale.z);
                cylinder.transform.localScale = localScale;
            }
            
            foreach (var quadPole in _quadPoles)
            {
                // MeshFilter.mesh gives this filter its own mesh instance, so editing the vertices
                // leaves the shared asset unchanged.
                Mesh mesh = quadPole.QuadMeshFilter.mesh;
                var vertices = mesh.vertices;
                var pole1Pos = quadPole.QuadMeshFilter.transform.InverseTransformPoint(quadPole.Pole1.position);
                var pole2Pos = quadPole.QuadMeshFilter.transform.InverseTransformPoint(quadPole.Pole2.position);
                // Pole positions are in the quad's local space. Vertices 0 and 1 form the lower
                // edge at 1.7 and vertices 2 and 3 the upper edge at 1.9, giving a band 0.2 high.
                vertices[0] = pole1Pos + Vector3.up * 1.7f;
                vertices[1] = pole2Pos + Vector3.up * 1.7f;
                vertices[2] = pole1Pos + Vector3.up * 1.9f;
                vertices[3] = pole2Pos + Vector3.up * 1.9f;
                mesh.vertices = vertices;
            }
        }

        [Serializable]
        private class QuadPoles
        {
            public MeshFilter QuadMeshFilter;
            public Transform Pole1;
            public Transform Pole2;
        }
    }
}
