namespace BrivaTec.MisaRia.Simulator.Trees
{
    /// <summary>
    /// A lateral branch of a tree, as Eden gives it.
    /// </summary>
    public class Branch
    {
        public int Id { get; set; }

        public float Height { get; set; }

        public float Length { get; set; }

        /// <summary>
        /// Azimuthal and Zenital are angles in degrees; Tree negates both when it rotates the
        /// branch onto the trunk.
        /// </summary>
        public float Azimuthal { get; set; }

        public float Zenital { get; set; }

        public bool IsDead { get; set; }

        public bool InFork { get; set; }
    }
}
