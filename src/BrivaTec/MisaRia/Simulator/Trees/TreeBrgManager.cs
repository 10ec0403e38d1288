/*
 * Init hands every tree's data to the trunk BRG and refills each species' branch BRGs by variation
 * index. It then initialises them and reapplies the highlights and visibility. Each tree keeps a
 * stack of highlight types, and only its top entry colours the trunk and branch emission.
 * Visibility combines each tree's flag with the leaves switch.
 */
using System.Collections.Generic;
using BrivaTec.MisaRia.Common.Data;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    /// <summary>
    /// Draws the trees with the BatchRendererGroups: one TreeTrunkBRG for the trunks and, per species,
    /// one branch BRG per branch variation. Highlights a tree with the colour of the top of its
    /// highlight stack, and shows only the visible trees.
    /// </summary>
    public class TreeBrgManager : MonoBehaviour
    {
        [SerializeField]
        private TreeTrunkBRG _treeTrunkBrg;

        private readonly List<Tree> _trees = new List<Tree>();
        private bool _showLeaves = true;

        /// <summary>
        /// Not filled here, and a species without an entry gets no branches drawn. The list index
        /// is the branch variation index, so every key of a tree's BranchLengthTransformsDict must
        /// be below the list count.
        /// </summary>
        public Dictionary<TreeSpecies, List<UrpLitBRG>> TreeBranchBrgs { get; } = new Dictionary<TreeSpecies, List<UrpLitBRG>>();

        public void Init(List<Tree> trees)
        {
            // Kept as a separate list so UpdateTreesVisibility still walks the same trees if the
            // caller's list changes later.
            _trees.Clear();
            _trees.AddRange(trees);

            var treeDatas = new List<TreeData>(trees.Count);
            foreach (Tree tree in trees)
            {
                treeDatas.Add(tree.TreeData);
            }
            _treeTrunkBrg.TreeDatas = treeDatas;
            _treeTrunkBrg.Init();

            // Cleared first so that calling Init again does not add each branch instance twice.
            foreach (List<UrpLitBRG> brgs in TreeBranchBrgs.Values)
            {
                brgs.ForEach(brg => brg.ClearTransforms());
            }

            foreach (Tree tree in trees)
            {
                if (!TreeBranchBrgs.TryGetValue(tree.TreeData.Species, out List<UrpLitBRG> brgs))
                {
                    continue;
                }

                foreach (KeyValuePair<int, List<Transform>> pair in tree.BranchLengthTransformsDict)
                {
                    // pair.Key picks the variation BRG, and the tree id tags its instances so
                    // colour and visibility can later address them.
                    brgs[pair.Key].AddTransforms(pair.Value, tree.TreeData.Id);
                }
            }

            // Each BRG is initialised only after every tree's transforms have been added to it.
            foreach (List<UrpLitBRG> brgs in TreeBranchBrgs.Values)
            {
                brgs.ForEach(brg => brg.Init());
            }

            // Highlight stacks live in TreeData and survive a new Init, so their colours are
            // reapplied to the rebuilt instances.
            foreach (Tree tree in trees)
            {
                ApplyHighlight(tree.TreeData);
            }
            UpdateTreesVisibility();
        }

        public void Highlight(Tree tree, TreeHighlightColorType colorType)
        {
            tree.TreeData.HighlightStack.Push(colorType);
            ApplyHighlight(tree.TreeData);
        }

        /// <summary>
        /// Takes the last highlight off the tree, or all of them.
        /// </summary>
        public void DeHighlight(Tree tree, bool removeAll = false)
        {
            DeHighlight(tree.TreeData, removeAll);
        }

        public void DeHighlight(TreeData treeData, bool removeAll)
        {
            if (removeAll)
            {
                treeData.HighlightStack.Clear();
            }
            else if (treeData.HighlightStack.Count > 0)
            {
                // Popping an empty stack is skipped, and the tree simply stays black.
                treeData.HighlightStack.Pop();
            }
            ApplyHighlight(treeData);
        }

        public void Highlight(TreeData treeData, Color color)
        {
            // Bypasses the stack, so the next ApplyHighlight on this tree replaces the colour.
            SetColor(treeData.Id, color);
        }

        /// <summary>
        /// Highlights the tree as selected, or takes the selection off it whatever was pushed after it.
        /// </summary>
        public void SetSelectValue(TreeData treeData, bool isSelected)
        {
            // A stack copy lists its entries top first, and Remove takes only the topmost
            // TreeSelect. Reversing restores the push order. For example, a stack of [MarkForCut,
            // TreeSelect, MeasureFrom] from bottom to top is copied as MeasureFrom, TreeSelect,
            // MarkForCut. After the removal and the reverse it becomes MarkForCut, MeasureFrom,
            // which is pushed back in the same order, with TreeSelect placed on top when
            // isSelected is true.
            var others = new List<TreeHighlightColorType>(treeData.HighlightStack);
            others.Remove(TreeHighlightColorType.TreeSelect);
            others.Reverse();
            treeData.HighlightStack.Clear();
            others.ForEach(treeData.HighlightStack.Push);
            if (isSelected)
            {
                treeData.HighlightStack.Push(TreeHighlightColorType.TreeSelect);
            }
            ApplyHighlight(treeData);
        }

        public void SetLeavesVisibility(bool isVisible)
        {
            // Only stored here; it takes effect at the next UpdateTreesVisibility.
            _showLeaves = isVisible;
        }

        public void UpdateTreesVisibility()
        {
            foreach (Tree tree in _trees)
            {
                _treeTrunkBrg.SetVisibility(tree.TreeData.Id, tree.IsVisible);
                foreach (UrpLitBRG brg in BranchBrgs(tree.TreeData))
                {
                    brg.SetVisibility(tree.TreeData.Id, tree.IsVisible && _showLeaves);
                }
            }
        }

        private void ApplyHighlight(TreeData treeData)
        {
            // Black is used when the stack is empty, meaning no emission tint.
            SetColor(treeData.Id, treeData.HighlightStack.Count > 0 ? GetColor(treeData.HighlightStack.Peek()) : Color.black);
        }

        private void SetColor(int treeId, Color color)
        {
            _treeTrunkBrg.SetColorInstance(treeId, color);
            // The colour goes to the branch BRGs of every species, not just this tree's species,
            // with the tree id selecting the instances.
            foreach (List<UrpLitBRG> brgs in TreeBranchBrgs.Values)
            {
                brgs.ForEach(brg => brg.SetEmissionColorInstance(treeId, color));
            }
        }

        private IEnumerable<UrpLitBRG> BranchBrgs(TreeData treeData)
        {
            // An unknown species gives an empty list, so only its trunk visibility is set.
            return TreeBranchBrgs.TryGetValue(treeData.Species, out List<UrpLitBRG> brgs) ? brgs : new List<UrpLitBRG>();
        }

        private static Color GetColor(TreeHighlightColorType colorType)
        {
            switch (colorType)
            {
                case TreeHighlightColorType.TreeSelect:
                    return Color.white;
                case TreeHighlightColorType.FlawSelect:
                case TreeHighlightColorType.MicrohabitatSelect:
                    return Color.yellow;
                case TreeHighlightColorType.MarkForFuture:
                    return Color.green;
                case TreeHighlightColorType.MarkForCut:
                    return Color.red;
                case TreeHighlightColorType.MarkForLog:
                    return Color.magenta;
                case TreeHighlightColorType.MeasureFrom:
                    return Color.cyan;
                case TreeHighlightColorType.MeasureTo:
                    return Color.blue;
                default:
                    return Color.black;
            }
        }
    }
}
