/*
 * Runs a scripted forest event. It shows an information pop-up that describes the event, then
 * picks trees and shrubs to cut, marks them, and advances the forest by the event's duration.
 * Candidates are filtered either by one rule for all entities or by per-species rules. Only a
 * share of each candidate list, set by the cut rate, is kept, and the share is taken from the end
 * of the list. The step validates when the pop-up's Next button invokes OnStepValidate, but the
 * marking and the forest update in StartStep run without waiting for that button.
 */
using System;
using System.Collections.Generic;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Saves;
using BrivaTec.MisaRia.Simulator.Shrubs;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.UI;
using UnityEngine;
using UnityEngine.Events;
using Tree = BrivaTec.MisaRia.Simulator.Trees.Tree;
using MarkType = BrivaTec.MisaRia.Simulator.Eden.MarkType;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class EventScenarioStep : IScenarioStep
    {
        private PopUpManager _popUpManager;
        private EventActivity _eventActivity;
        private TreeManager _treeManager;
        private ForestEntityManager _shrubForestEntityManager;
        private IMarker _marker;
        private IForestUpdater _forestUpdater;

        public EventScenarioStep(EventActivity eventActivity, TreeManager treeManager, ForestEntityManager shrubForestEntityManager)
        {
            _popUpManager = DependencyService.GetService<PopUpManager>();
            _eventActivity = eventActivity;
            _treeManager = treeManager;
            _shrubForestEntityManager = shrubForestEntityManager;
            _marker = DependencyService.GetService<IMarker>();
            _forestUpdater = DependencyService.GetService<IForestUpdater>();

            OnStepStart = new UnityEvent();
            OnStepValidate = new UnityEvent();

            // The pop-up body puts the event statement and the cut description in one text,
            // separated by a blank line.
            PopUpData popUpData = new PopUpData(PopUpType.Information, eventActivity.Title, eventActivity.Statement + "\n\n" + eventActivity.GetCutDescription());
            popUpData.CloseButtons.Add("Next");
            popUpData.ButtonActions["Next"] = () =>
            {
                OnStepValidate.Invoke();
            };

            // Registering the pop-up under this step is what lets ShowNext(this) in StartStep find
            // and display it.
            _popUpManager.Register(this, popUpData);
        }

        #region IScenarioStep

        public string ID { get; set; }

        public int StepIndex { get; set; }

        public bool IsValidated { get; set; }

        public void StartStep()
        {
            // The pop-up is only queued for display here; all the cutting below runs in the same
            // call.
            _popUpManager.ShowNext(this);

            List<Tree> treeToCutList = new List<Tree>();
            List<Shrub> shrubToCutList = new List<Shrub>();

            // In the shared-rule mode, per-species settings are ignored for trees, and one CutRate
            // applies to the whole candidate list.
            if (_eventActivity.UseCutForAllTrees)
            {
                foreach (var tree in _treeManager.TreeList)
                {
                    TreeData treeData = (TreeData)tree.Data;
                    if (FilterTreeData(treeData, _eventActivity.CutForAllTrees))
                    {
                        treeToCutList.Add(tree);
                    }
                }
                // This drops the first (1 - CutRate) share and keeps the rest. With 8 candidates
                // and CutRate 0.25, (int)(0.75 * 8) = 6 are removed and 2 are cut. The int cast
                // truncates, so with 5 candidates and CutRate 0.5, (int)2.5 = 2 are removed and 3
                // are cut.
                treeToCutList.RemoveRange(0, (int)((1 - _eventActivity.CutForAllTrees.CutRate) * treeToCutList.Count));
            }
            else
            {
                // Trees are grouped by species so that each species' CutRate applies to that
                // species' own candidate count.
                Dictionary<TreeSpecies, List<Tree>> treeDictionary = new Dictionary<TreeSpecies, List<Tree>>();
                foreach (var tree in _treeManager.TreeList)
                {
                    TreeData treeData = (TreeData)tree.Data;

                    // A species with no entry in CutForEachTree is never cut in this mode.
                    if (_eventActivity.CutForEachTree.ContainsKey(treeData.Species) && FilterTreeData(treeData, _eventActivity.CutForEachTree[treeData.Species]))
                    {
                        if (!treeDictionary.ContainsKey(treeData.Species)) treeDictionary[treeData.Species] = new List<Tree>();

                        treeDictionary[treeData.Species].Add(tree);
                    }
                }

                foreach (var treeSpecies in treeDictionary.Keys)
                {
                    List<Tree> treeList = treeDictionary[treeSpecies];
                    // This applies the same truncating share as the shared mode, but per species.
                    // The survivors of each species are then appended to the one cut list.
                    treeList.RemoveRange(0, (int)((1 - _eventActivity.CutForEachTree[treeSpecies].CutRate) * treeList.Count));
                    treeToCutList.AddRange(treeList);
                }
            }

            // Shrubs follow the same two modes as trees, but their filter checks only the zone.
            if (_eventActivity.UseCutForAllShrubs)
            {
                foreach (var shrub in _shrubForestEntityManager.Entities)
                {
                    ShrubData shrubData = (ShrubData)shrub.Data;
                    if (FilterShrubData(shrubData, _eventActivity.CutForAllShrubs))
                    {
                        shrubToCutList.Add((Shrub)shrub);
                    }
                }
                // For example, 4 matching shrubs with CutRate 0.5 give (int)(0.5 * 4) = 2 removed
                // and 2 marked.
                shrubToCutList.RemoveRange(0, (int)((1 - _eventActivity.CutForAllShrubs.CutRate) * shrubToCutList.Count));
            }
            else
            {
                Dictionary<ShrubSpecies, List<Shrub>> shrubDictionary = new Dictionary<ShrubSpecies, List<Shrub>>();
                foreach (var shrub in _shrubForestEntityManager.Entities)
                {
                    ShrubData shrubData = (ShrubData)shrub.Data;

                    if (_eventActivity.CutForEachShrub.ContainsKey(shrubData.Species) && FilterShrubData(shrubData, _eventActivity.CutForEachShrub[shrubData.Species]))
                    {
                        if (!shrubDictionary.ContainsKey(shrubData.Species)) shrubDictionary[shrubData.Species] = new List<Shrub>();

                        shrubDictionary[shrubData.Species].Add((Shrub)shrub);
                    }
                }

                foreach (var shrubSpecies in shrubDictionary.Keys)
                {
                    List<Shrub> shrubList = shrubDictionary[shrubSpecies];
                    shrubList.RemoveRange(0, (int)((1 - _eventActivity.CutForEachShrub[shrubSpecies].CutRate) * shrubList.Count));
                    shrubToCutList.AddRange(shrubList);
                }
            }

            foreach (var tree in treeToCutList)
            {
                // Trees get the Cut mark type explicitly, whereas shrubs below go through
                // MarkForestEntity without one.
                _marker.MarkTree(tree, MarkType.Cut);
            }

            foreach (var shrub in shrubToCutList)
            {
                _marker.MarkForestEntity(shrub);
            }

            // The forest advances only after every selected entity has been marked, so the update
            // sees the new marks.
            _forestUpdater.UpdateForest(_eventActivity.Duration);
        }

        public UnityEvent OnStepStart { get; set; }

        public UnityEvent OnStepValidate { get; set; }

        public IStepValidator StepValidator { get; set; }

        #endregion

        #region Private

        /// <summary>
        /// A tree passes only if its zone is listed in the rule and its age, diameter at 130, and
        /// height all fall within the inclusive ranges. The first check that fails returns false.
        /// </summary>
        private bool FilterTreeData(TreeData treeData, TreeCut treeConsequence)
        {
            if (treeConsequence.Zones.Contains(treeData.TreeZone.ToScenarioZone()) == false)
            {
                return false;
            }
            if (IsInRange(treeData.Age, treeConsequence.AgeRange) == false)
            {
                return false;
            }
            if (IsInRange(treeData.DiameterAt130, treeConsequence.DiameterRange) == false)
            {
                return false;
            }
            if (IsInRange(treeData.Height, treeConsequence.SizeRange) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The shrub rule is zone membership only; size and age are not consulted.
        /// </summary>
        private bool FilterShrubData(ShrubData shrubData, ShrubCut shrubConsequence)
        {
            if (shrubConsequence.Zones.Contains(shrubData.Zone.ToScenarioZone()) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both bounds are inclusive, so a range with x = 10 and y = 20 accepts 10 and 20 and
        /// rejects 20.5.
        /// </summary>
        private bool IsInRange(float value, Vector2 range)
        {
            return value >= range.x && value <= range.y;
        }
        #endregion
    }
}
