/*
 * Previews and plants one tree at a clicked ground point. The Sapling objects in _treePrefabs, one
 * per species, serve as the preview. Interact moves the current one to the point and shows it, and
 * changing the species swaps which one is shown. PlantTree hands species, position and protection
 * to TreePlantManager, then hides the panel and the preview.
 */
using System.Collections.Generic;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Trees;
using Sirenix.OdinInspector;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class SingleTreePlantInteraction : SerializedMonoBehaviour, IGroundInteraction
    {
        [SerializeField] private Dictionary<TreeSpecies, Sapling> _treePrefabs;
        [SerializeField] private SingleTreePlantUI _treePlantUI;

        private TreePlantManager _treePlantManager;
        private Sapling _currentTree;

        private float _rectangleWidth;
        private float _rectangleHeight;

        private Vector3 _treePosition;
        private TreeSpecies _currentTreeSpecies;

        /// <summary>
        /// Relies on Start having assigned _currentTree. A species missing from the dictionary
        /// makes the lookup throw KeyNotFoundException.
        /// </summary>
        public TreeSpecies CurrentTreeSpecies
        {
            get => _currentTreeSpecies;
            set
            {
                _currentTree.gameObject.SetActive(false);
                _currentTreeSpecies = value;
                _currentTree = _treePrefabs[_currentTreeSpecies];
                _currentTree.transform.position = _treePosition;
                _currentTree.gameObject.SetActive(true);
                // The protection flag is copied so the newly shown preview matches the current
                // setting.
                _currentTree.IsProtected = IsProtected;

            }
        }

        private bool _isProtected;

        public bool IsProtected
        {
            get => _isProtected;
            set
            {
                _isProtected = value;
                _currentTree.IsProtected = value;
            }
        }

        private void Start()
        {
            _treePlantManager = DependencyService.GetService<TreePlantManager>();
            // The first preview is the one for the species field's initial value.
            _currentTree = _treePrefabs[_currentTreeSpecies];
        }

        public void Interact(Vector3 position)
        {
            _treePosition = position;
            _treePlantUI.Show();
            _currentTree.gameObject.SetActive(true);
            _currentTree.transform.position = _treePosition;
        }

        public void CancelInteraction()
        {
            _treePlantUI.Hide();

            _currentTree.gameObject.SetActive(false);
        }

        public void OnForestUpdate()
        {
            _treePlantUI.Hide();
            _currentTree.gameObject.SetActive(false);
        }

        public void PlantTree()
        {
            _treePlantManager.PlantTree(_currentTreeSpecies, _treePosition, IsProtected);

            _treePlantUI.Hide();

            _currentTree.gameObject.SetActive(false);
        }
    }
}
