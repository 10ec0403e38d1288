using BrivaTec.Framework.Core.ClassExtension;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{

    /// <summary>
    /// Represents an <see cref="ITask"/> which specifies a number of <see cref="Tree"/>(s) to mark for a specific purpose (cut or future) in <see cref="Zone"/>(s) of a specific type. 
    /// </summary>
    public class MarkTask : ITask
    {
        public TaskType Type { get; set; }
        public MarkType MarkType;
        public List<Zone> Zones;
        public MarkValidation MarkValidation;

        /// <summary>
        /// Number of trees.
        /// </summary>
        public int Stems;

        /// <summary>
        /// Basal area of marked trees, in m².
        /// </summary>
        public float BasalArea;

        /// <summary>
        /// Total wood volume of trees.
        /// </summary>
        public float TotalVolume;

        /// <summary>
        /// Average diameter of marked trees.
        /// </summary>
        public float AverageDiameter;

        public string GetStatement()
        {
            string statement = "Marquer ";
            // Any MarkType other than Cut or Future adds no purpose text.
            switch (MarkType)
            {
                case MarkType.Cut:
                    statement += "pour coupe ";
                    break;
                case MarkType.Future:
                    statement += "pour futur ";
                    break;
            }
            // Only the target that matches MarkValidation is printed; the other three values are
            // ignored. A value outside the four cases leaves no target in the sentence.
            switch (MarkValidation)
            {
                case MarkValidation.Stems:
                    statement += string.Format("{0} arbre", Stems);
                    // Plural only above 1, so 0 and 1 trees stay singular.
                    if (Stems > 1)
                        statement += "s";
                    break;
                case MarkValidation.BasalArea:
                    // Float values use the current culture's decimal separator.
                    statement += string.Format("des arbres pour une surface terrière de {0} m²", BasalArea);
                    break;
                case MarkValidation.TotalVolume:
                    statement += string.Format("des arbres pour un volume total de {0} m³", TotalVolume);
                    break;
                case MarkValidation.AverageDiameter:
                    statement += string.Format("des arbres pour un diamètre moyen de {0} m", AverageDiameter);
                    break;
            }
            statement += " parmi des zones de type ";
            foreach (Zone type in Zones)
            {
                statement += type.GetDescription().ToLower() + ", ";
            }
            // The 2 matches the ", " appended after each zone; Zones must not be null.
            statement = statement.RemoveFromEnd(2);
            statement += ".";
            return statement;
        }

        public Color GetColor()
        {
            return new Color(0.73f, 0.27f, 0.15f);
        }
    }

}
