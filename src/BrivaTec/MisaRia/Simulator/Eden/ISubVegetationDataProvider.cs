using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.SubVegetation;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    /// <summary>
    /// Interface for providing subvegetation data
    /// </summary>
    public interface ISubVegetationDataProvider
    {
        /// <summary>
        /// Matrix containing directly indexed objects
        /// </summary>
        public uint[,] SubVegetationMap { get; set; }

        /// <summary>
        /// Initialize all subvegetation data
        /// </summary>
        /// <returns>Return a list of subvegetation data</returns>
        public List<SubVegetationData> InitSubVegetationData();

        /// <summary>
        /// Update subvegetation datas
        /// </summary>
        void UpdateSubVegetationData();
    }
}
