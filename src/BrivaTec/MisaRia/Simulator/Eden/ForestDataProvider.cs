/*
 * Loads an Eden plot file, copies its elevation, land and content maps from native memory into
 * managed arrays, and builds and registers the forest data providers that read from Eden. Awake
 * registers this component as connector, forest updater and zone provider. Connect must run after
 * Awake, because the ForestMarker it creates looks up IForestUpdater in its constructor.
 * UpdateForest advances or commits the simulation, re-reads only the content map for the
 * sub-vegetation provider and raises OnForestUpdate, which clears the marker's current markings.
 * Height and zone lookups turn world positions into map cells of 0.5 units.
 */
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Shrubs;
using BrivaTec.MisaRia.Simulator.SubVegetation;
using BrivaTec.MisaRia.Simulator.Trees;
using System;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestDataProvider : MonoBehaviour, IEdenConnector, IForestUpdater, IZoneProvider
    {
        private ForestTerrainDataProvider _terrainDataProvider;

        private ForestTreeDataProvider _treeDataProvider;

        private ForestShrubDataProvider _shrubDataProvider;

        private ForestSubVegetationDataProvider _forestSubVegetationDataProvider;

        private ForestDeadTreeDataProvider _forestDeadTreeDataProvider;

        private ForestStumpDataProvider _forestStumpDataProvider;

        private ForestAreaCreator _forestAreaCreator;

        private ForestMarker _forestMarker;

        /// <summary>
        /// Elevation copy indexed [u, v], with u running along the map width. It is filled once in
        /// Connect and never refreshed by UpdateForest.
        /// </summary>
        private float[,] _elevationData;

        /// <summary>
        /// Land-type copy with the same indexing, also read only in Connect. CalculateZone compares
        /// its cells with Eden's land-type codes.
        /// </summary>
        private uint[,] _landData;


        /// <summary>
        /// Raised at the end of UpdateForest with the year count passed in. It fires after the
        /// content map has been refreshed, so handlers see the new sub-vegetation map.
        /// </summary>
        public event Action<int> OnForestUpdate;


        /// <summary>
        /// Registering here, before Connect runs, lets the ForestMarker constructor called from
        /// Connect find IForestUpdater.
        /// </summary>
        private void Awake()
        {
            DependencyService.RegisterService<IEdenConnector>(this);
            DependencyService.RegisterService<IForestUpdater>(this);
            DependencyService.RegisterService<IZoneProvider>(this);
        }

        /// <summary>
        /// The library version and log file are set up before the path is checked, so they happen
        /// even when the call then throws. A null or empty path throws NullReferenceException, and
        /// a plot that EdenParcelManager.Load rejects throws FileNotFoundException. In both cases
        /// no map is copied and no provider is registered.
        /// </summary>
        public void Connect(string path)
        {
            uint version = EdenInterface.LibraryVersion();
            Debug.Log($"Eden Version : {version}");
            EdenInterface.SetLogFile("", "edenDebugLog.txt");
            if (path.IsNullOrEmpty())
            {
                throw new NullReferenceException("Plot path is null");
            }

            if (!EdenParcelManager.Load(path))
            {
                throw new System.IO.FileNotFoundException("Plot file : " + path + ", not found");
            }

            _elevationData = CreateManagedMemoryFloatMap(MAP_TYPE.ELEVATION);
            _landData = CreateManagedMemoryByteMap(MAP_TYPE.LAND);
            // The terrain provider and the sub-vegetation provider get the same content array.
            // UpdateForest later replaces only the sub-vegetation provider's reference, so the
            // terrain provider keeps this first snapshot.
            uint[,] contentMap = CreateManagedMemoryByteMap(MAP_TYPE.CONTENT);
            _terrainDataProvider = new ForestTerrainDataProvider(_elevationData, contentMap, _landData);
            _forestAreaCreator = new ForestAreaCreator();
            _treeDataProvider = new ForestTreeDataProvider();
            _shrubDataProvider = new ForestShrubDataProvider();
            _forestSubVegetationDataProvider = new ForestSubVegetationDataProvider(_elevationData, _landData, _forestAreaCreator)
            {
                SubVegetationMap = contentMap
            };
            _forestDeadTreeDataProvider = new ForestDeadTreeDataProvider();
            _forestStumpDataProvider = new ForestStumpDataProvider();
            // Its constructor subscribes to OnForestUpdate through the IForestUpdater registered
            // in Awake.
            _forestMarker = new ForestMarker();
            DependencyService.RegisterService((ITerrainDataProvider)_terrainDataProvider);
            DependencyService.RegisterService((ITreeDataProvider)_treeDataProvider);
            DependencyService.RegisterService((IShrubDataProvider)_shrubDataProvider);
            DependencyService.RegisterService((ISubVegetationDataProvider)_forestSubVegetationDataProvider);
            DependencyService.RegisterService((IDeadTreeDataProvider)_forestDeadTreeDataProvider);
            DependencyService.RegisterService((IStumpDataProvider)_forestStumpDataProvider);
            DependencyService.RegisterService((IAreaCreator)_forestAreaCreator);
            DependencyService.RegisterService((IMarker)_forestMarker);
            DependencyService.RegisterService((IForestInformationProvider)new ForestInformationProvider());
            DependencyService.RegisterService((ITreePlanter)new ForestTreePlanter());
            Debug.Log("=================Added all services");
        }

        /// <summary>
        /// Returns the native map accessor for each MAP_TYPE. COMPACTION, DECOMPACTING and any
        /// unlisted value fall to the default branch and return the elevation map.
        /// </summary>
        private IntPtr getMapPointer(MAP_TYPE mapType)
        {
            switch (mapType)
            {
                case MAP_TYPE.ELEVATION:
                    return EdenParcelManager.ElevationMap();
                case MAP_TYPE.CONTENT:
                    return EdenParcelManager.ContentMap();
                case MAP_TYPE.LAND:
                    return EdenParcelManager.LandMap();
                case MAP_TYPE.LIGHT:
                    return EdenParcelManager.LightMap();
                case MAP_TYPE.SELECTION:
                    return EdenParcelManager.SelectionMap();
                default:
                    return EdenParcelManager.ElevationMap();
            }
        }

        /// <summary>
        /// Copies a native float map cell by cell through MapRecall into a new width-by-height
        /// array. The depth is queried but its value is discarded. Each call allocates a fresh
        /// array, so earlier copies keep their values.
        /// </summary>
        private float[,] CreateManagedMemoryFloatMap(MAP_TYPE mapType)
        {
            IntPtr mapPointer = getMapPointer(mapType);
            uint width = EdenInterface.MapWidth(mapPointer);
            uint height = EdenInterface.MapHeight(mapPointer);
            _ = EdenInterface.MapDepth(mapPointer);
            float[,] map = new float[width, height];
            for (uint u = 0u; u < width; u++)
            {
                for (uint v = 0u; v < height; v++)
                {
                    map[u, v] = EdenInterface.MapRecall(mapPointer, u, v);
                }
            }

            return map;
        }

        /// <summary>
        /// Works like the float copy but reads integer cell values with MapPeek. It is used for the
        /// land and content codes.
        /// </summary>
        private uint[,] CreateManagedMemoryByteMap(MAP_TYPE mapType)
        {
            IntPtr mapPointer = getMapPointer(mapType);
            uint width = EdenInterface.MapWidth(mapPointer);
            uint height = EdenInterface.MapHeight(mapPointer);
            _ = EdenInterface.MapDepth(mapPointer);
            uint[,] map = new uint[width, height];
            for (uint u = 0u; u < width; u++)
            {
                for (uint v = 0u; v < height; v++)
                {
                    map[u, v] = EdenInterface.MapPeek(mapPointer, u, v);
                }
            }

            return map;
        }

        /// <summary>
        /// Zero years commits the pending marks without advancing time. Any other value advances
        /// the simulation by that many years. In both cases the content map is copied again and
        /// handed to the sub-vegetation provider before OnForestUpdate fires.
        /// </summary>
        public void UpdateForest(int numberOfYears)
        {
            if (numberOfYears == 0)
            {
                EdenParcelManager.CommitMarks();
            }
            else
            {
                EdenParcelManager.Update(numberOfYears);
            }

            uint[,] subVegetationMap = CreateManagedMemoryByteMap(MAP_TYPE.CONTENT);
            _forestSubVegetationDataProvider.SubVegetationMap = subVegetationMap;
            this.OnForestUpdate?.Invoke(numberOfYears);
        }

        /// <summary>
        /// Divides each coordinate by the 0.5 cell size and truncates, so (3.2, 1.7) reads cell [6,
        /// 3]. The position must lie inside the map; otherwise the array access throws
        /// IndexOutOfRangeException.
        /// </summary>
        public float getHeightAt(float posX, float posY)
        {
            float cellSize = 0.5f;
            int u = (int)(posX / cellSize);
            int v = (int)(posY / cellSize);
            return _elevationData[u, v];
        }

        /// <summary>
        /// Uses position.x and position.z as map coordinates with the same 0.5 cell size. Cells
        /// outside the land array return Any. The int cast truncates toward zero, so values in
        /// (-0.5, 0) land in cell 0 instead of being rejected. Cells whose code matches none of the
        /// three Eden land types also return Any.
        /// </summary>
        public EdenTypeTools.LAND_TAG CalculateZone(Vector3 position)
        {
            int u = (int)(position.x / 0.5f);
            int v = (int)(position.z / 0.5f);
            if (u < 0 || u >= _landData.GetLength(0))
            {
                return EdenTypeTools.LAND_TAG.Any;
            }

            if (v < 0 || v >= _landData.GetLength(1))
            {
                return EdenTypeTools.LAND_TAG.Any;
            }

            if (_landData[u, v] == EdenInterface.LandTypeWetland())
            {
                return EdenTypeTools.LAND_TAG.Wetland;
            }

            if (_landData[u, v] == EdenInterface.LandTypeLowland())
            {
                return EdenTypeTools.LAND_TAG.LowLand;
            }

            if (_landData[u, v] == EdenInterface.LandTypeMountain())
            {
                return EdenTypeTools.LAND_TAG.Mountain;
            }

            return EdenTypeTools.LAND_TAG.Any;
        }

        /// <summary>
        /// Selects which native map getMapPointer returns. Only the first five members have their
        /// own branch.
        /// </summary>
        public enum MAP_TYPE
        {
            ELEVATION,
            CONTENT,
            LAND,
            LIGHT,
            SELECTION,
            COMPACTION,
            DECOMPACTING
        }
    }
}
