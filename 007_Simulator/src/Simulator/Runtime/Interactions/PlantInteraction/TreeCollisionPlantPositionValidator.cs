using System;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class TreeCollisionPlantPositionValidator : MonoBehaviour, IPlantPositionValidator
    {
        public bool IsValid { get; private set; } = true;
        
        public event Action<bool> OnPositionValidValueChange;
        
        private void OnTriggerEnter(Collider other)
        {
            OnPositionValidValueChange?.Invoke(false);
            IsValid = false;
        }

        private void OnTriggerExit(Collider other)
        {
            IsValid = true;
            OnPositionValidValueChange?.Invoke(true);
        }
    }
}
