/*
 * Validates an add-equipment scenario step by counting equipment that lies in one of the task's
 * zones and has the task's equipment type. StartCheck resets the tracked list and subscribes to
 * the manager's add and remove events. Every add or remove triggers a full recount. When the count
 * equals the task number, both handlers unsubscribe and OnValidate fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.Eden;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class AddEquipmentValidator : IStepValidator
    {
        public Action OnValidate { get; set; }

        private AddEquipmentTask _task;
        private ForestEquipmentManager _forestEquipmentManager;
        private List<ForestEquipment> _equipments = new List<ForestEquipment>();

        public AddEquipmentValidator(AddEquipmentTask task)
        {
            _task = task;

            _forestEquipmentManager = DependencyService.GetService<ForestEquipmentManager>();
        }

        public void StartCheck()
        {
            // Clearing first means only equipment added after this call is counted; equipment
            // already in the forest is ignored.
            _equipments.Clear();

            _forestEquipmentManager.OnEquipmentAdd += AddEquipment;
            _forestEquipmentManager.OnEquipmentRemove += RemoveEquipment;
        }

        private void AddEquipment(ForestEquipment forestEquipment)
        {
            _equipments.Add(forestEquipment);
            Check();
        }

        private void RemoveEquipment(ForestEquipment forestEquipment)
        {
            _equipments.Remove(forestEquipment);

            Check();
        }

        private void Check()
        {
            int matching = 0;
            foreach(var equipment in _equipments)
            {
                if (_task.Zones.Contains(equipment.Zone.ToScenarioZone()) &&
                    _task.EquipmentType == equipment.Type.ToScenarioEquipmentType())
                {
                    matching++;
                }
            }

            // This is exact equality: with Number 3, a fourth matching item skips validation until
            // one is removed and the count is back to 3.
            if(matching == _task.Number)
            {
                _forestEquipmentManager.OnEquipmentAdd -= AddEquipment;
                _forestEquipmentManager.OnEquipmentRemove -= RemoveEquipment;
                OnValidate();
            }
        }
    }
}
