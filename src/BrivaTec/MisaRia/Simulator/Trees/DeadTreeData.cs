/*
 * Holds one dead tree's id, native pointer, age, length, diameter, azimuth, zenith and base
 * position, which DeadTree.ApplyData reads; SpeciesName is a fixed string.
 */
using System;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class DeadTreeData : IForestEntityData
    {
        public int Id { get; set; }
        public IntPtr Pointer { get; set; }
        public string SpeciesName => "DeadTree";
        public int VariationIndex { get; set; }
        public float Age { get; set; }
        public float Length { get; set; }
        public float Diameter { get; set; }
        public float Azimuth { get; set; }
        public float Zenith { get; set; }
        public Vector3 Position { get; set; }
    }
}
