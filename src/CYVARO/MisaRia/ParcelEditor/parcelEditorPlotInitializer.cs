/*
 * Builds and drives the parcel scene. LoadPlot connects the Eden connector to a plot path,
 * resolves the terrain and entity data providers from DependencyService, initializes the terrain
 * and calls UpdateForest. InitTrees takes a finished task of tree data and hands the list to the
 * inventory menu and the tree manager, then raises the forest events. The lookup and highlight
 * methods map each entity's world X/Z position to a (u, v) cell with
 * EdenParcelManager.PositionLocation. They then compare that cell with a target cell, read the
 * Eden mark at that cell, or read the selection map value there, and drive the renderer managers
 * with the result. Awake must run before LoadPlot, because LoadPlot uses the connector that Awake
 * resolves.
 */
namespace CYVARO.MisaRia.ParcelEditor
{
    using BrivaTec.Framework.Core;
    using BrivaTec.MisaRia.Simulator.Eden;
    using BrivaTec.MisaRia.Simulator.ForestEntities;
    using BrivaTec.MisaRia.Simulator.Shrubs;
    using BrivaTec.MisaRia.Simulator.SubVegetation;
    using BrivaTec.MisaRia.Simulator.Terrain;
    using BrivaTec.MisaRia.Simulator.Trees;
    using BrivaTec.MisaRia.Simulator.UI;
    using Sirenix.OdinInspector;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    /// Manage the terrain generation and update
    /// </summary>
    public partial class parcelEditorPlotInitializer : SerializedMonoBehaviour
    {
        /// <summary>
        /// For debug only
        /// Selective loading of forest entities
        /// </summary>
        [Header("Selective loading")]

        [SerializeField]
        private bool _loadTrees = true;

        /// <summary>
        /// Debug toggle for shrubs. Like the other load flags, it defaults to true.
        /// </summary>
        [SerializeField]
        private bool _loadShrubs = true;

        [SerializeField]
        private bool _loadSubVegetation = true;

        [SerializeField]
        private bool _loadDeadTrees = true;

        [SerializeField]
        private bool _loadStumps = true;


        /// <summary>
        /// Scene managers
        /// </summary>
        [Header("Scene managers")]

        [SerializeField]
        private SilvaTerrain _silvaTerrain;

        /// <summary>
        /// Owns TreeDatas, the list that getTree and every tree highlight pass walk.
        /// </summary>
        [SerializeField]
        private TreeManager _treeManager;

        [SerializeField]
        private ForestEntityManager _deadTreeManager;

        [SerializeField]
        private ForestEntityManager _stumpManager;

        [SerializeField]
        private ForestEntityManager _shrubManager;

        [SerializeField]
        private ForestEntityManager _subVegetationManager;



        /// <summary>
        /// Renderer managers
        /// </summary>
        [Header("Renderer managers")]

        [SerializeField]
        private TreeBrgManager _treeBrgManager;

        /// <summary>
        /// Shrub renderer. The shrub hightLight overloads and the marked and selected passes call
        /// Highlight and DeHighlight on it.
        /// </summary>
        [SerializeField]
        private ForestEntityBrg _shrubBrgManager;

        [SerializeField]
        private ForestEntityBrg _deadTreeBrgManager;

        [SerializeField]
        private ForestEntityBrg _stumpBrgManager;

        [SerializeField]
        private ForestEntityBrg _subVegeBrgManager;


        /// <summary>
        /// UI elements
        /// </summary>
        [Header("UI")]

        [SerializeField]
        private InventoryMenu _inventoryMenu;

        /// <summary>
        /// Events
        /// </summary>
        [field: Header("Events")]

        [field: SerializeField]
        public UnityEvent OnForestUpdate { get; set; }

        /// <summary>
        /// Raised only by InitTrees, on the first tree update that does not throw, and guarded by
        /// _isFirstLoad.
        /// </summary>
        [field: SerializeField]
        public UnityEvent OnLoadCompleted { get; set; }


        /// <summary>
        /// Resolved once in Awake and used by every LoadPlot call.
        /// </summary>
        private IEdenConnector _edenConnector;
        /// <summary>
        /// These providers stay null until LoadPlot resolves them, which happens only after
        /// Connect.
        /// </summary>
        private ITerrainDataProvider _terrainDataProvider;
        private ITreeDataProvider _treeDataProvider;
        private IDeadTreeDataProvider _deadTreeDataProvider;
        private IStumpDataProvider _stumpDataProvider;
        private IShrubDataProvider _shrubDataProvider;
        private ISubVegetationDataProvider _subVegetationDataProvider;

        /// <summary>
        /// Store list of scene elements to find data from position
        /// </summary>
        private List<ShrubData> _shrubs;
        /// <summary>
        /// Like _shrubs, these lists back the selection highlighting. Each pass skips a list that
        /// is null.
        /// </summary>
        private List<DeadTreeData> _deadTrees;
        private List<StumpData> _stumps;
        private List<SubVegetationData> _subVeges;



        /// <summary>
        /// Is first load, if so invoke Loadcompleted
        /// </summary>
        private bool _isFirstLoad = true;

        /// <summary>
        /// Get all dependencies
        /// </summary>
        private void Awake()
        {
            _edenConnector = DependencyService.GetService<IEdenConnector>();
        }

        /// <summary>
        /// Connect to eden and draw the terrain
        /// </summary>
        /// <param name="plotPath"></param>
        public void LoadPlot(string plotPath)
        {

            // Connects to the given plot before any provider is fetched or read.
            _edenConnector.Connect(plotPath);

            
            // The providers are resolved again on every LoadPlot call, so each load replaces the
            // references from the previous one.
            _terrainDataProvider = DependencyService.GetService<ITerrainDataProvider>();
            _treeDataProvider = DependencyService.GetService<ITreeDataProvider>();
            _deadTreeDataProvider = DependencyService.GetService<IDeadTreeDataProvider>();
            _stumpDataProvider = DependencyService.GetService<IStumpDataProvider>();
            _shrubDataProvider = DependencyService.GetService<IShrubDataProvider>();
            _subVegetationDataProvider = DependencyService.GetService<ISubVegetationDataProvider>();

            // The terrain is built from the provider's data before UpdateForest runs.
            _silvaTerrain.InitTerrain(_terrainDataProvider.GetTerrainData());

            UpdateForest();
        }

        /// <summary>
        /// Tree initialization
        /// </summary>
        /// <param name="task"></param>
        private void InitTrees(Task<IList<TreeData>> task)
        {
            // On a faulted task, the aggregated exception is logged and nothing else is touched:
            // no manager update and no event.
            if (task.IsFaulted)
            {
                Debug.LogError($"Silva tree data provider error : {task.Exception}");
                return;
            }
            try
            {
                // If the task was canceled, reading Result throws an AggregateException, which the
                // catch below logs.
                IList<TreeData> trees = task.Result;
                // The inventory menu is optional. The Unity bool check skips it when it is
                // unassigned or destroyed.
                if (_inventoryMenu)
                {
                    _inventoryMenu.TreeDatas = trees;
                }
                // Order of steps: the inventory menu gets the list, then the tree manager, then
                // OnForestUpdate fires, then the first-load event.
                _treeManager.UpdateTrees(trees);
                OnForestUpdate?.Invoke();

                if (_isFirstLoad)
                {
                    OnLoadCompleted.Invoke();
                    _isFirstLoad = false;
                }
            }
            
            catch (Exception e)
            {
                // Only the stack trace is logged, not the exception message.
                Debug.LogError("Tree manager init error \n: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Get a tree thanks to its position
        /// </summary>
        /// <param name="targetu"></param>
        /// <param name="targetv"></param>
        /// <returns></returns>
        public TreeData getTree(uint targetu, uint targetv)
        {
            // Returns null when the tree manager holds no data.
            if (this._treeManager.TreeDatas != null)
            {
                // The count is read once into i, and the scan is linear. Example: with three trees
                // whose second maps to cell (4,7), getTree(4,7) returns it after two
                // PositionLocation calls. When two trees map to the same cell, the earlier one in
                // the list wins.
                for (int i = this._treeManager.TreeDatas.Count, j = 0; j < i; j++)
                {
                    //get local position from world position
                    float posX = this._treeManager.TreeDatas[j].Position.x;
                    float posZ = this._treeManager.TreeDatas[j].Position.z;
                    // Only X and Z feed the cell conversion; height is ignored.
                    EdenParcelManager.PositionLocation(posX, posZ, out uint u, out uint v);
                    if (u == targetu && v == targetv)
                    {
                        return this._treeManager.TreeDatas[j];
                    }
                }
            }
            // Reached when no tree maps to the target cell.
            return null;
        }

        /// <summary>
        /// Get specific shrub
        /// </summary>
        /// <param name="targetu"></param>
        /// <param name="targetv"></param>
        /// <returns></returns>
        public ShrubData getShrub(uint targetu, uint targetv)
        {
            // Same cell search as getTree, run over _shrubs. It returns null when the list is null
            // or nothing matches.
            if (this._shrubs != null)
            {
                for (int i = this._shrubs.Count, j = 0; j < i; j++)
                {
                    //get local position from world position
                    float posX = this._shrubs[j].Position.x;
                    float posZ = this._shrubs[j].Position.z;
                    EdenParcelManager.PositionLocation(posX, posZ, out uint u, out uint v);
                    if (u == targetu && v == targetv)
                    {
                        return this._shrubs[j];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// For a specific tree it hight light it or not
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="hl">is hight light</param>
        public void hightLight(TreeData tree, bool hl)
        {
            // Toggles the tree's selection state in the renderer, which is separate from the
            // colour highlight set by the overload below.
            this._treeBrgManager.SetSelectValue(tree, hl);
        }

        /// <summary>
        /// For a specific tree it hight light it with a color
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="color">hight light color</param>
        public void hightLight(TreeData tree, Color color)
        {
            this._treeBrgManager.Highlight(tree, color);
        }

        /// <summary>
        /// For a specific shrub it hight light it or not
        /// </summary>
        /// <param name="shrub"></param>
        /// <param name="hl">is hight light</param>
        public void hightLight(ShrubData shrub, bool hl)
        {
            // Passing false does not remove the highlight: it paints the shrub black through
            // Highlight.
            this._shrubBrgManager.Highlight(shrub, (hl==true) ? Color.white : Color.black);
        }

        /// <summary>
        /// Colour overload for shrubs, passed straight to the shrub renderer.
        /// </summary>
        public void hightLight(ShrubData shrub, Color color)
        {
            this._shrubBrgManager.Highlight(shrub, color);
        }

        /// <summary>
        /// Hight light all element who hass a marker value not 0.
        /// </summary>
        public void hightLightMarkedTreesAndShrubs()
        {
            //Trees
            if (_treeManager.TreeDatas != null)
            {
                // For each tree, the Eden handle is looked up by cell. A zero handle means Eden
                // has no tree there, so that tree is neither highlighted nor cleared and keeps its
                // previous state.
                for (int i = _treeManager.TreeDatas.Count, j = 0; j < i; j++)
                {
                    float posX = this._treeManager.TreeDatas[j].Position.x;
                    float posZ = this._treeManager.TreeDatas[j].Position.z;
                    EdenParcelManager.PositionLocation(posX, posZ, out uint u, out uint v);
                    IntPtr tree = EdenEntityTools.getEdenTree(u, v);
                    if (tree != IntPtr.Zero)
                    {
                        // Any mark other than MarkTypeNone is coloured through
                        // parcelEditorManager.getColorMark.
                        int mark = EdenInterface.EntityMark(tree);
                        if (mark != EdenInterface.MarkTypeNone())
                        {
                            Color col = parcelEditorManager.getColorMark(mark);
                            this._treeBrgManager.Highlight(_treeManager.TreeDatas[j], col);
                        }
                        else
                        {
                            // The tree renderer's DeHighlight takes a second argument, passed as
                            // false here. The shrub renderer's DeHighlight takes only the entity.
                            this._treeBrgManager.DeHighlight(_treeManager.TreeDatas[j], false);
                        }
                    }
                }
            }
            //Shrubs
            if (_shrubs != null)
            {
                // Same mark pass for shrubs, using the Eden shrub handle at each cell.
                for (int i = _shrubs.Count, j = 0; j < i; j++)
                {
                    float posX = this._shrubs[j].Position.x;
                    float posZ = this._shrubs[j].Position.z;
                    EdenParcelManager.PositionLocation(posX, posZ, out uint u, out uint v);
                    IntPtr shrub = EdenEntityTools.getEdenShrub(u, v);
                    if (shrub != IntPtr.Zero)
                    {
                        int mark = EdenInterface.EntityMark(shrub);
                        if (mark != EdenInterface.MarkTypeNone())
                        {
                            Color col = parcelEditorManager.getColorMark(mark);
                            this._shrubBrgManager.Highlight(_shrubs[j], col);
                        }
                        else
                        {
                            this._shrubBrgManager.DeHighlight(_shrubs[j]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hight light what we want of selected elements
        /// </summary>
        public void hightLightSelected(uint selectionId, bool hlTree, bool hlShrub, bool hlTrunk, bool hlStump, bool hlSubVege)
        {
            //Trees
            if (_treeManager.TreeDatas != null)
            {
                // Each entity is selected only when the selection map value at its cell equals
                // selectionId and the flag for its kind is set. Example: with selectionId 3 and a
                // tree whose cell reads 3, hlTree true selects it and hlTree false clears it.
                // Clearing a flag therefore clears every entity of that kind.
                for (int i = _treeManager.TreeDatas.Count, j = 0; j < i; j++)
                {
                    float posX = this._treeManager.TreeDatas[j].Position.x;
                    float posZ = this._treeManager.TreeDatas[j].Position.z;

                    EdenParcelManager.PositionLocation(posX, posZ, out uint u, out uint v);
                    // The selection map is fetched and peeked once per entity.
                    uint readId = EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), u, v);
                    // Trees use the selection state rather than a colour. Because both operands of
                    // & are bools, both are evaluated and the result equals that of &&.
                    this._treeBrgManager.SetSelectValue(_treeManager.TreeDatas[j], (readId == selectionId & hlTree));
                }
            }
            //Shrubs
            if (_shrubs != null)
            {
                for (int i = _shrubs.Count, j = 0; j < i; j++)
                {
                    float posX = this._shrubs[j].Position.x;
                    float posZ = this._shrubs[j].Position.z;
                    EdenParcelManager.PositionLocation(posX, posZ, out uint u, out uint v);
                    uint readId = EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), u, v);
                    if (readId == selectionId & hlShrub)
                    {
                        // Shrubs, dead trees, stumps and sub-vegetation are all highlighted in
                        // white when matched and de-highlighted otherwise.
                        this._shrubBrgManager.Highlight(_shrubs[j], Color.white);
                    }
                    else
                    {
                        this._shrubBrgManager.DeHighlight(_shrubs[j]);
                    }
                }
            }
            //DeadTree
            if (_deadTrees != null)
            {
                // The hlTrunk flag governs dead trees.
                for (int i = _deadTrees.Count, j = 0; j < i; j++)
                {
                    float posX = this._deadTrees[j].Position.x;
                    float posZ = this._deadTrees[j].Position.z;
                    EdenParcelManager.PositionLocation(posX, posZ, out uint u, out uint v);
                    uint readId = EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), u, v);
                    if (readId == selectionId & hlTrunk)
                    {
                        this._deadTreeBrgManager.Highlight(_deadTrees[j], Color.white);
                    }
                    else
                    {
                        this._deadTreeBrgManager.DeHighlight(_deadTrees[j]);
                    }
                }
            }
            //Stumps
            if (_stumps != null)
            {
                for (int i = _stumps.Count, j = 0; j < i; j++)
                {
                    float posX = this._stumps[j].Position.x;
                    float posZ = this._stumps[j].Position.z;
                    EdenParcelManager.PositionLocation(posX, posZ, out uint u, out uint v);
                    uint readId = EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), u, v);
                    if (readId == selectionId & hlStump)
                    {
                        this._stumpBrgManager.Highlight(_stumps[j], Color.white);
                    }
                    else
                    {
                        this._stumpBrgManager.DeHighlight(_stumps[j]);
                    }
                }
            }
            //SubVege
            if (_subVeges != null)
            {
                // Sub-vegetation follows the same cell and selection test, governed by hlSubVege.
                for (int i = _subVeges.Count, j = 0; j < i; j++)
                {
                    float posX = this._subVeges[j].Position.x;
                    float posZ = this._subVeges[j].Position.z;
                    EdenParcelManager.PositionLocation(posX, posZ, out uint u, out uint v);
                    uint readId = EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), u, v);
                    if (readId == selectionId & hlSubVege)
                    {
                        this._subVegeBrgManager.Highlight(_subVeges[j], Color.white);
                    }
                    else
                    {
                        this._subVegeBrgManager.DeHighlight(_subVeges[j]);
                    }
                }
            }
        }
    }
}
