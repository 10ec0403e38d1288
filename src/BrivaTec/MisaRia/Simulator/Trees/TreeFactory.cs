/*
 * Pools Tree instances per species: BuildTree reuses an inactive tree or instantiates the species
 * prefab, and ReturnTreeToPool deactivates the tree and queues it again.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using BrivaTec.MisaRia.Common.Data;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class TreeFactory : SerializedMonoBehaviour
    {
        private readonly Dictionary<TreeSpecies, Queue<Tree>> _pool = new();

        [SerializeField]
        private Dictionary<TreeSpecies, Tree> _treePrefabDict;

        [SerializeField]
        private TreeFlawFactory _treeFlawFactory;

        [SerializeField]
        private TreeBranchFactory _treeBranchFactory;

        /// <summary>
        /// Queues exist for every enum value only after Start, so calling BuildTree earlier throws
        /// KeyNotFoundException.
        /// </summary>
        private void Start()
        {
            foreach (object speciesObject in System.Enum.GetValues(typeof(TreeSpecies)))
            {
                _pool.Add((TreeSpecies) speciesObject, new Queue<Tree>());
            }
        }

        /// <summary>
        /// Build the tree from pool if exist an inactive instance, else instanciate one.
        /// </summary>
        public Tree BuildTree(TreeSpecies species)
        {
            if (_pool[species].Count == 0)
            {
                // Factories are set only when a tree is created, and pooled trees keep them. The
                // new tree is queued and dequeued right away, so both cases share one path.
                Tree tree = Instantiate(_treePrefabDict[species]);
                tree.FlawFactory = _treeFlawFactory;
                tree.BranchFactory = _treeBranchFactory;
                tree.transform.parent = transform;
                _pool[species].Enqueue(tree);
            }

            Tree t = _pool[species].Dequeue();
            t.gameObject.SetActive(true);
            return t;
        }

        /// <summary>
        /// Return a tree instance to the object pooling.
        /// </summary>
        public void ReturnTreeToPool(Tree tree)
        {
            tree.gameObject.SetActive(false);
            tree.transform.parent = transform;
            // The queue is chosen from TreeData.Species, so the tree's data must still be set and
            // match the species it was built for.
            _pool[tree.TreeData.Species].Enqueue(tree);
        }
    }
}
