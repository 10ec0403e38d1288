namespace BrivaTec.MisaRia.Simulator.Eden
{
    /// <summary>
    /// Interface to access the Eden API
    /// </summary>
    public interface IEdenConnector
    {
        /// <summary>
        /// Init and create the whole connection with the Eden API
        /// </summary>
        /// <param name="path">Path to the Forêt files</param>
        void Connect(string path);
    }
}
