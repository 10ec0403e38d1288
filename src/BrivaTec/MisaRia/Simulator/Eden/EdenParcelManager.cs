/*
 * Keeps one native parcel handle in static state and passes it to EdenInterface calls, so every
 * caller works on the same single parcel. MakeParcel and Load release any existing handle before
 * they replace it. Release sets the handle back to zero. Save and Release are the only members
 * that check for a zero handle; the other wrappers pass it on as it is. A few helpers compute
 * results in managed code: they walk the tree group and average age, diameter or
 * height-to-diameter ratio over trees that pass size thresholds. EdenTypeTools converts between
 * species enums and lowercase names, and turns native content and land codes into user-facing
 * labels.
 */
using BrivaTec.MisaRia.Common.Data;
using System;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class EdenParcelManager
    {
        /// <summary>
        /// Zero means no parcel is loaded. Save returns false in that state and Release returns
        /// true.
        /// </summary>
        private static IntPtr _currentEdenParcel = IntPtr.Zero;

        /// <summary>
        /// The old handle is released first so that replacing the parcel does not leak it. If
        /// creation then fails, the old parcel is already gone, the handle stays zero, and the
        /// method returns false.
        /// </summary>
        public static bool MakeParcel(string dirpath, float z, int rMode, uint rRate, float fProb)
        {
            if (_currentEdenParcel != IntPtr.Zero)
            {
                EdenInterface.ParcelRelease(_currentEdenParcel);
                _currentEdenParcel = IntPtr.Zero;
            }

            _currentEdenParcel = EdenInterface.MakeParcel(dirpath, z, rMode, rRate, fProb);
            return _currentEdenParcel != IntPtr.Zero;
        }

        /// <summary>
        /// Follows the same release-then-replace order as MakeParcel, so a failed load also leaves
        /// no parcel loaded.
        /// </summary>
        public static bool Load(string filePath)
        {
            if (_currentEdenParcel != IntPtr.Zero)
            {
                EdenInterface.ParcelRelease(_currentEdenParcel);
                _currentEdenParcel = IntPtr.Zero;
            }

            _currentEdenParcel = EdenInterface.LoadParcel(filePath);
            return _currentEdenParcel != IntPtr.Zero;
        }

        public static bool Save(string filePath)
        {
            if(_currentEdenParcel == IntPtr.Zero)
            {
                return false;
            }
            return EdenInterface.ParcelSave(_currentEdenParcel, filePath);
        }

        /// <summary>
        /// The handle is cleared even when the native release reports failure. A second call
        /// therefore returns true without calling native code.
        /// </summary>
        public static bool Release()
        {
            if (_currentEdenParcel == IntPtr.Zero)
            {
                return true;
            }
            var released = EdenInterface.ParcelRelease(_currentEdenParcel);
            _currentEdenParcel = IntPtr.Zero;
            return released;
        }

        /// <summary>
        /// This and the wrappers below hand the stored handle to native code without checking it
        /// for zero, so their result with no parcel loaded depends entirely on the native side.
        /// </summary>
        public static bool ParcelSpreadSeeds(string species, UInt32 n)
        {
            return EdenInterface.ParcelSpreadSeeds(_currentEdenParcel, species, n);
        }

        public static IntPtr InsertTree(string species, int age, float x, float y)
        {
            return EdenInterface.ParcelInsertTree(_currentEdenParcel, species, age, x, y);
        }

        public static int ImportTrees(string filePath)
        {
            return EdenInterface.ParcelImportTrees(_currentEdenParcel, filePath);
        }

        public static bool ExportTrees(string filePath)
        {
            return EdenInterface.ParcelExportTrees(_currentEdenParcel, filePath);
        }

        public static IntPtr InsertBeacon(float x, float y)
        {
            return EdenInterface.ParcelInsertBeacon(_currentEdenParcel, x, y);
        }

        /// <summary>
        /// The step count n is forwarded unchanged, and the native bool result is returned.
        /// </summary>
        public static bool Update(int n)
        {
            return EdenInterface.ParcelUpdate(_currentEdenParcel, n);
        }

        public static bool CommitMarks()
        {
            return EdenInterface.ParcelCommitMarks(_currentEdenParcel);
        }

        public static UInt32 Schema()
        {
            return EdenInterface.ParcelSchema(_currentEdenParcel);
        }

        public static UInt32 Format()
        {
            return EdenInterface.ParcelFormat(_currentEdenParcel);
        }

        public static int Date()
        {
            return EdenInterface.ParcelDate(_currentEdenParcel);
        }

        public static float GlobalArea()
        {
            return EdenInterface.ParcelGlobalArea(_currentEdenParcel);
        }

        public static float UsableArea()
        {
            return EdenInterface.ParcelUsableArea(_currentEdenParcel);
        }

        public static float Covering()
        {
            return EdenInterface.ParcelCovering(_currentEdenParcel);
        }

        public static float WaterLevel()
        {
            return EdenInterface.ParcelWaterLevel(_currentEdenParcel);
        }

        public static bool ParcelSetWaterLevel(float h)
        {
            return EdenInterface.ParcelSetWaterLevel(_currentEdenParcel, h);
        }

        /// <summary>
        /// The thresholds are forwarded as given. Living and dead counts come back through the out
        /// parameters, separately from the int return value.
        /// </summary>
        public static int CountStandingTrees(float minH, float minD, out int alive, out int dead)
        {
            return EdenInterface.ParcelCountStandingTrees(_currentEdenParcel, minH, minD, out alive, out dead);
        }

        public static float DeadTreesPerHa()
        {
            return EdenInterface.ParcelDeadTreesPerHa(_currentEdenParcel);
        }

        public static float BasalAreaPerHa()
        {
            return EdenInterface.ParcelBasalAreaPerHa(_currentEdenParcel);
        }

        public static float CanopyHeight()
        {
            return EdenInterface.ParcelCanopyHeight(_currentEdenParcel);
        }

        public static float ParcelAverageDiameter()
        {
            return EdenInterface.ParcelAverageDiameter(_currentEdenParcel);
        }

        /// <summary>
        /// Unlike its neighbours, this method uses the parcel handle the caller passes in, not the
        /// stored one.
        /// </summary>
        public static float ParcelAverageHeightDiameterRatio(IntPtr parcel)
        {
            return EdenInterface.ParcelAverageHeightDiameterRatio(parcel);
        }

        /// <summary>
        /// Each IBP accessor returns the native int result for the stored parcel; no managed
        /// computation happens here.
        /// </summary>
        public static int IBPVegatalLayers()
        {
            return EdenInterface.ParcelVegatalLayersIBP(_currentEdenParcel);
        }

        public static int IBPTreesDiversity()
        {
            return EdenInterface.ParcelTreeSpeciesIBP(_currentEdenParcel);
        }

        public static int IBPMicroHabitats()
        {
            return EdenInterface.ParcelMicroHabitatsIBP(_currentEdenParcel);
        }

        public static int IBPBigLivingTrees()
        {
            return EdenInterface.ParcelBigLivingTreesIBP(_currentEdenParcel);
        }

        public static int IBPBigDeadTrees()
        {
            return EdenInterface.ParcelBigStandingDeadTreesIBP(_currentEdenParcel);
        }

        public static int IBPBigGroundTrunk()
        {
            return EdenInterface.ParcelBigGroundTrunksIBP(_currentEdenParcel);
        }

        public static int IBPRockyArea()
        {
            return EdenInterface.ParcelRockyAreasIBP(_currentEdenParcel);
        }

        public static int IBPWaterArea()
        {
            return EdenInterface.ParcelWaterAreaIBP(_currentEdenParcel);
        }

        public static int IBPGlobal()
        {
            return EdenInterface.ParcelIBP(_currentEdenParcel);
        }

        /// <summary>
        /// The map accessors return native map handles. ForestAreaCreator passes SelectionMap to
        /// MapPokeQuad, MapPokeCircle and MapUnset.
        /// </summary>
        public static IntPtr ElevationMap()
        {
            return EdenInterface.ParcelElevationMap(_currentEdenParcel);
        }

        public static IntPtr ContentMap()
        {
            return EdenInterface.ParcelContentMap(_currentEdenParcel);
        }

        public static IntPtr LandMap()
        {
            return EdenInterface.ParcelLandMap(_currentEdenParcel);
        }

        public static IntPtr LightMap()
        {
            return EdenInterface.ParcelLightMap(_currentEdenParcel);
        }

        public static IntPtr SelectionMap()
        {
            return EdenInterface.ParcelSelectionMap(_currentEdenParcel);
        }

        public static IntPtr CompactionMap()
        {
            return EdenInterface.ParcelCompactionMap(_currentEdenParcel);
        }

        public static IntPtr DecompactingMap()
        {
            return EdenInterface.ParcelDecompactingMap(_currentEdenParcel);
        }
        /// <summary>
        /// Converts a world position to the cell indices u and v. ForestAreaCreator also calls it
        /// with (radius, radius) and keeps only u as a radius measured in cells.
        /// </summary>
        public static bool PositionLocation(float x, float y, out UInt32 u, out UInt32 v)
        {
            return EdenInterface.ParcelPositionLocation(_currentEdenParcel, x, y, out u, out v);
        }

        public static bool LocationCenter(UInt32 u, UInt32 v, out float x, out float y, out float z)
        {
            return EdenInterface.ParcelLocationCenter(_currentEdenParcel, u, v, out x, out y, out z);
        }

        /// <summary>
        /// The channel is a selection-map value. ForestAreaCreator passes the area id it has just
        /// written into the selection map, so the mark applies to content in that area.
        /// </summary>
        public static int MarkRegionTrees(UInt32 channel, int mark)
        {
            return EdenInterface.ParcelMarkRegionTrees(_currentEdenParcel, channel, mark);
        }

        public static int MarkRegionShrubs(UInt32 channel, int mark)
        {
            return EdenInterface.ParcelMarkRegionShrubs(_currentEdenParcel, channel, mark);
        }

        public static int MarkRegionGroundTrunks(UInt32 channel, int mark)
        {
            return EdenInterface.ParcelMarkRegionGroundTrunks(_currentEdenParcel, channel, mark);
        }

        public static int MarkRegionStumps(UInt32 channel, int mark)
        {
            return EdenInterface.ParcelMarkRegionStumps(_currentEdenParcel, channel, mark);
        }

        public static int MarkRegionBeacons(UInt32 channel, int mark)
        {
            return EdenInterface.ParcelMarkRegionBeacons(_currentEdenParcel, channel, mark);
        }

        /// <summary>
        /// The group and catalog accessors return native handles that can be walked with GroupSize
        /// and GroupElement, as the averaging helpers do.
        /// </summary>
        public static IntPtr TreeGroup()
        {
            return EdenInterface.ParcelTreeGroup(_currentEdenParcel);
        }

        public static IntPtr TreeCatalog()
        {
            return EdenInterface.ParcelTreeCatalog(_currentEdenParcel);
        }

        public static IntPtr ShrubGroup()
        {
            return EdenInterface.ParcelShrubGroup(_currentEdenParcel);
        }

        public static IntPtr ShrubCatalog()
        {
            return EdenInterface.ParcelShrubCatalog(_currentEdenParcel);
        }

        public static IntPtr StumpGroup()
        {
            return EdenInterface.ParcelStumpGroup(_currentEdenParcel);
        }

        public static IntPtr GroundTrunkGroup()
        {
            return EdenInterface.ParcelGroundTrunkGroup(_currentEdenParcel);
        }

        public static IntPtr BeaconGroup()
        {
            return EdenInterface.ParcelBeaconGroup(_currentEdenParcel);
        }

        /// <summary>
        /// Calls the count with zero height and diameter thresholds, then keeps only the dead
        /// count. The int return value is discarded.
        /// </summary>
        public static int countStandingDeadTree()
        {
            int alive, dead;
            EdenInterface.ParcelCountStandingTrees(_currentEdenParcel, 0, 0, out alive, out dead);
            return dead;
        }

        /// <summary>
        /// Same call as countStandingDeadTree, but it returns the living count instead.
        /// </summary>
        public static int countStandingLivingTree()
        {
            int alive, dead;
            EdenInterface.ParcelCountStandingTrees(_currentEdenParcel, 0, 0, out alive, out dead);
            return alive;
        }

        /// <summary>
        /// Scales the global area by 0.0001, so 25000 becomes 2.5.
        /// </summary>
        public static float countHa()
        {
            return EdenInterface.ParcelGlobalArea(_currentEdenParcel) * 0.0001f;
        }

        /// <summary>
        /// Reads the tree group fresh on every call and averages age over the trees that pass both
        /// thresholds. For example, ages 10 and 20 on trees taller than 1.3 give 15, while a third
        /// tree only 1.0 tall is skipped.
        /// </summary>
        public static float computeAverageTreeAge(float minHeight = 1.3f, float minDiameter = 0.0f)
        {
            float totalAge = 0.0f;
            int treeCount = 0;
            var group = EdenInterface.ParcelTreeGroup(_currentEdenParcel);
            var size = EdenInterface.GroupSize(group);
            for (int i = 0; i < size; i++)
            {
                var node = EdenInterface.GroupElement(group, i);
                // Both tests are strict. A tree exactly 1.3 tall is excluded, and with the default
                // minDiameter of 0 a tree with zero diameter is excluded too.
                if (EdenInterface.TreeTrunkHeight(node) > minHeight && EdenInterface.TreeTrunkDiameter(node) > minDiameter)
                {
                    totalAge += EdenInterface.TreeAge(node);
                    treeCount++;
                }
            }
            // This avoids dividing by zero. As a result, "no qualifying trees" also returns 0 and
            // cannot be told apart from a real average of 0.
            if (treeCount > 0)
            {
                return totalAge / treeCount;
            }
            return 0.0f;
        }

        /// <summary>
        /// Uses the same filter and zero fallback as computeAverageTreeAge, but averages trunk
        /// diameter instead of age.
        /// </summary>
        public static float computeAverageTreeDiameter(float minHeight = 1.3f, float minDiameter = 0.0f)
        {
            float totalDiameter = 0.0f;
            int treeCount = 0;
            var group = EdenInterface.ParcelTreeGroup(_currentEdenParcel);
            var size = EdenInterface.GroupSize(group);
            for (int i = 0; i < size; i++)
            {
                var node = EdenInterface.GroupElement(group, i);
                if (EdenInterface.TreeTrunkHeight(node) > minHeight && EdenInterface.TreeTrunkDiameter(node) > minDiameter)
                {
                    totalDiameter += EdenInterface.TreeTrunkDiameter(node);
                    treeCount++;
                }
            }
            if (treeCount > 0)
            {
                return totalDiameter / treeCount;
            }
            return 0.0f;
        }

        /// <summary>
        /// Averages the per-tree height/diameter ratios, which is the mean of ratios, not the ratio
        /// of the means. Trees of 20 by 0.5 and 10 by 0.25 each give 40, so the result is 40.
        /// </summary>
        public static float computeAverageTreeHeightOnDiameter(float minHeight = 1.3f, float minDiameter = 0.0f)
        {
            // Despite its name, this accumulates the ratios, not diameters.
            float totalDiameter = 0.0f;
            int treeCount = 0;
            var group = EdenInterface.ParcelTreeGroup(_currentEdenParcel);
            var size = EdenInterface.GroupSize(group);
            for (int i = 0; i < size; i++)
            {
                var node = EdenInterface.GroupElement(group, i);
                // The strict diameter test keeps the divisor above minDiameter, so with the
                // default of 0 the division never has a zero divisor.
                if (EdenInterface.TreeTrunkHeight(node) > minHeight && EdenInterface.TreeTrunkDiameter(node) > minDiameter)
                {
                    totalDiameter += EdenInterface.TreeTrunkHeight(node) / EdenInterface.TreeTrunkDiameter(node);
                    treeCount++;
                }
            }
            if (treeCount > 0)
            {
                return totalDiameter / treeCount;
            }
            return 0.0f;
        }
    }

    /// <summary>
    /// Enums and name/label conversions. getContentName and getLandTagName compare against codes
    /// queried from EdenInterface, not against these enum values.
    /// </summary>
    public class EdenTypeTools
    {
        public enum CONTENT_TAG
        {
            Empty = 0,
            Clear = 0x10,
            Herbaceous1 = 0x11,
            Herbaceous2 = 0x12,
            Rubus1 = 0x14,
            Rubus2 = 0x18,
            Shrub = 0x20,
            Tree = 0x40,
            GroundTrunk = 0x42,
            Stump = 0x48,
            Beacon = 0x80,
            Boulder = 0x82,
            Path = 0x84,
            Water = 0x88,
        };

        public enum LAND_TAG
        {
            LowLand = 0x00,
            Wetland = 0x40,
            Mountain = 0x80,
            Any = 0xff
        };

        public enum REGENERATION_MODE
        {
            None = 0,
            Uniform = 1,
            Weighted = 2,
            Proportional = 3
        };

        /// <summary>
        /// Log is Cut | Skid (2 | 4 = 6), and Full adds Unblock (2 | 4 | 8 = 14).
        /// </summary>
        public enum MARK_TYPE
        {
            None = 0,
            Keep = 1,
            Cut = 2,
            Skid = 4,
            Unblock = 8,
            Log = 6,
            Full = 14
        };

        /// <summary>
        /// Linden maps to "tilia", not "linden". A species with no case gets an empty string.
        /// </summary>
        public static string getTreeSpecieName(TreeSpecies specie)
        {
            switch (specie)
            {
                case TreeSpecies.Alder:
                    return "alder";
                case TreeSpecies.Hornbeam:
                    return "hornbeam";
                case TreeSpecies.Ash:
                    return "ash";
                case TreeSpecies.Linden:
                    return "tilia";
                case TreeSpecies.Elm:
                    return "elm";
                case TreeSpecies.Maple:
                    return "maple";
                case TreeSpecies.Beech:
                    return "beech";
                case TreeSpecies.Spruce:
                    return "spruce";
                case TreeSpecies.Oak:
                    return "oak";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The match is case-sensitive. Any unrecognised name, including null or the empty string
        /// from getTreeSpecieName, falls to default and becomes Alder, so an unmapped species
        /// round-trips to Alder.
        /// </summary>
        public static TreeSpecies getTreeSpecieFromName(string specieName)
        {
            switch (specieName)
            {
                case "alder":
                default:
                    return TreeSpecies.Alder;
                case "hornbeam":
                    return TreeSpecies.Hornbeam;
                case "ash":
                    return TreeSpecies.Ash;
                case "tilia":
                    return TreeSpecies.Linden;
                case "elm":
                    return TreeSpecies.Elm;
                case "maple":
                    return TreeSpecies.Maple;
                case "beech":
                    return TreeSpecies.Beech;
                case "spruce":
                    return TreeSpecies.Spruce;
                case "oak":
                    return TreeSpecies.Oak;
            }
        }

        /// <summary>
        /// FlatHazel maps to "hazel". Species with no case give an empty string.
        /// </summary>
        public static string getShrubSpeciesName(ShrubSpecies specie)
        {
            switch (specie)
            {
                case ShrubSpecies.Hawthorn:
                    return "hawthorn";
                case ShrubSpecies.FlatHazel:
                    return "hazel";
                case ShrubSpecies.Holly:
                    return "holly";
                case ShrubSpecies.AshWillow:
                    return "ash-willow";
                case ShrubSpecies.Frangula:
                    return "frangula";
                case ShrubSpecies.RedWillow:
                    return "red-willow";
                case ShrubSpecies.BlackElderberry:
                    return "black-elderberry";
                case ShrubSpecies.MountainHazel:
                    return "mountain-hazel";
                default:
                    return "";
            }
        }

        /// <summary>
        /// As with trees, unrecognised names fall to default, here Hawthorn. "hazel" maps back to
        /// FlatHazel.
        /// </summary>
        public static ShrubSpecies getShrubSpecieFromName(string specieName)
        {
            switch (specieName)
            {
                case "hawthorn":
                default:
                    return ShrubSpecies.Hawthorn;
                case "hazel":
                    return ShrubSpecies.FlatHazel;
                case "holly":
                    return ShrubSpecies.Holly;
                case "ash-willow":
                    return ShrubSpecies.AshWillow;
                case "frangula":
                    return ShrubSpecies.Frangula;
                case "red-willow":
                    return ShrubSpecies.RedWillow;
                case "black-elderberry":
                    return ShrubSpecies.BlackElderberry;
                case "mountain-hazel":
                    return ShrubSpecies.MountainHazel;
            }
        }

        /// <summary>
        /// Tests the native content codes one by one, and the first match wins; an unknown code
        /// makes fourteen native calls before falling through. The four sub-vegetation codes share
        /// one label, so a label cannot be mapped back to a single code.
        /// </summary>
        public static string getContentName(UInt32 content)
        {
            if (content == EdenInterface.ContentTypeBeacon())
            {
                return "Balise";
            }
            if (content == EdenInterface.ContentTypeBoulder())
            {
                return "Rocher";
            }
            if (content == EdenInterface.ContentTypeEmpty())
            {
                return "Vide";
            }
            if (content == EdenInterface.ContentTypeClear())
            {
                return "Stérile";
            }
            if (content == EdenInterface.ContentTypeGroundTrunk())
            {
                return "Tronc au sol";
            }
            if (content == EdenInterface.ContentTypeHerbaceous1())
            {
                return "Sous végétation";
            }
            if (content == EdenInterface.ContentTypeHerbaceous2())
            {
                return "Sous végétation";
            }
            if (content == EdenInterface.ContentTypeRubus1())
            {
                return "Sous végétation";
            }
            if (content == EdenInterface.ContentTypeRubus2())
            {
                return "Sous végétation";
            }
            if (content == EdenInterface.ContentTypePath())
            {
                return "Chemin";
            }
            if (content == EdenInterface.ContentTypeShrub())
            {
                return "Arburstre";
            }
            if (content == EdenInterface.ContentTypeStump())
            {
                return "Souche";
            }
            if (content == EdenInterface.ContentTypeTree())
            {
                return "Arbre";
            }
            if (content == EdenInterface.ContentTypeWater())
            {
                return "Eau";
            }
            return "Inconnu";
        }

        /// <summary>
        /// Only the three native land codes have labels; every other value gets the fallback label.
        /// </summary>
        public static string getLandTagName(UInt32 landType)
        {
            if (landType == EdenInterface.LandTypeLowland())
            {
                return "Plaine";
            }
            if (landType == EdenInterface.LandTypeWetland())
            {
                return "Humide";
            }
            if (landType == EdenInterface.LandTypeMountain())
            {
                return "Montagne";
            }
            return "Inconnu";
        }
    }
}
