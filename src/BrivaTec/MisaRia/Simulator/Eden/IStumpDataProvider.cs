using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.Trees;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    /// <summary>
    /// Supplies the stump data list when the forest is initialized.
    /// </summary>
    public interface IStumpDataProvider
    {
        /// <summary>
        /// Initialize all stump data
        /// </summary>
        /// <returns>Return a list of stump data</returns>
        List<StumpData> InitStumpData();
    }
}
