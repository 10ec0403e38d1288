/*
 * Plain per-tree record that Tree.ApplyData reads to place, scale, collide and decorate one tree;
 * ToString is its only logic. Tree uses Diameter for the trunk and flaw scale but DiameterAt130
 * for colliders and trunk materials. It uses Height only for the Spruce trunk scale and for the
 * trunk collider.
 */
using System.Collections.Generic;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using UnityEngine;
using static BrivaTec.MisaRia.Simulator.Eden.EdenTypeTools;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class TreeData : IForestEntityData
    {
        public int Id { get; set; }

        #region Fields

        public List<Branch> Branches { get; set; } = new(50);

        public nint Pointer { get; set; }

        public string SpeciesName => Species.ToString();

        public int VariationIndex { get; set; }

        public TreeSpecies Species { get; set; }

        public float Age { get; set; }

        public bool IsAlive { get; set; }

        public bool IsSelectable { get; set; }

        public LAND_TAG TreeZone { get; set; }

        public Vector3 Position { get; set; }

        public float AzimuthAngle { get; set; }

        public float ZenitalAngle { get; set; }


        /// <summary>
        /// Tree reads this without null checks, so it must be set before ApplyData.
        /// </summary>
        public Torsion TorsionParams { get; set; }

        public float Height { get; set; }

        /// <summary>
        /// Bole
        /// </summary>
        public float TrunkHeight { get; set; }

        public float DiameterAt130 { get; set; }

        public float Diameter { get; set; }

        public float CrownDiameter { get; set; }

        public float CrownHeight { get; set; }

        public float HeightByDiameter { get; set; }

        public float LightExposure { get; set; }

        /// <summary>
        /// May be null; Tree then treats the fork angle and height as zero.
        /// </summary>
        public Fork ForkParams { get; set; }

        /// <summary>
        /// Sets the placement height of the loupe flaw in Tree.
        /// </summary>
        public float FlawHeight { get; set; }

        public float FlawScale { get; set; }

        public bool HasBrogne { get; set; }

        public bool HasLoupe { get; set; }

        public bool HasPeakCavity { get; set; }

        public bool HasTrunkCavity { get; set; }

        public bool HasPeeledOffBark { get; set; }

        public bool HasSapLeakage { get; set; }

        public bool HasDeadBranchesInCrown { get; set; }

        public bool HasPolypore { get; set; }

        public float SurfaceAtGround { get; set; }

        public float Volume { get; set; }

        public bool IsMarkedForCut { get; set; } = false;

        public bool IsMarkedForLog { get; set; } = false;

        public bool IsMarkedForFuture { get; set; }


        /// <summary>
        /// The setter is private, so callers push and pop on this one stack rather than replace it.
        /// </summary>
        public Stack<TreeHighlightColorType> HighlightStack { get; private set; } = new();

        #endregion Fields

        /// <summary>
        /// Gives space-separated values: Age with a leading '+', then the position, angles and
        /// sizes, then the eight flaw flags in a fixed order.
        /// </summary>
        public override string ToString()
        {
            return
                $"{Id} +{Age} "
                + $"({Position.x}, {Position.y}, {Position.z}) "
                + $"{AzimuthAngle} {ZenitalAngle} "
                + $"{Height} {TrunkHeight} {DiameterAt130} {CrownDiameter} {CrownHeight} "
                + $"{HeightByDiameter} "
                + $"{FlawHeight} {FlawScale} "
                + $"{HasBrogne} {HasLoupe} {HasPeakCavity} {HasTrunkCavity} {HasPeeledOffBark} {HasSapLeakage} {HasDeadBranchesInCrown} {HasPolypore}";
        }

        /// <summary>
        /// Tree divides the height by Step1 and Step2, so both must be nonzero; the frequencies
        /// scale sine arguments given in radians.
        /// </summary>
        public class Torsion
        {
            public float Coefficient;
            public float Frequency1;
            public float Frequency2;
            public float Step1;
            public float Step2;
        }

        /// <summary>
        /// ForkAngle goes to Mathf.Tan in Tree, so it is in radians; sideways offset starts above
        /// ForkHeight.
        /// </summary>
        public class Fork
        {
            public float ForkHeight;
            public float ForkScale;
            public float ForkAngle;
        }
    }
}
