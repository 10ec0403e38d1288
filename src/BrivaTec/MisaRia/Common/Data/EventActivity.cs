using BrivaTec.Framework.Core.ClassExtension;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{
    /// <summary>
    /// Represents an <see cref="IActivity"/> which specifies an element of temporal evolution, like a climatic hazard.
    /// </summary>
    public class EventActivity : IActivity
    {
        public ActivityType Type { get; set; }
        public string Statement;
        public string Title { get; set; }
        public int Duration;

        /// <summary>
        /// When <c>true</c>, trees for which no particular rule is defined in <see cref="CutForEachTree"/> will be cut following <see cref="CutForAllTrees"/>'s rule.
        /// </summary>
        public bool UseCutForAllTrees;
        /// <summary>
        /// Tells what percentage of trees present in <see cref="Zone"/>(s) of specified type will be cut.
        /// </summary>
        public TreeCut CutForAllTrees;
        /// <summary>
        /// Tells which <see cref="TreeSpecies"/> will be cut.
        /// </summary>
        public Dictionary<TreeSpecies, TreeCut> CutForEachTree;
        /// <summary>
        /// When <c>true</c>, shrubs for which no particular rule is defined in <see cref="CutForEachShrub"/> will be cut following <see cref="CutForAllShrubs"/>'s rule.
        /// </summary>
        public bool UseCutForAllShrubs;
        /// <summary>
        /// Tells what percentage of shrubs present in <see cref="Zone"/>(s) of specified type will be cut.
        /// </summary>
        public ShrubCut CutForAllShrubs;
        /// <summary>
        /// Tells which <see cref="ShrubSpecies"/> will be cut.
        /// </summary>
        public Dictionary<ShrubSpecies, ShrubCut> CutForEachShrub;


        public Color GetColor()
        {
            return new Color(0.73f, 0.73f, 0.18f);
        }

        /// <summary>
        /// Only one branch runs for each group: either the shared rule or the per-species entries,
        /// never both. The per-species dictionary must not be null when its flag is false. An empty
        /// dictionary leaves the heading with no lines under it.
        /// </summary>
        public string GetCutDescription()
        {
            string description = string.Format("Durée de l'évènement : {0} ans.", Duration);
            description += "\n\nConséquence de l'évènement sur les arbres :";
            if (UseCutForAllTrees)
            {
                description += "\n- Toutes les essences : " + GetTreeCutDescription(CutForAllTrees);
            }
            else
            {
                // Dictionary enumeration order is not guaranteed, so species may not be listed in
                // the order they were defined.
                foreach(TreeSpecies species in CutForEachTree.Keys){
                    description += "\n- " + species.GetDescription() + " : " + GetTreeCutDescription(CutForEachTree[species]);
                }
            }
            description += "\n\nConséquence de l'évènement sur les arbustes :";
            if (UseCutForAllShrubs)
            {
                description += "\n- Toutes les essences : " + GetShrubCutDescription(CutForAllShrubs);
            }
            else
            {
                foreach(ShrubSpecies species in CutForEachShrub.Keys){
                    description += "\n- " + species.GetDescription() + " : " + GetShrubCutDescription(CutForEachShrub[species]);
                }
            }
            return description;
        }

        /// <summary>
        /// CutRate is a fraction that is multiplied by 100 and truncated, not rounded: 0.255 gives
        /// (int)25.5 = 25, printed "25 %".
        /// </summary>
        private string GetTreeCutDescription(TreeCut treeConsequence)
        {
            string description = string.Format("{0} %", (int)(treeConsequence.CutRate * 100));
            description += " des arbres dans les zones de type";
            foreach (Zone type in treeConsequence.Zones)
            {
                description += " " + type.GetDescription().ToLower() + ",";
            }
            // The 1 matches the single "," appended after each zone above.
            description = description.RemoveFromEnd(1);
            // For each range, x is printed as the lower bound and y as the upper one.
            description += string.Format(" dont l'âge est compris entre {0} et {1} ans,", treeConsequence.AgeRange.x, treeConsequence.AgeRange.y);
            description += string.Format(" le diamètre entre {0} et {1} mètres,", treeConsequence.DiameterRange.x, treeConsequence.DiameterRange.y);
            description += string.Format(" la hauteur entre {0} et {1} mètres", treeConsequence.SizeRange.x, treeConsequence.SizeRange.y);
            // Any other DeerProtectionChoice adds nothing, so deer protection goes unmentioned.
            switch (treeConsequence.DeerProtectionChoice)
            {
                case DeerProtectionChoice.With:
                    description += " et avec une protection contre les cervidés";
                    break;
                case DeerProtectionChoice.Without:
                    description += " et sans protection contre les cervidés";
                    break;
            }
            description += " coupés.";
            return description;
        }

        private string GetShrubCutDescription(ShrubCut shrubConsequence)
        {
            // Same truncation as for trees: a CutRate of 0.999 prints "99 %".
            string description = string.Format("{0} %", (int)(shrubConsequence.CutRate * 100));
            description += " des arbustes dans les zones de type";
            foreach (Zone type in shrubConsequence.Zones)
            {
                description += " " + type.GetDescription().ToLower() + ",";
            }
            description = description.RemoveFromEnd(1);
            description += " coupés.";
            return description;
        }
    }

    /// <summary>
    /// Represents rules about tree cutting.
    /// </summary>
    public class TreeCut
    {
        public List<Zone> Zones;
        /// <summary>
        /// Each range holds the lower bound in x and the upper bound in y.
        /// </summary>
        public Vector2 AgeRange;
        public Vector2 DiameterRange;
        public Vector2 SizeRange;
        public DeerProtectionChoice DeerProtectionChoice;
        /// <summary>
        /// Fraction between 0 and 1, shown as a whole percent.
        /// </summary>
        public float CutRate;
    }

    /// <summary>
    /// Represents rules about shrub cutting.
    /// </summary>
    public class ShrubCut
    {
        public List<Zone> Zones;
        public float CutRate;
    }
}
