namespace CYVARO.MisaRia.ParcelEditor
{
    using BrivaTec.Framework.Core;
    using System.Threading.Tasks;

    /// <summary>
    /// Forest loading of the terrain manager
    /// </summary>
    public partial class parcelEditorPlotInitializer
    {
        /// <summary>
        /// Load every forest entity of the parcel in the scene
        /// </summary>
        public void UpdateForest()
        {
            // The inspector flags go in by position, so trunk reads _loadDeadTrees. Reordering the
            // fields here would reload the wrong kinds.
            partialUpdateForest(_loadTrees, _loadDeadTrees, _loadStumps, _loadShrubs, _loadSubVegetation);
        }

        /// <summary>
        /// Reload only the asked kinds of forest entities
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="trunk">ground trunks</param>
        /// <param name="stump"></param>
        /// <param name="shrub"></param>
        /// <param name="subVeg"></param>
        public void partialUpdateForest(bool tree, bool trunk, bool stump, bool shrub, bool subVeg)
        {
            if (tree)
            {
                // Tree data is read on a worker task, and InitTrees runs as a continuation on the
                // UnityTaskHelper.UnityThread scheduler. The task is not awaited, so the
                // synchronous kinds below usually finish before the trees.
                _ = Task.Run(_treeDataProvider.InitTreeData).ContinueWith(InitTrees, UnityTaskHelper.UnityThread);
            }

            if (trunk)
            {
                // The other kinds load synchronously on the calling thread. The manager and the
                // inventory menu get the same list instance.
                _deadTrees = _deadTreeDataProvider.InitDeadTreeData();
                _deadTreeManager.UpdateData(_deadTrees);
                // A Unity object test, false when the menu is unassigned or destroyed.
                if (_inventoryMenu)
                {
                    _inventoryMenu.DeadTreeDatas = _deadTrees;
                }
            }

            if (stump)
            {
                _stumps = _stumpDataProvider.InitStumpData();
                _stumpManager.UpdateData(_stumps);
            }

            if (shrub)
            {
                _shrubs = _shrubDataProvider.InitShrubData();
                _shrubManager.UpdateData(_shrubs);
            }

            if (subVeg)
            {
                _subVeges = _subVegetationDataProvider.InitSubVegetationData();
                _subVegetationManager.UpdateData(_subVeges);
            }
        }
    }
}
