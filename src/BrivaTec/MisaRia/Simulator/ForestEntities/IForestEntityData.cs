/*
 * Identity data for a forest entity: an id, a pointer and a species name are read-only, while the
 * variation index can be changed.
 */
using System;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.ForestEntities
{
    public interface IForestEntityData
    {
        int Id { get; }

        IntPtr Pointer { get; }

        string SpeciesName { get; }
        int VariationIndex { get; set; }
    }
}
