using System.Collections.Generic;
using System.Threading.Tasks;
using BrivaTec.MisaRia.Simulator.Trees;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    /// <summary>
    /// Interface to get tree data from a data source (Eden API, other API)
    /// </summary>
    public interface ITreeDataProvider
    {
        /// <summary>
        /// Return a list of all tree data
        /// </summary>
        /// <returns>Return a list of TreeData</returns>
        Task<IList<TreeData>> InitTreeData();
    }
}
