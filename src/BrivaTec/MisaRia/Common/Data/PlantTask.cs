/*
 * Plant task data that turns its count, allowed species and zone types into a French instruction
 * sentence and has a fixed display color.
 */
using System;
using System.Collections.Generic;
using BrivaTec.Framework.Core.ClassExtension;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{

    /// <summary>
    /// Represents an <see cref="ITask"/> which specifies a number of <see cref="TreeSpecies"/> to plant in <see cref="Zone"/>(s) of a specific type.
    /// </summary>
    public class PlantTask : ITask
    {
        public TaskType Type { get; set; }
        public int Number;
        public List<TreeSpecies> TreeSpecies;
        public List<Zone> Zones;


        /// <summary>
        /// For Number 2, two species and one zone the result is "Planter 2 essences parmi des
        /// essences de type a, b parmi des zones de type z.", where a, b and z are the lower-cased
        /// descriptions. Each RemoveFromEnd call passes 2, the length of the ", " added after every
        /// item.
        /// </summary>
        public string GetStatement()
        {
            string statement = string.Format("Planter {0} essence", Number);
            if (Number > 1) statement += "s";
            statement += " parmi des essences de type ";
            foreach (TreeSpecies type in TreeSpecies)
            {
                statement += type.GetDescription().ToLower() + ", ";
            }
            statement = statement.RemoveFromEnd(2);
            statement += " parmi des zones de type ";
            foreach (Zone type in Zones)
            {
                statement += type.GetDescription().ToLower() + ", ";
            }
            statement = statement.RemoveFromEnd(2);
            statement += ".";
            return statement;
        }

        public Color GetColor(){
            // Same RGB as the Purple entry of Scenario.GetColor.
            return new Color(0.64f, 0.28f, 0.73f);
        }
    }

}
