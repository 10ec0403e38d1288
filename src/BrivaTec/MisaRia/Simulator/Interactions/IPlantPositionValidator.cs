using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    /// <summary>
    /// Interface to validate plant position
    /// </summary>
    public interface IPlantPositionValidator
    {
        bool IsValid { get; }
        /// <summary>
        /// Raised with a bool that accompanies changes of IsValid.
        /// </summary>
        event System.Action<bool> OnPositionValidValueChange;
    }
}
