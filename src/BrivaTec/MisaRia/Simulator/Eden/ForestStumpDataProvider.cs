/*
 * Produces StumpData for every element of Eden's stump group. AddStump stores each new object in
 * the returned list and in a dictionary keyed by the native pointer. UpdateExistingStumpData then
 * fills age, id, position, diameter, natural flag and height from Eden.
 */
using BrivaTec.MisaRia.Simulator.Trees;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestStumpDataProvider : IStumpDataProvider
    {
        /// <summary>
        /// This sets only the list's initial capacity, not a limit.
        /// </summary>
        private const  int MAX_COUNT =2500;
        
        private List<StumpData> _stumpList = new List<StumpData>(MAX_COUNT);
        private readonly Dictionary<IntPtr, StumpData> _stumpDictionary = new Dictionary<IntPtr, StumpData>();

        /// <summary>
        /// The same list instance is cleared and refilled on every call. A duplicate pointer makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public List<StumpData> InitStumpData()
        {
            _stumpDictionary.Clear();
            _stumpList.Clear();
            IntPtr stumpGroup = EdenParcelManager.StumpGroup();
            int stumpCount = EdenInterface.GroupSize(stumpGroup);
            for (int i = 0; i < stumpCount; i++)
            {
                AddStump(i);
            }

            UpdateExistingStumpData();
            return _stumpList;
        }

        private void UpdateExistingStumpData()
        {
            foreach (KeyValuePair<IntPtr, StumpData> pair in _stumpDictionary)
            {
                IntPtr key = pair.Key;
                StumpData data = pair.Value;
                data.Age = EdenInterface.StumpAge(key);
                data.Id = EdenInterface.NodeId(key);
                data.Pointer = key;
                // Eden's Z becomes the vector's y, and Eden's Y its z.
                data.Position = new Vector3(EdenInterface.EntityPosCoord(key, (uint)EdenInterface.PositionProperty.X), EdenInterface.EntityPosCoord(key, (uint)EdenInterface.PositionProperty.Z),
                    EdenInterface.EntityPosCoord(key, (uint)EdenInterface.PositionProperty.Y));
                data.Diameter = EdenInterface.StumpDiameter(key);
                data.Natural = EdenInterface.StumpNatural(key);
                data.Height = EdenInterface.StumpHeight(key);
            }
        }

        private void AddStump(int i)
        {
            StumpData stumpData = new StumpData();
            _stumpList.Add(stumpData);
            _stumpDictionary.Add(EdenInterface.GroupElement(EdenParcelManager.StumpGroup(), i), stumpData);
        }
    }
}
