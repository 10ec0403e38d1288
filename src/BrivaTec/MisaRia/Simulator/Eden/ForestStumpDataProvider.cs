using BrivaTec.MisaRia.Simulator.Trees;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestStumpDataProvider : IStumpDataProvider
    {
        private const  int MAX_COUNT =2500;
        
        private List<StumpData> _stumpList = new List<StumpData>(MAX_COUNT);
        private readonly Dictionary<IntPtr, StumpData> _stumpDictionary = new Dictionary<IntPtr, StumpData>();

        public List<StumpData> InitStumpData()
        {
            _stumpDictionary.Clear();
            _stumpList.Clear();
            IntPtr stumpGroup = EdenParcelManager.StumpGroup();
            int num = EdenInterface.GroupSize(stumpGroup);
            for (int i = 0; i < num; i++)
            {
                AddStump(i);
            }

            UpdateExistingStumpData();
            return _stumpList;
        }

        private void UpdateExistingStumpData()
        {
            foreach (KeyValuePair<IntPtr, StumpData> item in _stumpDictionary)
            {
                IntPtr key = item.Key;
                StumpData value = item.Value;
                value.Age = EdenInterface.StumpAge(key);
                value.Id = EdenInterface.NodeId(key);
                value.Pointer = key;
                value.Position = new Vector3(EdenInterface.EntityPosCoord(key, 0u), EdenInterface.EntityPosCoord(key, 2u),
                    EdenInterface.EntityPosCoord(key, 1u));
                value.Diameter = EdenInterface.StumpDiameter(key);
                value.Natural = EdenInterface.StumpNatural(key);
                value.Height = EdenInterface.StumpHeight(key);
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
