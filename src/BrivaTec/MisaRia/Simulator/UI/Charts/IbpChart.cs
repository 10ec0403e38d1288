/*
 * Shows forest scores as a radar chart, one group per named function in a serialized list. Init
 * resolves the IForestInformationProvider, adds the groups and then generates the chart; each
 * OnEnable calls every function and writes its integer result. The private getters each forward to
 * one provider count.
 */
using ChartAndGraph;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Simulator.Eden;
using UnityEngine;
using UnityEngine.Serialization;

namespace BrivaTec.MisaRia.Simulator.UI.Charts
{
    /// <summary>
    /// A chart that shows IBP score
    /// </summary>
    public class IbpChart : SerializedMonoBehaviour
	{
		[SerializeField] private CanvasRadarChart _canvasRadarChart;

		/// <summary>
		/// List order sets the group order; each name is both the group and the key its value is
		/// written under.
		/// </summary>
		[SerializeField] private List<(string name, Func<int> method)> _groupMethodDictionary;

		private IForestInformationProvider _forestInformationProvider;

		public void Init()
		{
			_forestInformationProvider = DependencyService.GetService<IForestInformationProvider>();

			foreach (var (group, method) in _groupMethodDictionary)
			{
				_canvasRadarChart.DataSource.AddGroup(group);
			}

			// Generated only after all groups exist.
			_canvasRadarChart.GenerateChart();
		}

		// =================================================================
		// UNITY LIFECYCLE
		// =================================================================

		private void OnEnable()
		{
			// Values refresh only on enable, not per frame.
			UpdateData();
		}

		private void UpdateData()
		{
			foreach (var (group, method) in _groupMethodDictionary)
			{
				int value = method();
				// Writes into the category named "silva", which this class never adds.
				_canvasRadarChart.DataSource.SetValue("silva", group, value);
			}
		}

		// =================================================================
		// METHODS
		// =================================================================

		private int GetStratum()
		{
			return _forestInformationProvider.IBPVegetalLayers();
		}

		private int GetBigDeadTrees()
		{
			return _forestInformationProvider.IBPBigDeadTrees();
		}

		private int GetBigGroundDeadTrees()
		{
			return _forestInformationProvider.IBPBigGroundTrunk();
		}

		private int GetBigLivingTrees()
		{
			return _forestInformationProvider.IBPBigLivingTrees();
		}

		private int GetMicroHabitatCounter()
		{
			return _forestInformationProvider.IBPMicroHabitats();
		}

		private int GetNumberOfSpecies()
		{
			return _forestInformationProvider.IBPTreesDiversity();
		}
	}
}
