using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{

    /// <summary>
    /// Represents a reference point placed in the environment.
    /// </summary>
    public class Beacon
    {
        /// <summary>
        /// None of these fields are checked here, so any may be null or zero when read.
        /// </summary>
        public string ID;
        public string Title;
        public string Description;
        public PositionType PositionType;
        public Vector2 Coordinates;
        public string Tree;
        public int ResourceId;
        public string ResourceName;
    }

}
