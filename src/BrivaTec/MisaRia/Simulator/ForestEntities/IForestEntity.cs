using UnityEngine;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using Sirenix.Serialization;
using System;
using Unity.Mathematics;

namespace BrivaTec.MisaRia.Simulator.ForestEntities
{
    /// <summary>
    /// Interface to encapsulate a vegetal entity. A vegetal entity (tree, shrub)
    /// is composed of several data like species, density etc and instantiated objects
    /// corresponding to this vegetal entity.
    /// </summary>
    public interface IForestEntity
    {   
        /// <summary>
        /// Index to define the variation of an object
        /// Ex : If a tree is "Fir", to choose if we have to spawn "Fir_01" or "Fir_02"
        /// </summary>
        int VariationIndex { get; set; }

        /// <summary>
        /// Method to deactivate all renderers of all recursive child
        /// </summary>
        void DeactivateAllRenderers();

        /// <summary>
        /// Method to update game object, related to data
        /// </summary>
        void ApplyData();

        /// <summary>
        /// Getter of readonly Unity's GameObject
        /// </summary>
        GameObject GameObject { get; }

        /// <summary>
        /// Return true if Object is visible
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// Data record behind this entity. ApplyData updates the game object from it.
        /// </summary>
        IForestEntityData Data { get; set; }
    }
}
