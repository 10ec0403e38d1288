/*
 * Lists the interaction modes the user can pick. The three interfaces differ only in what Interact
 * receives: a forest entity, a ground position, or nothing for map interactions. Each interface
 * also has a cancel hook and a forest update hook.
 */
using BrivaTec.MisaRia.Simulator.ForestEntities;
using System;
using BrivaTec.MisaRia.Common.Data;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    [Serializable]
    public enum Interaction
    {
        Select,
        MarkForCut,
        MarkForFuture,
        MarkZone,
        PlantSingle,
        PlantLine,
        PlantArea,
        MeasureLine,
        MeasureCircle,
        CutTree,
        CutBranch,
        AreaCreation,
        EquipmentCreation,
        MultipleSelect,
        Unmark,
        MarkForLog
    }

    public interface IForestInteraction
    {
        void Interact(IForestEntity forestEntity);
        void CancelInteraction();
        void OnForestUpdate();
    }

    public interface IGroundInteraction
    {
        void Interact(Vector3 position);
        void CancelInteraction();
        void OnForestUpdate();
    }

    public interface IMapInteraction
    {
        void Interact();
        void CancelInteraction();
        void OnForestUpdate();
    }
}
