/*
 * Decides which trees are visible and whether leaves and shrubs show. It combines species toggles,
 * numeric ranges for diameter, height and age, and several show flags. FilterTrees sets IsVisible
 * on every tree, applies the leaf and vegetation settings to the batch renderers, refreshes tree
 * visibility and then raises the change event. The range setters parse UI text and refilter at
 * once. Species toggle changes reach FilterTrees through the filter's update event, which is
 * hooked up in Start.
 */
using System;
using System.Globalization;
using Sirenix.OdinInspector;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.MisaRia.Simulator.Filters
{
    public class FilterManager : SerializedMonoBehaviour
    {
        public float MinTreeDiameter { get; set; }
        /// <summary>
        /// The maximum bounds start at float.MaxValue, so a range stays open until a value is set.
        /// </summary>
        public float MaxTreeDiameter { get; set; } = float.MaxValue;
        public float MinTreeHeight { get; set; }
        public float MaxTreeHeight { get; set; } = float.MaxValue;
        public float MinTreeAge { get; set; }
        public float MaxTreeAge { get; set; } = float.MaxValue;
        /// <summary>
        /// These flags have no side effects; after setting one directly, call FilterTrees to apply
        /// it.
        /// </summary>
        public bool ShowMarkedForCutTrees { get; set; } = true;
        public bool ShowMarkedForFutureTrees { get; set; } = true;
        public bool ShowNonMarkedTrees { get; set; } = true;
        public bool ShowAliveTrees { get; set; } = true;
        public bool ShowMicrohabitats { get; set; } = true;
        public bool ShowLeaves { get; set; } = true;
        public bool ShowShrubsAndSubVegetation { get; set; } = true;

        [SerializeField] private TreeManager _treeManager;
        [SerializeField] private TreeBrgManager _treeBrgManager;
        [SerializeField] private ForestEntityBrg _shrubBrgManager;
        [SerializeField] private ForestEntityBrg _subVegetationBrgManager;
        [SerializeField] private Filter<TreeSpecies> _treeSpeciesFilter;
        [SerializeField] private UnityEvent _onTreeVisibilityChange;

        private IMarker _marker;

        private bool _isInitialized;

        private void Start()
        {
            _marker = DependencyService.GetService<IMarker>();
            _treeSpeciesFilter.Init();
            // The handler is subscribed only after Init has built the flag table, so no species
            // check can run before the table exists.
            _treeSpeciesFilter.OnFiltersUpdate += FilterTrees;
            _isInitialized = true;
        }

        public void FilterTrees()
        {
            // Calls made from the UI before Start has run are ignored, because the species table
            // and the marker service do not exist yet.
            if (!_isInitialized)
            {
                return;
            }

            foreach (var tree in _treeManager.TreeList)
            {
                var treeData = tree.TreeData;
                var validSpecie = _treeSpeciesFilter.IsValueInFilter(treeData.Species);
                // The bounds are in the same unit as DiameterAt130, because the setters below
                // multiply centimetre input by 0.01: an input of "35" becomes a bound of 0.35.
                var validDiameter = treeData.DiameterAt130 >= MinTreeDiameter &&
                                    treeData.DiameterAt130 <= MaxTreeDiameter;
                var validHeight = treeData.CrownHeight >= MinTreeHeight && treeData.CrownHeight <= MaxTreeHeight;
                var validAge = treeData.Age >= MinTreeAge && treeData.Age <= MaxTreeAge;
                // Dead trees always pass this check; living trees pass only while ShowAliveTrees
                // is on.
                var validLiveDead = !treeData.IsAlive || ShowAliveTrees;
                // Trees without a microhabitat always pass; trees with one pass only while
                // ShowMicrohabitats is on.
                var hasMicrohabitatCondition = ShowMicrohabitats || !tree.HasMicroHabitat;

                var markedTreesValidity = true;
                // The marker sets are only searched when at least one marking category is hidden.
                if (!ShowNonMarkedTrees || !ShowMarkedForCutTrees || !ShowMarkedForFutureTrees)
                {
                    markedTreesValidity = HasValidMarking(tree);
                }

                // A tree is shown only when every check passes.
                tree.IsVisible = validSpecie && validDiameter && validHeight && hasMicrohabitatCondition && validAge &&
                                 markedTreesValidity && validLiveDead;
            }

            _treeBrgManager.SetLeavesVisibility(ShowLeaves); 
            // Hiding vegetation switches its culling to All, which culls every instance; showing
            // it goes back to normal frustum culling.
            _shrubBrgManager.SetCullingType(ShowShrubsAndSubVegetation
                ? CullingType.Frustum
                : CullingType.All);
            _subVegetationBrgManager.SetCullingType(ShowShrubsAndSubVegetation
                ? CullingType.Frustum
                : CullingType.All);
            // Runs after the IsVisible loop so the batch renderer sees the new flags.
            _treeBrgManager.UpdateTreesVisibility();
            
            _onTreeVisibilityChange.Invoke();
        }

        /// <summary>
        /// A tree can be in both marker sets. It is then rejected if either of its categories is
        /// hidden: with cut hidden and future shown, a tree marked both ways is hidden. The
        /// "non-marked" check only applies to trees in neither set.
        /// </summary>
        private bool HasValidMarking(Tree tree)
        {
            var isCut = _marker.MarkedForCutTrees.Contains(tree.TreeData.Id);
            if (!ShowMarkedForCutTrees && isCut) return false;

            var isFuture = _marker.MarkedForFutureTrees.Contains(tree.TreeData.Id);
            if (!ShowMarkedForFutureTrees && isFuture) return false;

            if (!ShowNonMarkedTrees && !(isCut || isFuture)) return false;
            return true;
        }

        public void SelectAllSpecies()
        {
            _treeSpeciesFilter.SetAllToggles(true);
        }

        public void DeselectAllSpecies()
        {
            _treeSpeciesFilter.SetAllToggles(false);
        }

        public void SetMinDiameterCm(string s)
        {
            // Empty or unreadable input falls back to 0 cm, which removes the lower bound.
            MinTreeDiameter = ParseInput(s, 0) * 0.01f;
            FilterTrees();
        }

        public void SetMaxDiameterCm(string s)
        {
            // The fallback is also scaled: float.MaxValue × 0.01 is still far above any real
            // diameter, so the upper bound stays open.
            MaxTreeDiameter = ParseInput(s, float.MaxValue) * 0.01f;
            FilterTrees();
        }

        public void SetMinHeightM(string s)
        {
            MinTreeHeight = ParseInput(s, 0);
            FilterTrees();
        }

        public void SetMaxHeightM(string s)
        {
            MaxTreeHeight = ParseInput(s, float.MaxValue);
            FilterTrees();
        }

        public void SetMinAge(string s)
        {
            MinTreeAge = ParseInput(s, 0);
            FilterTrees();
        }

        public void SetMaxAge(string s)
        {
            MaxTreeAge = ParseInput(s, float.MaxValue);
            FilterTrees();
        }

        /// <summary>
        /// Commas become dots and parsing uses the invariant culture, so "1,5" and "1.5" both give
        /// 1.5. "1.000,5" turns into "1.000.5", does not parse and yields the fallback.
        /// </summary>
        private static float ParseInput(string s, float fallback) =>
            !string.IsNullOrWhiteSpace(s) && float.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : fallback;

        /// <summary>
        /// Only the species toggles are reset here. Each toggle that flips already triggers
        /// FilterTrees, and one final pass follows even if none changed.
        /// </summary>
        public void ResetValues()
        {
            _treeSpeciesFilter.ResetToggles();
            FilterTrees();
        }
    }
}
