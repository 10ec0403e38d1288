/*
 * Kinds of tree microhabitat. Each member carries a display label in a Description attribute,
 * which can be read through System.ComponentModel's DescriptionAttribute.
 */
using System;
using System.ComponentModel;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    /// <summary>
    /// Enum for types of vegetal microhabitats
    /// </summary>
    public enum TreeMicroHabitat
    {
        /// <summary>
        /// The labels are separate from the member names, so renaming a member does not change its
        /// displayed text.
        /// </summary>
        [Description("Cavité du tronc")]
        TrunkCavity,

        [Description("Cavité du pied")]
        FootCavity,

        [Description("Fissure")]
        CrackAndPeelOff,

        [Description("Champignons")]
        Mushroom,

        [Description("Flux de sève")]
        SapFlow,

        [Description("Branche morte de la couronne")]
        CrownDeadBranch
    }
}
