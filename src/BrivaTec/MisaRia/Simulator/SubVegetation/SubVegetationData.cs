/*
 * A data record for one sub-vegetation item behind IForestEntityData. It has no pointer, so
 * reading Pointer throws NotSupportedException, and SpeciesName is the Species enum name.
 */
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.SubVegetation
{
    public class SubVegetationData : IForestEntityData
    {
        public int Id { get; set; }
        public nint Pointer => throw new System.NotSupportedException();
        public string SpeciesName => Species.ToString();
        public int VariationIndex { get; set; }
        public Vector3 Position { get; set; }
        public SubVegetationType Species { get; set; }

        public GrowthStage GrowthStage { get; set; }
    }
}
