using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.Trees;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    /// <summary>
    /// Supplies the dead tree data list when the forest is initialized.
    /// </summary>
    public interface IDeadTreeDataProvider
    {
        /// <summary>
        /// Initialize all dead tree data
        /// </summary>
        /// <returns>Return a list of dead tree data</returns>
        List<DeadTreeData> InitDeadTreeData();
    }
}
