/*
 * Turns the content map into individual sub-vegetation items. Each cell holding one of the two
 * rubus or two herbaceous content codes yields one item, placed near the cell with random jitter.
 * The item's growth stage comes from its code, and its species from the code, the cell's land type
 * and a random variant. ForestDataProvider supplies the height and land maps at construction and
 * replaces SubVegetationMap after each forest update.
 */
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

        /// <summary>
        /// Must be set before InitSubVegetationData is called. It must have the same dimensions as
        /// the height and land maps, because all three are indexed with the same i and j.
        /// </summary>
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
            // Seeding Unity's global random generator with 0 makes every call produce the same
            // jitter and variants for the same maps. It also restarts the sequence for any other
            // code that uses UnityEngine.Random.
            UnityEngine.Random.InitState(0);
            int width = SubVegetationMap.GetLength(0);
            int height = SubVegetationMap.GetLength(1);
            // Step between visited cells. At 1, every cell is visited.
            int density = 1;
            int id = 0;
            List<SubVegetationData> subVegetationDatas = new List<SubVegetationData>();
            var definedAreas = _areaCreator.DefinedAreas;
            var definedCircles = _areaCreator.DefinedCircles;
            for (int i = 0; i < width; i += density)
            {
                for (int j = 0; j < height; j += density)
                {
                    // The id counts every visited cell, including skipped ones. With a step of 1,
                    // the item at cell (i, j) gets id i * height + j + 1.
                    id++;
                    uint content = SubVegetationMap[i, j];
                    uint landType = _landMap[i, j];
                    if (content != EdenInterface.ContentTypeRubus1() && content != EdenInterface.ContentTypeRubus2() &&
                        content != EdenInterface.ContentTypeHerbaceous1() && content != EdenInterface.ContentTypeHerbaceous2())
                    {
                        continue;
                    }

                    // Each coordinate is (cell index + offset) * 0.5, with offset in [-1, 1]. For
                    // example, i = 10 and a random value of 0.25 give (-1 + 0.5 + 10) * 0.5 =
                    // 4.75. The height is taken from the cell without jitter. The random draws
                    // happen in the order x, z, variant, so reordering them changes every result.
                    SubVegetationData subVegetationData = new SubVegetationData
                    {
                        Id = id,
                        Position = new Vector3((-1f + 2f * UnityEngine.Random.value + i) * 0.5f,
                            _heightMap[i, j],
                            (-1f + 2f * UnityEngine.Random.value + j) * 0.5f)
                    };
                    // Code 1 of either kind gives the first growth stage, and code 2 the second.
                    if (content == EdenInterface.ContentTypeRubus1() || content == EdenInterface.ContentTypeHerbaceous1())
                    {
                        subVegetationData.GrowthStage = GrowthStage.FirstStage;
                    }
                    else
                    {
                        subVegetationData.GrowthStage = GrowthStage.SecondStage;
                    }

                    // UnityEngine.Random.value can return 1.0, which gives variant 3. That falls
                    // to the default branch and leaves Species at its default value.
                    int variant = (int)(UnityEngine.Random.value * 3f);
                    if (content == EdenInterface.ContentTypeHerbaceous1() || content == EdenInterface.ContentTypeHerbaceous2())
                    {
                        if (landType == EdenInterface.LandTypeWetland())
                        {
                            switch (variant)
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
                        else if (landType == EdenInterface.LandTypeLowland())
                        {
                            switch (variant)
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
                        else if (landType == EdenInterface.LandTypeMountain())
                        {
                            switch (variant)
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
                            // Herbaceous content on an unrecognised land type always becomes low
                            // grass, and the variant is not used.
                            subVegetationData.Species = SubVegetationType.GrassLow;
                        }
                    }
                    else if (content == EdenInterface.ContentTypeRubus1() || content == EdenInterface.ContentTypeRubus2())
                    {
                        // Rubus on wetland is shown as medium reeds. On any other land it stays
                        // rubus.
                        if (landType == EdenInterface.LandTypeWetland())
                        {
                            subVegetationData.Species = SubVegetationType.ReedsMedium;
                        }
                        else
                        {
                            subVegetationData.Species = SubVegetationType.Rubus;
                        }
                    }

                    subVegetationDatas.Add(subVegetationData);
                }
            }

            return subVegetationDatas;
        }

        public void UpdateSubVegetationData()
        {
        }
    }
}
