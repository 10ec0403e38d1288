using BrivaTec.MisaRia.Simulator.Trees;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestDeadTreeDataProvider : IDeadTreeDataProvider
    {
        private const int MAX_COUNT = 2500;
        private List<DeadTreeData> _deadTreeList = new List<DeadTreeData>(MAX_COUNT);
        private readonly Dictionary<IntPtr, DeadTreeData> _deadTreeDictionary = new Dictionary<IntPtr, DeadTreeData>();

        public List<DeadTreeData> InitDeadTreeData()
        {
            _deadTreeDictionary.Clear();
            _deadTreeList.Clear();
            IntPtr groundTrunkGroup = EdenParcelManager.GroundTrunkGroup();
            int num = EdenInterface.GroupSize(groundTrunkGroup);
            for (int i = 0; i < num; i++)
            {
                AddDeadTree(i);
            }

            UpdateExistingDeadTreeData();
            return _deadTreeList;
        }

        private void UpdateExistingDeadTreeData()
        {
            foreach (KeyValuePair<IntPtr, DeadTreeData> item in _deadTreeDictionary)
            {
                IntPtr key = item.Key;
                DeadTreeData value = item.Value;
                value.Length = EdenInterface.GroundTrunkLength(key);
                value.Age = EdenInterface.GroundTrunkAge(key);
                value.Id = EdenInterface.NodeId(key);
                value.Pointer = key;
                value.Position = new Vector3(EdenInterface.EntityPosCoord(key, 0u), EdenInterface.EntityPosCoord(key, 2u),
                    EdenInterface.EntityPosCoord(key, 1u));
                value.Diameter = EdenInterface.GroundTrunkDiameter(key);
                value.Azimuth = EdenInterface.GroundTrunkAzimuthalAngle(key);
                value.Zenith = EdenInterface.GroundTrunkZenithalAngle(key);
            }
        }

        private void AddDeadTree(int i)
        {
            DeadTreeData deadTreeData = new DeadTreeData();
            _deadTreeList.Add(deadTreeData);
            _deadTreeDictionary.Add(EdenInterface.GroupElement(EdenParcelManager.GroundTrunkGroup(), i), deadTreeData);
        }
    }
}
