/*
 * Holds a species-to-color table that other code assigns and reads.
 */
using System.Collections.Generic;
using BrivaTec.MisaRia.Common.Data;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.UI.Maps
{
    public class MapLegend : MonoBehaviour
    {
        public Dictionary<TreeSpecies, Color> TreeColors { get; set; }
    }
}
