/*
 * Replaces the whole set of scene trees from a list of TreeData. Every current tree first returns
 * its flaws and branches, then itself, to the pools, and one tree is built and filled per record.
 * Each new tree gets a click handler that passes it to InteractionManager. With _useBRG the
 * finished list goes to TreeBrgManager, and the tree renderers are switched off unless
 * _drawWithBothSystems keeps both.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using BrivaTec.Framework.Interaction;
using BrivaTec.MisaRia.Simulator.Interactions;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class TreeManager : SerializedMonoBehaviour
    {
        /// <summary>
        /// Used here only as the starting capacity of TreeList.
        /// </summary>
        public const int MAX_TREE_COUNT = 2500;

        public List<TreeData> TreeDatas { get; set; }
        public List<Tree> TreeList { get; private set; } = new(MAX_TREE_COUNT);

        /// <summary>
        /// Maps TreeData.Id to its tree; rebuilt on each UpdateTrees.
        /// </summary>
        private readonly Dictionary<int, Tree> _treeDictionary = new();

        [SerializeField]
        private TreeFactory _treeFactory;

        [SerializeField]
        private bool _useBRG;

        [SerializeField]
        private TreeBrgManager _treeBrgManager;

        [Tooltip("Used to verify the BRG transforms are correctly set up.")]
        [SerializeField]
        private bool _drawWithBothSystems;

        private InteractionManager _interactionManager;

        private void Start()
        {
            _interactionManager = InteractionManager.Instance;
        }

        public void UpdateTrees(IList<TreeData> treeDatas)
        {
            // remove existing trees
            foreach (Tree tree in TreeList)
            {
                // Elements go back before the tree, while TreeData is still set, because both
                // calls read its Species.
                tree.ReturnElementsToPool();
                _treeFactory.ReturnTreeToPool(tree);
            }

            TreeList.Clear();
            _treeDictionary.Clear();

            // add new trees
            foreach (TreeData d in treeDatas)
            {
                AddTree(d);
            }

            if (_useBRG)
            {
                // Runs once the list is complete, so TreeBrgManager receives every new tree.
                _treeBrgManager.Init(TreeList);
            }

            // treeDatas must actually be a List<TreeData>, or the cast throws
            // InvalidCastException; TreeDatas then refers to that same list.
            TreeDatas = (List<TreeData>) treeDatas;
        }

        private void AddTree(TreeData treeData)
        {
            Tree t = _treeFactory.BuildTree(treeData.Species);
            t.TreeData = treeData;
            t.ApplyData();

            RaycastInteractiveItem item = t.gameObject.GetComponent<RaycastInteractiveItem>();
            // A pooled tree keeps the listener from its earlier use, so it is cleared before one
            // for this tree is added.
            item.OnClickEnd.RemoveAllListeners();
            item.OnClickEnd.AddListener(o => _interactionManager.Interact(t));

            // Ids must be unique, since Dictionary.Add throws on a duplicate.
            _treeDictionary.Add(treeData.Id, t);
            TreeList.Add(t);

            if (_useBRG && !_drawWithBothSystems)
            {
                t.DeactivateAllRenderers();
            }
        }

        /// <summary>
        /// Builds count trees that share one treeData. Position gets a new random value within ±100
        /// on x and z before each ApplyData. Each transform keeps its own position, while the
        /// shared record holds only the last one. These trees get no click handler and no
        /// dictionary entry.
        /// </summary>
        private void AddTree(TreeData treeData, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Tree tree = _treeFactory.BuildTree(treeData.Species);
                treeData.Position = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)) * 100;

                tree.TreeData = treeData;
                tree.ApplyData();
                TreeList.Add(tree);
                if (_useBRG && !_drawWithBothSystems)
                {
                    tree.DeactivateAllRenderers();
                }
            }
        }
    }
}
