/*
 * Turns a task into a scenario step. It picks a validator from the task's type and forwards the
 * validator's OnValidate to OnStepValidate. The validator is created in the constructor but only
 * starts checking when StartStep calls StartCheck. Task types without a dedicated validator get an
 * AutomaticValidator.
 */
using System;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using UnityEngine;
using UnityEngine.Events;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using Newtonsoft.Json;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class TaskScenarioStep : IScenarioStep
    {
        private ITask _task;

        public TaskScenarioStep(ITask task)
        {
            // The events must exist before SetStepValidator runs, because the subscription at the
            // end of that method reads OnStepValidate.
            OnStepStart = new UnityEvent();
            OnStepValidate = new UnityEvent();
            _task = task;
            SetStepValidator(task.Type);
        }

        private void SetStepValidator(TaskType taskType)
        {
            switch (taskType)
            {
                case TaskType.OpenResource:
                    // Each cast relies on the task's concrete class matching its Type value; a
                    // mismatch throws InvalidCastException here, in the constructor.
                    StepValidator = new OpenResourceValidator((OpenResourceTask)_task);
                    break;
                case TaskType.UpdateForest:
                    StepValidator = new UpdateForestValidator((UpdateForestTask)_task);
                    break;
                case TaskType.Mark:
                    StepValidator = new MarkValidator((MarkTask)_task);
                    break;
                case TaskType.AddArea:
                    StepValidator = new AddAreaValidator((AddAreaTask)_task);
                    break;
                case TaskType.AddEquipment:
                    StepValidator = new AddEquipmentValidator((AddEquipmentTask)_task);
                    break;
                case TaskType.Plant:
                    StepValidator = new PlantValidator((PlantTask)_task);
                    break;
                
                // Any task type not listed above, including future ones, falls back to
                // AutomaticValidator.
                default:
                    StepValidator = new AutomaticValidator();
                    break;
            }
            // With this bridge, every validator's OnValidate raises OnStepValidate, so scenario
            // listeners only need to watch the step.
            StepValidator.OnValidate += OnStepValidate.Invoke;
        }

        #region IScenarioStep

        public string ID { get; set; }

        public int StepIndex { get; set; }

        public bool IsValidated { get; set; }

        public void StartStep()
        {
            // Validation cannot happen before this call, because the validators subscribe to their
            // triggers only in StartCheck.
            StepValidator.StartCheck();
        }       

        public UnityEvent OnStepStart { get; set; }

        public UnityEvent OnStepValidate { get; set; }

        public IStepValidator StepValidator { get; set; }
        #endregion
    }
}
