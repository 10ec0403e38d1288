/*
 * Drives the Simulator scene through a test player's text commands (click, point, type, key, wait,
 * show) and checks the tools that look at the forest: single and multiple selection, line and
 * circle measures, filters, the map and minimap, the charts, and a tool that the scenario turns
 * off. Each test opens its own player with using, so it is disposed when the test ends. Trees are
 * found by nearest horizontal position with TreeAt and clicked at breast height with Point.
 * Results are read back from the text that "show" returns and from each tree's highlight stack.
 * Expected figures are computed from live scene data rather than fixed values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Interactions;
using BrivaTec.MisaRia.Simulator.Session;
using BrivaTec.MisaRia.Simulator.Shrubs;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.UI;
using BrivaTec.MisaRia.Utilities;
using BrivaTec.Framework.Core.ClassExtension;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Tree = BrivaTec.MisaRia.Simulator.Trees.Tree;

namespace MisaRia.Tests
{
    /// <summary>The Simulator's tools that look at the forest: selecting, measuring, filters, maps and charts.</summary>
    public class ToolsLookTests
    {
        /// <summary>
        /// Prefix of every menu panel; a "show" of it starting with "not found" is how the tests
        /// tell that no panel is open.
        /// </summary>
        private const string Menu = "Canvas/PrincipalMenu/Menu/";
        private const string Selection = Menu + "Action/SelectionInformation";

        [Fact]
        public void SelectingHighlightsATreeAndShowsItsFiguresAndMultipleSelectingTheirMeans()
        {
            using var player = Simulator();
            var spruce = TreeAt(10.07f, 14.8f);
            var beech = TreeAt(3.23f, 14.73f);
            var maple = TreeAt(1.57f, 8.11f);

            // The undergrowth takes no ray in the scene: it is selected as its click would select it.
            InteractionManager.Instance.Interact(Object.FindObjectsOfType<ForestEntityManager>().First(m => m.name == "SubVegetation").Entities[0]);
            // The undergrowth gets the species label but no age value line under AgeText.
            var shown = player.Run($"show {Selection}");
            Assert.Contains("Label [text: \"Espèce :\"]", shown);
            Assert.DoesNotContain("AgeText\n    Value", shown);
            player.Run(Point(spruce));
            shown = player.Run($"show {Selection}");
            var d = spruce.TreeData;
            Assert.Equal(TreeHighlightColorType.TreeSelect, d.HighlightStack.Peek());
            Assert.Contains("Value [text: \"Épicéa\"]", shown);
            // The expected texts use the same custom formats as the panel; diameter is stored in
            // metres, so 0.35 becomes "35 cm".
            foreach (var text in new[] { d.Age.ToString("0 ans"), d.Height.ToString("0.00 m"), (d.DiameterAt130 * 100).ToString("0 cm") })
            {
                Assert.Contains($"[text: \"{text}\"]", shown);
            }
            Assert.DoesNotContain("MicroHabitatTitle", shown);
            // A second click on the selected tree deselects it: its highlight stack empties and
            // the panel closes.
            player.Run(Point(spruce));
            Assert.Empty(d.HighlightStack);
            Assert.StartsWith("not found", player.Run($"show {Menu}"));

            player.Run("key LeftArrow 20");
            player.Run(Point(maple));
            shown = player.Run($"show {Selection}");
            // Unlike the spruce, the maple answers yes on sap leakage and brings the micro-habitat
            // section.
            Assert.Contains("HasSapLeakageText\n    Value [text: \"Oui\"]", shown);
            Assert.Contains("MicroHabitatTitle", shown);

            // Switching to multiple selection drops the single selection's highlight.
            player.Run("click Canvas/ActionMenu/MultipleSelect");
            Assert.Empty(maple.TreeData.HighlightStack);
            foreach (var tree in new[] { spruce, beech, spruce, maple })
            {
                player.Run(Point(tree));
            }
            shown = player.Run($"show {Selection}");
            var both = new[] { beech.TreeData, maple.TreeData };
            // Species are joined in selection order, and with one of the two trees leaking sap the
            // panel shows 50 %.
            Assert.Contains("[text: \"Hêtre, Érable\"]", shown);
            Assert.Contains($"[text: \"{both.Average(t => t.Height).ToString("0.00 m")}\"]", shown);
            Assert.Contains("HasSapLeakageText\n    Value [text: \"50 %\"]", shown);
            Assert.Empty(d.HighlightStack);
            Assert.All(both, t => Assert.Equal(TreeHighlightColorType.TreeSelect, t.HighlightStack.Peek()));

            // A single tree after several says yes again; several shrubs after the undergrowth show their mean age and height.
            player.Run("click Canvas/ActionMenu/Select");
            player.Run(Point(maple));
            Assert.Contains("HasSapLeakageText\n    Value [text: \"Oui\"]", player.Run($"show {Selection}"));
            InteractionManager.Instance.Interact(Object.FindObjectsOfType<ForestEntityManager>().First(m => m.name == "SubVegetation").Entities[0]);
            player.Run("click Canvas/ActionMenu/MultipleSelect");
            // The first shrub is cast to Shrub only to read the age the panel should show.
            var shrub = Object.FindObjectsOfType<ForestEntityManager>().First(m => m.name == "Shrubs").Entities[0];
            InteractionManager.Instance.Interact(shrub);
            Assert.Contains($"AgeText\n    Value [text: \"{((Shrub)shrub).ShrubData.Age.ToString("0 ans")}\"]", player.Run($"show {Selection}"));
        }

        [Fact]
        public void MeasuringShowsTheDistanceBetweenTwoTreesAndTheTreesWithinACircle()
        {
            using var player = Simulator();
            var from = TreeAt(10.07f, 14.8f);
            var to = TreeAt(14.74f, 14.86f);

            player.Run("click Canvas/ActionMenu/MeasureLine");
            player.Run(Point(from));
            // The click on the target tree is wrapped in a right button press and release before
            // the plain click.
            player.Run(Point(to) + " right down");
            player.Run(Point(to));
            player.Run(Point(to) + " right up");
            // Straight 3D distance between trunk bases with two invariant decimals, for example
            // 4.6734 gives "4.67".
            var distance = Vector3.Distance(from.transform.position, to.transform.position).ToString("F2", CultureInfo.InvariantCulture);
            Assert.Contains($"DistanceText [text: \"{distance} m\"]", player.Run("show InteractionManager/MeasureLine"));
            Assert.Equal(TreeHighlightColorType.MeasureFrom, from.TreeData.HighlightStack.Peek());
            Assert.Equal(TreeHighlightColorType.MeasureTo, to.TreeData.HighlightStack.Peek());
            // Escape removes the line object and clears both trees' highlights.
            player.Run("key Escape");
            Assert.StartsWith("not found", player.Run("show InteractionManager/MeasureLine"));
            Assert.Empty(from.TreeData.HighlightStack);
            Assert.Empty(to.TreeData.HighlightStack);

            // A radius typed before a tree is chosen is left for the tree's own.
            player.Run("click Canvas/ActionMenu/MeasureCircle");
            player.Run($"type {Menu}Action/CircleMeasure/RadiusInputField 8");
            Assert.DoesNotContain(player.Logs, l => l.StartsWith("[Exception]"));
            var trees = Object.FindObjectOfType<TreeManager>().TreeList;
            // On the first pass the tree is chosen and the earlier 8 gives way to the tree's own
            // radius of 5; the second pass types 8 again, which now holds.
            foreach (var radius in new[] { 5f, 8f })
            {
                if (radius == 5f)
                {
                    player.Run(Point(from));
                }
                else
                {
                    player.Run($"type {Menu}Action/CircleMeasure/RadiusInputField 8");
                }
                Assert.Contains($"RadiusInputField [input: \"{radius}\"]", player.Run($"show {Menu}Action/CircleMeasure"));
                // The centre tree carries both MeasureFrom and MeasureTo, in this enumeration
                // order.
                Assert.Equal(new[] { TreeHighlightColorType.MeasureFrom, TreeHighlightColorType.MeasureTo }, from.TreeData.HighlightStack);
                // Trees strictly inside the radius, by 3D distance, are marked only as targets.
                Assert.All(trees.Where(t => t != from && Vector3.Distance(t.transform.position, from.transform.position) < radius),
                    t => Assert.Equal(new[] { TreeHighlightColorType.MeasureTo }, t.TreeData.HighlightStack));
                // Trees whose horizontal distance exceeds the radius plus twice their crown
                // diameter stay clear; with radius 5 and crown 3 that is beyond 11 m, and trees in
                // the band between are not checked.
                Assert.All(trees.Where(t => Flat(t.transform.position - from.transform.position) > radius + 2 * t.TreeData.CrownDiameter),
                    t => Assert.Empty(t.TreeData.HighlightStack));
            }
            // Clicking the centre tree again clears every tree's highlight.
            player.Run(Point(from));
            Assert.All(trees, t => Assert.Empty(t.TreeData.HighlightStack));
        }

        [Fact]
        public void FiltersHideAndShowTheMatchingTreesAndShrubs()
        {
            using var player = Simulator();
            const string Filter = Menu + "Filter/";
            var trees = Object.FindObjectOfType<TreeManager>().TreeList;
            // Every rendering group under the shrub and undergrowth managers, flattened into one
            // list.
            var brgs = Object.FindObjectsOfType<ForestEntityBrg>().Where(b => b.name == "Shrubs" || b.name == "SubVegetation").SelectMany(b => b.ForestEntityBrgs.Values.SelectMany(l => l)).ToList();
            // Checks each tree's visibility against the predicate, and that the map draws one
            // TreeImage per visible tree with a positive diameter.
            void Expect(Func<TreeData, bool> visible)
            {
                Assert.All(trees, t => Assert.Equal(visible(t.TreeData), t.IsVisible));
                Assert.Equal(trees.Count(t => visible(t.TreeData) && t.TreeData.DiameterAt130 > 0), Regex.Matches(player.Run("show Canvas/Map/MapImage"), "TreeImage").Count);
            }

            player.Run("click Canvas/PrincipalMenu/Buttons/Filter");
            player.Run($"click {Filter}Species/Spruce");
            Expect(t => t.Species != TreeSpecies.Spruce);
            player.Run($"type {Filter}MinDiameterInputField 30");
            player.Run($"type {Filter}MaxDiameterInputField 40");
            player.Run($"type {Filter}MinAgeInputField 40");
            // Diameter fields are in centimetres and compared to metres, so 30 becomes 0.30; all
            // three bounds are inclusive.
            Expect(t => t.Species != TreeSpecies.Spruce && t.DiameterAt130 >= 30 * 0.01f && t.DiameterAt130 <= 40 * 0.01f && t.Age >= 40);
            player.Run($"click {Filter}ResetButton");
            // After a reset the alive toggle leaves only dead trees visible.
            player.Run($"click {Filter}AliveTreesToggle");
            Expect(t => !t.IsAlive);
            Assert.All(brgs, b => Assert.Equal(CullingType.Frustum, b.CullingType));
            // The shrubs toggle switches every shrub and undergrowth group from Frustum to All
            // culling.
            player.Run($"click {Filter}ShrubsToggle");
            Assert.All(brgs, b => Assert.Equal(CullingType.All, b.CullingType));

            player.Run($"click {Filter}ResetButton");
            Expect(t => true);
            Assert.All(brgs, b => Assert.Equal(CullingType.Frustum, b.CullingType));
            // A reset also restores the maximum age field to 10000.
            Assert.Contains("MaxAgeInputField [input: \"10000\"]", player.Run($"show {Menu}Filter"));
        }

        [Fact]
        public void TheMapShowsTheTreesEquipmentsAndThePlayerWhoseArrowFollowsTheCamera()
        {
            using var player = Simulator();
            var map = player.Run("show Canvas/Map");
            // Both map textures are 800x800.
            Assert.Contains("MapImage [raw image: texture 800x800", map);
            Assert.Contains("MiniMap [raw image: texture 800x800", player.Run("show Canvas/MiniMap"));
            foreach (TreeSpecies species in Enum.GetValues(typeof(TreeSpecies)))
            {
                Assert.Contains($"Label [text: \"{species.GetDescription()}\"]", map);
            }
            var trees = Object.FindObjectOfType<TreeManager>().TreeList.Where(t => t.TreeData.DiameterAt130 > 0).ToList();
            Assert.Equal(trees.Count, Regex.Matches(map, "TreeImage").Count);
            var spruce = TreeAt(10.07f, 14.8f).TreeData;
            // Tree icons sit at x times 8 and z times 8 minus 400, scaled by diameter times 8; a
            // tree at (10, 15) lands at (80, -280).
            Assert.Contains($"TreeImage(Clone) [image: none at ({F(spruce.Position.x * 8)}, {F(spruce.Position.z * 8 - 400)}) scale {F(spruce.DiameterAt130 * 8)}", map);

            // As the equipment tool's validation does.
            Object.FindObjectOfType<ForestEquipmentManager>().SpawnEquipment(InternalEquipmentType.PicnicTable, new Vector3(20f, 426f, 20f), Quaternion.identity, Vector3.one);
            player.Run("wait 0.1");
            // The table at (20, 426, 20) maps to (20*8, 20*8-400) = (160, -240); its height plays
            // no part.
            Assert.Contains("PicnicTableImage(Clone) [image: none at (160, -240)", player.Run("show Canvas/Map/MapImage"));
            // Exactly one icon: the spawn adds no duplicate.
            Assert.Single(Regex.Matches(player.Run("show Canvas/Map/MapImage"), "PicnicTableImage"));

            player.Run("key W 15");
            player.Run("key RightArrow 10");
            var body = GameObject.Find("Player").transform;
            // Checks the player has moved forward before the arrow position is compared.
            Assert.True(body.position.z > 3f);
            // Arrow turn is the yaw mirrored into 0 to 360: yaw 30 gives 330, yaw 0 gives 0.
            string turn = F((360f - body.eulerAngles.y) % 360f);
            // The player arrow has no -400 offset, and the minimap uses a factor of 2 instead of
            // 8.
            Assert.Contains($"PlayerArrow [image: none at ({F(body.position.x * 8)}, {F(body.position.z * 8)}) scale 1 turn {turn}", player.Run("show Canvas/Map/MapImage/PlayerArrow"));
            Assert.Contains($"PlayerArrow [image: none at ({F(body.position.x * 2)}, {F(body.position.z * 2)}) scale 1 turn {turn}", player.Run("show Canvas/MiniMap/PlayerArrow"));
        }

        [Fact]
        public void TheChartsHoldTheHeightClassesAndIbpScoresOfThePlotAndFollowAForestUpdate()
        {
            using var player = Simulator();
            const string Charts = Menu + "HistoIBP/";
            var treeManager = Object.FindObjectOfType<TreeManager>();
            // Parses the first line of the chart dump into name=count pairs that follow "; ", ": "
            // or ", "; "...; 10=4, 15=7; max 10]" gives {10: 4, 15: 7}, and a repeated name would
            // make ToDictionary throw.
            Dictionary<string, int> Chart(string path) => Regex.Matches(player.Run($"show {Charts}{path}").Split('\n')[0], @"(?<=[;:] |, )([^;:=\[\]]+)=(\d+)")
                .ToDictionary(m => m.Groups[1].Value, m => int.Parse(m.Groups[2].Value));
            // Rounds each height to the nearest multiple of 5: 12.4 gives "10" and 12.6 gives
            // "15", while an exact 12.5 gives "10", since Mathf.RoundToInt sends halves to even.
            Dictionary<string, int> Classes(Func<TreeData, bool> counted) => treeManager.TreeDatas.Where(counted)
                .GroupBy(t => (Mathf.RoundToInt(t.Height / 5f) * 5).ToString()).ToDictionary(g => g.Key, g => g.Count());
            // Expected radar values, keyed by the axis labels, taken from the parcel manager's own
            // score methods.
            Dictionary<string, int> Ibp() => new Dictionary<string, int>
            {
                ["Strates"] = EdenParcelManager.IBPVegatalLayers(), ["Gros bois morts"] = EdenParcelManager.IBPBigDeadTrees(),
                ["Bois morts au sol"] = EdenParcelManager.IBPBigGroundTrunk(), ["Très gros bois vivants"] = EdenParcelManager.IBPBigLivingTrees(),
                ["Dendro-microhabitats"] = EdenParcelManager.IBPMicroHabitats(), ["Essences"] = EdenParcelManager.IBPTreesDiversity()
            };

            player.Run("click Canvas/PrincipalMenu/Buttons/HistoIBP");
            var before = Chart("Histogram/BarChart");
            Assert.Equal(Classes(t => true), before);
            // The axis maximum is the largest class count rounded up to a multiple of 5: 23 gives
            // 25 and 20 stays 20.
            Assert.EndsWith($"; max {Mathf.Ceil(before.Values.Max() / 5f) * 5}]", player.Run($"show {Charts}Histogram/BarChart"));
            Assert.Equal(Ibp(), Chart("Ibp/RadarChart"));

            player.Run($"click {Charts}Histogram/Species/Spruce");
            Assert.Equal(Classes(t => t.Species != TreeSpecies.Spruce), Chart("Histogram/BarChart"));
            // With categories on, each species has its own series; the oak series is compared
            // class by class in ascending order, with zero classes dropped.
            player.Run($"click {Charts}Histogram/CategoriesToggle");
            var oak = Regex.Match(player.Run($"show {Charts}Histogram/BarChart"), "Chêne: ([^;\\]]*)").Groups[1].Value;
            Assert.Equal(Classes(t => t.Species == TreeSpecies.Oak).Where(c => c.Value > 0).OrderBy(c => int.Parse(c.Key)).Select(c => $"{c.Key}={c.Value}"),
                oak.Split(", ").Where(v => !v.EndsWith("=0")));
            // Both toggles are undone so the later comparison uses the full plot.
            player.Run($"click {Charts}Histogram/CategoriesToggle");
            player.Run($"click {Charts}Histogram/Species/Spruce");

            player.Run("type Canvas/Timeline/UpdateField 30");
            player.Run("click Canvas/Timeline/UpdateButton");
            Assert.Contains("PlotAgeText [text: \"30 ans\"]", player.Run("show Canvas/Timeline"));
            // Closing and reopening the panel makes the charts reflect the updated forest, which
            // must differ from before.
            player.Run("click Canvas/PrincipalMenu/Buttons/HistoIBP");
            player.Run("click Canvas/PrincipalMenu/Buttons/HistoIBP");
            var after = Chart("Histogram/BarChart");
            Assert.NotEqual(before, after);
            Assert.Equal(Classes(t => true), after);
            Assert.Equal(Ibp(), Chart("Ibp/RadarChart"));
        }

        [Fact]
        public void AToolThatTheScenarioDisablesCannotBeChosenAndEscapeCancelsTheCurrentOne()
        {
            using var player = new TestPlayer("TestNewEden");
            var scenario = Path.Combine("Data", "Scenarios", "Default.json");
            // The scenario file is edited before the Simulator scene loads, so that load reads a
            // list without the line measure; only an entry followed by a comma matches.
            File.WriteAllText(scenario, File.ReadAllText(scenario).Replace("\"LineMeasure\",", ""));
            SceneManager.LoadScene("Simulator");
            player.Run("wait 0.5");
            CloseIntroduction(player);

            // The disabled tool shows as not interactable, and clicking it leaves Select on.
            Assert.Contains("MeasureLine [toggle: off, not interactable]", player.Run("show Canvas/ActionMenu"));
            Assert.Contains("MeasureCircle [toggle: off]", player.Run("show Canvas/ActionMenu"));
            player.Run("click Canvas/ActionMenu/MeasureLine");
            Assert.Contains("Select [toggle: on]", player.Run("show Canvas/ActionMenu"));
            var spruce = TreeAt(10.07f, 14.8f);
            player.Run(Point(spruce));
            Assert.Equal(TreeHighlightColorType.TreeSelect, spruce.TreeData.HighlightStack.Peek());
            // No measure line was created by the refused tool.
            Assert.StartsWith("not found", player.Run("show InteractionManager/MeasureLine"));

            // Escape both clears the selection highlight and closes the panel.
            player.Run("key Escape");
            Assert.Empty(spruce.TreeData.HighlightStack);
            Assert.StartsWith("not found", player.Run($"show {Menu}"));
        }

        private static TestPlayer Simulator()
        {
            var player = new TestPlayer("Simulator");
            CloseIntroduction(player);
            return player;
        }

        private static void CloseIntroduction(TestPlayer player)
        {
            // Three Next clicks page through the introduction before the notification can be
            // dismissed.
            for (int i = 0; i < 3; i++)
            {
                player.Run("click Canvas/PopUps/Information/Next");
            }
            player.Run("click Canvas/PopUps/Notification/Understood");
        }

        /// <summary>
        /// Nearest tree by horizontal distance only; First throws if the scene has no trees.
        /// </summary>
        private static Tree TreeAt(float x, float z)
            => Object.FindObjectOfType<TreeManager>().TreeList.OrderBy(t => Flat(t.transform.position - new Vector3(x, 0f, z))).First();

        private static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

        /// <summary>A click on the tree's trunk at breast height.</summary>
        private static string Point(Tree tree)
        {
            var p = tree.transform.position + Vector3.up * 1.3f;
            // Invariant culture keeps '.' as the decimal separator, whatever the machine's
            // culture.
            return string.Format(CultureInfo.InvariantCulture, "point {0} {1} {2}", p.x, p.y, p.z);
        }

        /// <summary>
        /// Up to three decimals with no trailing zeros: 80.56 stays "80.56" and 1.0 gives "1".
        /// </summary>
        private static string F(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
