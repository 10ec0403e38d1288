/*
 * Previews and plants a row of saplings along the line measured by LineScaler. Start pools 200
 * hidden SaplingPlaceholder objects and disables the component. Interact switches to the top-down
 * camera, opens the panel, shows the scaler and enables Update. Update lays pooled saplings out
 * every DistanceBetweenTrees along the line and counts the valid and invalid ones. PlantTrees
 * plants the valid saplings through TreePlantManager; like CancelInteraction and OnForestUpdate,
 * it then closes the panel, hides the scaler, returns to the first-person camera and disables the
 * component.
 */
using System.Collections.Generic;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Cameras;
using BrivaTec.MisaRia.Simulator.Trees;
using Sirenix.OdinInspector;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class LineTreePlantInteraction : SerializedMonoBehaviour, IMapInteraction
    {
        [SerializeField] private SaplingPlaceholder _saplingPrefab;
        [SerializeField] private LinePlantUI _linePlantUI;
        [SerializeField] private LineScaler _lineScaler;
        [SerializeField] private UnityEngine.Terrain _terrain;

        private float _distanceBetweenTrees = 0.5f;

        private List<SaplingPlaceholder> _saplings = new List<SaplingPlaceholder>();

        public List<TreeSpecies> SelectedTreeSpecies { get; private set; } = new List<TreeSpecies>();

        public bool IsProtected { get; set; }

        private TreePlantManager _treePlantManager;
        private CameraManager _cameraManager;

        /// <summary>
        /// Clamped to 0.5–10; the lower bound keeps the Update loop's step positive.
        /// </summary>
        public float DistanceBetweenTrees
        {
            get => _distanceBetweenTrees;
            set
            {
                _distanceBetweenTrees = value;
                _distanceBetweenTrees = Mathf.Clamp(_distanceBetweenTrees, 0.5f, 10);
            }
        }
        
        public int ValidTreeCount { get; private set; }
        
        public int InvalidTreeCount { get; private set; }
        
        public float Length { get; set; }
        
        private void Start()
        {
            _cameraManager = DependencyService.GetService<CameraManager>();
            _treePlantManager = DependencyService.GetService<TreePlantManager>();
            
            // The pool size caps a row at 200 saplings; longer lines are cut off.
            for (int i = 0; i < 200; i++)
            {
                SaplingPlaceholder sapling = Instantiate(_saplingPrefab, transform);
                sapling.gameObject.SetActive(false);
                _saplings.Add(sapling);
            }

            // Update stays off until Interact enables it.
            enabled = false;
        }

        public void Interact()
        {
            _cameraManager.SwitchToTopDownCamera();

            _linePlantUI.Show();
            
            _lineScaler.gameObject.SetActive(true);
            
            enabled = true;
        }

        public void CancelInteraction()
        {
            _linePlantUI.Hide();
            
            _lineScaler.gameObject.SetActive(false);
            
            _cameraManager.SwitchToFirstPersonCamera();

            foreach (SaplingPlaceholder sapling in _saplings)
            {
                sapling.gameObject.SetActive(false);
            }

            enabled = false;
        }

        public void OnForestUpdate()
        {
            _linePlantUI.Hide();
            _lineScaler.gameObject.SetActive(false);
            _cameraManager.SwitchToFirstPersonCamera();
            enabled = false;
        }

        private void Update()
        {
            Length = _lineScaler.Length;

            Vector3 position = _lineScaler.StartPosition;
            Vector3 direction = _lineScaler.Direction;
            
            int i = 0;

            ValidTreeCount = 0;
            InvalidTreeCount = 0;
            
            // Places saplings at 0, d, 2d and so on up to Length. With Length 2 and spacing 0.5
            // that gives 5 saplings, at 0, 0.5, 1, 1.5 and 2. Each sapling is set on the terrain
            // height at its point, and both counts restart every frame.
            for (float x = 0; x <= Length && i < _saplings.Count; x += _distanceBetweenTrees)
            {
                _saplings[i].gameObject.SetActive(true);

                Vector3 saplingPos = position + direction * (i * _distanceBetweenTrees);
                saplingPos.y = _terrain.SampleHeight(saplingPos);
                _saplings[i].transform.position = saplingPos;
                if (_saplings[i].IsValid)
                    ValidTreeCount++;
                else
                    InvalidTreeCount++;
                
                i++;
            }

            // Pool entries past the last used one are hidden, so the active saplings always form a
            // prefix of the list.
            for (int j = i; j < _saplings.Count; j++)
            {
                _saplings[j].gameObject.SetActive(false);
            }
        }

        public void PlantTrees()
        {
            for (int i = 0; i < _saplings.Count; i++)
            {
                // Because the active saplings form a prefix, the first inactive one marks the end
                // of the row.
                if(!_saplings[i].gameObject.activeSelf)
                    break;
                
                _saplings[i].gameObject.SetActive(false);
                if (_saplings[i].IsValid && SelectedTreeSpecies.Count > 0)
                {
                    // Species cycle by sapling index, invalid saplings included: with species A
                    // and B, saplings 0–4 get A, B, A, B, A. With no species selected nothing is
                    // planted, but the saplings are still hidden.
                    _treePlantManager.PlantTree(SelectedTreeSpecies[i % SelectedTreeSpecies.Count], _saplings[i].transform.position,
                        IsProtected);
                }
            }

            _cameraManager.SwitchToFirstPersonCamera();

            _lineScaler.gameObject.SetActive(false);
            _linePlantUI.Hide();

            enabled = false;
        }
    }
}
