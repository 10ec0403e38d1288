// Stand-in for the Chart And Graph package's canvas bar and radar charts: categories, groups and
// values are kept (Describe gives them to the Player's `show`); nothing is drawn or laid out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ChartAndGraph
{
    [Serializable]
    public class ChartDataSource
    {
        private List<string> _categories = new List<string>();
        private List<string> _groups = new List<string>();
        private Dictionary<(string category, string group), double> _values = new Dictionary<(string, string), double>();

        public bool AutomaticMaxValue { get; set; } = true;

        public double MaxValue { get; set; }

        public bool HasCategory(string category) => _categories.Contains(category);

        public bool HasGroup(string group) => _groups.Contains(group);

        /// <summary>
        /// The material is ignored here, so a category keeps only its name; the package's
        /// AddCategory gives the category's bars or area that material.
        /// </summary>
        public void AddCategory(string category, Material material) => Add(_categories, category, "category");

        public void AddGroup(string group) => Add(_groups, group, "group");

        public void ClearCategories()
        {
            _categories.Clear();
            _values.Clear();
        }

        public void ClearGroups()
        {
            _groups.Clear();
            _values.Clear();
        }

        public void SetValue(string category, string group, double amount)
        {
            if (!HasCategory(category) || !HasGroup(group))
            {
                throw new ArgumentException($"No category '{category}' or group '{group}' in the chart");
            }
            _values[(category, group)] = amount;
        }

        private static void Add(List<string> names, string name, string kind)
        {
            if (names.Contains(name))
            {
                throw new ArgumentException($"A {kind} named '{name}' is already in the chart");
            }
            names.Add(name);
        }

        /// <summary>One line: each category with its value in each group, and the max when it is set.</summary>
        internal string Describe()
        {
            string Value(string category, string group)
                => (_values.TryGetValue((category, group), out double v) ? v : 0d).ToString(CultureInfo.InvariantCulture);
            var categories = _categories.Select(c => $"; {c}: " + string.Join(", ", _groups.Select(g => $"{g}={Value(c, g)}")));
            string max = AutomaticMaxValue ? "" : $"; max {MaxValue.ToString(CultureInfo.InvariantCulture)}";
            return $"groups [{string.Join(", ", _groups)}]" + string.Concat(categories) + max;
        }
    }

    public abstract class AnyChart : MonoBehaviour
    {
        [SerializeField] private ChartDataSource _dataSource = new ChartDataSource();

        public ChartDataSource DataSource => _dataSource;

        /// <summary>
        /// Does nothing in this stub; in the Chart And Graph package this call rebuilds the drawn
        /// chart from the data source.
        /// </summary>
        public void GenerateChart()
        {
        }

        internal string Describe() => DataSource.Describe();
    }

    public class CanvasBarChart : AnyChart
    {
        public float BarSize { get; set; }

        public float BarSeperation { get; set; }

        public float GroupSeperation { get; set; }

        /// <summary>Where a bar stands on screen: not known, as nothing is laid out.</summary>
        public bool GetBarTrackPosition(string category, string group, out Vector3 trackPosition)
        {
            trackPosition = Vector3.zero;
            return false;
        }
    }

    public class CanvasRadarChart : AnyChart
    {
    }
}
