/*
 * Routes clicks on forest entities and on the ground to the active interaction mode, and
 * broadcasts cancel and forest-update events. Map modes are kept apart: selecting one runs it at
 * once without touching the forest or ground modes. Any other mode cancels everything current
 * first. The forest mode defaults to Select, and choosing a ground mode resets it to Select.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
	public class InteractionManager : SerializedMonoBehaviour
	{
		/// <summary>
		/// Set in Awake; the last instance to wake replaces any earlier one.
		/// </summary>
		public static InteractionManager Instance { get; private set; }

		[SerializeField] private Dictionary<Interaction, IForestInteraction> _forestInteractionDictionary;
		[SerializeField] private Dictionary<Interaction, IGroundInteraction> _groundInteractionDictionary;
		[SerializeField] private Dictionary<Interaction, IMapInteraction> _mapInteractionDictionary;
		
		[SerializeField] private InputActionReference _cancelInteractionAction;
		
		private IForestInteraction _currentForestInteraction;
		private IGroundInteraction _currentGroundInteraction;
		private IMapInteraction _currentMapInteraction;
		
		private void Awake()
		{
			Instance = this;
			// Select must be a key in the forest dictionary, because it is read by index here and
			// again in SetCurrentMode.
			_currentForestInteraction = _forestInteractionDictionary[Interaction.Select];
			_cancelInteractionAction.action.performed += CancelInteraction;
		}

		private void OnDestroy()
		{
			_cancelInteractionAction.action.performed -= CancelInteraction;
		}
		
		private void CancelInteraction(InputAction.CallbackContext callbackContext)
		{
			_currentForestInteraction?.CancelInteraction();
			_currentGroundInteraction?.CancelInteraction();
			_currentMapInteraction?.CancelInteraction();
		}

		public void SetCurrentMode(Interaction interaction)
		{
			if (_mapInteractionDictionary.ContainsKey(interaction))
			{
				// A map mode only replaces the current map interaction and triggers it. The forest
				// and ground modes stay as they were and are not cancelled.
				_mapInteractionDictionary.TryGetValue(interaction, out _currentMapInteraction);
				_currentMapInteraction?.Interact();
			}
			else
			{
				// Cancels all current modes before switching. If the mode is in no dictionary, the
				// previous forest and ground modes stay current after this cancel.
				CancelInteraction(default);
                
				if (_forestInteractionDictionary.TryGetValue(interaction, out var forestInteraction))
				{
					_currentForestInteraction = forestInteraction;
					_currentGroundInteraction = null;
				}
                
				if(_groundInteractionDictionary.TryGetValue(interaction, out var groundInteraction))
				{
					_currentGroundInteraction = groundInteraction;
					// A ground mode runs alongside Select, so entity clicks still select while
					// ground clicks go to the ground mode.
					_currentForestInteraction = _forestInteractionDictionary[Interaction.Select];
				}
			}
		}

		public void Interact(IForestEntity forestEntity)
		{
			_currentForestInteraction?.Interact(forestEntity);
		}

		public void Interact(Vector3 position)
		{
			_currentGroundInteraction?.Interact(position);
		}

		public void OnForestUpdate()
		{
			// Every registered forest interaction is notified, not just the current one, so state
			// left over in an inactive mode is cleared too. Only the current ground and map modes
			// are notified.
			foreach (var forestInteraction in _forestInteractionDictionary.Values)
			{
				forestInteraction.OnForestUpdate();
			}
			
			_currentGroundInteraction?.OnForestUpdate();
			_currentMapInteraction?.OnForestUpdate();
		}
	}
}
