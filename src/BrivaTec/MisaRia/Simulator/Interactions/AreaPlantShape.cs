/*
 * The shapes available when planting over an area: rectangle, circle or cross.
 */
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Common.Data;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public enum AreaPlantShape
    {
        Rectangle,
        Circle,
        Cross
    }
}
