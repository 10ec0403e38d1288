using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{

    /// <summary>
    /// Represents an <see cref="ITask"/> which specifies a <see cref="Resource"/> which has to be opened.
    /// </summary>
    public class OpenResourceTask : ITask
    {
        public TaskType Type { get; set; }
        public int ResourceId;
        public string ResourceName;

        public string GetStatement()
        {
            // "{}" is a marker for Replace, not a string.Format slot; a null ResourceName simply
            // removes it.
            string statement = "Ouvrir la ressource pédagogique nommée ''{}''.";        
            return statement.Replace("{}", ResourceName);   
        }

        public Color GetColor(){
            return new Color(0.22f, 0.56f, 0.73f);
        }
    }

}
