/*
 * Keeps reusable branch objects for each tree species, with one queue per prefab in that species'
 * list, so a branch index selects both a prefab and its queue. Awake fills every queue with
 * _poolSize inactive copies. GetBranchFromPool maps a length to an index and hands out an active
 * object, creating one when the queue is empty; ReturnBranchToPool deactivates it and puts it
 * back. The BRG methods build the prefab lists from Resources and a matching mesh and material
 * list for TreeBrgManager, in the same index order.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using BrivaTec.MisaRia.Common.Data;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class TreeBranchFactory : SerializedMonoBehaviour
    {
        [SerializeField]
        private int _poolSize = 10;

        [SerializeField]
        private Dictionary<TreeSpecies, string> _treeBranchDirectoryDictionary;
        [SerializeField]
        private Dictionary<TreeSpecies, List<GameObject>> _treeBranchDictionary;

        private string dir = "arbres/";

        public Dictionary<TreeSpecies, List<GameObject>> TreeBranchDictionary => _treeBranchDictionary;

        /// <summary>
        /// For each species, a list parallel to its prefab list; entry i holds idle instances of
        /// prefab i.
        /// </summary>
        private Dictionary<TreeSpecies, List<Queue<GameObject>>> _pool;

        [SerializeField]
        private TreeBrgManager _treeBrgManager;

        private void Awake()
        {
            _pool = new Dictionary<TreeSpecies, List<Queue<GameObject>>>();

            foreach (KeyValuePair<TreeSpecies, List<GameObject>> pair in _treeBranchDictionary)
            {
                _pool.Add(pair.Key, new List<Queue<GameObject>>());

                foreach (GameObject prefab in pair.Value)
                {
                    _pool[pair.Key].Add(new Queue<GameObject>());
                    // Three prefabs with _poolSize 10 give 30 inactive branches for that species,
                    // all parented under this object.
                    for (int i = 0; i < _poolSize; i++)
                    {
                        GameObject branch = Instantiate(prefab);
                        branch.SetActive(false);
                        branch.transform.parent = transform;
                        _pool[pair.Key][_pool[pair.Key].Count - 1].Enqueue(branch);
                    }
                }
            }
        }

        public GameObject GetBranchFromPool(TreeSpecies treeSpecies, float length, out int index)
        {
            // The highest valid index, Count - 1, is passed along with the length.
            index = SilvaUtility.GetIndexFromLength(length, _treeBranchDictionary[treeSpecies].Count - 1);

            // An empty queue grows by one new instance, which is not parented under this factory
            // until it is returned.
            if (_pool[treeSpecies][index].Count == 0)
            {
                GameObject foliage = Instantiate(_treeBranchDictionary[treeSpecies][index].gameObject);
                _pool[treeSpecies][index].Enqueue(foliage);
            }

            GameObject branchGO = _pool[treeSpecies][index].Dequeue();
            branchGO.SetActive(true);
            return branchGO;
        }

        /// <summary>
        /// index must be the one GetBranchFromPool reported, or the object joins another prefab's
        /// queue.
        /// </summary>
        public void ReturnBranchToPool(TreeSpecies treeSpecies, int index, GameObject branch)
        {
            branch.SetActive(false);
            branch.transform.parent = transform;
            _pool[treeSpecies][index].Enqueue(branch);
        }

        #region BRG Methods

        private void FillDictionary()
        {
            foreach (TreeSpecies species in _treeBranchDirectoryDictionary.Keys)
            {
                _treeBranchDictionary.Add(species, new List<GameObject>());

                // Each asset name must contain "_1_" followed by an integer, which sets the list
                // order; int.Parse throws if that text is not a number.
                foreach (GameObject o in Resources.LoadAll<GameObject>(dir + _treeBranchDirectoryDictionary[species]).OrderBy(x => int.Parse(x.name.Substring(x.name.IndexOf("_1_") + 3))))
                {
                    _treeBranchDictionary[species].Add(o);
                }
            }
        }

        /// <summary>
        /// Adds one entry per prefab in the same order, so a branch index also selects its BRG mesh
        /// and materials; the material array is copied into a new list.
        /// </summary>
        private void FillBrg()
        {
            foreach (TreeSpecies species in _treeBranchDictionary.Keys)
            {
                _treeBrgManager.TreeBranchBrgs.Add(species, new List<UrpLitBRG>());

                foreach (GameObject branchPrefab in _treeBranchDictionary[species])
                {
                    UrpLitBRG brg = new();
                    brg.Mesh = branchPrefab.GetComponentInChildren<MeshFilter>().sharedMesh;
                    brg.Materials = new List<Material>(branchPrefab.GetComponentInChildren<Renderer>().sharedMaterials);
                    _treeBrgManager.TreeBranchBrgs[species].Add(brg);
                }
            }
        }

        #endregion BRG Methods
    }
}
