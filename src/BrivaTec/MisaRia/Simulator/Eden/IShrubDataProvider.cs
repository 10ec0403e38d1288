using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.Shrubs;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    /// <summary>
    /// Supplies the shrub data list when the forest is initialized.
    /// </summary>
    public interface IShrubDataProvider
    {
        /// <summary>
        /// Initialize all shrub data
        /// </summary>
        /// <returns>Return a list of shrub data</returns>
        public List<ShrubData> InitShrubData();
    }
}
