/*
 * Waits for a fence to be added whose size covers the task's required size, then fires OnValidate.
 * StartCheck subscribes AddArea to the equipment manager's add event. The first qualifying fence
 * unsubscribes the handler before it invokes OnValidate, so any later additions are ignored.
 */
using System;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.Interactions;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class AddAreaValidator : IStepValidator
    {
        private AddAreaTask _task;
        private ForestEquipmentManager _forestEquipmentManager;
        public AddAreaValidator(AddAreaTask task)
        {
            _task = task;
            _forestEquipmentManager = DependencyService.GetService<ForestEquipmentManager>();
        }

        public void StartCheck()
        {
            _forestEquipmentManager.OnEquipmentAdd += AddArea;
        }

        private void AddArea(ForestEquipment forestEquipment)
        {
            if (forestEquipment.Type != InternalEquipmentType.Fence) { return; }
            // Both dimensions must meet or exceed the target. For example, a 10x4 fence fails a
            // 5x5 task, while a 5x5 fence passes it.
            if (forestEquipment.Size.x >= _task.Size.x && forestEquipment.Size.y >= _task.Size.y)
            {
                _forestEquipmentManager.OnEquipmentAdd -= AddArea;
                OnValidate();
            }

        }

        public Action OnValidate { get; set; }
    }
}
