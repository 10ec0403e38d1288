/*
 * Copies shrub prefabs from a tree-branch factory dictionary into the entity pool's prefab
 * dictionary. Each factory key becomes a string species name and its branch objects become the
 * variation list, in order. Because PrefabDict returns the pool's own dictionary, the copy changes
 * the pool's configuration directly.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.ForestEntities
{
    public class RefactorHelper : MonoBehaviour
    {
        [SerializeField] private TreeBranchFactory _shrubFactory;
        [SerializeField] private ForestEntityPool _shrubEntityPool;
        [SerializeField] private ForestEntityBrg _shrubEntityBrg;

        public void CopyShrubs()
        {
            var shrubDict = _shrubFactory.TreeBranchDictionary;
            var globalShrubDict = _shrubEntityPool.PrefabDict;

            foreach (var entry in shrubDict)
            {
                var identifier = entry.Key.ToString();
                // Add throws if an identifier already exists, so running this twice, or over an
                // existing entry, fails at the first repeated key. Entries added after the pool's
                // Awake get no pre-built queues.
                globalShrubDict.Add(identifier, new List<GameObject>());

                foreach (var shrub in entry.Value)
                {
                    globalShrubDict[identifier].Add(shrub.gameObject);
                }
            }
        }
    }
}
