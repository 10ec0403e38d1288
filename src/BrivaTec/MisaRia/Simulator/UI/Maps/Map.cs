/*
 * Draws the trees, equipment and player onto a UI map. The first GenerateMap call runs Initialize,
 * which measures the map width and builds a legend entry for each species color. It also
 * pre-creates a pool of 2500 hidden tree images and 100 per mapped equipment type, and subscribes
 * UpdateEquipments to equipment list changes. UpdateTrees and UpdateEquipments then activate
 * pooled images from the front for each item to show and hide the rest. World x and z are
 * converted to map units by width / 100, and Update moves the player icon every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI.Maps
{
    public class Map : Sirenix.OdinInspector.SerializedMonoBehaviour
    {
        [SerializeField] private Transform _mapImageParent;

        [Header("Trees")]
        [SerializeField] private TreeManager _treeManager;
        [SerializeField] private Dictionary<TreeSpecies, Color> _treeColors;
        [SerializeField] private Image _treeImagePrefab;
        private readonly List<Image> _treeImages = new();
        private readonly List<RectTransform> _treeRectTransforms = new();
        /// <summary>
        /// Number of pool entries UpdateTrees used last time; UpdateSize only touches these.
        /// </summary>
        private int _treeImageCount;
        private float _treeSizeMultiplier = 5;

        [Header("Equipments")]
        [SerializeField] private ForestEquipmentManager _forestEquipmentManager;
        [SerializeField] private Dictionary<InternalEquipmentType, Image> _equipmentPrefabDictionary;
        private readonly Dictionary<InternalEquipmentType, List<Image>> _equipmentImages = new();

        [Header("Player")]
        [SerializeField] private Transform _playerTransform;
        [SerializeField] private RectTransform _playerIconOnMap;

        [Header("Legend")]
        [SerializeField] private GameObject _legendItemPrefab;
        [SerializeField] private Transform _legendParent;

        private bool _isInitialized;
        private float _mapSize;

        public float TreeSizeMultiplier
        {
            get => _treeSizeMultiplier;
            // Setting the multiplier resizes the tree images currently shown right away.
            set { _treeSizeMultiplier = value; UpdateSize(); }
        }

        private void Initialize()
        {
            // _mapSize stays 0 until this runs, so before the first GenerateMap the player icon
            // sits at the origin.
            _mapSize =_mapImageParent.GetComponent<RectTransform>().rect.width;

            // Colors legend
            foreach (var (treeSpecies, treeColor) in _treeColors)
            {
                var item = Instantiate(_legendItemPrefab, _legendParent);
                item.GetComponentInChildren<TMPro.TMP_Text>().text = treeSpecies.GetDescription();
                item.GetComponentInChildren<Image>().color = treeColor;
            }

            // Trees
            for (int i = 0; i < 2500; i++)
            {
                Image newImage = Instantiate(_treeImagePrefab, _mapImageParent);
                newImage.gameObject.SetActive(false);
                newImage.raycastTarget = false;
                _treeImages.Add(newImage);
                _treeRectTransforms.Add(newImage.GetComponent<RectTransform>());
            }
            UpdateTrees();

            // Equipments
            foreach (var (equipmentType, image) in _equipmentPrefabDictionary)
            {
                _equipmentImages.Add(equipmentType, new List<Image>(100));
                for (int i = 0; i < 100; i++)
                {
                    Image newImage = Instantiate(image, _mapImageParent);
                    newImage.gameObject.SetActive(false);
                    newImage.raycastTarget = false;
                    _equipmentImages[equipmentType].Add(newImage);
                }
            }
            UpdateEquipments();
            _forestEquipmentManager.OnEquipmentListChange.AddListener(UpdateEquipments);

            _isInitialized = true;
        }

        private void Update()
        {
            Vector2 position = new Vector2(_playerTransform.position.x, _playerTransform.position.z);

            // World units map onto the map by width / 100: with a 500-wide map, a player at x 40,
            // z 20 lands at (200, 100).
            position *= _mapSize / 100;
            _playerIconOnMap.anchoredPosition = position;
            // The yaw is negated because a UI z rotation turns counterclockwise, while a positive
            // y rotation turns clockwise when seen from above.
            _playerIconOnMap.transform.localEulerAngles = new Vector3(0, 0, -_playerTransform.eulerAngles.y);
        }

        private void UpdateSize()
        {
            for (int i = 0; i < _treeImageCount; i++)
            {
                _treeRectTransforms[i].sizeDelta = new Vector2(_treeSizeMultiplier, _treeSizeMultiplier);
            }
        }

        public void GenerateMap()
        {
            if (!_isInitialized)
            {
                Initialize();
            }

            UpdateTrees();
            UpdateEquipments();
        }

        public void UpdateTrees()
        {
            float scaling = _mapSize / 100;
            int treeCount = 0;
            for (int i = 0; i < _treeManager.TreeList.Count; i++)
            {
                // Hidden trees and trees with no DiameterAt130 are skipped and take no pool slot.
                if (!_treeManager.TreeList[i].IsVisible || _treeManager.TreeList[i].TreeData.DiameterAt130 <= 0) continue;

                TreeData treeData = _treeManager.TreeList[i].TreeData;
                _treeImages[treeCount].gameObject.SetActive(true);
                // The vertical axis is shifted down by half the map width: with width 500, a tree
                // at x 10, z 30 lands at (50, -100).
                _treeImages[treeCount].transform.localPosition = new Vector3(treeData.Position.x * scaling,
                    treeData.Position.z * scaling - _mapSize * 0.5f, 0);
                // Image scale follows the trunk diameter (0.4 at scaling 5 gives 2), and sizeDelta
                // applies the shared multiplier on top.
                _treeImages[treeCount].transform.localScale = treeData.DiameterAt130 * scaling * Vector3.one;
                // Every species shown needs an entry in _treeColors, because the indexer is read
                // directly.
                _treeImages[treeCount].color = _treeColors[treeData.Species];
                _treeRectTransforms[treeCount].sizeDelta = new Vector2(_treeSizeMultiplier, _treeSizeMultiplier);
                treeCount++;
            }

            _treeImageCount = treeCount;

            // Pool entries past the last one used are hidden, so trees that disappeared since the
            // last call vanish from the map.
            for (int i = treeCount; i < _treeImages.Count; i++)
            {
                _treeImages[i].gameObject.SetActive(false);
            }
        }

        public void UpdateEquipments()
        {
            // Unlike UpdateTrees, this method reads the width fresh on each call.
            float mapSize = _mapImageParent.GetComponent<RectTransform>().rect.width;
            float scaling = mapSize / 100;
            // One counter per enum value tracks the next free pool image for that type. Types
            // without a prefab entry are skipped below and draw nothing.
            Dictionary<InternalEquipmentType, int> iterationCount = new Dictionary<InternalEquipmentType, int>();
            foreach (var internalEquipmentType in Enum.GetValues(typeof(InternalEquipmentType)).Cast<InternalEquipmentType>())
            {
                iterationCount.Add(internalEquipmentType, 0);
            }
            foreach (var equipment in _forestEquipmentManager.ForestEquipments)
            {
                if (!_equipmentImages.ContainsKey(equipment.Type)) continue;
                Image equipmentImage = _equipmentImages[equipment.Type][iterationCount[equipment.Type]];
                equipmentImage.gameObject.SetActive(true);
                equipmentImage.transform.localPosition = new Vector3(equipment.transform.position.x * scaling,
                    equipment.transform.position.z * scaling - mapSize * 0.5f, 0);
                iterationCount[equipment.Type]++;
            }
            foreach (var (internalEquipmentType, list) in _equipmentImages)
            {
                // Each type's images from its counter onward are hidden: three fences shown leaves
                // images 3 to 99 of that list switched off.
                for (int i = iterationCount[internalEquipmentType]; i < list.Count; i++)
                {
                    list[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
