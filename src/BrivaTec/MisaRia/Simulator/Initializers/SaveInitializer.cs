/*
 * Restores a saved plot state onto the loaded forest. It first replays the cut, log and future
 * mark interactions for each tree whose TreeData carries the matching flag. Then, if the session
 * has a save, it restores the marking totals, re-creates the equipment and replants the saplings.
 * The managers and the marker are resolved from DependencyService on each LoadSave call, so they
 * must be registered before it runs.
 */
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Interactions;
using BrivaTec.MisaRia.Simulator.Saves;
using BrivaTec.MisaRia.Simulator.Session;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.Framework.Core;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Initializers
{
    public class SaveInitializer : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField] private TreeManager _treeManager;
        [SerializeField] private MarkInteraction _cutMarkInteraction;
        [SerializeField] private MarkInteraction _logMarkInteraction;
        [SerializeField] private MarkInteraction _futureMarkInteraction;

        #endregion Serialized Fields

        #region Private Fields and Properties

        private ForestEquipmentManager _forestEquipmentManager;
        private TreePlantManager _treePlantManager;
        private IMarker _marker;
        private Save _save;

        #endregion Private Fields and Properties

        #region Public Methods

        /// <summary>
        /// Load the save file content to the current plot state
        /// </summary>
        public void LoadSave()
        {
            _save = CurrentSession.Save;
            _forestEquipmentManager = DependencyService.GetService<ForestEquipmentManager>();
            _treePlantManager = DependencyService.GetService<TreePlantManager>();
            _marker = DependencyService.GetService<IMarker>();

            // This loop runs before the null-save check, so trees flagged in their TreeData are
            // re-marked even when there is no save. A tree with several flags receives each
            // interaction in the order cut, log, future.
            foreach (var tree in _treeManager.TreeList)
            {
                //reload tree states
                //we cannot give dates as these interactions are recalculating part of their animations
                if (tree.TreeData.IsMarkedForCut) _cutMarkInteraction.Interact(tree);
                if (tree.TreeData.IsMarkedForLog) _logMarkInteraction.Interact(tree);
                if (tree.TreeData.IsMarkedForFuture) _futureMarkInteraction.Interact(tree);
            }

            // Without a save, only the tree marks above are restored.
            if (_save == null) return;

            //reload markings
            if (_save.TotalMarkingInfo != null)
            {
                // When the save has no totals, the marker keeps its current values.
                _marker.TotalMarkingInfo = _save.TotalMarkingInfo;
            }

            //restore equipment states
            foreach (var equipmentData in _save.Equipments)
            {
                // Each equipment entry is rebuilt from its stored type, position, rotation, scale
                // and area.
                _forestEquipmentManager.LoadEquipment(equipmentData.EquipmentType, equipmentData.Position,
                    equipmentData.Rotation, equipmentData.Scale, equipmentData.Area);
            }

            //plant saplings
            foreach (var saplingData in _save.Saplings)
            {
                // Saplings are replanted with their species, position and protection state.
                _treePlantManager.PlantTree(saplingData.TreeSpecies, saplingData.Position, saplingData.IsProtected);
            }
        }

        #endregion Public Methods
    }
}
