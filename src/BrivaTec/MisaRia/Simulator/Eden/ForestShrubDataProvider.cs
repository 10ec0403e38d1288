using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Shrubs;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestShrubDataProvider : IShrubDataProvider
    {
        private const int MAX_SHRUB_COUNT = 2500;
        private List<ShrubData> _shrubList = new List<ShrubData>(MAX_SHRUB_COUNT);
        private readonly Dictionary<IntPtr, ShrubData> _shrubDictionary = new Dictionary<IntPtr, ShrubData>();

        public List<ShrubData> InitShrubData()
        {
            _shrubDictionary.Clear();
            _shrubList.Clear();
            IntPtr shrubGroup = EdenParcelManager.ShrubGroup();
            int num = EdenInterface.GroupSize(shrubGroup);
            for (int i = 0; i < num; i++)
            {
                AddShrub(i);
            }

            UpdateExistingShrubData();
            return _shrubList;
        }

        private void UpdateExistingShrubData()
        {
            foreach (KeyValuePair<IntPtr, ShrubData> item in _shrubDictionary)
            {
                IntPtr key = item.Key;
                ShrubData value = item.Value;
                value.Height = EdenInterface.ShrubHeight(key);
                StringBuilder stringBuilder = new StringBuilder(20);
                EdenInterface.ShrubSpeciesName(EdenInterface.ShrubSpecies(key), stringBuilder, 20);
                value.Species = EdenTypeTools.getShrubSpecieFromName(stringBuilder.ToString());
                value.Age = EdenInterface.ShrubAge(key);
                value.Id = EdenInterface.NodeId(key);
                value.Pointer = key;
                value.Position = new Vector3(EdenInterface.EntityPosCoord(key, 0u), EdenInterface.EntityPosCoord(key, 2u),
                    EdenInterface.EntityPosCoord(key, 1u));
                uint num = EdenInterface.MapPeek(EdenParcelManager.LandMap(), EdenInterface.EntityLocation(key, 0u),
                    EdenInterface.EntityLocation(key, 1u));
                if (num == EdenInterface.LandTypeLowland())
                {
                    value.Zone = EdenTypeTools.LAND_TAG.LowLand;
                }
                else if (num == EdenInterface.LandTypeWetland())
                {
                    value.Zone = EdenTypeTools.LAND_TAG.Wetland;
                }
                else if (num == EdenInterface.LandTypeMountain())
                {
                    value.Zone = EdenTypeTools.LAND_TAG.Mountain;
                }
            }
        }

        private void AddShrub(int i)
        {
            ShrubData shrubData = new ShrubData();
            _shrubList.Add(shrubData);
            _shrubDictionary.Add(EdenInterface.GroupElement(EdenParcelManager.ShrubGroup(), i), shrubData);
        }
    }
}
