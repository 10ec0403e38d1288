/*
 * Builds a histogram bar chart from the per-category lists of numbers that an
 * IHistogramDataProvider returns. UpdateData rounds each value to a bucket step and counts hits
 * per step and category. It then rebuilds the CanvasBarChart, either as one summed series or as
 * one series per category, fixes the y-axis maximum and adjusts bar spacing. It runs on enable, on
 * the provider's OnFilterChange, when ShouldShowCategories changes, and from the text setters.
 * LateUpdate moves the y-axis label beside the lowest group drawn.
 */
using ChartAndGraph;
using Sirenix.OdinInspector;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace BrivaTec.MisaRia.Simulator.UI.Charts
{
    /// <summary>
    /// A scrollable and resizable chart
    /// </summary>
    public class HistogramChart : SerializedMonoBehaviour
	{
		[SerializeField] private CanvasBarChart _barChart;
		[FormerlySerializedAs("GroupSize")][SerializeField] private float _groupSize;
		/// <summary>
		/// The y-axis maximum is rounded up to a multiple of this; zero or less leaves the chart's
		/// maximum untouched.
		/// </summary>
		[SerializeField] private float _yAxisRoundStep;
		[SerializeField] private GameObject _legend;

		/// <summary>
		/// Inclusive bounds on the scaled group value; the infinite defaults let every group
		/// through.
		/// </summary>
		[SerializeField]
		private float _maxValue = float.PositiveInfinity;
        [SerializeField]
        private float _minValue = float.NegativeInfinity;
        /// <summary>
        /// Scales only group labels and the bound checks, not the bucketing.
        /// </summary>
        [SerializeField]
		private float _unitMultiplier = 1f;

		[SerializeField] private RectTransform _yAxisLabel;
		[SerializeField] private float _yAxisLabelOffsetX = -60f;

		/// <summary>
		/// Group and category of the lowest group drawn, read by LateUpdate; a null group name
		/// means nothing was drawn.
		/// </summary>
		private string _firstGroupName;
		private string _firstCategory;

		[SerializeField] private List<Material> _categoryMaterials;

		[SerializeField] private IHistogramDataProvider _histogramDataProvider;

		/// <summary>
		/// Hit counts per bucket step and category, sorted by step first, then category.
		/// </summary>
		private SortedDictionary<(int groupStep, string category), int> _groupValues = new();

		private bool _shouldShowCategories;
		private int _maxBarValue;

		/// <summary>
		/// Setting it rebuilds at once only while active; otherwise the next OnEnable rebuilds.
		/// </summary>
		public bool ShouldShowCategories
		{
			get => _shouldShowCategories;
			set
			{
				_shouldShowCategories = value;
				if (gameObject.activeSelf)
				{
					UpdateData();
				}
			}
		}

		// =================================================================
		// UNITY LIFECYCLE
		// =================================================================

		private void Awake()
		{
			_histogramDataProvider.OnFilterChange += UpdateData;
		}

		private void OnEnable()
		{
			UpdateData();
		}

		private void UpdateData()
		{
			Dictionary<string, List<float>> valuesByCategory = _histogramDataProvider.GetData();
			_groupValues.Clear();

			foreach (var (category, values) in valuesByCategory)
			{
				foreach (float value in values)
				{
					// Buckets are centred on multiples of the group size: with size 5, 12.4 gives
					// step 2, 13 gives step 3, and 12.5 gives step 2 because RoundToInt sends
					// halves to the even integer.
					int groupStep = Mathf.RoundToInt(value / _groupSize);
					_groupValues.TryAdd((groupStep, category), 0);
					_groupValues[(groupStep, category)]++;
				}
			}

			// The single-series mode counts as one category for the spacing below.
			int nonEmptyCategories = 1;
			_maxBarValue = 0;
			_firstGroupName = null;

			if (ShouldShowCategories)
			{
				nonEmptyCategories = UpdateChartWithCategories();
			}
			else
			{
				UpdateChart();
			}

			ApplyRoundedYAxisMax();

			if (_legend != null)
			{
				_legend.SetActive(ShouldShowCategories);
			}

			// One category gives 0, so bar size 25 and separations 27.5 and 80; nine give 1, so
			// 10, 10 and 120. Mathf.Lerp clamps, so zero categories act like one.
			float modifierInterpolant = (nonEmptyCategories - 1) / 8f;

			_barChart.BarSize = Mathf.Lerp(25, 10, modifierInterpolant);
			_barChart.BarSeperation = Mathf.Lerp(27.5f, 10, modifierInterpolant);
			_barChart.GroupSeperation = Mathf.Lerp(80, 120, modifierInterpolant);
		}

		private void UpdateChart()
		{
			_barChart.DataSource.ClearGroups();
			_barChart.DataSource.ClearCategories();

			_barChart.DataSource.AddCategory("Default", _categoryMaterials[0]);
			// Sums counts across categories per step: (2, A) = 3 and (2, B) = 4 become step 2 with
			// 7.
			Dictionary<int, int> groupValues = _groupValues
				.GroupBy(x => x.Key.groupStep)
				.ToDictionary(g => g.Key, g => g.Sum(v => v.Value));

			float minGroupNameNumber = Mathf.Infinity;

			foreach (var (stepKey, stepValue) in groupValues)
			{
				// Step 2 with group size 5 and multiplier 0.1 gives 1, used both for the bound
				// check and, via ToString, as the label.
				float group = stepKey * _groupSize * _unitMultiplier;

				if(group > _maxValue || group < _minValue)
				{
					continue;
				}

                string groupName = group.ToString();

				if (!_barChart.DataSource.HasGroup(groupName))
                {
                    _barChart.DataSource.AddGroup(groupName);
                }

                _barChart.DataSource.SetValue("Default", groupName, stepValue);

				if (stepValue > _maxBarValue)
				{
					_maxBarValue = stepValue;
				}

				if (group < minGroupNameNumber)
                {
                    minGroupNameNumber = group;
                    _firstGroupName = groupName;
                    _firstCategory = "Default";
               }
			}
		}

		private int UpdateChartWithCategories()
		{
			_barChart.DataSource.ClearGroups();
			_barChart.DataSource.ClearCategories();

			int usedCategoryCount = 0;
			float minGroupNameNumber = Mathf.Infinity;

			// Sorted keys put groups in ascending step order, with every category of a step
			// together.
			foreach (var (categoryGroup, groupValue) in _groupValues)
			{
				(int groupNumber, string category) = categoryGroup;

				float group = groupNumber * _groupSize * _unitMultiplier;
                if (group > _maxValue || group < _minValue)
                {
					continue;
                }

                string groupName = group.ToString();

				if (!_barChart.DataSource.HasGroup(groupName))
                {
                    _barChart.DataSource.AddGroup(groupName);
                }


                if (!_barChart.DataSource.HasCategory(category))
				{
					// Materials go to categories in the order they first appear in bounds, so
					// _categoryMaterials needs at least that many entries.
					_barChart.DataSource.AddCategory(category, _categoryMaterials[usedCategoryCount]);
					usedCategoryCount++;
				}

				_barChart.DataSource.SetValue(category, groupName, groupValue);

				if (groupValue > _maxBarValue)
				{
					_maxBarValue = groupValue;
				}

				if (group < minGroupNameNumber)
				{
					minGroupNameNumber = group;
					_firstGroupName = groupName;
					_firstCategory = category;
				}
			}

			// Counts only categories with a drawn value; UpdateData uses it for bar spacing.
			return usedCategoryCount;
		}

		private void ApplyRoundedYAxisMax()
		{
			if (_yAxisRoundStep <= 0f)
			{
				return;
			}

			// A tallest bar of 23 with step 10 gives Ceil(2.3) * 10 = 30.
			float roundedMax = Mathf.Ceil(_maxBarValue / _yAxisRoundStep) * _yAxisRoundStep;
			if (roundedMax < _yAxisRoundStep)
			{
				roundedMax = _yAxisRoundStep;
			}

			_barChart.DataSource.AutomaticMaxValue = false;
			_barChart.DataSource.MaxValue = roundedMax;
		}

		// ALIGN AXIS LABEL WITH GRAPH Y AXIS IF NEED BE
		private void LateUpdate()
		{
			if (_yAxisLabel == null || _firstGroupName == null)
			{
				return;
			}

			Vector3 barTrackPos;
			if (_barChart.GetBarTrackPosition(_firstCategory, _firstGroupName, out barTrackPos))
			{
				Vector3 localPos = _yAxisLabel.parent.InverseTransformPoint(barTrackPos);
				Vector3 labelPos = _yAxisLabel.localPosition;
				labelPos.x = localPos.x + _yAxisLabelOffsetX;

				RectTransform parentRect = _yAxisLabel.parent as RectTransform;
				if (parentRect != null)
				{
					labelPos.x = Mathf.Max(labelPos.x, parentRect.rect.xMin);
				}

				_yAxisLabel.localPosition = labelPos;
			}
		}

		public void SetGroupSize(string s)
		{
			// A comma becomes a point so "2,5" and "2.5" both parse as 2.5; empty, non-numeric,
			// zero or negative input is ignored.
			if (string.IsNullOrEmpty(s) || !float.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float groupSize) || groupSize <= 0)
			{
				return;
			}

			// While inactive the new value is dropped, not kept for later.
			if(!gameObject.activeSelf)
			{
				return;
			}

			_groupSize= groupSize;
			UpdateData();
		}

		public void SetMaxValue(string s)
		{
            if (string.IsNullOrEmpty(s) || !float.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float maxValue))
            {
                return;
            }

            if (!gameObject.activeSelf)
            {
                return;
            }

            _maxValue = maxValue;
			UpdateData();
        }

		public void SetMinValue(string s)
		{
            if (string.IsNullOrEmpty(s) || !float.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float minValue))
            {
                return;
            }

            if (!gameObject.activeSelf)
            {
                return;
            }

            _minValue = minValue;
			UpdateData();
        }
	}

	/// <summary>
	/// Supplies one value per tree: the named TreeData property read by reflection, listed under
	/// the species description when the tree passes both filters.
	/// </summary>
	[Serializable]
	public class TreeHistogramDataProvider : IHistogramDataProvider
	{
		[SerializeField] private BrivaTec.MisaRia.Simulator.Trees.TreeManager _treeManager;
		/// <summary>
		/// Name of a public TreeData property; its value is unboxed straight to float, so the
		/// property must be a float.
		/// </summary>
		[SerializeField] private string _treeProperty;

		[SerializeField] private Filters.Filter<TreeSpecies> _treeSpeciesFilter;
		[SerializeField] private Filters.Filter<Eden.EdenTypeTools.LAND_TAG> _zoneFilter;

		public event Action OnFilterChange;

		/// <summary>
		/// Built once and reused: each call clears and refills the same lists and returns the same
		/// dictionary.
		/// </summary>
		private Dictionary<string, List<float>> _data;

		[HideInInspector, SerializeField] private List<string> _propertyNames;

		// ==================================================================
		// PUBLIC METHODS
		// ==================================================================

		/// <summary>
		/// Return the data base on the filters.
		/// Key is the tree species
		/// Value is the list of data
		/// </summary>
		/// <returns></returns>
		public Dictionary<string, List<float>> GetData()
		{
			if (_data == null)
			{
				Init();
			}

			foreach (var (_, value) in _data)
			{
				value.Clear();
			}

			var propertyInfo = typeof(Trees.TreeData).GetProperty(_treeProperty);

			if (propertyInfo == null)
			{
				Debug.LogError($"TreeHistogramDataProvider : Can't find a TreeData property /'{_treeProperty}/'");
				return _data;
			}

			foreach (var treeData in _treeManager.TreeDatas)
			{
				if (_treeSpeciesFilter.IsValueInFilter(treeData.Species) && _zoneFilter.IsValueInFilter(treeData.TreeZone))
				{
					_data[treeData.Species.GetDescription()].Add((float)propertyInfo.GetValue(treeData));
				}
			}

			return _data;
		}

		private void Init()
		{
			_data = new Dictionary<string, List<float>>();

			foreach (TreeSpecies treeSpecies in Enum.GetValues(typeof(TreeSpecies)))
			{
				_data.Add(treeSpecies.GetDescription(), new List<float>());
			}

			_treeSpeciesFilter.Init();
			_zoneFilter.Init();

			// Adding OnFilterChange copies its handlers at this moment, so only those subscribed
			// before the first GetData are forwarded; HistogramChart subscribes in Awake, ahead of
			// its first OnEnable.
			_treeSpeciesFilter.OnFiltersUpdate += OnFilterChange;
			_zoneFilter.OnFiltersUpdate += OnFilterChange;
		}

		// ==================================================================
		// EDITOR
		// ==================================================================

		private void OnTreeManagerSet()
		{
			_propertyNames = new List<string>();

			foreach (var property in typeof(Trees.TreeData).GetProperties())
			{
				_propertyNames.Add(property.Name);
			}
		}
	}
}
