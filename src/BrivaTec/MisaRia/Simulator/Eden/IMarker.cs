/*
 * Defines the mark kinds and the marking contract. Trees and forest entities can be marked or
 * unmarked, cut and future selections are exposed as lists of int ids with their MarkingInfo, and
 * an event is raised for each change.
 */
using System;
using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Trees;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public enum MarkType
    {
        None,
        Future,
        Cut,
        Log,
        Skid,
        Full,
        Unblock
    }

    public interface IMarker
    {
        void MarkForestEntity(IForestEntity forestEntity);
        void Unmark(Tree tree);
        void MarkTree(Tree tree, MarkType markType);

        List<int> MarkedForCutTrees { get; }
        List<int> MarkedForFutureTrees { get; }

        MarkingInfo CurrentCutMarkingInfo { get; }
        MarkingInfo CurrentFutureMarkingInfo { get; }
        /// <summary>
        /// This is the only marking property that callers can also set.
        /// </summary>
        MarkingInfo TotalMarkingInfo { get; set; }

        event Action<MarkingInfo> OnCutMarkingChange;
        event Action<MarkingInfo> OnFutureMarkingChange;
    }
}
