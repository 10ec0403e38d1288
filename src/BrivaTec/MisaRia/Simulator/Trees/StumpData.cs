/*
 * Holds one stump's id, native pointer, age, height, diameter, natural flag and position, which
 * Stump.ApplyData reads for sizing and placement; SpeciesName is fixed.
 */
using System;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class StumpData : IForestEntityData
    {
        public int Id { get; set; }
        public IntPtr Pointer { get; set; }
        public string SpeciesName => "Stump";
        public int VariationIndex { get; set; }
        public float Age { get; set; }
        public float Height { get; set; }
        public float Diameter { get; set; }
        public bool Natural { get; set; }
        public Vector3 Position { get; set; }
    }
}
