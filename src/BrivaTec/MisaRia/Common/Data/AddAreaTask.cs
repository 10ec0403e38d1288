using BrivaTec.Framework.Core.ClassExtension;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{

    /// <summary>
    /// Represents an <see cref="ITask"/> which specifies a partition of a specific size to add.
    /// </summary>
    public class AddAreaTask : ITask
    {
        public TaskType Type { get; set; }
        public Vector2 Size;

        /// <summary>
        /// Size.x and Size.y are formatted with the current culture, so 2.5 may print as "2,5"
        /// under a French culture.
        /// </summary>
        public string GetStatement()
        {
            string statement = "Ajouter un cloisonnement de {0} x {1} m.";        
            return string.Format(statement, Size.x, Size.y);    
        }

        public Color GetColor(){
            return new Color(0.73f, 0.55f, 0.16f);
        }
    }

}
