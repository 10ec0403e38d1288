/*
 * Exercises the Simulator's forest-changing tools end to end. Each test opens the Simulator scene
 * and dismisses its opening pop-ups. It then drives the interface with click, type, choose, point
 * and mouse commands and checks both the scene's objects (marker, sapling and equipment managers,
 * tree list) and the EdenInterface data behind them. Helpers turn map coordinates into terrain
 * points and copy EdenInterface groups and maps into lists. They also build the exact text the
 * show command prints, so panel checks compare whole strings. French formatting is used because
 * the panels print decimal commas and units.
 */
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
        /// <summary>
        /// Prefixes of the action and information panels; each tool's sub-panel lives under them.
        /// </summary>
        private const string Action = "Canvas/PrincipalMenu/Menu/Action";
        private const string Information = "Canvas/PrincipalMenu/Menu/Information";
        /// <summary>
        /// With "0.00 m²", 12.5 formats as "12,50 m²" in this culture, as the panels print it.
        /// </summary>
        private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

        [Fact]
        public void EachMarkToolMarksTheTreeOnceAndTheMarkingMenuShowsItsFigures()
        {
            using var player = Start();
            var marker = DependencyService.GetService<IMarker>();
            // Each handler keeps the last count its event reported, so the loop checks the events
            // as well as the mark itself.
            var (raisedCut, raisedFuture) = (0, 0);
            marker.OnCutMarkingChange += i => raisedCut = i.MarkedEntitiesCount;
            marker.OnFutureMarkingChange += i => raisedFuture = i.MarkedEntitiesCount;
            player.Run("click Canvas/ActionMenu/MarkForCut");
            player.Run("mouse 960 540");
            // The first cut mark at screen centre picks a tree. Its id, the only one marked for
            // cut, identifies the tree every later tool hits at that spot.
            var tree = Trees().Single(t => t.Id == marker.MarkedForCutTrees.Single());

            // Each tuple holds the tool, the expected Eden mark, and the cut and future counts
            // afterwards. Marking for log still counts as a cut. Keeping moves the tree from cut
            // to future, marking for cut again moves it back, and Unmark clears both.
            foreach (var (tool, mark, cut, future) in new[] { ("MarkForCut", EdenInterface.MarkTypeCut(), 1, 0), ("MarkForLog", EdenInterface.MarkTypeLog(), 1, 0),
                ("MarkForFuture", EdenInterface.MarkTypeKeep(), 0, 1), ("MarkForCut", EdenInterface.MarkTypeCut(), 1, 0), ("Unmark", EdenInterface.MarkTypeNone(), 0, 0) })
            {
                player.Run($"click Canvas/ActionMenu/{tool}");
                player.Run("mouse 960 540");
                Assert.Equal(mark, EdenInterface.EntityMark(tree.Pointer));
                Assert.Equal((cut, future), (raisedCut, raisedFuture));
                var panel = MarkingMenu(player);
                // With a single tree, each figure is the tree's own value times 0 or 1. For
                // example, a DiameterAt130 of 0.3 m shows "30 cm" when counted and "0 cm" when
                // not.
                foreach (var (kind, count) in new[] { ("CurrentCut", cut), ("TotalCut", cut), ("CurrentFuture", future) })
                {
                    Assert.Contains(Text($"{kind}MarkCountText", count.ToString()), panel);
                    Assert.Contains(Text($"{kind}MarkSurfaceText", (count * tree.SurfaceAtGround).ToString("0.00 m²", Fr)), panel);
                    Assert.Contains(Text($"{kind}MarkVolumeText", (count * tree.Volume).ToString("0.00 m³", Fr)), panel);
                    Assert.Contains(Text($"{kind}MarkAverageDiameterText", (count * tree.DiameterAt130 * 100f).ToString("0 cm", Fr)), panel);
                }
            }
        }

        [Fact]
        public void ZoneMarkMarksTheTreesInsideTheCircleAsItsOptionsSay()
        {
            using var player = Start();
            var marker = DependencyService.GetService<IMarker>();
            player.Run("click Canvas/ActionMenu/MarkZone");

            // Without trees: the trees shown in the circle are left unmarked, its sub-vegetation is cleared.
            var content = EdenParcelManager.ContentMap();
            var undergrowth = new[] { EdenInterface.ContentTypeHerbaceous1(), EdenInterface.ContentTypeHerbaceous2(), EdenInterface.ContentTypeRubus1(), EdenInterface.ContentTypeRubus2() };
            // Takes a 40 by 40 grid of 0.5 m cells covering the first 20 m and tests each cell at
            // its centre. For example, cell (20, 20) is tested at (10.25, 10.25). A cell is kept
            // if it lies within 4.5 m of (10, 10) and holds one of the four undergrowth contents.
            var cells = Enumerable.Range(0, 40 * 40).Select(c => (u: (uint)c % 40, v: (uint)c / 40))
                .Where(c => Distance(new Vector3(c.u * 0.5f + 0.25f, 0f, c.v * 0.5f + 0.25f), 10f, 10f) < 4.5f && undergrowth.Contains(EdenInterface.MapPeek(content, c.u, c.v))).ToList();
            Assert.NotEmpty(cells);
            player.Run(Point(Ground(10f, 10f)));
            Assert.NotEmpty(marker.MarkedForCutTrees);
            // MarkTrees is a toggle. Here it starts on, since trees were just marked, so this
            // click turns it off before validating.
            player.Run($"click {Action}/ZoneMarking/MarkTrees");
            player.Run($"click {Action}/ZoneMarking/ValidateButton");
            Assert.Empty(marker.MarkedForCutTrees);
            Assert.All(Trees(), t => Assert.Equal(EdenInterface.MarkTypeNone(), EdenInterface.EntityMark(t.Pointer)));
            Assert.All(cells, c => Assert.Equal(EdenInterface.ContentTypePath(), EdenInterface.MapPeek(content, c.u, c.v)));

            player.Run(Point(Ground(12f, 15f)));
            // Toggled back on for the second circle at (12, 15). The panel's first line must then
            // report the marker's current count.
            player.Run($"click {Action}/ZoneMarking/MarkTrees");
            Assert.Contains($"[text: \"Nombre des arbres : {marker.MarkedForCutTrees.Count}\\n", player.Run($"show {Action}/ZoneMarking/Text"));
            var inside = Trees().Where(t => Distance(t.Position, 12f, 15f) < 4.5f).ToList();
            Assert.NotEmpty(inside);
            Assert.All(inside, t => Assert.Contains(t.Id, marker.MarkedForCutTrees));
            player.Run($"click {Action}/ZoneMarking/ValidateButton");
            var region = Trees().Where(t => EdenInterface.EntityMark(t.Pointer) == EdenInterface.MarkTypeFull()).ToList();
            Assert.All(inside, t => Assert.Contains(t, region));
            // Every tree within 4.5 m must carry the full mark after validation, and every tree
            // with that mark must lie within 5.5 m. So the region covers the circle with at most a
            // 1 m margin.
            Assert.All(region, t => Assert.InRange(Distance(t.Position, 12f, 15f), 0f, 5.5f));

            // The confirmed marks stay when another tool is chosen: updating by 0 years cuts those trees.
            player.Run("click Canvas/ActionMenu/Select");
            player.Run("click Canvas/Timeline/CutTreesButton");
            // Trees are matched by NodeId, because the Eden group holds pointers rather than
            // TreeData.
            Assert.DoesNotContain(Group(EdenParcelManager.TreeGroup()), t => inside.Any(i => i.Id == EdenInterface.NodeId(t)));
        }

        [Fact]
        public void PlantToolsPlantASaplingALineAndAnAreaWhereTheValidatorsAllow()
        {
            using var player = Start();
            // The dictionary is captured once and indexed by species after each validation.
            var saplings = DependencyService.GetService<TreePlantManager>().PlantedSaplings;
            // Snapshot of the Eden tree group before planting, so the single pointer added
            // afterwards is the spruce.
            var edenTrees = Group(EdenParcelManager.TreeGroup()).ToList();
            player.Run("click Canvas/ActionMenu/PlantSingle");
            player.Run(Point(Ground(10f, 8f)));
            player.Run($"click {Action}/SinglePlant/Species/Spruce");
            player.Run($"click {Action}/SinglePlant/ValidateButton");
            var spruce = Assert.Single(saplings[TreeSpecies.Spruce]);
            Assert.InRange(Distance(spruce.transform.position, 10f, 8f), 0f, 0.1f);
            var planted = Assert.Single(Group(EdenParcelManager.TreeGroup()).Except(edenTrees));
            // The new Eden tree must be one year old and carry the name Eden gives to Spruce.
            Assert.Equal((1, EdenTypeTools.getTreeSpecieName(TreeSpecies.Spruce)), (EdenInterface.TreeAge(planted), SpeciesName(planted)));

            // A line of oaks from (5, 14.8) to (15, 14.8), one a metre: the places on a tree are refused.
            player.Run("click Canvas/ActionMenu/PlantLine");
            player.Run($"type {Action}/LinePlant/DistanceBetweenTreesInputField 1");
            Drag(player, 40f, 50f, 5f, 14.8f);
            Drag(player, 60f, 50f, 15f, 14.8f);
            var line = Object.FindObjectOfType<LineTreePlantInteraction>();
            var (valid, refused) = (line.ValidTreeCount, line.InvalidTreeCount);
            var text = player.Run($"show {Action}/LinePlant/ValidTreeCountText");
            Assert.Contains($" {valid} plants seront plantés", text);
            Assert.Contains($" {refused} plants ne seront pas plantés", text);
            // There is one place per metre plus the start. A length of 10.3 gives floor 10 + 1 =
            // 11 places, split between valid and refused.
            Assert.Equal(Mathf.FloorToInt(line.Length) + 1, valid + refused);
            Assert.True(refused > 0);
            player.Run($"click {Action}/LinePlant/ValidateButton");
            var oaks = saplings[TreeSpecies.Oak].Select(s => s.transform.position).ToList();
            Assert.Equal(valid, oaks.Count);
            // step is the 1 m spacing scaled to the measured length; a length of exactly 10 gives
            // step 1. Each oak's offset from x = 5 must then be within 0.02 of a whole number of
            // steps.
            float step = 10f / line.Length;
            Assert.All(oaks, p => Assert.InRange(Math.Abs((p.x - 5f) / step - Mathf.Round((p.x - 5f) / step)), 0f, 0.02f));
            Assert.DoesNotContain(oaks, p => Distance(p, 10.07f, 14.8f) < 0.5f);

            // A width of 2,5 m is read with its decimal comma, and a cleared field keeps it.
            player.Run("click Canvas/ActionMenu/PlantArea");
            var area = Object.FindObjectOfType<AreaTreePlantInteraction>();
            player.Run($"type {Action}/AreaPlant/RectWidthInputField 2,5");
            player.Run($"type {Action}/AreaPlant/RectWidthInputField");
            Assert.Equal(2.5f, area.RectWidth);
            // The whole log is searched, so no earlier step may have logged an exception either.
            Assert.DoesNotContain(player.Logs, l => l.StartsWith("[Exception]"));

            // A row of 5 places 14 to 17 m from the beech at (65, 55), under its crown's box but out of its crown: none refused.
            foreach (var (field, value) in new[] { ("RectWidthInputField", 10), ("RectHeightInputField", 1), ("TreeCountInputField", 5) })
            {
                player.Run($"type {Action}/AreaPlant/{field} {value}");
            }
            // point takes world x, y and z; every top-down pointer in this file uses y = 440 with
            // map x and z.
            player.Run("point 74 440 67.5");
            Assert.Equal((5, 0), (area.ValidTreeCount, area.InvalidTreeCount));

            // An area of 20 m by 10 m with 50 oaks, over the map's edge: a grid of 2 m, the places off the map refused.
            foreach (var (field, value) in new[] { ("RectWidthInputField", 20), ("RectHeightInputField", 10), ("TreeCountInputField", 50) })
            {
                player.Run($"type {Action}/AreaPlant/{field} {value}");
            }
            // Centring the 20 by 10 m area at (95, 50) makes it span x 85 to 105 and z 45 to 55.
            // Its corner (85, 45) is the origin the grid check below subtracts.
            player.Run("point 95 440 50");
            Assert.Contains($" {area.ValidTreeCount} plants seront plantés", player.Run($"show {Action}/AreaPlant/ValidTreeCountText"));
            // 50 places over 20 by 10 m gives 10 columns by 5 rows, 2 m apart.
            Assert.Equal(50, area.ValidTreeCount + area.InvalidTreeCount);
            player.Run($"click {Action}/AreaPlant/ValidateButton");
            // Skip(valid) drops the line's oaks, which come first in the Oak list.
            var grid = saplings[TreeSpecies.Oak].Skip(valid).Select(s => s.transform.position - new Vector3(85f, 0f, 45f)).ToList();
            Assert.Equal(area.ValidTreeCount, grid.Count);
            // The range requires at least one valid place and at least 10 refused ones.
            Assert.InRange(grid.Count, 1, 40);
            Assert.All(grid, p => Assert.True(p.x + 85f < 100f && Math.Abs(p.x - 2f * Mathf.Round(p.x / 2f)) < 0.3f && Math.Abs(p.z - 2f * Mathf.Round(p.z / 2f)) < 0.3f, $"{p}"));

            // A cross of branches of 12 m (five squares of 8 m) with 20 oaks, on a grid of 4 m.
            player.Run("click Canvas/ActionMenu/Select");
            player.Run("click Canvas/ActionMenu/PlantArea");
            // Dropdown index 2 selects the cross shape, whose arm length is set next.
            player.Run($"choose {Action}/AreaPlant/ShapeDropdown 2");
            player.Run($"type {Action}/AreaPlant/CrossLengthInputField 12");
            player.Run($"type {Action}/AreaPlant/TreeCountInputField 20");
            player.Run("point 60 440 60");
            Assert.Contains($" {area.ValidTreeCount} plants seront plantés", player.Run($"show {Action}/AreaPlant/ValidTreeCountText"));
            Assert.Equal(20, area.ValidTreeCount + area.InvalidTreeCount);
            Assert.InRange(area.ValidTreeCount, 1, 19);
            int edenTreeCount = Group(EdenParcelManager.TreeGroup()).Count();
            player.Run($"click {Action}/AreaPlant/ValidateButton");
            // Offsets from (48.012, 48.012) put the centre (60, 60) at 11.988. Each oak must lie
            // within the roughly 24 m span, inside the horizontal or the vertical arm (within 4.24
            // of the centre line), and on the 3.996 m grid within 0.3.
            var cross = saplings[TreeSpecies.Oak].Skip(valid + grid.Count).Select(s => s.transform.position - new Vector3(48.012f, 0f, 48.012f)).ToList();
            Assert.Equal(area.ValidTreeCount, cross.Count);
            // Each valid cross place adds exactly one tree to the Eden group.
            Assert.Equal(edenTreeCount + cross.Count, Group(EdenParcelManager.TreeGroup()).Count());
            Assert.All(cross, p => Assert.True(Math.Min(p.x, p.z) > -0.25f && Math.Max(p.x, p.z) < 24.23f && (Math.Abs(p.x - 11.988f) < 4.24f || Math.Abs(p.z - 11.988f) < 4.24f)
                && Math.Abs(p.x - 3.996f * Mathf.Round(p.x / 3.996f)) < 0.3f && Math.Abs(p.z - 3.996f * Mathf.Round(p.z / 3.996f)) < 0.3f, $"{p}"));

            // The line's first place, moved from between the oak at (12, 60) and the ash beside it onto the oak alone, stays refused.
            player.Run("click Canvas/ActionMenu/PlantLine");
            Drag(player, 5f, 14.8f, 11.81f, 60.99f);
            Assert.False(line.GetComponentsInChildren<SaplingPlaceholder>().First().IsValid);
            // A second small drag re-evaluates the first place. It must still be refused, not only
            // at the first position.
            Drag(player, 11.81f, 60.99f, 11.9f, 60.5f);
            Assert.False(line.GetComponentsInChildren<SaplingPlaceholder>().First().IsValid);
        }

        [Fact]
        public void EquipmentAndEnclosuresTakeTheirAreaInEden()
        {
            using var player = Start();
            var equipments = DependencyService.GetService<ForestEquipmentManager>().ForestEquipments;
            // Ids of the Eden trees within 2 m of (10, 13), taken before the tower is built.
            var inside = Group(EdenParcelManager.TreeGroup()).Where(t => Distance(new Vector3(EdenInterface.EntityPosCoord(t, 0), 0f, EdenInterface.EntityPosCoord(t, 1)), 10f, 13f) < 2f)
                .Select(EdenInterface.NodeId).ToList();
            Assert.NotEmpty(inside);
            player.Run("click Canvas/ActionMenu/EquipmentCreation");
            player.Run(Point(Ground(10f, 13f)));
            // Dropdown index 1 must give a watchtower, as the type check below requires.
            player.Run($"choose {Action}/EquipmentCreation/EquipmentDropdown 1");
            player.Run($"click {Action}/EquipmentCreation/ValidateButton");
            var tower = Assert.Single(equipments);
            Assert.Equal(InternalEquipmentType.Watchtower, tower.Type);
            // The tower must stand along the terrain normal at its foot, within half a degree.
            Assert.InRange(Vector3.Angle(tower.transform.up, Normal(10f, 13f)), 0f, 0.5f);
            // The tower's area id must be written into the selection-map cell under it.
            Assert.Equal(tower.AreaData.Id, Selection(tower.transform.position));
            // Building clears the trees that stood where the tower's area lies from the Eden
            // group.
            Assert.DoesNotContain(Group(EdenParcelManager.TreeGroup()), t => inside.Contains(EdenInterface.NodeId(t)));

            // An enclosure dragged to (15, 15)-(45, 45); a second one is refused while it overlaps the first.
            player.Run("click Canvas/ActionMenu/AreaCreation");
            player.Run($"type {Action}/AreaCreation/SpacingInputField 2");
            // Setting a spacing before any size must still leave the trigger with a finite scale.
            var trigger = GameObject.Find("EnclosureTrigger").transform.localScale;
            Assert.True(float.IsFinite(trigger.x) && float.IsFinite(trigger.z), $"{trigger}");
            player.Run($"type {Action}/AreaCreation/SpacingInputField 0");
            player.Run($"type {Action}/AreaCreation/WidthInputField 10");
            player.Run($"type {Action}/AreaCreation/HeightInputField 10");
            // A cleared field or a lone sign keeps the size.
            player.Run($"type {Action}/AreaCreation/WidthInputField");
            player.Run($"type {Action}/AreaCreation/HeightInputField -");
            // Both fields still show the earlier 10, written with two decimals and a comma.
            Assert.Contains("WidthInputField [input: \"10,00\"]\n  HeightInputField [input: \"10,00\"]", player.Run($"show {Action}/AreaCreation"));
            Assert.DoesNotContain(player.Logs, l => l.StartsWith("[Exception]"));
            Drag(player, 55f, 55f, 15f, 15f);
            player.Run($"click {Action}/AreaCreation/ValidateButton");
            var first = equipments.Last();
            Assert.Equal(InternalEquipmentType.Fence, first.Type);
            // The product must fall between 29.9² and 30.1², that is about 894 to 906 m².
            Assert.InRange(first.Size.x * first.Size.y, 29.9f * 29.9f, 30.1f * 30.1f);
            Assert.Equal(first.AreaData.Id, Selection(new Vector3(30f, 0f, 30f)));
            player.Run("click Canvas/ActionMenu/Select");
            player.Run("click Canvas/ActionMenu/AreaCreation");
            // Reopened, the tool starts with its validate button disabled; the drag below makes it
            // usable.
            Assert.Contains("not interactable", player.Run($"show {Action}/AreaCreation/ValidateButton"));
            Drag(player, 35f, 35f, 46f, 46f);
            Assert.DoesNotContain("not interactable", player.Run($"show {Action}/AreaCreation/ValidateButton"));
            player.Run($"click {Action}/AreaCreation/ValidateButton");
            // The three items are the tower, the first fence and the new one, whose area covers
            // (55, 55).
            Assert.Equal(3, equipments.Count);
            Assert.Contains(first, equipments);
            Assert.Equal(equipments[2].AreaData.Id, Selection(new Vector3(55f, 0f, 55f)));

            // Areas made without compaction leave the soil's maps as they were when they are deleted.
            var areaCreator = DependencyService.GetService<IAreaCreator>();
            // Soil() copies both maps into 80,000 values, so Assert.Equal compares every cell
            // before and after.
            var soil = Soil();
            areaCreator.DeleteArea(areaCreator.CreateRectangleArea(75f, 20f, 10f, 6f, 30f, new AreaSelectParameters(), false));
            areaCreator.DeleteArea(areaCreator.CreateCircleArea(85f, 80f, 5f, new AreaSelectParameters(), false));
            Assert.Equal(soil, Soil());
        }

        [Fact]
        public void TheTimelineUpdatesTheForestAndZeroYearsCommitsTheMarksOnly()
        {
            using var player = Start();
            var marker = DependencyService.GetService<IMarker>();
            // Selects MarkForCut and clicks 1.3 m above the tree's base. It then checks that this
            // tree is the marker's only cut mark and returns its data.
            TreeData MarkForCut(int id)
            {
                var tree = Trees().Single(t => t.Id == id);
                player.Run("click Canvas/ActionMenu/MarkForCut");
                player.Run(Point(tree.Position + Vector3.up * 1.3f));
                Assert.Equal(id, marker.MarkedForCutTrees.Single());
                return tree;
            }
            var cut = MarkForCut(116);
            // Ages by node id before the update, to compare with the ages after it.
            var ages = Group(EdenParcelManager.TreeGroup()).ToDictionary(EdenInterface.NodeId, EdenInterface.TreeAge);

            player.Run("type Canvas/Timeline/UpdateField 5");
            player.Run("click Canvas/Timeline/UpdateButton");
            var after = Group(EdenParcelManager.TreeGroup()).ToDictionary(EdenInterface.NodeId, EdenInterface.TreeAge);
            Assert.DoesNotContain(cut.Id, after.Keys);
            // Only trees that were alive before and still are must age by exactly 5; the cut tree
            // is gone and left a stump at its position.
            Assert.All(Group(EdenParcelManager.TreeGroup()).Where(t => EdenInterface.TreeStatus(t) == EdenInterface.StatusTypeAlive() && ages.ContainsKey(EdenInterface.NodeId(t))),
                t => Assert.Equal(ages[EdenInterface.NodeId(t)] + 5, EdenInterface.TreeAge(t)));
            Assert.Contains(Group(EdenParcelManager.StumpGroup()), s => Distance(cut.Position, EdenInterface.EntityPosCoord(s, 0), EdenInterface.EntityPosCoord(s, 1)) < 0.01f);
            // After the update, the Unity tree list must hold the same ids as the Eden group, and
            // the Stumps manager one entity per Eden stump.
            Assert.Equal(after.Keys.OrderBy(i => i), Trees().Select(t => t.Id).OrderBy(i => i));
            Assert.Equal(EdenInterface.GroupSize(EdenParcelManager.StumpGroup()), Object.FindObjectsOfType<ForestEntityManager>().Single(m => m.name == "Stumps").Entities.Count);
            Assert.Contains("[text: \"5 ans\"]", player.Run("show Canvas/Timeline/PlotAgeText"));
            player.Run("click Canvas/PrincipalMenu/Buttons/Information");
            var plot = player.Run($"show {Information}/Plot");
            var measured = Group(EdenParcelManager.TreeGroup()).Where(t => EdenInterface.TreeTrunkHeight(t) > 1.3f && EdenInterface.TreeTrunkDiameter(t) > 0f).ToList();
            Assert.Contains(Text("TreeCountText", after.Count.ToString()), plot);
            // Only trees over 1.3 m with a positive trunk diameter count. Their ages are averaged
            // as floats and truncated, so ages 10 and 13 give 11.5 and show "11 ans".
            Assert.Contains(Text("MeanAgeText", ((int)(measured.Sum(t => (float)EdenInterface.TreeAge(t)) / measured.Count)).ToString("0 ans", Fr)), plot);

            cut = MarkForCut(305);
            int date = EdenParcelManager.Date();
            player.Run("click Canvas/Timeline/CutTreesButton");
            Assert.Equal(date, EdenParcelManager.Date());
            // Zero years keeps the date and the 5-year ages. The Eden group must equal the earlier
            // snapshot, in the same order, minus tree 305.
            Assert.Equal(after.Where(a => a.Key != cut.Id), Group(EdenParcelManager.TreeGroup()).Select(t => KeyValuePair.Create(EdenInterface.NodeId(t), EdenInterface.TreeAge(t))));
            Assert.Contains("[text: \"5 ans\"]", player.Run("show Canvas/Timeline/PlotAgeText"));
        }

        private static TestPlayer Start()
        {
            // The three Information pages and the notification are dismissed in that order before
            // a test begins.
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
            // Clicks the Information button only while the panel is not found, at most twice.
            for (int i = 0; i < 2 && player.Run($"show {Information}").StartsWith("not found"); i++)
            {
                player.Run("click Canvas/PrincipalMenu/Buttons/Information");
            }
            // Selecting Plot first means the Mark toggle always switches tabs, even when Mark was
            // already shown.
            player.Run($"click {Information}/InformationPanelToggles/Plot");
            player.Run($"click {Information}/InformationPanelToggles/Mark");
            return player.Run($"show {Information}/Mark");
        }

        /// <summary>Drags a handle of the top-down view from one point of the map to another.</summary>
        private static void Drag(TestPlayer player, float x, float z, float toX, float toZ)
        {
            // Presses at the start, moves while held, then releases. Invariant formatting writes
            // 14.8 with a point whatever the current culture.
            player.Run(FormattableString.Invariant($"point {x} 440 {z} left down"));
            player.Run(FormattableString.Invariant($"point {toX} 440 {toZ} left down"));
            player.Run(FormattableString.Invariant($"point {toX} 440 {toZ} left up"));
        }

        internal static Vector3 Ground(float x, float z)
        {
            var terrain = Object.FindObjectOfType<Terrain>();
            // SampleHeight is relative to the terrain's own position, so the terrain's y is added
            // to give a world height.
            return new Vector3(x, terrain.transform.position.y + terrain.SampleHeight(new Vector3(x, 0f, z)), z);
        }

        private static Vector3 Normal(float x, float z)
        {
            var terrain = Object.FindObjectOfType<Terrain>();
            var size = terrain.terrainData.size;
            // GetInterpolatedNormal takes coordinates from 0 to 1. For example, x = 10 on a 100 m
            // terrain placed at 0 gives 0.1.
            return terrain.terrainData.GetInterpolatedNormal((x - terrain.transform.position.x) / size.x, (z - terrain.transform.position.z) / size.z);
        }

        /// <summary>The compaction and decompaction maps, cell by cell.</summary>
        private static List<float> Soil() => new[] { EdenParcelManager.CompactionMap(), EdenParcelManager.DecompactingMap() }
            .SelectMany(map => Enumerable.Range(0, 200 * 200).Select(c => EdenInterface.MapRecall(map, (uint)c % 200, (uint)c / 200))).ToList();

        /// <summary>
        /// Invariant culture keeps decimal points in the command text.
        /// </summary>
        internal static string Point(Vector3 p) => FormattableString.Invariant($"point {p.x} {p.y} {p.z}");

        /// <summary>
        /// Horizontal distance only: the position's y is ignored.
        /// </summary>
        private static float Distance(Vector3 position, float x, float z) => new Vector2(position.x - x, position.z - z).magnitude;

        private static List<TreeData> Trees() => Object.FindObjectOfType<TreeManager>().TreeList.Select(t => t.TreeData).ToList();

        /// <summary>
        /// Copied to a list at once, so a captured group is a snapshot of the pointers at that
        /// moment.
        /// </summary>
        private static IEnumerable<IntPtr> Group(IntPtr group) => Enumerable.Range(0, EdenInterface.GroupSize(group)).Select(i => EdenInterface.GroupElement(group, i)).ToList();

        private static uint Selection(Vector3 position)
        {
            // Converts world x and z to the map cell (u, v), then reads the selection map there.
            EdenParcelManager.PositionLocation(position.x, position.z, out uint u, out uint v);
            return EdenInterface.MapPeek(EdenParcelManager.SelectionMap(), u, v);
        }

        private static string SpeciesName(IntPtr tree)
        {
            // A 20-character buffer receives the name, and its capacity is passed alongside.
            var name = new StringBuilder(20);
            EdenInterface.TreeSpeciesName(EdenInterface.TreeSpecies(tree), name, 20);
            return name.ToString();
        }

        /// <summary>
        /// Matches how show prints a text element; Text("TreeCountText", "42") gives TreeCountText
        /// [text: "42"].
        /// </summary>
        private static string Text(string name, string text) => $"{name} [text: \"{text}\"]";
    }
}
