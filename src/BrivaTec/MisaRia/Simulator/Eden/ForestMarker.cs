/*
 * Tracks which trees are marked for cutting and which for keeping, copying each mark into the
 * native Eden entity and into running MarkingInfo totals. MarkTree and Unmark keep the id lists,
 * the current MarkingInfo objects and the native mark in step, move a tree from one category to
 * the other when needed, and raise change events. The current lists and infos are reset whenever
 * the forest updater raises OnForestUpdate. TotalMarkingInfo carries across updates.
 */
using System;
using System.Collections.Generic;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestMarker : IMarker
    {
        public List<int> MarkedForCutTrees { get; private set; } = new List<int>();

        public List<int> MarkedForFutureTrees { get; private set; } = new List<int>();

        public event Action<MarkingInfo> OnCutMarkingChange;
        public event Action<MarkingInfo> OnFutureMarkingChange;

        private IForestUpdater _forestUpdater;

        public MarkingInfo CurrentCutMarkingInfo { get; private set; } = new MarkingInfo();

        public MarkingInfo CurrentFutureMarkingInfo { get; private set; } = new MarkingInfo();

        /// <summary>
        /// ResetCurrentMarkings leaves this alone, so it accumulates cut-marked trees over
        /// successive updates. A tree is removed from it only when its cut mark is removed.
        /// </summary>
        public MarkingInfo TotalMarkingInfo { get; set; } = new MarkingInfo();

        /// <summary>
        /// IForestUpdater must already be registered, as ForestDataProvider.Awake does, before this
        /// constructor runs.
        /// </summary>
        public ForestMarker()
        {
            _forestUpdater = DependencyService.GetService<IForestUpdater>();
            _forestUpdater.OnForestUpdate += ResetCurrentMarkings;
        }

        /// <summary>
        /// Replaces the info objects instead of clearing them, so anyone holding the earlier
        /// instances keeps the old figures. Native marks are left as they are.
        /// </summary>
        private void ResetCurrentMarkings(int years)
        {
            CurrentCutMarkingInfo = new MarkingInfo();
            CurrentFutureMarkingInfo = new MarkingInfo();
            MarkedForCutTrees.Clear();
            MarkedForFutureTrees.Clear();
        }

        /// <summary>
        /// Sets only the native cut mark. The id lists, MarkingInfo totals and events stay
        /// unchanged.
        /// </summary>
        public void MarkForestEntity(IForestEntity forestEntity)
        {
            EdenInterface.EntitySetMark(forestEntity.Data.Pointer, EdenInterface.MarkTypeCut());

        }

        public void Unmark(Tree tree)
        {
            int id = tree.TreeData.Id;
            // The current mark is read before it is cleared, because it decides which list and
            // totals the tree leaves. Both change events fire even when the tree had no mark.
            int entityMark = EdenInterface.EntityMark(tree.Data.Pointer);
            EdenInterface.EntitySetMark(tree.Data.Pointer, EdenInterface.MarkTypeNone());
            if (entityMark == EdenInterface.MarkTypeKeep())
            {
                MarkedForFutureTrees.Remove(id);
                CurrentFutureMarkingInfo.RemoveTree(tree);
            }
            else if (entityMark == EdenInterface.MarkTypeCut() || entityMark == EdenInterface.MarkTypeLog())
            {
                MarkedForCutTrees.Remove(id);
                CurrentCutMarkingInfo.RemoveTree(tree);
                TotalMarkingInfo.RemoveTree(tree);
            }

            this.OnCutMarkingChange?.Invoke(CurrentCutMarkingInfo);
            this.OnFutureMarkingChange?.Invoke(CurrentFutureMarkingInfo);
        }

        public void MarkTree(Tree tree, MarkType markType)
        {
            int id = tree.TreeData.Id;
            int edenMark = EdenInterface.MarkTypeNone();
            // Cut and Log share one list and one set of totals, so switching a tree between them
            // changes only the native mark.
            if (markType == MarkType.Cut || markType == MarkType.Log)
            {
                if (MarkedForFutureTrees.Remove(id))
                {
                    CurrentFutureMarkingInfo.RemoveTree(tree);
                    this.OnFutureMarkingChange?.Invoke(CurrentFutureMarkingInfo);
                }

                // The Contains check stops a tree from being counted twice when it is marked
                // again.
                if (!MarkedForCutTrees.Contains(id))
                {
                    MarkedForCutTrees.Add(id);
                    CurrentCutMarkingInfo.AddTree(tree);
                    TotalMarkingInfo.AddTree(tree);
                }

                edenMark = ((markType == MarkType.Cut)
                    ? EdenInterface.MarkTypeCut()
                    : EdenInterface.MarkTypeLog());
            }
            else
            {
                // Any MarkType other than Cut or Log is treated as keep. Keeping a tree that is
                // already kept returns early, so neither the native mark nor any event changes.
                if (MarkedForFutureTrees.Contains(id))
                {
                    return;
                }

                if (MarkedForCutTrees.Remove(id))
                {
                    CurrentCutMarkingInfo.RemoveTree(tree);
                    TotalMarkingInfo.RemoveTree(tree);
                    this.OnCutMarkingChange?.Invoke(CurrentCutMarkingInfo);
                }

                CurrentFutureMarkingInfo.AddTree(tree);
                MarkedForFutureTrees.Add(id);
                edenMark = EdenInterface.MarkTypeKeep();
            }

            EdenInterface.EntitySetMark(tree.Data.Pointer, edenMark);
            if (markType == MarkType.Cut || markType == MarkType.Log)
            {
                this.OnCutMarkingChange?.Invoke(CurrentCutMarkingInfo);
            }
            else
            {
                this.OnFutureMarkingChange?.Invoke(CurrentFutureMarkingInfo);
            }
        }
    }
}
