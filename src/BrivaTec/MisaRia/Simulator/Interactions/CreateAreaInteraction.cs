/*
 * Runs the area-creation mode, in which fences are laid out on a top-down view. The serialized
 * FenceScaler acts as the editable template: CreateArea spawns fence equipment from its current
 * shape, then clones it so each created area keeps its own scaler. Each clone is stored in Fences
 * with its equipment, and _fenceList holds the template plus every clone. Scalers raise
 * OnModifyStart to become SelectedArea, and clones edited since the last creation are respawned on
 * the next CreateArea. Update mirrors the selected scaler's slope and, while the template is
 * active, checks every scaler's position validity.
 */
using System;
using System.Collections.Generic;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Simulator.Cameras;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.Interactions.UI;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class CreateAreaInteraction : MonoBehaviour, IMapInteraction
    {
        [SerializeField]
        public FenceScaler FenceScaler;
        [SerializeField] private AreaCreationUI _areaCreationUI;

        private ForestEquipmentManager _forestEquipmentManager;
        private CameraManager _cameraManager;

        private float _rectangleWidth;
        private float _rectangleHeight;
        private float _rotation;

        /// <summary>
        /// Maps each created clone to its spawned fence equipment; the template is never a key.
        /// </summary>
        public Dictionary<FenceScaler, ForestEquipment> Fences { get; private set; } = new();
        private List<FenceScaler> _fenceList = new();
        private int _fencesCreatedCount;
        private FenceScaler _selectedArea;
        public FenceScaler SelectedArea
        {
            get => _selectedArea;
            set
            {
                _selectedArea = value;
                OnSelectedAreaChange?.Invoke(_selectedArea);
            }
        }
        public bool IsSelectedFencePlacementValid { get; set; } = true;
        public float CursorTerrainSlope { get; set; }

        public event Action<FenceScaler> OnSelectedAreaChange;

        private void Start()
        {
            _cameraManager = DependencyService.GetService<CameraManager>();
            _forestEquipmentManager = DependencyService.GetService<ForestEquipmentManager>();
            _fenceList.Add(FenceScaler);

            FenceScaler.OnModifyStart += SetSelectedArea;
        }

        private void SetSelectedArea(FenceScaler area)
        {
            // The previous selection is turned off before switching so that only one scaler shows
            // as selected; the setter then raises OnSelectedAreaChange.
            SelectedArea.SetSelection(false);
            SelectedArea = area;
            SelectedArea.SetSelection(true);
        }

        public void Interact()
        {
            _cameraManager.SwitchToTopDownCamera();
            _areaCreationUI.Show();
            SetActiveFenceScalers(true);
            SelectedArea = FenceScaler;
            
            FenceScaler.Center = new Vector3(50, 0, 50);
        }

        public void CancelInteraction()
        {
            _areaCreationUI.Hide();
            SetActiveFenceScalers(false);
            _cameraManager.SwitchToFirstPersonCamera();
        }

        public void OnForestUpdate()
        {
            _areaCreationUI.Hide();
            SetActiveFenceScalers(false);
            _cameraManager.SwitchToFirstPersonCamera();
        }

        private void SetActiveFenceScalers(bool value)
        {
            foreach (var (fence, _) in Fences)
            {
                fence.gameObject.SetActive(value);
            }
            FenceScaler.gameObject.SetActive(value);
            // The template always shows the id the next area will receive: after two creations it
            // shows 3.
            FenceScaler.SetId(_fencesCreatedCount + 1);
        }

        public void CreateArea()
        {
            // Counting first lets the clone below take the new count as its id, while
            // SetActiveFenceScalers has already moved the template on to the next one. On the
            // first creation the clone gets 1 and the template 2.
            _fencesCreatedCount++;

            Transform currentFenceTransform = FenceScaler.Fence;
            Vector3 position = currentFenceTransform.position;
            _areaCreationUI.Hide();
            SetActiveFenceScalers(false);
            _cameraManager.SwitchToFirstPersonCamera();
            ForestEquipment currentFence = _forestEquipmentManager.SpawnEquipment(InternalEquipmentType.Fence, position,
                currentFenceTransform.rotation,
                new Vector3(FenceScaler.Width, FenceScaler.Height * 2, FenceScaler.Length));

            // The clone is placed at the fence position with no rotation of its own; its shape,
            // including Rotation, is copied from the template's properties.
            FenceScaler fenceScaler = Instantiate(FenceScaler, position, Quaternion.identity, transform);
            fenceScaler.Width = FenceScaler.Width;
            fenceScaler.Length = FenceScaler.Length;
            fenceScaler.Center = FenceScaler.Center;
            fenceScaler.Spacing = FenceScaler.Spacing;
            fenceScaler.Rotation = FenceScaler.Rotation;
            fenceScaler.SetId(_fencesCreatedCount);
            fenceScaler.OnModifyStart += SetSelectedArea;
            Fences.Add(fenceScaler, currentFence);
            _fenceList.Add(fenceScaler);

            // The template and the new clone are skipped. Every other scaler flagged IsDirty has
            // its equipment deleted and spawned again from its current transform and size.
            foreach (var fenceScalerIt in _fenceList)
            {
                if (fenceScalerIt == FenceScaler) { continue; }
                if (fenceScalerIt == fenceScaler) { continue; }
                if (fenceScalerIt.IsDirty == false) { continue; }

                Fences[fenceScalerIt].Delete();
                Fences[fenceScalerIt] = _forestEquipmentManager.SpawnEquipment(InternalEquipmentType.Fence, fenceScalerIt.Fence.position,
                    fenceScalerIt.Fence.rotation,
                    new Vector3(fenceScalerIt.Width, fenceScalerIt.Height * 2, fenceScalerIt.Length));
            }
        }

        public void DeleteSelectedArea()
        {
            // The template cannot be deleted. After the selected area is removed from both
            // collections and its object is destroyed, selection falls back to the template.
            if (SelectedArea == FenceScaler) { return; }

            Fences[SelectedArea].Delete();
            Fences.Remove(SelectedArea);
            _fenceList.Remove(SelectedArea);
            Destroy(SelectedArea.gameObject);
            SelectedArea = FenceScaler;
        }

        private void Update()
        {
            if (SelectedArea)
            {
                CursorTerrainSlope = SelectedArea.CursorTerrainSlope;
            }

            CheckFenceSpacingValidity();
        }

        private void CheckFenceSpacingValidity()
        {
            // Unity's object comparison treats a destroyed scaler as false, so this also covers a
            // selection that has been destroyed.
            if (SelectedArea == false) { return; }
            // Validity is only recomputed while the template is active, that is during the
            // creation mode; otherwise the last value is kept.
            if (FenceScaler.gameObject.activeSelf == false) { return; }

            IsSelectedFencePlacementValid = true;
            // One invalid scaler anywhere in _fenceList, the template included, makes the flag
            // false, not only an invalid selected one.
            for (int i = 0; i < _fenceList.Count; i++)
            {
                if (_fenceList[i].IsPositionValid == false)
                {
                    IsSelectedFencePlacementValid = false;
                    return;
                }
            }
        }
    }
}
