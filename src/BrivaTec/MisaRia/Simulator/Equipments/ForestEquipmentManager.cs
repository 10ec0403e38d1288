/*
 * Creates, tracks and removes forest equipment instances. It registers itself with
 * DependencyService in Awake, and Init must then resolve the area creator and zone provider before
 * any spawn, load or removal. Spawning builds a vegetation-selecting area, instantiates the prefab
 * for the type, records it and raises events. Loading reuses stored area data and raises none.
 * Each instance's OnEquipmentDelete is wired back to RemoveEquipment, which deletes its area and
 * raises the change events.
 */
using System;
using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.Eden;
using Sirenix.OdinInspector;
using BrivaTec.Framework.Core;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.MisaRia.Simulator.Equipments
{
    public class ForestEquipmentManager : SerializedMonoBehaviour
    {
        /// <summary>
        /// Holds every spawned or loaded instance until RemoveEquipment takes it out.
        /// </summary>
        public List<ForestEquipment> ForestEquipments { get; } = new();
        
        /// <summary>
        /// Looked up by type on every spawn and load, so a type without an entry throws
        /// KeyNotFoundException.
        /// </summary>
        [SerializeField]
        private Dictionary<InternalEquipmentType, ForestEquipment> _equipmentPrefabs;
        
        /// <summary>
        /// Read only by SpawnEquipment; Circle selects a circular area and any other value a
        /// rectangle.
        /// </summary>
        [SerializeField]
        private Dictionary<InternalEquipmentType, AreaType> _equipmentAreaType;
        
        /// <summary>
        /// Invoked after spawns and removals, never by LoadEquipment.
        /// </summary>
        [SerializeField]
        public UnityEvent OnEquipmentListChange;

        public event Action<ForestEquipment> OnEquipmentAdd;
        public event Action<ForestEquipment> OnEquipmentRemove;
        private IAreaCreator _areaCreator;
        private IZoneProvider _zoneProvider;

        private void Awake()
        {
            DependencyService.RegisterService(this);
        }

        /// <summary>
        /// SpawnEquipment, LoadEquipment and RemoveEquipment all use these two references, so this
        /// must run first.
        /// </summary>
        public void Init()
        {
            _areaCreator = DependencyService.GetService<IAreaCreator>();
            _zoneProvider = DependencyService.GetService<IZoneProvider>();
        }

        /// <summary>
        /// Deletes the stored area along with the list entry; the listeners run after both,
        /// list-change first. The game object itself is not destroyed here.
        /// </summary>
        public void RemoveEquipment(ForestEquipment equipment)
        {
            ForestEquipments.Remove(equipment);
            _areaCreator.DeleteArea(equipment.AreaData);
            OnEquipmentListChange.Invoke();
            OnEquipmentRemove?.Invoke(equipment);
        }
 
        public ForestEquipment SpawnEquipment(InternalEquipmentType equipmentType, Vector3 position, Quaternion rotation,
            Vector3 scale)
        {
            AreaData areaData;
            
            // A circle is always radius 2.5 around the x/z position and ignores scale and
            // rotation. A rectangle takes its size from scale.x and scale.z and its angle from the
            // yaw. For example, scale (4,1,6) with 90° yaw passes 4, 6 and 90.
            if(_equipmentAreaType[equipmentType] == AreaType.Circle)
            {
                areaData = _areaCreator.CreateCircleArea(position.x, position.z, 2.5f,
                    new AreaSelectParameters
                    {
                        SelectStumps = true,
                        SelectShrubs = true,
                        SelectTrees = true,
                        SelectDeadTrees = true,
                        SelectSubVegetation = true
                    }, true);
            }
            else
            {
                areaData = _areaCreator.CreateRectangleArea(position.x, position.z, scale.x, scale.z, rotation.eulerAngles.y,
                    new AreaSelectParameters
                    {
                        SelectStumps = true,
                        SelectShrubs = true,
                        SelectTrees = true,
                        SelectDeadTrees = true,
                        SelectSubVegetation = true
                    }, true);
            }

            ForestEquipment newEquipment = InstantiateEquipment(equipmentType, position, rotation, scale, areaData);
            
            ForestEquipments.Add(newEquipment);
            // OnEquipmentAdd subscribers see the instance already in ForestEquipments.
            OnEquipmentAdd?.Invoke(newEquipment);
            OnEquipmentListChange.Invoke();
            return newEquipment;
        }
        
        /// <summary>
        /// Restores equipment with a previously created area, so no new area is built and no events
        /// fire.
        /// </summary>
        public ForestEquipment LoadEquipment(InternalEquipmentType equipmentType, Vector3 position, Quaternion rotation,Vector3 scale, AreaData areaData)
        {
            var newEquipment = InstantiateEquipment(equipmentType, position, rotation, scale, areaData);
            ForestEquipments.Add(newEquipment);
            return newEquipment;
        }
        
        private ForestEquipment InstantiateEquipment(InternalEquipmentType equipmentType, Vector3 position, Quaternion rotation,Vector3 scale, AreaData areaData)
        {
            // The instance is parented under this manager, so the localScale set next is relative
            // to this transform.
            var newEquipment = Instantiate(_equipmentPrefabs[equipmentType], position, rotation, transform);
            newEquipment.Type = equipmentType;
            newEquipment.transform.localScale = scale;
            newEquipment.AreaData = areaData;
            newEquipment.gameObject.SetActive(true);
            // This subscription is what routes an instance's own delete request into
            // RemoveEquipment.
            newEquipment.OnEquipmentDelete += RemoveEquipment;
            // The zone is computed once from the spawn position and not updated later.
            newEquipment.Zone = _zoneProvider.CalculateZone(position);
            return newEquipment;
        }

        public List<ForestEquipment> GetEquipmentsOfType(InternalEquipmentType equipmentType)
        {
            // FindAll returns a new list, so changing it leaves ForestEquipments untouched.
            return ForestEquipments.FindAll(x => x.Type == equipmentType);
        }

        private void OnDrawGizmosSelected()
        {
            if (_areaCreator == null)
                return;
            
            // Casts to ForestAreaCreator to read its selected cells, drawing each as a half-unit
            // green cube.
            var forestAreaCreator = (ForestAreaCreator)_areaCreator;
            if (!forestAreaCreator.SelectedCells.IsCreated)
            {
                return;
            }

            foreach (var positions in forestAreaCreator.SelectedCells)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawCube(positions, Vector3.one * 0.5f);
            }
        }
    }
}
