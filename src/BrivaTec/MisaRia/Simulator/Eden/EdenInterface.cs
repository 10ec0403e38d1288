/*
 * Declares managed entry points into the native Forest.dll library through platform invoke. The
 * functions are grouped by the kind of object they act on: library logging, maps, groups, generic
 * entities, parcels, trees, branches, shrubs, stumps, ground trunks and regeneration modes. Native
 * objects cross the boundary only as IntPtr handles. A parcel handle from MakeParcel or LoadParcel
 * is the starting point for the map, group and catalog handles its accessors return. Categories
 * such as content, land, status, feature, mark, micro-habitat and regeneration types are not fixed
 * in C#. Each is fetched at run time by a parameterless call whose int or uint result matches the
 * type of the related query or setter.
 */
using System;
using System.Runtime.InteropServices;
 
using System.Text;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    /// <summary>
    /// Holds only static extern declarations and keeps no state, so any ordering or lifetime rule
    /// lives on the native side or with the callers. Every handle is a bare IntPtr with no
    /// SafeHandle or finalizer. The compiler therefore cannot tell a map handle from a parcel or
    /// tree handle, and the garbage collector never frees a native object. A missing Forest.dll
    /// raises DllNotFoundException and a missing export raises EntryPointNotFoundException, both at
    /// the first call to the affected method rather than at startup.
    /// </summary>
    public class EdenInterface
    {
        #region Library

        /// <summary>
        /// Every declaration names its EntryPoint explicitly, so a C# method can be renamed freely,
        /// but the string must match the exported symbol character for character. Cdecl makes the
        /// caller remove the arguments from the stack. Declaring a convention different from the
        /// one the export uses corrupts the stack when the call returns.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "LibraryVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint LibraryVersion();

        /// <summary>
        /// No CharSet is given, so here and throughout the class each string argument is marshaled
        /// with the default ANSI conversion into a temporary null-terminated buffer that exists
        /// only for the duration of the call. Each bool result and parameter in the class uses
        /// default marshaling as a 4-byte integer, where nonzero means true.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "SetLogFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetLogFile(string dirpath, string filename);

        /// <summary>
        /// Being void, this gives the caller no status to check, unlike SetLogFile, which reports
        /// through its bool.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "Log", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Log(string msg);

        #endregion

        #region Entity

        /// <summary>
        /// Dimensions of an entity's position (EntityPosCoord): Z is the elevation.
        /// </summary>
        public enum PositionProperty
        {
            /// <summary>
            /// The enum keeps its default int base, so a member is passed to EntityPosCoord or
            /// EntityLocation as a cast such as (uint)PositionProperty.Y. The values 0, 1 and 2 are
            /// what the native side receives, so reordering or renumbering the members would
            /// silently change which dimension every caller asks for.
            /// </summary>
            X = 0,
            Y = 1,
            Z = 2
        }

        /// <summary>
        /// Reads an int from a node handle. As with every handle parameter here, marshaling passes
        /// a stale or wrong-kind IntPtr straight to native code without any check.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "NodeId", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NodeId(IntPtr node);

        #endregion

        #region Map

        /// <summary>
        /// Returns a raw pointer into native memory, not a managed array. Reading it needs
        /// Marshal.Copy or unsafe code, with a length the caller must work out. Nothing on the
        /// managed side keeps the map alive while this pointer is held. MapUnpack and MapPack are
        /// the array-based alternative.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MapBuffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MapBuffer(IntPtr map);

        /// <summary>
        /// MapSize returns int while width, height and depth return uint, and C# will not mix them
        /// in arithmetic without a cast. A uint product such as width times height wraps silently
        /// in an unchecked context instead of throwing.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MapSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MapSize(IntPtr map);

        [DllImport("Forest.dll", EntryPoint = "MapWidth", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MapWidth(IntPtr map);

        [DllImport("Forest.dll", EntryPoint = "MapHeight", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MapHeight(IntPtr map);

        [DllImport("Forest.dll", EntryPoint = "MapDepth", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MapDepth(IntPtr map);

        /// <summary>
        /// Readers take only the coordinates, while every writer below puts the value first and the
        /// coordinates after it. Because all of these are uint, swapping value and u in a MapPoke
        /// call still compiles.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MapPeek", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MapPeek(IntPtr map, uint u, uint v);

        [DllImport("Forest.dll", EntryPoint = "MapPoke", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool MapPoke(IntPtr map, uint value, uint u, uint v);

        /// <summary>
        /// Takes two (u, v) pairs after the value. Every coordinate is uint, so a negative int
        /// computed by a caller must be range-checked before the cast, or it wraps: for example,
        /// (uint)(-1) becomes 4294967295.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MapPokeRectangle", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool MapPokeRectangle(IntPtr map, uint value, uint u1, uint v1, uint u2, uint v2);

        /// <summary>
        /// Takes four (u, v) pairs in order, u0,v0 through u3,v3. All ten arguments after the
        /// handle are uint, so a misplaced pair cannot be detected at compile time.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MapPokeQuad", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool MapPokeQuad(IntPtr map, uint value, uint u0, uint v0, uint u1, uint v1, uint u2, uint v2, uint u3, uint v3);

        /// <summary>
        /// Takes one (u, v) pair followed by r, all unsigned, after the value.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MapPokeCircle", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool MapPokeCircle(IntPtr map, uint value, uint u, uint v, uint r);

        /// <summary>
        /// Unlike the poke functions it returns int rather than bool, and it receives only the
        /// value, with no coordinates.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MapUnset", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MapUnset(IntPtr map, uint value);

        /// <summary>
        /// MapMagnitude, MapLowerBound and MapUpperBound all return float, the same type as the min
        /// and max arguments of DecodeValue and EncodeValue.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MapMagnitude", CallingConvention = CallingConvention.Cdecl)]
        public static extern float MapMagnitude(IntPtr map);

        [DllImport("Forest.dll", EntryPoint = "MapLowerBound", CallingConvention = CallingConvention.Cdecl)]
        public static extern float MapLowerBound(IntPtr map);

        [DllImport("Forest.dll", EntryPoint = "MapUpperBound", CallingConvention = CallingConvention.Cdecl)]
        public static extern float MapUpperBound(IntPtr map);

        /// <summary>
        /// MapRecall and MapStore are the float counterparts of MapPeek and MapPoke. They use the
        /// same unsigned coordinates, and the writer keeps the same value-before-coordinates order.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MapRecall", CallingConvention = CallingConvention.Cdecl)]
        public static extern float MapRecall(IntPtr map, uint u, uint v);

        [DllImport("Forest.dll", EntryPoint = "MapStore", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool MapStore(IntPtr map, float value, uint u, uint v);

        /// <summary>
        /// The native side receives only the address of the first element of dst plus len, so len
        /// must not exceed dst.Length. A float array is blittable and is pinned for the call, so
        /// native writes land directly in it. Sizing the array is up to the caller; no length is
        /// taken from the map here.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MapUnpack", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MapUnpack(IntPtr map, [Out] float[] dst, int len);

        /// <summary>
        /// Follows the same rule as MapUnpack: len must not exceed src.Length, because only the
        /// pinned address and the count reach native code.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MapPack", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MapPack(IntPtr map, float[] src, int len);

        [DllImport("Forest.dll", EntryPoint = "MapPopup", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool MapPopup(IntPtr map);

        /// <summary>
        /// DecodeValue and EncodeValue take no map handle. Their parameter lists mirror each other,
        /// with res, min and max first in the same order and only the value swapped between uint
        /// and float.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "DecodeValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern float DecodeValue(uint res, float min, float max, uint value);

        [DllImport("Forest.dll", EntryPoint = "EncodeValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint EncodeValue(uint res, float min, float max, float value);

        /// <summary>
        /// Works from plain width, height and (u, v) without any handle and returns int. The uint
        /// results of MapWidth and MapHeight fit its first two parameters without casts.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "BufferPos", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BufferPos(uint w, uint h, uint u, uint v);

        #endregion
 
        #region Group
        
        /// <summary>
        /// Group handles come from the accessors ending in Group, such as ParcelTreeGroup and
        /// TreeBranchGroup. A group is walked by pairing the int count from GroupSize with the int
        /// pos taken by GroupElement. GroupEmpty answers separately as a bool.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "GroupEmpty", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GroupEmpty(IntPtr group);

        [DllImport("Forest.dll", EntryPoint = "GroupSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GroupSize(IntPtr group);

        /// <summary>
        /// The returned element is typed only as IntPtr. The caller decides from the group it came
        /// from which functions it may be passed to, such as TreeAge or StumpHeight.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "GroupElement", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GroupElement(IntPtr group, int pos);
        
        #endregion

        #region Placeholder

        /// <summary>
        /// These functions accept any entity handle. Key and mark are int values read and written
        /// in matching getter and setter pairs, and mark shares the int type returned by the
        /// MarkType functions.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "EntityKey", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EntityKey(IntPtr entity);

        [DllImport("Forest.dll", EntryPoint = "EntitySetKey", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool EntitySetKey(IntPtr entity, int key);

        /// <summary>
        /// EntityPosCoord returns a float coordinate selected by dim, which is normally a cast
        /// PositionProperty member.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "EntityPosCoord", CallingConvention = CallingConvention.Cdecl)]
        public static extern float EntityPosCoord(IntPtr entity, uint dim);

        /// <summary>
        /// Takes the same dim index as EntityPosCoord but returns uint instead of float. That is
        /// the same unsigned type used for map coordinates u and v.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "EntityLocation", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint EntityLocation(IntPtr entity, uint dim);

        [DllImport("Forest.dll", EntryPoint = "EntityMark", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EntityMark(IntPtr entity);

        [DllImport("Forest.dll", EntryPoint = "EntitySetMark", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool EntitySetMark(IntPtr entity, int mark);

        /// <summary>
        /// For EntityTag and EntityText, the StringBuilder is marshaled as a writable native buffer
        /// sized from its Capacity, and len is passed alongside it. Create the builder with a
        /// Capacity of at least len. On return, the builder holds the text up to the first null
        /// character the native code wrote.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "EntityTag", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EntityTag(IntPtr entity, StringBuilder dst, int len);

        /// <summary>
        /// The setters take a plain string, converted to a temporary ANSI buffer for the call. A
        /// null string is passed as a null pointer.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "EntitySetTag", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool EntitySetTag(IntPtr entity, string tag);

        [DllImport("Forest.dll", EntryPoint = "EntityText", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EntityText(IntPtr entity, StringBuilder dst, int len);

        [DllImport("Forest.dll", EntryPoint = "EntitySetText", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool EntitySetText(IntPtr entity, string text);

        #endregion

        #region Parcel

        /// <summary>
        /// Mark values come from the library through separate calls rather than C# constants, so
        /// their values follow the loaded DLL without recompiling. They share the int type taken by
        /// EntitySetMark and by the marker argument of the ParcelMarkRegion functions. Since each
        /// call crosses the boundary, callers can read them once and keep the results.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MarkTypeNone", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MarkTypeNone();

        [DllImport("Forest.dll", EntryPoint = "MarkTypeKeep", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MarkTypeKeep();

        [DllImport("Forest.dll", EntryPoint = "MarkTypeCut", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MarkTypeCut();

        [DllImport("Forest.dll", EntryPoint = "MarkTypeSkid", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MarkTypeSkid();

        [DllImport("Forest.dll", EntryPoint = "MarkTypeUnblock", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MarkTypeUnblock();

        [DllImport("Forest.dll", EntryPoint = "MarkTypeLog", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MarkTypeLog();

        [DllImport("Forest.dll", EntryPoint = "MarkTypeFull", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MarkTypeFull();

        /// <summary>
        /// MakeParcel and LoadParcel are the declarations that produce a parcel handle from a path.
        /// The rMode argument has the int type of the RegenerationMode functions, and rRate is
        /// unsigned. The handle is invisible to the garbage collector, so pairing each one with
        /// ParcelRelease is the caller's job.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "MakeParcel", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MakeParcel(string dirpath, float z, int rMode, uint rRate, float fProb);

        [DllImport("Forest.dll", EntryPoint = "LoadParcel", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr LoadParcel(string filepath);

        [DllImport("Forest.dll", EntryPoint = "ParcelSave", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ParcelSave(IntPtr parcel, string filepath);

        /// <summary>
        /// An IntPtr carries no liveness information, so after this call the old handle looks
        /// exactly like a valid one. Clearing the caller's variable is the only guard against
        /// reuse.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ParcelRelease(IntPtr parcel);

        /// <summary>
        /// Species is passed here as a string name, whereas species handles elsewhere are IntPtr
        /// values. The count n is unsigned, so a negative int cast to uint becomes a very large
        /// request.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelSpreadSeeds", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ParcelSpreadSeeds(IntPtr parcel, string species, uint n);

        /// <summary>
        /// ParcelInsertTree and ParcelInsertBeacon take float x and y and return an IntPtr.
        /// ParcelSpreadSeeds, by contrast, reports only a bool.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelInsertTree", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelInsertTree(IntPtr parcel, string species, int age, float x, float y);

        /// <summary>
        /// Export reports a bool while Import returns an int, so their results are checked in
        /// different ways.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelExportTrees", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ParcelExportTrees(IntPtr parcel, string filepath);

        [DllImport("Forest.dll", EntryPoint = "ParcelImportTrees", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelImportTrees(IntPtr parcel, string filepath);

        [DllImport("Forest.dll", EntryPoint = "ParcelInsertBeacon", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelInsertBeacon(IntPtr parcel, float x, float y);

        /// <summary>
        /// ParcelUpdate takes a signed int n, unlike the unsigned seed count. ParcelCommitMarks is
        /// a call separate from EntitySetMark and the ParcelMarkRegion functions, so its place in
        /// the sequence of calls is set by the caller.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelUpdate", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ParcelUpdate(IntPtr parcel, int n);

        [DllImport("Forest.dll", EntryPoint = "ParcelCommitMarks", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ParcelCommitMarks(IntPtr parcel);

        /// <summary>
        /// The permanent flag crosses as a default-marshaled 4-byte bool, and the result is an int.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelWeedRegion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelWeedRegion(IntPtr parcel, uint region, bool permanent);

        /// <summary>
        /// Schema and format are unsigned, while ParcelDate is a signed int. The area, covering and
        /// water-level reads all return float.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelSchema", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ParcelSchema(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelFormat", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ParcelFormat(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelDate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelDate(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelGlobalArea", CallingConvention = CallingConvention.Cdecl)]
        public static extern float ParcelGlobalArea(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelUsableArea", CallingConvention = CallingConvention.Cdecl)]
        public static extern float ParcelUsableArea(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelCovering", CallingConvention = CallingConvention.Cdecl)]
        public static extern float ParcelCovering(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelWaterLevel", CallingConvention = CallingConvention.Cdecl)]
        public static extern float ParcelWaterLevel(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelSetWaterLevel", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ParcelSetWaterLevel(IntPtr parcel, float h);

        /// <summary>
        /// Returns an int and also fills alive and dead through out parameters, passed as pointers
        /// to the caller's variables. The float minH and minD are the only other inputs.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelCountStandingTrees", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelCountStandingTrees(IntPtr parcel, float minH, float minD, out int alive, out int dead);

        [DllImport("Forest.dll", EntryPoint = "ParcelDeadTreesPerHa", CallingConvention = CallingConvention.Cdecl)]
        public static extern float ParcelDeadTreesPerHa(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelBasalAreaPerHa", CallingConvention = CallingConvention.Cdecl)]
        public static extern float ParcelBasalAreaPerHa(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelCanopyHeight", CallingConvention = CallingConvention.Cdecl)]
        public static extern float ParcelCanopyHeight(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelAverageDiameter", CallingConvention = CallingConvention.Cdecl)]
        public static extern float ParcelAverageDiameter(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelAverageHeightDiameterRatio", CallingConvention = CallingConvention.Cdecl)]
        public static extern float ParcelAverageHeightDiameterRatio(IntPtr parcel);

        /// <summary>
        /// Each IBP function returns an int and takes only the parcel handle. ParcelIBP is declared
        /// the same way as the component functions.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelTreeSpeciesIBP", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelTreeSpeciesIBP(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelVegatalLayersIBP", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelVegatalLayersIBP(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelBigStandingDeadTreesIBP", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelBigStandingDeadTreesIBP(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelBigGroundTrunksIBP", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelBigGroundTrunksIBP(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelBigLivingTreesIBP", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelBigLivingTreesIBP(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelMicroHabitatsIBP", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelMicroHabitatsIBP(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelRockyAreasIBP", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelRockyAreasIBP(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelWaterAreaIBP", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelWaterAreaIBP(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelIBP", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelIBP(IntPtr parcel);

        /// <summary>
        /// Each map accessor returns an IntPtr of the type the Map functions above take. How long
        /// each map handle stays valid is not expressed in these declarations.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelElevationMap", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelElevationMap(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelContentMap", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelContentMap(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelLandMap", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelLandMap(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelLightMap", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelLightMap(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelSelectionMap", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelSelectionMap(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelCompactionMap", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelCompactionMap(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelDecompactingMap", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelDecompactingMap(IntPtr parcel);

        /// <summary>
        /// ParcelPositionLocation converts float x and y to unsigned u and v, and
        /// ParcelLocationCenter goes from u and v back to float x, y and z. C# treats the out
        /// values as assigned either way, so the bool result is the only way to tell whether they
        /// were produced.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelPositionLocation", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ParcelPositionLocation(IntPtr parcel, float x, float y, out uint  u, out uint v);

        [DllImport("Forest.dll", EntryPoint = "ParcelLocationCenter", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ParcelLocationCenter(IntPtr parcel, uint u, uint v, out float x, out float y, out float z);

        /// <summary>
        /// Content types are unsigned, the same type MapPeek returns and MapPoke writes, and they
        /// are fetched from the library like the other categories.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ContentTypeEmpty", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeEmpty();
        
        [DllImport("Forest.dll", EntryPoint = "ContentTypeClear", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeClear();

        [DllImport("Forest.dll", EntryPoint = "ContentTypeHerbaceous1", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeHerbaceous1();

        [DllImport("Forest.dll", EntryPoint = "ContentTypeHerbaceous2", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeHerbaceous2();

        [DllImport("Forest.dll", EntryPoint = "ContentTypeRubus1", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeRubus1();

        [DllImport("Forest.dll", EntryPoint = "ContentTypeRubus2", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeRubus2();

        [DllImport("Forest.dll", EntryPoint = "ContentTypeShrub", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeShrub();

        [DllImport("Forest.dll", EntryPoint = "ContentTypeTree", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeTree();

        [DllImport("Forest.dll", EntryPoint = "ContentTypeGroundTrunk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeGroundTrunk();

        [DllImport("Forest.dll", EntryPoint = "ContentTypeStump", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeStump();

        [DllImport("Forest.dll", EntryPoint = "ContentTypeBeacon", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeBeacon();
        
        [DllImport("Forest.dll", EntryPoint = "ContentTypeBoulder", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeBoulder();

        [DllImport("Forest.dll", EntryPoint = "ContentTypePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypePath();

        [DllImport("Forest.dll", EntryPoint = "ContentTypeWater", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ContentTypeWater();

        /// <summary>
        /// Land types are unsigned and match the landtype parameter of
        /// TreeSpeciesLandTypeAdaptation and its setter.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "LandTypeLowland", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint LandTypeLowland();

        [DllImport("Forest.dll", EntryPoint = "LandTypeWetland", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint LandTypeWetland();

        [DllImport("Forest.dll", EntryPoint = "LandTypeMountain", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint LandTypeMountain();

        /// <summary>
        /// Each ParcelMarkRegion function takes an unsigned region and an int marker of the
        /// MarkType kind, and returns an int.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelMarkRegionTrees", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelMarkRegionTrees(IntPtr parcel, uint region, int marker);

        [DllImport("Forest.dll", EntryPoint = "ParcelMarkRegionShrubs", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelMarkRegionShrubs(IntPtr parcel, uint region, int marker);

        [DllImport("Forest.dll", EntryPoint = "ParcelMarkRegionGroundTrunks", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelMarkRegionGroundTrunks(IntPtr parcel, uint region, int marker);

        [DllImport("Forest.dll", EntryPoint = "ParcelMarkRegionStumps", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelMarkRegionStumps(IntPtr parcel, uint region, int marker);

        [DllImport("Forest.dll", EntryPoint = "ParcelMarkRegionBeacons", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParcelMarkRegionBeacons(IntPtr parcel, uint region, int marker);

        /// <summary>
        /// The catalog accessors for trees and shrubs sit beside the group accessors and return the
        /// same untyped IntPtr.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ParcelTreeGroup", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelTreeGroup(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelTreeCatalog", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelTreeCatalog(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelShrubGroup", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelShrubGroup(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelShrubCatalog", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelShrubCatalog(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelStumpGroup", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelStumpGroup(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelGroundTrunkGroup", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelGroundTrunkGroup(IntPtr parcel);

        [DllImport("Forest.dll", EntryPoint = "ParcelBeaconGroup", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParcelBeaconGroup(IntPtr parcel);

        #endregion

        #region Tree
        
        /// <summary>
        /// Tree functions take a tree handle. TreeSpecies yields a separate species handle, and the
        /// TreeSpecies functions below take that handle instead of the tree.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeAge", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TreeAge(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "TreeHeight", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeHeight(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "TreeLightExposure", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeLightExposure(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "TreeTrunkDiameter", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeTrunkDiameter(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "TreeTrunkHeight", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeTrunkHeight(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "TreeTrunkHeightDiameterRatio", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeTrunkHeightDiameterRatio(IntPtr tree);

        /// <summary>
        /// Selects a value by the unsigned index i. No count of valid indices is declared for it,
        /// unlike NumHeightGrowthPoint for height growth.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeTrunkShapeParam", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeTrunkShapeParam(IntPtr tree, uint i);

        [DllImport("Forest.dll", EntryPoint = "TreeAzimuthalAngle", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeAzimuthalAngle(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "TreeZenithalAngle", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeZenithalAngle(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "TreeCrownDiameter", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeCrownDiameter(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "TreeCrownHeight", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeCrownHeight(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "TreeSpecies", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TreeSpecies(IntPtr tree);

        /// <summary>
        /// Uses the same buffer contract as EntityTag: pass a StringBuilder whose Capacity is at
        /// least len.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesName", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TreeSpeciesName(IntPtr species, StringBuilder dst, int len);

        /// <summary>
        /// Species getters report through out parameters plus a bool result. Each setter takes the
        /// same values in the same order, so a getter's outputs can be passed straight into its
        /// setter.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesLiftime", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesLiftime(IntPtr species, out int lower, out int upper);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetLiftime", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetLiftime(IntPtr species, int lower, int upper);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesTemplate", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesTemplate(IntPtr species, out float d, out float h);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetTemplate", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetTemplate(IntPtr species, float d, float h);

        /// <summary>
        /// The index i selects a height-growth point read as an age and an mpy value.
        /// NumHeightGrowthPoint takes no handle at all, so its count does not depend on any species
        /// handle.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesHeightGrowth", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesHeightGrowth(IntPtr species, int i, out int age, out float mpy);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetHeightGrowth", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetHeightGrowth(IntPtr species, int i, int age, float mpy);

        [DllImport("Forest.dll", EntryPoint = "NumHeightGrowthPoint", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NumHeightGrowthPoint();

        /// <summary>
        /// The adaptation factor is a float looked up by an unsigned land type from the LandType
        /// functions.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesLandTypeAdaptation", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeSpeciesLandTypeAdaptation(IntPtr species, uint landtype);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetLandTypeAdaptation", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetLandTypeAdaptation(IntPtr species, uint landtype, float factor);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesCompactionLimit", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeSpeciesCompactionLimit(IntPtr species);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetCompactionLimit", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetCompactionLimit(IntPtr species, float threshold);

        /// <summary>
        /// Sciaphilic and evergreen are bools in both directions, and the state argument also
        /// crosses as a 4-byte integer.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSciaphilic", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSciaphilic(IntPtr species);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetSciaphilic", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetSciaphilic(IntPtr species, bool state);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesEvergreen", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesEvergreen(IntPtr species);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetEvergreen", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetEvergreen(IntPtr species, bool state);

        /// <summary>
        /// Six out floats come back as min and max pairs for magnitude, F1 and F2, and
        /// TreeSpeciesSetShape takes them in the identical order.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesShape", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesShape(IntPtr species, out float minMag, out float maxMag, 
            out float minF1, out float maxF1, out float minF2, out float maxF2);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetShape", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetShape(IntPtr species, float minMag, float maxMag, 
            float minF1, float maxF1, float minF2, float maxF2);

        /// <summary>
        /// Branching reports four floats: density, lifetime, tilt and sagging. The setter repeats
        /// that order.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesBranching", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesBranching(IntPtr species, out float density, out float lifetime, 
            out float tilt, out float sagging);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetBranching", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetBranching(IntPtr species, float density, float lifetime, float tilt, float sagging);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesFeatureProb", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeSpeciesFeatureProb(IntPtr species);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetFeatureProb", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetFeatureProb(IntPtr species, float p);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesMicroHabitatProb", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeSpeciesMicroHabitatProb(IntPtr species);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetMicroHabitatProb", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetMicroHabitatProb(IntPtr species, float p);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesRegenerationWeigth", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeSpeciesRegenerationWeigth(IntPtr species);

        [DllImport("Forest.dll", EntryPoint = "TreeSpeciesSetRegenerationWeight", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeSpeciesSetRegenerationWeight(IntPtr species, float w);

        /// <summary>
        /// TreeStatus returns an int to compare against the StatusType values, which are fetched
        /// from the library rather than fixed in C#.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TreeStatus(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "StatusTypeNone", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StatusTypeNone();

        [DllImport("Forest.dll", EntryPoint = "StatusTypeAlive", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StatusTypeAlive();

        [DllImport("Forest.dll", EntryPoint = "StatusTypeDead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StatusTypeDead();

        [DllImport("Forest.dll", EntryPoint = "StatusTypeGround", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StatusTypeGround();

        /// <summary>
        /// TreeFeature is compared the same way against the FeatureType values. Feature height and
        /// scaling are separate float reads.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeFeature", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TreeFeature(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "TreeFeatureHeight", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeFeatureHeight(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "TreeFeatureScaling", CallingConvention = CallingConvention.Cdecl)]
        public static extern float TreeFeatureScaling(IntPtr tree);

        [DllImport("Forest.dll", EntryPoint = "FeatureTypeNone", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FeatureTypeNone();

        [DllImport("Forest.dll", EntryPoint = "FeatureTypeFork", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FeatureTypeFork();

        [DllImport("Forest.dll", EntryPoint = "FeatureTypeBurl", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FeatureTypeBurl();

        [DllImport("Forest.dll", EntryPoint = "FeatureTypeGnarl", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FeatureTypeGnarl();

        /// <summary>
        /// Returns a group handle that is read through GroupSize and GroupElement like the other
        /// groups.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeBranchGroup", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TreeBranchGroup(IntPtr tree);

        #endregion

        #region Branch

        /// <summary>
        /// BranchAge and BranchTag are unsigned, whereas the ages of trees, shrubs, stumps and
        /// ground trunks are int, so combining them needs a cast. BranchTag returns a number
        /// directly, unlike EntityTag, which fills a string buffer.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "BranchAge", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint BranchAge(IntPtr branch);

        [DllImport("Forest.dll", EntryPoint = "BranchTag", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint BranchTag(IntPtr branch);

        [DllImport("Forest.dll", EntryPoint = "BranchHeight", CallingConvention = CallingConvention.Cdecl)]
        public static extern float BranchHeight(IntPtr branch);

        [DllImport("Forest.dll", EntryPoint = "BranchLength", CallingConvention = CallingConvention.Cdecl)]
        public static extern float BranchLength(IntPtr branch);

        [DllImport("Forest.dll", EntryPoint = "BranchAzimuthalAngle", CallingConvention = CallingConvention.Cdecl)]
        public static extern float BranchAzimuthalAngle(IntPtr branch);

        [DllImport("Forest.dll", EntryPoint = "BranchZenithalAngle", CallingConvention = CallingConvention.Cdecl)]
        public static extern float BranchZenithalAngle(IntPtr branch);

        [DllImport("Forest.dll", EntryPoint = "BranchDead", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BranchDead(IntPtr branch);

        [DllImport("Forest.dll", EntryPoint = "BranchFork", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BranchFork(IntPtr branch);

        [DllImport("Forest.dll", EntryPoint = "BranchLow", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BranchLow(IntPtr branch);

        /// <summary>
        /// Although it is listed with the branches, this takes a tree handle and one int from the
        /// MicroHabitat functions, and returns a bool.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "TreeMicroHabitat", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool TreeMicroHabitat(IntPtr tree, int habitat);

        [DllImport("Forest.dll", EntryPoint = "MicroHabitatNone", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MicroHabitatNone();

        [DllImport("Forest.dll", EntryPoint = "MicroHabitatTrunkCavity", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MicroHabitatTrunkCavity();

        [DllImport("Forest.dll", EntryPoint = "MicroHabitatFootCavity", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MicroHabitatFootCavity();
        
        [DllImport("Forest.dll", EntryPoint = "MicroHabitatCrackOrPeelOff", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MicroHabitatCrackOrPeelOff();

        [DllImport("Forest.dll", EntryPoint = "MicroHabitatMushroom", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MicroHabitatMushroom();

        [DllImport("Forest.dll", EntryPoint = "MicroHabitatSapFlow", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MicroHabitatSapFlow();

        [DllImport("Forest.dll", EntryPoint = "MicroHabitatDeadBranch", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MicroHabitatDeadBranch();

        #endregion

        #region Shrub

        /// <summary>
        /// Shrubs follow the tree pattern in a smaller form, including a separate species handle
        /// from ShrubSpecies.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ShrubAge", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ShrubAge(IntPtr shrub);

        [DllImport("Forest.dll", EntryPoint = "ShrubHeight", CallingConvention = CallingConvention.Cdecl)]
        public static extern float ShrubHeight(IntPtr shrub);

        [DllImport("Forest.dll", EntryPoint = "ShrubSpecies", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ShrubSpecies(IntPtr shrub);

        /// <summary>
        /// Uses the same StringBuilder capacity rule as TreeSpeciesName, applied to a shrub species
        /// handle.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "ShrubSpeciesName", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ShrubSpeciesName(IntPtr species, StringBuilder dst, int len);

        #endregion

        #region Stump

        [DllImport("Forest.dll", EntryPoint = "StumpAge", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StumpAge(IntPtr stump);

        [DllImport("Forest.dll", EntryPoint = "StumpHeight", CallingConvention = CallingConvention.Cdecl)]
        public static extern float StumpHeight(IntPtr stump);

        [DllImport("Forest.dll", EntryPoint = "StumpDiameter", CallingConvention = CallingConvention.Cdecl)]
        public static extern float StumpDiameter(IntPtr stump);

        /// <summary>
        /// StumpNatural is a bool. StumpTree returns another IntPtr whose kind the marshaler does
        /// not check.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "StumpNatural", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool StumpNatural(IntPtr stump);

        [DllImport("Forest.dll", EntryPoint = "StumpTree", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr StumpTree(IntPtr stump);

        #endregion

        #region GroundTrunk

        /// <summary>
        /// Like StumpTree, this returns an untyped IntPtr taken from a trunk handle. Length,
        /// diameter and the two angles are float reads.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "GroundTrunkTree", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GroundTrunkTree(IntPtr trunk);

        [DllImport("Forest.dll", EntryPoint = "GroundTrunkAge", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GroundTrunkAge(IntPtr trunk);

        [DllImport("Forest.dll", EntryPoint = "GroundTrunkLength", CallingConvention = CallingConvention.Cdecl)]
        public static extern float GroundTrunkLength(IntPtr trunk);

        [DllImport("Forest.dll", EntryPoint = "GroundTrunkDiameter", CallingConvention = CallingConvention.Cdecl)]
        public static extern float GroundTrunkDiameter(IntPtr trunk);

        [DllImport("Forest.dll", EntryPoint = "GroundTrunkAzimuthalAngle", CallingConvention = CallingConvention.Cdecl)]
        public static extern float GroundTrunkAzimuthalAngle(IntPtr trunk);

        [DllImport("Forest.dll", EntryPoint = "GroundTrunkZenithalAngle", CallingConvention = CallingConvention.Cdecl)]
        public static extern float GroundTrunkZenithalAngle(IntPtr trunk);


        #endregion
        
        #region RegenerationMode
        
        /// <summary>
        /// Regeneration modes are ints fetched like the other categories. They have the type of the
        /// rMode parameter of MakeParcel.
        /// </summary>
        [DllImport("Forest.dll", EntryPoint = "RegenerationModeNone", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegenerationModeNone();
        
        [DllImport("Forest.dll", EntryPoint = "RegenerationModeUniform", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegenerationModeUniform();
        
        [DllImport("Forest.dll", EntryPoint = "RegenerationModeWeighted", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegenerationModeWeighted();
        
        [DllImport("Forest.dll", EntryPoint = "RegenerationModeProportional", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegenerationModeProportional();

        #endregion
    }
}
