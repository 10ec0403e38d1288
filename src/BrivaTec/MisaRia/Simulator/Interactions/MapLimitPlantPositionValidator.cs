/*
 * Marks its object's position valid only while x and z are both strictly between 0 and 100, so x =
 * 0 or x = 100 is invalid. The event is raised only when that result changes.
 */
using System;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class MapLimitPlantPositionValidator : MonoBehaviour, IPlantPositionValidator
    {
        public event Action<bool> OnPositionValidValueChange;

        public bool IsValid { get; private set; } = true;
        
        private void Update()
        {
            Vector3 pos = transform.position;
            bool newValidValue = pos.x is < 100 and > 0 && pos.z is < 100 and > 0;

            if (IsValid != newValidValue)
            {
                IsValid = newValidValue;
                OnPositionValidValueChange?.Invoke(IsValid);
            }
        }
    }
}
