/*
 * Preview sapling whose validity combines every IPlantPositionValidator in its list. The result is
 * shown by swapping the mesh material between the valid and the invalid one.
 */
using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.Trees;
using Sirenix.OdinInspector;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class SaplingPlaceholder : SerializedMonoBehaviour
    {
        [SerializeField] private Material _validMaterial;
        [SerializeField] private Material _invalidMaterial;
        [SerializeField] private MeshRenderer _meshRenderer;
        [SerializeField] private List<IPlantPositionValidator> _plantPositionValidators;

        private bool _isValid = true;
        
        public bool IsValid
        {
            get => _isValid;
            private set
            {
                _isValid = value;
                _meshRenderer.material = value ? _validMaterial : _invalidMaterial;
            }
        }

        private void Start()
        {
            // Start subscribes to each validator; validity stays true until one of them reports.
            foreach (IPlantPositionValidator plantPositionValidator in _plantPositionValidators)
            {
                plantPositionValidator.OnPositionValidValueChange += CheckValidation;
            }
        }

        /// <summary>
        /// A false report invalidates at once. A true report restores validity only when every
        /// validator currently reports valid, so clearing one check cannot hide another that still
        /// fails.
        /// </summary>
        private void CheckValidation(bool value)
        {
            if (!value)
            {
                IsValid = false;
                return;
            }     
            
            foreach (IPlantPositionValidator plantPositionValidator in _plantPositionValidators)
            {
                if (!plantPositionValidator.IsValid)
                {
                    IsValid = false;
                    return;
                }
            }
            
            IsValid = true;
        }
    }
}
