/*
 * Validates a marking step using the cut or future marking totals, chosen by the task's mark type.
 * It sums the figures over the task's zones and compares them with a target for stems, basal area,
 * volume or average diameter. StartCheck subscribes to the matching change event and also checks
 * the current totals at once, so a target already met validates without waiting for a change.
 * Validate removes both handlers before calling OnValidate.
 */
using System;
using System.Linq;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using static BrivaTec.MisaRia.Simulator.Eden.EdenTypeTools;
using MarkType = BrivaTec.MisaRia.Common.Data.MarkType;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class MarkValidator : IStepValidator
    {
        public Action OnValidate { get; set; }

        private MarkTask _task;
        private IMarker _marker;

        public MarkValidator(MarkTask task)
        {
            _task = task;

            _marker = DependencyService.GetService<IMarker>();
        }

        public void StartCheck()
        {
            // A mark type other than Cut or Future subscribes to nothing, so the step never
            // validates.
            switch(_task.MarkType)
            {
                case MarkType.Cut :
                    _marker.OnCutMarkingChange += Check;
                    Check(_marker.CurrentCutMarkingInfo);
                    break;
                case MarkType.Future :
                    _marker.OnFutureMarkingChange += Check;
                    Check(_marker.CurrentFutureMarkingInfo);
                    break;
            }
        }

        private void Check(MarkingInfo markingInfo)
        {
            switch(_task.MarkValidation)
            {
                // Each case walks every LAND_TAG value and adds the per-zone figure only for zones
                // whose scenario zone is in the task's list.
                case MarkValidation.Stems:
                {
                        int nbMarked = 0;

                        foreach (LAND_TAG zone in Enum.GetValues(typeof(LAND_TAG)))
                        {
                            if (_task.Zones.Contains(zone.ToScenarioZone()))
                            {
                                nbMarked += markingInfo.CountByZone[zone];
                            }
                        }

                        // Stem counts must match exactly, while the other measures validate once
                        // they reach or pass their target.
                        if (nbMarked == _task.Stems)
                            Validate();
                        break;
                    }
                case MarkValidation.BasalArea:
                    {
                        float totalBasalArea = 0f;

                        foreach (LAND_TAG zone in Enum.GetValues(typeof(LAND_TAG)))
                        {
                            if (_task.Zones.Contains(zone.ToScenarioZone()))
                            {
                                totalBasalArea += markingInfo.SurfaceByZone[zone];
                            }
                        }

                        if (totalBasalArea >= _task.BasalArea)
                            Validate();

                        break;
                    }

                case MarkValidation.TotalVolume:
                    {
                        float totalVolume = 0f;

                        foreach (LAND_TAG zone in Enum.GetValues(typeof(LAND_TAG)))
                        {
                            if (_task.Zones.Contains(zone.ToScenarioZone()))
                            {
                                totalVolume += markingInfo.VolumeByZone[zone];
                            }
                        }

                        if (totalVolume >= _task.TotalVolume)
                            Validate();

                        break;
                    }

                case MarkValidation.AverageDiameter:
                    {
                        float totalDiameter = 0f;
                        int markedCount = 0;

                        foreach (LAND_TAG zone in Enum.GetValues(typeof(LAND_TAG)))
                        {
                            if (_task.Zones.Contains(zone.ToScenarioZone()))
                            {
                                // Diameters are summed across the chosen zones and divided by
                                // their combined stem count: 60 in one zone and 30 in another,
                                // with 3 stems in all, gives an average of 30.
                                totalDiameter += markingInfo.DiameterByZone[zone];
                                markedCount += markingInfo.CountByZone[zone];
                            }
                        }

                        // Checking markedCount first avoids dividing by zero when nothing in the
                        // chosen zones is marked.
                        if (markedCount > 0 && totalDiameter / markedCount >= _task.AverageDiameter)
                            Validate();

                        break;
                    }
            }
        }

        private void Validate()
        {
            // Both events are removed whatever the mark type; removing a handler that was never
            // added has no effect.
            _marker.OnCutMarkingChange -= Check;
            _marker.OnFutureMarkingChange -= Check;
            OnValidate();
        }
    }
}
