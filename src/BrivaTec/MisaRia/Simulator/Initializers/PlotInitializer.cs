/*
 * Loads a plot scene from the current session. Awake verifies the session and starts LoadPlot,
 * which picks the plot files, connects the Eden connector, resolves the data providers, builds the
 * terrain and calls UpdateForest. UpdateForest loads tree data on a worker thread and hands the
 * result to InitTrees on the Unity thread. Dead trees, stumps, shrubs and sub-vegetation load
 * synchronously on the calling thread. The first successful tree update raises OnLoadCompleted
 * and, for online sessions, cleans the downloaded files.
 */
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Plots;
using BrivaTec.MisaRia.Simulator.Saves;
using BrivaTec.MisaRia.Simulator.Terrain;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace BrivaTec.MisaRia.Simulator.Initializers
{
    public class PlotInitializer : SerializedMonoBehaviour
    {
        [Header("Scene managers")]
        [SerializeField] private SilvaTerrain _silvaTerrain;
        [SerializeField] private TreeManager _treeManager;
        [SerializeField] private ForestEntityManager _deadTreeManager;
        [SerializeField] private ForestEntityManager _stumpManager;
        [SerializeField] private ForestEntityManager _shrubManager;
        [SerializeField] private ForestEntityManager _subVegetationManager;

        [field: Header("Events")]
        [field: SerializeField] public UnityEvent OnForestUpdate { get; set; }
        [field: SerializeField] public UnityEvent OnLoadCompleted { get; set; }
        [Header("Selective loading")]
        [SerializeField] bool _loadTrees = true;
        [SerializeField] bool _loadShrubs = true;
        [SerializeField] bool _loadSubVegetation = true;
        [SerializeField] bool _loadDeadTrees = true;
        [SerializeField] bool _loadStumps = true;

        [Header("UI")]
        [SerializeField] private InventoryMenu _inventoryMenu;

        //data providers
        private IEdenConnector _edenConnector;
        private ITerrainDataProvider _terrainDataProvider;
        private ITreeDataProvider _treeDataProvider;
        private IDeadTreeDataProvider _deadTreeDataProvider;
        private IStumpDataProvider _stumpDataProvider;
        private IShrubDataProvider _shrubDataProvider;
        private ISubVegetationDataProvider _subVegetationDataProvider;

        /// <summary>
        /// Cleared after the first successful tree update, so OnLoadCompleted fires once even if
        /// UpdateForest is called again.
        /// </summary>
        private bool _isFirstLoad = true;

        private void Awake()
        {
            Session.CurrentSession.Verify();
            _edenConnector = DependencyService.GetService<IEdenConnector>();
            // LoadPlot contains no await, so it runs to completion inside Awake.
            LoadPlot().Forget();
        }

        private async UniTaskVoid LoadPlot()
        {
            // When the save has no name and local files exist for the scenario's parcel, the save
            // is pointed at those local files before connecting.
            if (Session.CurrentSession.Save.Name == null && PlotManager.DoesLocalPlotFilesExist(Session.CurrentSession.Scenario.ParcelName))
            {
                Session.CurrentSession.Save.ParcelFilePath = PlotManager.GetLocalPlotFilePath(Session.CurrentSession.Scenario.ParcelName);
                Session.CurrentSession.Save.ParcelDataPath = PlotManager.GetLocalPlotDataPath(Session.CurrentSession.Scenario.ParcelName);
            }
            // The connection is made before any provider is resolved or queried.
            _edenConnector.Connect(Session.CurrentSession.Save.ParcelFilePath);

            _terrainDataProvider = DependencyService.GetService<ITerrainDataProvider>();
            _treeDataProvider = DependencyService.GetService<ITreeDataProvider>();
            _deadTreeDataProvider = DependencyService.GetService<IDeadTreeDataProvider>();
            _stumpDataProvider = DependencyService.GetService<IStumpDataProvider>();
            _shrubDataProvider = DependencyService.GetService<IShrubDataProvider>();
            _subVegetationDataProvider = DependencyService.GetService<ISubVegetationDataProvider>();

            // The terrain is built before any forest entity is loaded.
            _silvaTerrain.InitTerrain(_terrainDataProvider.GetTerrainData());

            UpdateForest();
        }

        /// <summary>
        /// This method is public and may be called again; on later calls InitTrees skips the
        /// first-load steps.
        /// </summary>
        public void UpdateForest()
        {
            if (_loadTrees)
                _ = System.Threading.Tasks.Task.Run(_treeDataProvider.InitTreeData).ContinueWith(InitTrees, UnityTaskHelper.UnityThread);

            if (_loadDeadTrees)
            {
                // The same list is handed to both the manager and the inventory menu.
                var deadTreeDatas = _deadTreeDataProvider.InitDeadTreeData();
                _deadTreeManager.UpdateData(deadTreeDatas);
                if (_inventoryMenu)
                {
                    _inventoryMenu.DeadTreeDatas = deadTreeDatas;
                }
            }

            if (_loadStumps)
                _stumpManager.UpdateData(_stumpDataProvider.InitStumpData());

            if (_loadShrubs)
                _shrubManager.UpdateData(_shrubDataProvider.InitShrubData());

            if (_loadSubVegetation)
                _subVegetationManager.UpdateData(_subVegetationDataProvider.InitSubVegetationData());
        }

        private void InitTrees(System.Threading.Tasks.Task<IList<TreeData>> task)
        {
            // On failure the method only logs, so neither OnForestUpdate nor OnLoadCompleted
            // fires.
            if (task.IsFaulted)
            {
                Debug.LogError($"Silva tree data provider error : {task.Exception}");
                return;
            }

            try
            {
                // Result is read inside try, so a cancelled task's exception is caught and logged
                // below.
                var trees = task.Result;
                if (_inventoryMenu)
                {
                    _inventoryMenu.TreeDatas = trees;
                }
                _treeManager.UpdateTrees(trees);
                OnForestUpdate?.Invoke();

                if (!_isFirstLoad)
                    return;

                OnLoadCompleted.Invoke();
                _isFirstLoad = false;

                // Cleanup runs only when the session is connected and neither the scenario nor the
                // save is local. An empty online parcel folder path means the save files are
                // cleaned; otherwise the plot files are.
                if (Session.CurrentSession.IsConnected() && !Session.CurrentSession.Scenario.IsLocal && !Session.CurrentSession.Save.IsLocal)
                {
                    if (Session.CurrentSession.Save.OnlineParcelFolderPath.IsNullOrEmpty())
                        SaveManager.CleanSaveFiles(Session.CurrentSession.Save);
                    else
                        PlotManager.CleanPlotFiles(Session.CurrentSession.Save);
                }
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, not the exception message.
                Debug.LogError("Tree manager init error \n: " + e.StackTrace);
            }
        }
    }
}
