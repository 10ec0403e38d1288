/*
 * Reads every tree in the simulator's tree group into TreeData objects. InitTreeData first creates
 * one empty TreeData per group element on the calling thread, keyed by the element's native
 * pointer. It then fills them all on a thread-pool task through UpdateExistingTreesData and
 * returns the same list when that finishes. The filling step copies geometry, status, flaws,
 * microhabitats, branches, marks and land zone from EdenInterface queries, and it derives trunk
 * diameter, ground surface and volume.
 */
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Trees;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestTreeDataProvider : ITreeDataProvider
    {
        private const int MAX_TREE_COUNT = 2500;
        private readonly int[] _microHabitatsArray = null;
        /// <summary>
        /// Links each native tree pointer to the TreeData it fills, so the update pass can query by
        /// pointer and write into the matching list entry.
        /// </summary>
        private readonly Dictionary<nint, TreeData> _treePointerDictionary = new Dictionary<nint, TreeData>();

        private List<TreeData> _treeDatas = new List<TreeData>(MAX_TREE_COUNT);


        public ForestTreeDataProvider()
        {
            _microHabitatsArray = new int[6];
        }

        public async Task<IList<TreeData>> InitTreeData()
        {
            // Both collections are cleared, so a repeated call rebuilds from the current group
            // instead of appending to it.
            _treePointerDictionary.Clear();
            _treeDatas.Clear();
            var treeGroup = EdenParcelManager.TreeGroup();
            var treeCount = EdenInterface.GroupSize(treeGroup);

            for (var index = 0; index < treeCount; index++)
            {
                AddTree(index);
            }
            // The returned list holds the same objects the background pass writes, so callers see
            // filled data only after this await.
            await Task.Run(UpdateExistingTreesData);
            return _treeDatas;
        }

        private void AddTree(int i)
        {
            var treeData = new TreeData();
            _treeDatas.Add(treeData);
            var pointer = EdenInterface.GroupElement(EdenParcelManager.TreeGroup(), i);
            // Dictionary.Add throws on a pointer that is already present, and that throw happens
            // here, outside the try block of the update pass.
            _treePointerDictionary.Add(pointer, treeData);
        }


        private void UpdateExistingTreesData()
        {
            // Any exception stops the loop, and only its stack trace is logged; trees after the
            // failing one keep the values they had.
            try
            {
                foreach (var treePointer in _treePointerDictionary)
                {
                    var key = treePointer.Key;
                    var data = treePointer.Value;
                    data.Id = EdenInterface.NodeId(key);
                    data.Pointer = key;
                    data.IsAlive = EdenInterface.TreeStatus(key) == EdenInterface.StatusTypeAlive();
                    data.Age = EdenInterface.TreeAge(key);
                    var buffer = new StringBuilder(20);
                    // The species name is written into a 20-character buffer and then mapped to
                    // the TreeSpecies enum by name.
                    EdenInterface.TreeSpeciesName(EdenInterface.TreeSpecies(key), buffer, buffer.Capacity);
                    data.Species = EdenTypeTools.getTreeSpecieFromName(buffer.ToString());
                    // Eden's X, Z and Y go into Vector3 x, y and z, so Eden's Z coordinate becomes
                    // Unity's vertical axis.
                    data.Position = new Vector3(
                        EdenInterface.EntityPosCoord(key, (int)EdenInterface.PositionProperty.X),
                        EdenInterface.EntityPosCoord(key, (int)EdenInterface.PositionProperty.Z),
                        EdenInterface.EntityPosCoord(key, (int)EdenInterface.PositionProperty.Y));
                    data.AzimuthAngle = EdenInterface.TreeAzimuthalAngle(key);
                    data.ZenitalAngle = EdenInterface.TreeZenithalAngle(key);
                    data.Height = EdenInterface.TreeHeight(key);
                    data.TrunkHeight = EdenInterface.TreeTrunkHeight(key);
                    data.DiameterAt130 = EdenInterface.TreeTrunkDiameter(key);
                    data.CrownDiameter = EdenInterface.TreeCrownDiameter(key);
                    data.CrownHeight = EdenInterface.TreeCrownHeight(key);
                    // --------------------------------
                    //  Calculation of surface and volume of trees 
                    // --------------------------------
                    data.HeightByDiameter = data.TrunkHeight / data.DiameterAt130;
                    // Trunks wider than 2 are scaled by height over (height minus 1.3), then by
                    // 1.05: a breast-height diameter of 2.5 with height 20 gives 20/18.7, about
                    // 1.07, so about 2.81. Thinner trunks are just multiplied by 1.1, so 0.4
                    // becomes 0.44.
                    if (data.DiameterAt130 > 2)
                    {
                        data.Diameter = data.DiameterAt130 * (data.Height / (data.Height - 1.3f)) * 1.05f;
                    }
                    else
                    {
                        data.Diameter = data.DiameterAt130 * 1.1f;
                    }

                    // This warning runs after HeightByDiameter has already divided by this value,
                    // and the tree is still processed.
                    if (data.DiameterAt130 <= 0) 
                    {
                        Debug.LogWarning("Invalid TreeDiameter : " + data.DiameterAt130);
                    }
                  
                    // An existing Torsion object is reused and overwritten. The first shape
                    // parameter is scaled by 0.2 and both steps are fixed values.
                    if (data.TorsionParams == null) data.TorsionParams = new TreeData.Torsion();
                    
                    data.TorsionParams.Coefficient = EdenInterface.TreeTrunkShapeParam(key, 0) * 0.2f;
                    data.TorsionParams.Frequency1 = EdenInterface.TreeTrunkShapeParam(key, 1);
                    data.TorsionParams.Frequency2 = EdenInterface.TreeTrunkShapeParam(key, 2);
                    data.TorsionParams.Step1 = 0.7f;
                    data.TorsionParams.Step2 = 1.4f;
                    // Ground surface is the area of a circle with the derived diameter, and volume
                    // treats the trunk as a cylinder of that area over the trunk height: a
                    // diameter of 0.44 gives about 0.152, and a trunk height of 10 then gives
                    // about 1.52.
                    data.SurfaceAtGround = Mathf.Pow(data.Diameter * 0.5f, 2) * Mathf.PI;
                    data.Volume = data.SurfaceAtGround * data.TrunkHeight;
                    data.LightExposure = EdenInterface.TreeLightExposure(key);
                    var flawType = EdenInterface.TreeFeature(key);
                    var flawHeight = EdenInterface.TreeFeatureHeight(key);
                    var flawScale = EdenInterface.TreeFeatureScaling(key);
                    data.FlawHeight = flawHeight;
                    data.FlawScale = flawScale;
                    // Flaw height and scale are stored for every flaw type. A fork also builds
                    // ForkParams with a fixed 15-degree angle in radians, a burl sets HasLoupe, a
                    // gnarl sets HasBrogne, and any other type except none is only logged.
                    if (flawType != EdenInterface.FeatureTypeNone())
                    {
                        if (flawType == EdenInterface.FeatureTypeFork())
                        {
                            data.ForkParams = new TreeData.Fork()
                            {
                                ForkHeight = flawHeight,
                                ForkAngle = 15 * Mathf.Deg2Rad,
                                ForkScale = flawScale
                            };
                        }
                        else if (flawType == EdenInterface.FeatureTypeBurl())
                        {
                            data.HasLoupe = true;
                        }
                        else if (flawType == EdenInterface.FeatureTypeGnarl())
                        {
                            data.HasBrogne = true;
                        }
                        else
                        {
                            Debug.LogError($"Tree flaw : {flawType}, not recognized");
                        }
                    }
                     data.HasPeakCavity = EdenInterface.TreeMicroHabitat(key, EdenInterface.MicroHabitatFootCavity());
                     data.HasTrunkCavity = EdenInterface.TreeMicroHabitat(key, EdenInterface.MicroHabitatTrunkCavity());
                     data.HasPeeledOffBark = EdenInterface.TreeMicroHabitat(key, EdenInterface.MicroHabitatCrackOrPeelOff());
                     data.HasPolypore = EdenInterface.TreeMicroHabitat(key, EdenInterface.MicroHabitatMushroom());
                     data.HasSapLeakage = EdenInterface.TreeMicroHabitat(key, EdenInterface.MicroHabitatSapFlow());
                     data.HasDeadBranchesInCrown = EdenInterface.TreeMicroHabitat(key, EdenInterface.MicroHabitatDeadBranch());
                    {
                        var branchesGroup = EdenInterface.TreeBranchGroup(key);
                        var branchesLength = EdenInterface.GroupSize(branchesGroup);
                        // Existing Branch objects are overwritten in place, and a new one is
                        // appended only when the list is exactly as long as the index.
                        // data.Branches must therefore be non-null, and entries past the group
                        // size stay as they were.
                        for (var i = 0; i < branchesLength; i++)
                        {
                            if (data.Branches.Count == i)
                            {
                                data.Branches.Add(new Branch());
                            }

                            var currentBranch = EdenInterface.GroupElement(branchesGroup, i);
                            data.Branches[i].Id = EdenInterface.NodeId(currentBranch);
                            data.Branches[i].Height = EdenInterface.BranchHeight(currentBranch);
                            data.Branches[i].Length = EdenInterface.BranchLength(currentBranch);
                            data.Branches[i].Azimuthal = EdenInterface.BranchAzimuthalAngle(currentBranch);
                            data.Branches[i].Zenital = EdenInterface.BranchZenithalAngle(currentBranch);
                            data.Branches[i].IsDead = EdenInterface.BranchDead(currentBranch);
                            data.Branches[i].InFork = EdenInterface.BranchFork(currentBranch);
                        }
                    }

                    data.IsSelectable = true;

                    // One mark type feeds three flags, so at most one of cut, log and keep is
                    // true.
                    var markType = EdenInterface.EntityMark(key);
                    data.IsMarkedForCut = markType == EdenInterface.MarkTypeCut();
                    data.IsMarkedForLog = markType == EdenInterface.MarkTypeLog();
                    data.IsMarkedForFuture = markType == EdenInterface.MarkTypeKeep();
                    var landType = EdenInterface.MapPeek(EdenParcelManager.LandMap(),
                        EdenInterface.EntityLocation(key, 0), EdenInterface.EntityLocation(key, 1));

                        // The land map is read at the entity's two location coordinates; a land
                        // type other than these three leaves TreeZone unchanged.
                        if (landType == EdenInterface.LandTypeLowland()) data.TreeZone = EdenTypeTools.LAND_TAG.LowLand;
                        else if (landType == EdenInterface.LandTypeWetland()) data.TreeZone = EdenTypeTools.LAND_TAG.Wetland;
                        else if (landType == EdenInterface.LandTypeMountain()) data.TreeZone = EdenTypeTools.LAND_TAG.Mountain;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Error while loading trees : " + e.StackTrace);
            }
        }
    }
}
