using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Interactions;
using BrivaTec.MisaRia.Simulator.Session;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Tree = BrivaTec.MisaRia.Simulator.Trees.Tree;

namespace MisaRia.Tests
{
    /// <summary>The Simulator's tools that change the forest: marking, planting, areas, equipment, enclosures and the forest update.</summary>
    public class ToolsChangeTests
    {
        private const string Action = "Canvas/PrincipalMenu/Menu/Action";
        private const string Information = "Canvas/PrincipalMenu/Menu/Information";
        private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

        [Fact]
        public void EachMarkToolMarksTheTreeOnceAndTheMarkingMenuShowsItsFigures()
        {
            using var player = Start();
            player.Run("click Canvas/ActionMenu/MarkForCut");
            player.Run("mouse 960 540");
            var tree = Trees().Single(t => t.Id == DependencyService.GetService<IMarker>().MarkedForCutTrees.Single());

            foreach (var (tool, mark, cut, future) in new[] { ("MarkForCut", EdenInterface.MarkTypeCut(), 1, 0), ("MarkForLog", EdenInterface.MarkTypeLog(), 1, 0),
                ("MarkForFuture", EdenInterface.MarkTypeKeep(), 0, 1), ("MarkForCut", EdenInterface.MarkTypeCut(), 1, 0), ("Unmark", EdenInterface.MarkTypeNone(), 0, 0) })
            {
                player.Run($"click Canvas/ActionMenu/{tool}");
                player.Run("mouse 960 540");
                Assert.Equal(mark, EdenInterface.EntityMark(tree.Pointer));
                var panel = MarkingMenu(player);
                foreach (var (kind, count) in new[] { ("CurrentCut", cut), ("TotalCut", cut), ("CurrentFuture", future) })
                {
                    Assert.Contains(Text($"{kind}MarkCountText", count.ToString()), panel);
                    Assert.Contains(Text($"{kind}MarkSurfaceText", (count * tree.SurfaceAtGround).ToString("0.00 m²", Fr)), panel);
                    Assert.Contains(Text($"{kind}MarkVolumeText", (count * tree.Volume).ToString("0.00 m³", Fr)), panel);
                    Assert.Contains(Text($"{kind}MarkAverageDiameterText", (count * tree.DiameterAt130 * 100f).ToString("0 cm", Fr)), panel);
                }
            }
        }

        private static TestPlayer Start()
        {
            CurrentSession.Token = null;
            CurrentSession.UserInformation = null;
            CurrentSession.Scenario = null;
            CurrentSession.Save = null;
            var player = new TestPlayer("Simulator");
            foreach (var popUp in new[] { "Information/Next", "Information/Next", "Information/Next", "Notification/Understood" })
            {
                player.Run($"click Canvas/PopUps/{popUp}");
            }
            return player;
        }

        /// <summary>The marking menu, opened afresh so that it shows the current figures.</summary>
        private static string MarkingMenu(TestPlayer player)
        {
            for (int i = 0; i < 2 && player.Run($"show {Information}").StartsWith("not found"); i++)
            {
                player.Run("click Canvas/PrincipalMenu/Buttons/Information");
            }
            player.Run($"click {Information}/InformationPanelToggles/Plot");
            player.Run($"click {Information}/InformationPanelToggles/Mark");
            return player.Run($"show {Information}/Mark");
        }

        private static List<TreeData> Trees() => Object.FindObjectOfType<TreeManager>().TreeList.Select(t => t.TreeData).ToList();

        private static string Text(string name, string text) => $"{name} [text: \"{text}\"]";
    }
}
