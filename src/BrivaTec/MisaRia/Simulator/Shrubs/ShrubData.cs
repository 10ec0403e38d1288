/*
 * A plain data record for one shrub, exposed through IForestEntityData; SpeciesName is derived
 * from the Species enum's name rather than stored.
 */
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Eden;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Shrubs
{
    public class ShrubData : IForestEntityData
    {
        public int Id { get; set; }
        /// <summary>
        /// nint is a native-sized integer, wide enough to hold an address.
        /// </summary>
        public nint Pointer { get; set; }
        public Vector3 Position { get; set; }
        public float Height { get; set; }
        public float Age { get; set; }
        public EdenTypeTools.LAND_TAG Zone { get; set; }
        public ShrubSpecies Species { get; set; }
        public string SpeciesName => Species.ToString();
        public int VariationIndex { get; set; }
    }
}
