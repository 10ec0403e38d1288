using System;
using System.Collections.Generic;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.SubVegetation;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestSubVegetationDataProvider : ISubVegetationDataProvider
    {
        private float[,] _heightMap;
        private readonly IAreaCreator _areaCreator;

        public uint[,] SubVegetationMap { get; set; }

        private uint[,] _landMap;

        public ForestSubVegetationDataProvider(float[,] heightMap, uint[,] landMap, IAreaCreator areaCreator)
        {
            _landMap = landMap;
            _heightMap = heightMap;
            _areaCreator = areaCreator;
        }

        public List<SubVegetationData> InitSubVegetationData()
        {
            UnityEngine.Random.InitState(0);
            int length = SubVegetationMap.GetLength(0);
            int length2 = SubVegetationMap.GetLength(1);
            int density = 1;
            int id = 0;
            List<SubVegetationData> list = new List<SubVegetationData>();
            var definedAreas = _areaCreator.DefinedAreas;
            var definedCircles = _areaCreator.DefinedCircles;
            for (int i = 0; i < length; i += density)
            {
                for (int j = 0; j < length2; j += density)
                {
                    id++;
                    uint num = SubVegetationMap[i, j];
                    uint num2 = _landMap[i, j];
                    if (num != EdenInterface.ContentTypeRubus1() && num != EdenInterface.ContentTypeRubus2() &&
                        num != EdenInterface.ContentTypeHerbaceous1() && num != EdenInterface.ContentTypeHerbaceous2())
                    {
                        continue;
                    }

                    SubVegetationData subVegetationData = new SubVegetationData
                    {
                        Id = id,
                        Position = new Vector3((-1f + 2f * UnityEngine.Random.value + (float)i) * 0.5f,
                            _heightMap[i, j],
                            (-1f + 2f * UnityEngine.Random.value + (float)j) * 0.5f)
                    };
                    if (num == EdenInterface.ContentTypeRubus1() || num == EdenInterface.ContentTypeHerbaceous1())
                    {
                        subVegetationData.GrowthStage = GrowthStage.FirstStage;
                    }
                    else
                    {
                        subVegetationData.GrowthStage = GrowthStage.SecondStage;
                    }

                    int num3 = (int)(UnityEngine.Random.value * 3f);
                    if (num == EdenInterface.ContentTypeHerbaceous1() || num == EdenInterface.ContentTypeHerbaceous2())
                    {
                        if (num2 == EdenInterface.LandTypeWetland())
                        {
                            switch (num3)
                            {
                                case 0:
                                    subVegetationData.Species = SubVegetationType.ReedsHigh;
                                    break;
                                case 1:
                                    subVegetationData.Species = SubVegetationType.ReedsLow;
                                    break;
                                case 2:
                                    subVegetationData.Species = SubVegetationType.ReedsMedium;
                                    break;
                                default:
                                    subVegetationData.Species = subVegetationData.Species;
                                    break;
                            }
                        }
                        else if (num2 == EdenInterface.LandTypeLowland())
                        {
                            switch (num3)
                            {
                                case 0:
                                    subVegetationData.Species = SubVegetationType.GrassHigh;
                                    break;
                                case 1:
                                    subVegetationData.Species = SubVegetationType.GrassLow;
                                    break;
                                case 2:
                                    subVegetationData.Species = SubVegetationType.GrassMedium;
                                    break;
                                default:
                                    subVegetationData.Species = subVegetationData.Species;
                                    break;
                            }
                        }
                        else if (num2 == EdenInterface.LandTypeMountain())
                        {
                            switch (num3)
                            {
                                case 0:
                                    subVegetationData.Species = SubVegetationType.GorseHigh;
                                    break;
                                case 1:
                                    subVegetationData.Species = SubVegetationType.GorseLow;
                                    break;
                                case 2:
                                    subVegetationData.Species = SubVegetationType.GorseMedium;
                                    break;
                                default:
                                    subVegetationData.Species = subVegetationData.Species;
                                    break;
                            }
                        }
                        else
                        {
                            subVegetationData.Species = SubVegetationType.GrassLow;
                        }
                    }
                    else if (num == EdenInterface.ContentTypeRubus1() || num == EdenInterface.ContentTypeRubus2())
                    {
                        if (num2 == EdenInterface.LandTypeWetland())
                        {
                            subVegetationData.Species = SubVegetationType.ReedsMedium;
                        }
                        else
                        {
                            subVegetationData.Species = SubVegetationType.Rubus;
                        }
                    }

                    list.Add(subVegetationData);
                }
            }

            return list;
        }

        public void UpdateSubVegetationData()
        {
        }
    }
}
