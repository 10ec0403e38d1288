/*
 * Invalidates a position while its trigger overlaps any collider. It counts entries and exits, so
 * it turns valid again only when the count returns to zero.
 */
using System;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class TreeCollisionPlantPositionValidator : MonoBehaviour, IPlantPositionValidator
    {
        public bool IsValid { get; private set; } = true;
        
        public event Action<bool> OnPositionValidValueChange;

        private int _overlapCount;
        
        private void OnTriggerEnter(Collider other)
        {
            _overlapCount++;
            OnPositionValidValueChange?.Invoke(false);
            IsValid = false;
        }

        private void OnTriggerExit(Collider other)
        {
            _overlapCount--;
            IsValid = _overlapCount == 0;
            OnPositionValidValueChange?.Invoke(IsValid);
        }

        private void OnDisable()
        {
            // Disabling clears the count; IsValid is left as it was.
            _overlapCount = 0;
        }
    }
}
