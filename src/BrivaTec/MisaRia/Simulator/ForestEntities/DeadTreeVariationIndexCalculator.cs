/*
 * Three strategies pick which prefab variation a forest entity uses, given the entity data and the
 * highest valid variation index. Dead trees always get 0 and shrubs are picked by height.
 * Sub-vegetation is picked by species and growth stage, partly at random.
 */
using BrivaTec.MisaRia.Simulator.Shrubs;
using BrivaTec.MisaRia.Simulator.SubVegetation;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.ForestEntities
{
	// ReSharper disable once InconsistentNaming
	public class DeadTreeVariationIndexCalculator : IVariationIndexCalculator
	{
		public int CalculateVariationIndex(IForestEntityData forestEntityData, int maxIndex)
		{
			// Every dead tree uses variation 0; maxIndex is ignored.
			return 0;
		}
	}
	
	public class ShrubVariationIndexCalculator : IVariationIndexCalculator
	{
		public int CalculateVariationIndex(IForestEntityData forestEntityData, int maxIndex)
		{
			if (forestEntityData is ShrubData shrubData)
			{
				// The shrub's height is mapped onto 0..maxIndex. Data that is not ShrubData falls
				// through to 0.
				return SilvaUtility.GetIndexFromLength(shrubData.Height, maxIndex);
			}

			return 0;
		}
	}
	
	public class SubVegetationVariationIndexCalculator : IVariationIndexCalculator
	{
		public int CalculateVariationIndex(IForestEntityData forestEntityData, int maxIndex)
		{
			// Unlike the shrub calculator, any other data type throws here instead of defaulting
			// to 0.
			if (forestEntityData is not SubVegetationData subVegetationData)
			{
				throw new System.Exception(
					"SubVegetationVariationIndexCalculator can only be used with SubVegetationData");
			}

		// Green sub-vegetation uses only two variations: 0 at the first growth stage, 1 at any
		// later stage.
		if (subVegetationData.Species == Common.Data.SubVegetationType.Green)
		{
			if (subVegetationData.GrowthStage != SubVegetation.GrowthStage.FirstStage)
			{
				return 1;
			}
			return 0;
		}

		// 0 - 3 for decaying wood, 4 - 8 for low vegetation
		if (subVegetationData.GrowthStage != SubVegetation.GrowthStage.FirstStage)
			{
				// The integer form of Random.Range excludes its maximum, so this gives 4 to 8 and
				// the line below gives 0 to 3. Because maxIndex is not consulted, these species
				// need at least nine prefab variations in the pool.
				return Random.Range(4, 9);
			}
			return Random.Range(0, 4);
		}
	}
}
