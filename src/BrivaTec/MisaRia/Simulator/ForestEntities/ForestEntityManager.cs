/*
 * Rebuilds the visible set of forest entities from a collection of data records. UpdateData
 * returns every current entity to the pool and clears the lookup. It then picks a variation for
 * each record, takes a matching pooled object, applies the data, wires its click to the
 * interaction manager and, if batch rendering is on, registers all entities with the batch
 * renderer. The same variation index is written to the data, the pooled object and the pool queue,
 * which keeps return and highlight consistent.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using BrivaTec.Framework.Interaction;
using BrivaTec.MisaRia.Simulator.Interactions;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.MisaRia.Simulator.ForestEntities
{
	public class ForestEntityManager : SerializedMonoBehaviour
	{
		/// <summary>
		/// Only the list's starting capacity; more entities than this simply make the list grow.
		/// </summary>
		private const int MAX_COUNT = 2500;

		[SerializeField] private ForestEntityPool _entityPool;
		[SerializeField] private bool _useBRG;
		[SerializeField] private ForestEntityBrg _entityBrg;
		[Tooltip("Used to verify the BRG transforms are correctly set up.")]
		[SerializeField] private bool _drawWithBothSystems;
		[SerializeField] private IVariationIndexCalculator _variationIndexCalculator;
		private InteractionManager _interactionManager;

		public List<IForestEntity> Entities => _entities;

		private readonly List<IForestEntity> _entities = new (MAX_COUNT);
		private readonly Dictionary<int, IForestEntity> _entityDictionary = new ();

		private void Start()
		{
			_interactionManager = InteractionManager.Instance;
		}

		public void UpdateData(IEnumerable<IForestEntityData> forestEntityDatas)
		{
			foreach (var forestEntity in _entities)
			{
				// Each entity goes back to the queue for its own species and variation, the same
				// one it was taken from.
				_entityPool.ReturnObjectToPool(forestEntity.Data.SpeciesName, forestEntity.VariationIndex,
					forestEntity);
			}

			_entities.Clear();
			_entityDictionary.Clear();

			foreach (var forestEntityData in forestEntityDatas)
			{
				AddForestEntity(forestEntityData);
			}

			if (_useBRG)
			{
				// The batch renderer is initialised once, after all entities exist, so every
				// transform is registered before the renderers build their data.
				_entityBrg.Init(_entities);
			}
		}

		private void AddForestEntity(IForestEntityData forestEntityData)
		{
			var variationIndex = 0;
			if (_variationIndexCalculator != null)
			{
				// The pool reports the highest valid index, not a count: for three prefabs the
				// calculator receives 2.
				variationIndex = _variationIndexCalculator.CalculateVariationIndex(forestEntityData,
					_entityPool.GetNumberOfVariations(forestEntityData.SpeciesName));
			}

			// The choice is stored on the data so highlighting later finds the same renderer slot.
			forestEntityData.VariationIndex = variationIndex;
			
			var forestEntity = _entityPool.GetObjectFromPool(forestEntityData.SpeciesName, variationIndex);
			forestEntity.Data = forestEntityData;
			forestEntity.ApplyData();

			var raycastInteractiveItem = forestEntity.GameObject.GetComponentInChildren<RaycastInteractiveItem>();
			// Pooled objects are reused. Without clearing first, a reused object would also fire
			// the click handlers it was given for earlier entities.
			raycastInteractiveItem.OnClickEnd.RemoveAllListeners();
			raycastInteractiveItem.OnClickEnd.AddListener((object o) => _interactionManager.Interact(forestEntity));
			// A duplicate Id throws here, after the pooled object has already been taken but
			// before it is added to _entities.
			_entityDictionary.Add(forestEntityData.Id, forestEntity);
			_entities.Add(forestEntity);
			
			// for debugging BRG transforms
			if(_useBRG && !_drawWithBothSystems) forestEntity.DeactivateAllRenderers();
		}
	}
}
