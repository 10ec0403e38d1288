using System;
using System.Collections.Generic;
using BrivaTec.Framework.Core.ClassExtension;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{

    /// <summary>
    /// Represents an <see cref="ITask"/> which specifies a number of <see cref="Equipment"/> of a specific <see cref="EquipmentType"/> to add in <see cref="Zone"/>(s) of a specific type.
    /// </summary>
    public class AddEquipmentTask : ITask
    {
        public TaskType Type { get; set; }
        public EquipmentType EquipmentType;
        public int Number;
        public Vector2 Size;
        public List<Zone> Zones;


        public string GetStatement()
        {
            string statement = string.Format("Ajouter {0} équipement", Number);
            // Only counts above 1 get the plural "s", so 0 and 1 stay singular.
            if(Number > 1) statement += "s";
            statement += " de type " + EquipmentType.GetDescription() + " ";
            // Only wood deposits state a size; Size is ignored for every other equipment type.
            if(EquipmentType == EquipmentType.WoodDeposit)
                statement += string.Format("de {0} x {1} m, ", Size.x, Size.y);
            statement += "parmi des zones de type ";
            // Zones must not be null, or the loop throws.
            foreach(Zone type in Zones){
                statement += type.GetDescription().ToLower() + ", ";
            }
            // The 2 matches the ", " appended after each zone above.
            statement = statement.RemoveFromEnd(2);
            statement += ".";        
            return statement;    
        }

        public Color GetColor(){
            return new Color(0.73f, 0.73f, 0.18f);
        }
    }

}
