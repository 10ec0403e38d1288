/*
 * Places a preview of one equipment type where the ground was clicked, tilts it to the terrain
 * normal and adds a user yaw. It spawns a real instance through the equipment manager when
 * confirmed. The dictionary entries themselves act as previews and are switched on and off. Start
 * must run before any other member, because it picks the first preview and fetches the services.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Simulator.Cameras;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.Interactions.UI;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
	public class CreateEquipmentInteraction : SerializedMonoBehaviour, IGroundInteraction
	{
		/// <summary>
		/// Maps each equipment type to the object used as its placement preview. The object is
		/// moved and activated directly rather than instantiated.
		/// </summary>
		[SerializeField] private Dictionary<InternalEquipmentType, ForestEquipment> _equipmentPrefabs;
		[SerializeField] private EquipmentCreationUI _equipmentCreationUI;
		[SerializeField] private CircularArea _circularArea;
		[Tooltip("Used to align the equipments with the terrain")]
		[SerializeField] private UnityEngine.Terrain _terrain;

		private ForestEquipment _currentEquipment;
		private float _rectangleWidth;
		private float _rectangleHeight;
		private CameraManager _cameraManager;
		/// <summary>
		/// The last clicked ground position. Type changes and rotation updates reuse it.
		/// </summary>
		private Vector3 _equipmentPosition;
		private float _equipmentRotation;
		private InternalEquipmentType _currentEquipmentType;

		public InternalEquipmentType CurrentEquipmentType
		{
			get => _currentEquipmentType;
			set
			{
				// Hides the old preview, then moves the new one to the stored position and shows
				// it. The new preview is shown even when no placement is in progress.
				_currentEquipment.gameObject.SetActive(false);
				_currentEquipmentType = value;
				_currentEquipment = _equipmentPrefabs[_currentEquipmentType];
				
				_currentEquipment.transform.position = _equipmentPosition;
				UpdateEquipmentRotation();
				
				_currentEquipment.gameObject.SetActive(true);
			}
		}
		
		public float Rotation
		{
			get => _equipmentRotation;
			set
			{ 
				_equipmentRotation = value;
				UpdateEquipmentRotation();
			}
		}

		private ForestEquipmentManager _forestEquipmentManager;

		private void Start()
		{
			_cameraManager = DependencyService.GetService<CameraManager>();
			_forestEquipmentManager = DependencyService.GetService<ForestEquipmentManager>();
			// The preview starts as the entry for the field's initial value, which is the enum
			// default unless serialized otherwise; that key must exist in the dictionary.
			_currentEquipment = _equipmentPrefabs[_currentEquipmentType];
		}

		public void Interact(Vector3 position)
		{
			_equipmentPosition = position;
			
			_equipmentCreationUI.Show();
			
			_currentEquipment.gameObject.SetActive(true);
			_currentEquipment.transform.position = _equipmentPosition;
			_circularArea.Show(position);
			
			UpdateEquipmentRotation();
		}

		private void UpdateEquipmentRotation()
		{
			var terrainTransform = _terrain.transform;
			var terrainPosition = terrainTransform.position;
			var terrainData = _terrain.terrainData;

			// GetInterpolatedNormal expects coordinates normalised from 0 to 1 across the terrain.
			// For a terrain at x 0 with size 200, a position at x 50 gives 0.25.
			var adjustedX = (_equipmentPosition.x - terrainPosition.x) / terrainData.size.x;
			var adjustedZ = (_equipmentPosition.z - terrainPosition.z) / terrainData.size.z;
            
			// Setting up first tilts the preview to the slope. Multiplying by the yaw then turns
			// it about that tilted axis, so the user rotation stays relative to the ground.
			_currentEquipment.transform.up = _terrain.terrainData.GetInterpolatedNormal(adjustedX, adjustedZ);
			_currentEquipment.transform.rotation *= Quaternion.Euler(0, _equipmentRotation, 0f);
		}

		public void CancelInteraction()
		{
			_equipmentCreationUI.Hide();
			_currentEquipment.gameObject.SetActive(false);
			_circularArea.Hide();
		}

		public void OnForestUpdate()
		{
			_equipmentCreationUI.Hide();
			_currentEquipment.gameObject.SetActive(false);
			// Unlike CancelInteraction, this leaves hiding the circle to the area's own
			// forest-update handling.
			_circularArea.OnForestUpdate();
		}

		public void CreateEquipment()
		{
			// The spawned equipment copies the preview's position and tilted rotation, with unit
			// scale.
			_forestEquipmentManager.SpawnEquipment(_currentEquipmentType, 
				_currentEquipment.transform.position, _currentEquipment.transform.rotation, Vector3.one);
			_equipmentCreationUI.Hide();
			_currentEquipment.gameObject.SetActive(false);
			_circularArea.Hide();
		}
	}
}
