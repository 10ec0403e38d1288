/*
 * Builds the list of ground-lying dead trunks from Eden's ground trunk group, with one
 * DeadTreeData per group element, filled from the native entity. AddDeadTree puts each object both
 * in the returned list and in a dictionary keyed by the native pointer. UpdateExistingDeadTreeData
 * then fills every entry through that dictionary.
 */
using BrivaTec.MisaRia.Simulator.Trees;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestDeadTreeDataProvider : IDeadTreeDataProvider
    {
        /// <summary>
        /// This is only the list's starting capacity. More elements simply make the list grow.
        /// </summary>
        private const int MAX_COUNT = 2500;
        private List<DeadTreeData> _deadTreeList = new List<DeadTreeData>(MAX_COUNT);
        private readonly Dictionary<IntPtr, DeadTreeData> _deadTreeDictionary = new Dictionary<IntPtr, DeadTreeData>();

        /// <summary>
        /// Clears and refills the same list instance on every call, so a list returned earlier
        /// changes along with it. A pointer that appears twice makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public List<DeadTreeData> InitDeadTreeData()
        {
            _deadTreeDictionary.Clear();
            _deadTreeList.Clear();
            IntPtr groundTrunkGroup = EdenParcelManager.GroundTrunkGroup();
            int deadTreeCount = EdenInterface.GroupSize(groundTrunkGroup);
            for (int i = 0; i < deadTreeCount; i++)
            {
                AddDeadTree(i);
            }

            UpdateExistingDeadTreeData();
            return _deadTreeList;
        }

        private void UpdateExistingDeadTreeData()
        {
            foreach (KeyValuePair<IntPtr, DeadTreeData> pair in _deadTreeDictionary)
            {
                IntPtr key = pair.Key;
                DeadTreeData data = pair.Value;
                data.Length = EdenInterface.GroundTrunkLength(key);
                data.Age = EdenInterface.GroundTrunkAge(key);
                data.Id = EdenInterface.NodeId(key);
                data.Pointer = key;
                // Eden's Z coordinate goes into the vector's y, and Eden's Y into its z.
                data.Position = new Vector3(EdenInterface.EntityPosCoord(key, (uint)EdenInterface.PositionProperty.X), EdenInterface.EntityPosCoord(key, (uint)EdenInterface.PositionProperty.Z),
                    EdenInterface.EntityPosCoord(key, (uint)EdenInterface.PositionProperty.Y));
                data.Diameter = EdenInterface.GroundTrunkDiameter(key);
                data.Azimuth = EdenInterface.GroundTrunkAzimuthalAngle(key);
                data.Zenith = EdenInterface.GroundTrunkZenithalAngle(key);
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
