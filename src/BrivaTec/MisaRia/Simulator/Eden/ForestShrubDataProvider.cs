/*
 * Produces ShrubData for every element of Eden's shrub group. AddShrub puts one object into both
 * the returned list and a dictionary keyed by the native pointer. UpdateExistingShrubData then
 * fills each object from the native entity. Besides height, age and position, it resolves the
 * species name and the land zone under the shrub.
 */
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

        /// <summary>
        /// Clears and refills the same list on each call. A duplicate pointer makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        public List<ShrubData> InitShrubData()
        {
            _shrubDictionary.Clear();
            _shrubList.Clear();
            IntPtr shrubGroup = EdenParcelManager.ShrubGroup();
            int shrubCount = EdenInterface.GroupSize(shrubGroup);
            for (int i = 0; i < shrubCount; i++)
            {
                AddShrub(i);
            }

            UpdateExistingShrubData();
            return _shrubList;
        }

        private void UpdateExistingShrubData()
        {
            foreach (KeyValuePair<IntPtr, ShrubData> pair in _shrubDictionary)
            {
                IntPtr key = pair.Key;
                ShrubData data = pair.Value;
                data.Height = EdenInterface.ShrubHeight(key);
                // The species name is read into a 20-character buffer, with 20 passed as the limit
                // to the native call. EdenTypeTools then maps the name to a shrub species.
                StringBuilder stringBuilder = new StringBuilder(20);
                EdenInterface.ShrubSpeciesName(EdenInterface.ShrubSpecies(key), stringBuilder, 20);
                data.Species = EdenTypeTools.getShrubSpecieFromName(stringBuilder.ToString());
                data.Age = EdenInterface.ShrubAge(key);
                data.Id = EdenInterface.NodeId(key);
                data.Pointer = key;
                data.Position = new Vector3(EdenInterface.EntityPosCoord(key, (uint)EdenInterface.PositionProperty.X), EdenInterface.EntityPosCoord(key, (uint)EdenInterface.PositionProperty.Z),
                    EdenInterface.EntityPosCoord(key, (uint)EdenInterface.PositionProperty.Y));
                // The entity's location indices 0 and 1 serve as column and row into the native
                // land map. The map is read directly, not from ForestDataProvider's managed copy.
                uint landType = EdenInterface.MapPeek(EdenParcelManager.LandMap(), EdenInterface.EntityLocation(key, 0u),
                    EdenInterface.EntityLocation(key, 1u));
                // Only the three known land types set Zone. Any other code leaves Zone at the
                // value it already had.
                if (landType == EdenInterface.LandTypeLowland())
                {
                    data.Zone = EdenTypeTools.LAND_TAG.LowLand;
                }
                else if (landType == EdenInterface.LandTypeWetland())
                {
                    data.Zone = EdenTypeTools.LAND_TAG.Wetland;
                }
                else if (landType == EdenInterface.LandTypeMountain())
                {
                    data.Zone = EdenTypeTools.LAND_TAG.Mountain;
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
