/*
 * Plants saplings and keeps them listed by species until the forest advances. Awake registers the
 * component as a service, and Start subscribes to forest updates and fetches the zone provider.
 * Init must run before PlantTree, because it creates the per-species lists and gets the planter.
 * Each planted sapling is tagged, recorded, passed to the planter and announced through
 * OnTreePlant. Any forest update of a nonzero number of years destroys every recorded sapling.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class TreePlantManager : SerializedMonoBehaviour
    {
        [SerializeField]
        Dictionary<TreeSpecies, Sapling> _saplingPrefabs;

        private ITreePlanter _treePlanter;

        private IForestUpdater _forestUpdater;
        private IZoneProvider _zoneProvider;
        
        public event Action<Sapling> OnTreePlant;

        /// <summary>
        /// Registering in Awake lets other components find this service in their own Start. Lookups
        /// of other services wait until Start, after they have registered.
        /// </summary>
        private void Awake()
        {
            DependencyService.RegisterService<TreePlantManager>(this);
        }

        private void Start()
        {
            _forestUpdater = DependencyService.GetService<IForestUpdater>();
            _forestUpdater.OnForestUpdate += OnForestUpdate;

            _zoneProvider = DependencyService.GetService<IZoneProvider>();
        }

        /// <summary>
        /// A zero-year update keeps the saplings. Otherwise every sapling object is destroyed, and
        /// each list is emptied while its species key stays for later planting.
        /// </summary>
        private void OnForestUpdate(int years)
        {
            if(years == 0)
            {
                return;
            }

            foreach(List<Sapling> saplings in PlantedSaplings.Values)
            {
                foreach(Sapling sapling in saplings)
                {
                    GameObject.Destroy(sapling.gameObject);
                }

                saplings.Clear();
            }
        }

        /// <summary>
        /// Adds one empty list per TreeSpecies value. A second call would throw, because
        /// Dictionary.Add rejects existing keys.
        /// </summary>
        public void Init()
        {
            _treePlanter = DependencyService.GetService<ITreePlanter>();

            foreach (TreeSpecies treeSpecies in Enum.GetValues(typeof(TreeSpecies)))
            {
                PlantedSaplings.Add(treeSpecies, new List<Sapling>());
            }
        }

        public Dictionary<TreeSpecies,List<Sapling>> PlantedSaplings { get; private set;} = new Dictionary<TreeSpecies,List<Sapling>>();

        /// <summary>
        /// The prefab is looked up by species and cloned under this transform. The zone comes from
        /// the position. Only the x and z coordinates go to the planter.
        /// </summary>
        public void PlantTree(TreeSpecies treeSpecies, Vector3 position, bool isProtected)
        {
            var sapling = Instantiate(_saplingPrefabs[treeSpecies], position, Quaternion.identity, this.transform);
            sapling.gameObject.SetActive(true);
            sapling.IsProtected = isProtected;
            sapling.TreeSpecies = treeSpecies;
            sapling.Zone = _zoneProvider.CalculateZone(position);
            PlantedSaplings[treeSpecies].Add(sapling);

            _treePlanter.PlantTree(treeSpecies, 1, position.x, position.z);
            OnTreePlant?.Invoke(sapling);
        }
    }
}
