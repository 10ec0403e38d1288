/*
 * Validates a planting step by counting saplings planted after StartCheck that lie in a task zone
 * and belong to one of the task's tree species. The step validates when that count reaches the
 * task number.
 */
using System;
using System.Linq;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Trees;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class PlantValidator : IStepValidator
    {
        public Action OnValidate { get; set; }

        private PlantTask _task;
        private TreePlantManager _treePlantManager;
        private int _saplingCount;

        public PlantValidator(PlantTask task)
        {
            _task = task;

            _treePlantManager = DependencyService.GetService<TreePlantManager>();
        }

        public void StartCheck()
        {
            _saplingCount = 0;
            _treePlantManager.OnTreePlant += AddSapling;
        }

        private void AddSapling(Sapling sapling)
        {
            if(!_task.Zones.Contains(sapling.Zone.ToScenarioZone()))
                return;

            if(!_task.TreeSpecies.Contains(sapling.TreeSpecies))
                return;

            _saplingCount++;

            // Equality means validation fires once: with Number 2, the second matching sapling
            // validates, and later ones leave the count above 2.
            if(_saplingCount == _task.Number)
                OnValidate();
        }
    }
}
