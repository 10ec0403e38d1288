/*
 * Contract for a check that starts on demand and reports success through OnValidate.
 */
using System;

namespace BrivaTec.Framework.ScenarioSystem
{
    public interface IStepValidator
    {
        void StartCheck();

        Action OnValidate { get; set; }
    }
}
