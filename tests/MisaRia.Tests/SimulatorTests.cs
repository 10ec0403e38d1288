/*
 * Checks the Simulator scene against the Eden model. With no session, it loads the default plot
 * and compares the trees, forest entities and undergrowth with the model's groups and content map.
 * It also recomputes the plot and inventory figures of the information panel and formats them in
 * French. Private fields of the trunk renderer are read by reflection to check its group after
 * updates and after it is disabled. A last test deletes the plot file and checks that the scene
 * logs the error and keeps running.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Session;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace MisaRia.Tests
{
    public class SimulatorTests
    {
        private const string Information = "Canvas/PrincipalMenu/Menu/Information";
        /// <summary>
        /// The expected numbers are formatted in French so that they match the panel's text.
        /// </summary>
        private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

        [Fact]
        public void WithNoSessionTheDefaultPlotIsLoadedAndItsFiguresShown()
        {
            using var player = new TestPlayer("Simulator");

            Assert.Contains("[Warning] No scenario data in the current session. Getting default scenario data.", player.Logs);
            Assert.Equal("Mountain", CurrentSession.Scenario.ParcelName);
            // One tuple is read per element of the Eden tree group: alive status, age, trunk
            // diameter, height, bole height and whether it has the polypore micro-habitat.
            var trees = Enumerable.Range(0, EdenInterface.GroupSize(EdenParcelManager.TreeGroup()))
                .Select(i => EdenInterface.GroupElement(EdenParcelManager.TreeGroup(), i))
                .Select(t => (alive: EdenInterface.TreeStatus(t) == EdenInterface.StatusTypeAlive(), age: EdenInterface.TreeAge(t), d: EdenInterface.TreeTrunkDiameter(t),
                    h: EdenInterface.TreeHeight(t), bole: EdenInterface.TreeTrunkHeight(t), polypore: EdenInterface.TreeMicroHabitat(t, EdenInterface.MicroHabitatMushroom())))
                .ToList();
            var treeManager = Object.FindObjectOfType<TreeManager>();
            var terrain = Object.FindObjectOfType<Terrain>();
            Assert.Equal(trees.Count, treeManager.TreeList.Count);
            // Each tree must stand within 0.3 of the terrain surface under it.
            Assert.All(treeManager.TreeList, t => Assert.InRange(terrain.transform.position.y + terrain.SampleHeight(t.transform.position) - t.transform.position.y, -0.3f, 0.3f));
            // The entity managers are keyed by their GameObject names.
            var entities = Object.FindObjectsOfType<ForestEntityManager>().ToDictionary(m => m.name, m => m.Entities.Count);
            Assert.Equal(EdenInterface.GroupSize(EdenParcelManager.GroundTrunkGroup()), entities["DeadTrees"]);
            Assert.Equal(EdenInterface.GroupSize(EdenParcelManager.StumpGroup()), entities["Stumps"]);
            Assert.Equal(EdenInterface.GroupSize(EdenParcelManager.ShrubGroup()), entities["Shrubs"]);
            var undergrowth = new[] { EdenInterface.ContentTypeHerbaceous1(), EdenInterface.ContentTypeHerbaceous2(), EdenInterface.ContentTypeRubus1(), EdenInterface.ContentTypeRubus2() };
            var content = EdenParcelManager.ContentMap();
            uint width = EdenInterface.MapWidth(content);
            // The content map is scanned row by row; with a width of 100, c = 205 is the cell (5,
            // 2). Cells holding one of the four undergrowth types are counted.
            Assert.Equal(Enumerable.Range(0, (int)(width * EdenInterface.MapHeight(content))).Count(c => undergrowth.Contains(EdenInterface.MapPeek(content, (uint)c % width, (uint)c / width))),
                entities["SubVegetation"]);
            var subVegetation = Object.FindObjectsOfType<BrivaTec.MisaRia.Simulator.SubVegetation.SubVegetation>();
            Assert.NotEmpty(subVegetation);
            // Each sub-vegetation object must lean at most 0.5 degrees from the terrain normal.
            // The normal is sampled at coordinates normalized by the terrain size.
            Assert.All(subVegetation, s => Assert.InRange(Vector3.Angle(s.transform.up, terrain.terrainData.GetInterpolatedNormal(s.transform.position.x / terrain.terrainData.size.x,
                s.transform.position.z / terrain.terrainData.size.z)), 0f, 0.5f));

            player.Run("click Canvas/PrincipalMenu/Buttons/Information");
            var plot = player.Run($"show {Information}/Plot");
            // Mean age and mean diameter use only trees with a bole over 1.3 m and a positive
            // diameter.
            var measured = trees.Where(t => t.bole > 1.3f && t.d > 0f).ToList();
            Assert.Contains(Text("TreeCountText", trees.Count.ToString()), plot);
            Assert.Contains(Text("DeadTreeCountText", trees.Count(t => !t.alive).ToString()), plot);
            Assert.Contains(Text("MeanAgeText", ((int)(measured.Sum(t => (float)t.age) / measured.Count)).ToString("0 ans", Fr)), plot);
            Assert.Contains(Text("MeanDiameterText", (measured.Sum(t => t.d) / measured.Count * 100).ToString("0 cm", Fr)), plot);
            // The dominant height is the mean of the 100 tallest living trees, computed in double
            // precision.
            Assert.Contains(Text("DominantHeightText", ((float)trees.Where(t => t.alive).Select(t => (double)t.h).OrderByDescending(h => h).Take(100).Average()).ToString("0.00 m", Fr)), plot);

            player.Run($"click {Information}/InformationPanelToggles/Inventory");
            var inventory = player.Run($"show {Information}/Inventory");
            // The inventory counts trees with a diameter of at least 0.125.
            var counted = trees.Where(t => t.d >= 0.125f).ToList();
            Assert.Contains(Text("TreeCountText", counted.Count.ToString()), inventory);
            Assert.Contains(Text("DeadTreeCountText", entities["DeadTrees"].ToString()), inventory);
            Assert.Contains(Text("MeanHeightText", counted.Average(t => t.h).ToString("0.00 m", Fr)), inventory);
            // The volume is π (1.1 d / 2)² · bole. For d = 0.4 and a 10 m bole this gives about
            // 1.52 m³.
            Assert.Contains(Text("TotalVolumeText", counted.Sum(t => Mathf.Pow(t.d * 1.1f * 0.5f, 2) * Mathf.PI * t.bole).ToString("0.00 m³", Fr)), inventory);
            Assert.Contains(Text("PolyporeCountText", counted.Count(t => t.polypore).ToString()), inventory);
        }

        [Fact]
        public void TheTrunkGroupKeepsOneBatchOverForestUpdatesAndIsBuiltAgainAfterTheTrunksAreDisabled()
        {
            using var player = new TestPlayer("Simulator");
            var trunks = Object.FindObjectOfType<TreeTrunkBRG>();

            player.Run("type Canvas/Timeline/UpdateField 5");
            player.Run("click Canvas/Timeline/UpdateButton");
            // After an update, the group holds one mesh and one batch.
            Assert.Equal((1, 1), Group(trunks));

            // Disabled, the trunks release their instance buffer; enabled again, the next update builds a whole group.
            var buffer = Field(trunks, "_instanceData");
            trunks.enabled = false;
            // Disabling the component empties the private byte buffer.
            Assert.Empty((byte[])Field(buffer, "_data"));
            trunks.enabled = true;
            player.Run("click Canvas/Timeline/UpdateButton");
            Assert.Equal((1, 1), Group(trunks));
        }

        [Fact]
        public void WithThePlotFileMissingTheSceneLogsItsErrorAndRunsOn()
        {
            // TestNewEden is loaded first so that the plot file can be deleted before the
            // Simulator scene reads it.
            using var player = new TestPlayer("TestNewEden");
            File.Delete(Path.Combine("Data", "Plots", "Mountain.json"));

            SceneManager.LoadScene("Simulator");
            player.Run("wait 0.5");

            Assert.Contains("[Error] No 'Mountain.json' plot file found.", player.Logs);
            Assert.Contains("[Exception] NullReferenceException: Plot path is null", player.Logs);
            // The camera-height text still appears, so the scene keeps running after the error.
            Assert.Contains("Hauteur de la caméra : 200 cm", player.Run("show Canvas/CharacterHeightText"));
        }

        private static string Text(string name, string text) => $"{name} [text: \"{text}\"]";

        /// <summary>The meshes registered in the trunks' renderer group and the batches it holds.</summary>
        private static (int meshes, int batches) Group(TreeTrunkBRG trunks)
        {
            var group = Field(trunks, "_brg");
            // Both fields are counted through the non-generic ICollection, so their element types
            // are not needed.
            return (((System.Collections.ICollection)Field(group, "_meshes")).Count, ((System.Collections.ICollection)Field(group, "_batches")).Count);
        }

        private static object Field(object target, string name)
            => target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }
}
