/*
 * Exercises the ParcelEditor scene offline and signed in to the test LMS. Each test checks the
 * results against the Eden native interface (entity groups, cell maps, species), the Unity terrain
 * and camera, and files under Data. The helpers write a synthetic west-east slope as the elevation
 * map, generate and populate terrain, and read entity names, positions and grid cells. They also
 * turn a cell into a point command by sampling the terrain height at its centre. The grid is 200 ×
 * 200 cells, and most tests generate first, then populate, then edit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace MisaRia.Tests
{
    public class ParcelEditorTests
    {
        private const string Menu = "Canvas/EditorMenu/";
        private const string Creation = Menu + "SidePanel/Creation/";
        private const string FilePanel = Menu + "SidePanel/File/";
        private const string Edition = Menu + "SidePanel/Edition/";
        private const string Information = Edition + "SelectionInformation/";

        /// <summary>
        /// Runs the commands in order and discards their output.
        /// </summary>
        private static void Run(TestPlayer player, params string[] commands)
        {
            foreach (var command in commands)
            {
                player.Run(command);
            }
        }

        private static TestPlayer Offline()
        {
            var player = new TestPlayer("ParcelEditor");
            // Skips sign-in, so the online file elements stay absent.
            player.Run("click Canvas/LoginPanel/OfflineButton");
            return player;
        }

        /// <summary>A 200 x 200 elevation map rising from west (grey 0) to east (grey 199).</summary>
        private static void Slope(string path)
        {
            var texture = new Texture2D(200, 200);
            // c % 200 is the column and c / 200 the row, so every row is the same ramp. For
            // example, column 199 gets grey 199/255.
            for (int c = 0; c < 200 * 200; c++)
            {
                texture.SetPixel(c % 200, c / 200, new Color(c % 200 / 255f, c % 200 / 255f, c % 200 / 255f));
            }
            File.WriteAllBytes(path, texture.EncodeToPNG());
        }

        /// <summary>Generates the terrain (heights 0..20 m, water at 2 m) from a ground folder holding a west-east slope, when a folder is given.</summary>
        private static void Generate(TestPlayer player, string folder = "Data/GroundTextures/Vallee")
        {
            // show answers "not found" while the Creation panel is hidden, and only then is its
            // toggle clicked.
            if (player.Run($"show {Creation}").StartsWith("not found"))
            {
                player.Run($"click {Menu}Toggles/Creation");
            }
            // With no folder, the editor keeps whichever ground folder it had, which starts as
            // Data/GroundTextures/Default.
            if (folder != null)
            {
                Directory.CreateDirectory(folder);
                Slope(Path.Combine(folder, "elevation.png"));
                // The file command answers the folder dialog that the button opens.
                Run(player, $"click {Creation}FolderMapButton", $"file {folder}");
            }
            Run(player, $"type {Creation}InputFieldParcelHeightMax 20", $"type {Creation}InputFieldParcelHeightWater 2", $"click {Creation}GenerateButton");
        }

        private const string Oak = "choose " + Creation + "RootTreeArray/EssenceLine(Clone)[8]/SliderDensity 60";
        private const string Beech = "choose " + Creation + "RootTreeArray/EssenceLine(Clone)[6]/SliderDensity 60";
        private const string Grow = "click " + Creation + "PopulateButton";

        /// <summary>Generates the terrain, then populates it with oak and beech (60 % asked for each) over 30 years.</summary>
        private static void Populate(TestPlayer player)
        {
            Generate(player);
            // The 1.5 s wait lets the growth run to the end before the caller continues.
            Run(player, Oak, Beech, Grow, "wait 1.5");
        }

        /// <summary>
        /// Reads the native group size, then each element handle in order.
        /// </summary>
        private static List<IntPtr> Group(IntPtr group) => Enumerable.Range(0, EdenInterface.GroupSize(group)).Select(i => EdenInterface.GroupElement(group, i)).ToList();

        private static string Name(IntPtr species)
        {
            // The buffer capacity of 20 is also passed to the native call as the name's limit.
            var name = new System.Text.StringBuilder(20);
            EdenInterface.TreeSpeciesName(species, name, 20);
            return name.ToString();
        }

        private static Vector2 Position(IntPtr entity) => new Vector2(EdenInterface.EntityPosCoord(entity, 0), EdenInterface.EntityPosCoord(entity, 1));

        /// <summary>
        /// Entity location axes 0 and 1 are the grid cell (u, v).
        /// </summary>
        private static (uint u, uint v) Cell(IntPtr entity) => (EdenInterface.EntityLocation(entity, 0), EdenInterface.EntityLocation(entity, 1));

        /// <summary>A click where the camera sees the terrain at the centre of a cell.</summary>
        private static void Point(TestPlayer player, (uint u, uint v) cell, string mode = "click")
        {
            // SampleHeight is relative to the terrain object, so its y position is added. The
            // Invariant format keeps a decimal point whatever the culture.
            EdenParcelManager.LocationCenter(cell.u, cell.v, out float x, out float z, out _);
            var terrain = Object.FindObjectOfType<Terrain>();
            float y = terrain.transform.position.y + terrain.SampleHeight(new Vector3(x, 0f, z));
            player.Run(FormattableString.Invariant($"point {x} {y} {z} left {mode}"));
        }

        /// <summary>
        /// Counts lines whose first token is exactly the name, followed by a space or the line end.
        /// Regex.Escape is needed because the clone names contain parentheses.
        /// </summary>
        private static int Count(string screen, string name) => Regex.Matches(screen, "^\\s*" + Regex.Escape(name) + "( |$)", RegexOptions.Multiline).Count;

        [Fact]
        public void SignInShowsTheUserAndLoadOpensTheEditorWithItsOnlineElements()
        {
            using var player = new TestPlayer("ParcelEditor");
            // Load stays disabled until a user is signed in.
            Assert.Contains("LoadButton [button: not interactable]", player.Run("show Canvas/LoginPanel"));

            player.Run("click Canvas/LoginPanel/ConnectButton");
            TestLms.SignIn(player);
            Assert.Contains("StatusText [text: \"Utilisateur : Camille Martin.\"]", player.Run("show Canvas/LoginPanel"));

            // Signing out, then in again
            player.Run("click Canvas/LoginPanel/ConnectButton");
            string panel = player.Run("show Canvas/LoginPanel");
            Assert.Contains("StatusText [text: \"Aucun utilisateur connecté.\"]", panel);
            Assert.Contains("[text: \"Se connecter\"]", panel);
            Assert.Contains("LoadButton [button: not interactable]", panel);
            player.Run("click Canvas/LoginPanel/ConnectButton");
            TestLms.SignIn(player);
            Assert.Contains("StatusText [text: \"Utilisateur : Camille Martin.\"]", player.Run("show Canvas/LoginPanel"));

            Run(player, "click Canvas/LoginPanel/LoadButton", $"click {Menu}Toggles/File");
            // Loading removes the login panel from the scene.
            Assert.Equal("not found: Canvas/LoginPanel", player.Run("show Canvas/LoginPanel"));
            // Edition is disabled while no parcel exists.
            Assert.Contains("Edition [toggle: off, not interactable]", player.Run($"show {Menu}Toggles"));
            Assert.Contains("LoadOnlineButton", player.Run($"show {FilePanel}"));

            // Quitting before any parcel is made ends without an error.
            player.Run("quit");
            Assert.DoesNotContain(player.Logs, l => l.StartsWith("[Exception]"));
        }

        [Fact]
        public void GenerateWritesTheGroundFolderAndShowsTheTerrain()
        {
            using var player = Offline();
            Generate(player, null);
            // HMIN is 0 and HMAX and WATER come from the typed fields, one key|value pair per
            // line.
            Assert.Equal("HMIN|0\nHMAX|20\nWATER|2\n", File.ReadAllText("Data/GroundTextures/Default/ground.ini"));

            // Option 1 of the regeneration dropdown appears in the working file as the uniform
            // mode.
            player.Run($"choose {Creation}DropDownPopRegeType 1");
            Generate(player);
            Assert.Equal("HMIN|0\nHMAX|20\nWATER|2\n", File.ReadAllText("Data/GroundTextures/Vallee/ground.ini"));
            // Every map is 200 × 200 like the elevation map and black at the sampled pixel.
            foreach (var map in new[] { "water.mask", "boulder.mask", "paths.mask", "land", "selection", "compaction", "decompacting" })
            {
                var texture = new Texture2D(1, 1);
                texture.LoadImage(File.ReadAllBytes($"Data/GroundTextures/Vallee/{map}.png"));
                Assert.Equal((200, 200), (texture.width, texture.height));
                Assert.Equal(Color.black, texture.GetPixel(120, 80));
            }
            Assert.Contains($"\"regenerationMode\":{EdenInterface.RegenerationModeUniform()},", File.ReadAllText("Data/RecentJS/working"));
            Assert.Contains("TextFolderMap [text: \"Data/GroundTextures/Vallee\"]", player.Run($"show {Creation}"));
            Assert.Contains("Edition [toggle: off]", player.Run($"show {Menu}Toggles"));

            var terrain = Object.FindObjectOfType<Terrain>();
            // Column centres sit at u × 0.5 + 0.25 m. Column 0 at x 0.25 has grey 0, so height 0.
            // Column 199 at x 99.75 has 199/255 × 20 ≈ 15.61 m, checked to one decimal.
            Assert.Equal(0f, terrain.SampleHeight(new Vector3(0.25f, 0f, 50f)), 1);
            Assert.Equal(199f / 255f * 20f, terrain.SampleHeight(new Vector3(99.75f, 0f, 50f)), 1);
            // The water plane sits at the typed 2 m.
            Assert.Equal(2f, GameObject.Find("Water").transform.position.y);

            // A folder given with Windows separators names its own ground folder
            Run(player, $"click {Creation}FolderMapButton", "file Data\\GroundTextures\\Plateau");
            Generate(player, null);
            Assert.Contains("TextFolderMap [text: \"Data/GroundTextures/Plateau\"]", player.Run($"show {Creation}"));
            Assert.True(File.Exists("Data/GroundTextures/Plateau/elevation.png"));
        }

        [Fact]
        public void PopulateCapsTheSpeciesAtAHundredPercentGrowsYearByYearAndLoadsTheTrees()
        {
            using var player = Offline();
            Generate(player);
            // Oak takes 60 %, so beech's 60 % is cut to 40 % to keep the total at 100. The line
            // then shows 200 trees, and the age field asks for 20 years.
            Run(player, Oak, Beech, $"type {Creation}InputFieldPopAge 20");
            string beech = player.Run($"show {Creation}RootTreeArray/EssenceLine(Clone)[6]");
            Assert.Contains("SliderDensity [slider: 40]", beech);
            Assert.Contains("ValueTreeCount [text: \"200\"]", beech);
            player.Run(Grow);
            // While growing, a progress popup replaces the side panel.
            Assert.Matches("Progression \\[text: \"\\d+ années sur 20\"\\]", player.Run($"show {Menu}AdvancePopup"));
            Assert.Equal("not found: " + Menu + "SidePanel", player.Run($"show {Menu}SidePanel"));

            player.Run("wait 1");
            Assert.Equal("not found: " + Menu + "AdvancePopup", player.Run($"show {Menu}AdvancePopup"));
            Assert.Contains("InputFieldPopAge", player.Run($"show {Creation}"));
            Assert.Equal(20, EdenParcelManager.Date());
            var trees = Group(EdenParcelManager.TreeGroup());
            // Every Eden tree has a matching TreeManager entry, and only the two chosen species
            // grow.
            Assert.InRange(trees.Count, 400, 500);
            Assert.Equal(new[] { "beech", "oak" }, trees.Select(t => Name(EdenInterface.TreeSpecies(t))).Distinct().OrderBy(n => n));
            Assert.Equal(trees.Count, Object.FindObjectOfType<TreeManager>().TreeList.Count);
        }

        [Fact]
        public void LocalParcelsLoadAndSaveThroughTheFileDialogAndTreesImportFromAFile()
        {
            using var player = Offline();
            player.Run($"click {Menu}Toggles/File");
            // Offline, the file panel has no online elements.
            Assert.DoesNotContain("OnlineElements", player.Run($"show {FilePanel}"));

            Run(player, $"click {FilePanel}LoadButton", "file Data/Plots/Mountain.json", "wait 0.5");
            // Loading the Mountain plot sets the Eden date to 42.
            Assert.Equal(42, EdenParcelManager.Date());
            Assert.Equal(Group(EdenParcelManager.TreeGroup()).Count, Object.FindObjectOfType<TreeManager>().TreeList.Count);
            Assert.Contains("Edition [toggle: off]", player.Run($"show {Menu}Toggles"));
            Run(player, $"click {FilePanel}SaveButton", "file Data/Plots/Copie.json");
            Assert.Contains("\"date\":42,", File.ReadAllText("Data/Plots/Copie.json"));
            // Saving writes the json with the date and a .data folder beside it, holding the
            // elevation map.
            Assert.True(File.Exists("Data/Plots/Copie.data/elevation.png"));

            // Each line gives species, x, y and age, separated by spaces or semicolons; a # starts
            // a comment. The two trees get ages 30 and 40, and hazel lands in the shrub group.
            File.WriteAllText("Data/arbres.trees", "oak 10 10 30\nbeech;20.5;20.5;40\nhazel 30 30 5 # un noisetier\n");
            // A new generation comes before the import, so the tree list holds only the imported
            // trees.
            Generate(player, null);
            Run(player, $"click {Creation}LoadTreesButton", "file Data/arbres.trees", "wait 0.5");
            // Each tree is found back in Eden by its position to read its age.
            Assert.Equal(new[] { 30, 40 }, Object.FindObjectOfType<TreeManager>().TreeList.Select(t => EdenInterface.TreeAge(EdenEntityTools.getEdenTree(t.TreeData.Position))).OrderBy(a => a));
            Assert.Single(Group(EdenParcelManager.ShrubGroup()));
        }

        [Fact]
        public void OnlineParcelsAreCreatedSavedListedAndLoadedBackInTheSimulatorsFormat()
        {
            using var player = new TestPlayer("ParcelEditor");
            player.Run("click Canvas/LoginPanel/ConnectButton");
            TestLms.SignIn(player);
            player.Run("click Canvas/LoginPanel/LoadButton");
            Generate(player);
            // Saves the current parcel online under a name through the save popup, then returns
            // the sorted entry names of the zip left in Data/RecentJS/online.
            string Add(string name)
            {
                Run(player, $"click {Menu}Toggles/File", $"click {FilePanel}OnlineElements/SaveOnlineButton", $"type {FilePanel}SavePopup/NameAddParcel {name}",
                    $"click {FilePanel}SavePopup/AddButton", $"click {FilePanel}SavePopup/CancelButton");
                using var zip = System.IO.Compression.ZipFile.OpenRead($"Data/RecentJS/online/{name}.zip");
                return string.Join(" ", zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            }
            // The zip holds the parcel json and its .data folder of maps, both named after the
            // parcel.
            Assert.Equal("ValleeHaute.data/compaction.png ValleeHaute.data/content.png ValleeHaute.data/decompacting.png ValleeHaute.data/elevation.png "
                + "ValleeHaute.data/land.png ValleeHaute.data/light.png ValleeHaute.data/selection.png ValleeHaute.json", Add("ValleeHaute"));
            // The second parcel gets water at 5 m, and its zip carries none of the first parcel's
            // entries.
            Run(player, $"click {Menu}Toggles/Creation", $"type {Creation}InputFieldParcelHeightWater 5", $"click {Creation}GenerateButton");
            Assert.DoesNotContain("ValleeHaute", Add("ValleeBasse"));
            Assert.Equal(5f, EdenParcelManager.WaterLevel());

            void Choose(string popup, string name)
            {
                player.Run($"click {FilePanel}OnlineElements/{popup}OnlineButton");
                // Splitting on "Line(Clone)" and skipping the first piece makes each list index
                // match the line clone index used in the click.
                var lines = player.Run($"show {FilePanel}{popup}Popup/Content").Split("Line(Clone)").Skip(1).ToList();
                int line = lines.FindIndex(l => l.Contains($"FileName [text: \"{name}\"]"));
                // Each line shows a date and time in the dd/mm/yyyy hh:mm:ss pattern.
                Assert.Matches("PlotDesc \\[text: \"\\d\\d/\\d\\d/\\d{4} \\d\\d:\\d\\d:\\d\\d\"\\]", lines[line]);
                Run(player, $"click {FilePanel}{popup}Popup/Content/{popup}Line(Clone)[{line}]", $"click {FilePanel}{popup}Popup/ValidateButton", "wait 0.5");
            }
            // Loading ValleeHaute brings back its 2 m water. Saving over ValleeBasse then stores
            // that state, so after a 5 m regeneration, loading ValleeBasse gives 2 m again.
            Choose("Load", "ValleeHaute");
            Assert.Equal(2f, EdenParcelManager.WaterLevel());
            Choose("Save", "ValleeBasse");
            Run(player, $"click {Menu}Toggles/Creation", $"click {Creation}GenerateButton", $"click {Menu}Toggles/File");
            Assert.Equal(5f, EdenParcelManager.WaterLevel());
            Choose("Load", "ValleeBasse");
            Assert.Equal(2f, EdenParcelManager.WaterLevel());
            Assert.True(File.Exists("Data/RecentJS/online/tmp/ValleeBasse.json"));
        }

        private static List<(uint u, uint v)> Selected()
        {
            // Scans every cell row by row, u first; a selection value of 200 means selected. The
            // list is therefore ordered by v, then u.
            var map = EdenParcelManager.SelectionMap();
            return Enumerable.Range(0, 200 * 200).Select(c => ((uint)(c % 200), (uint)(c / 200))).Where(c => EdenInterface.MapPeek(map, c.Item1, c.Item2) == 200).ToList();
        }

        [Fact]
        public void EditionCursorShapesSelectCellsAndTheInspectorShowsWhatStandsThere()
        {
            using var player = Offline();
            Populate(player);
            player.Run($"click {Menu}Toggles/Edition");
            var tree = Group(EdenParcelManager.TreeGroup())[0];
            Point(player, Cell(tree));
            string info = player.Run($"show {Information}");
            // Cell coordinates are shown padded to three digits.
            Assert.Contains($"TileCoordinate [text: \"{Cell(tree).u:000} | {Cell(tree).v:000}\"]", info);
            Assert.Contains("TileContent [text: \"Arbre\"]", info);
            Assert.Contains($"TreeAgeText [text: \"{EdenInterface.TreeAge(tree)} ans\"]", info);
            // A single click selects one cell and draws one tile.
            Assert.Single(Selected());
            Assert.Equal(1, Count(player.Run("show SelectedTiles"), "SelectedTile(Clone)"));

            Point(player, Cell(Group(EdenParcelManager.ShrubGroup())[0]));
            Assert.Contains("ShrubRoot", player.Run($"show {Information}"));
            Point(player, Cell(Group(EdenParcelManager.StumpGroup())[0]));
            info = player.Run($"show {Information}");
            Assert.Contains("StumpRoot", info);
            Assert.Contains("StumpAndTreeRoot", info);
            var content = EdenParcelManager.ContentMap();
            var rubus = Enumerable.Range(0, 200 * 200).Select(c => ((uint)(c % 200), (uint)(c / 200)))
                .First(c => EdenInterface.MapPeek(content, c.Item1, c.Item2) == EdenInterface.ContentTypeRubus1());
            Point(player, rubus);
            // The sub-vegetation position is the cell centre, u × 0.5 + 0.25 m; for example, u 10
            // shows 5.25m.
            Assert.Contains(FormattableString.Invariant($"SubVegPositionText [text: \"{rubus.Item1 * 0.5f + 0.25f:F2}m | {rubus.Item2 * 0.5f + 0.25f:F2}m\"]"), player.Run($"show {Information}"));

            // Square mode with size 4 covers (2 × 4 + 1)² = 81 cells.
            Run(player, $"choose {Edition}SelectionType 0", $"choose {Edition}SizeSelection/SliderSizeSelection 4");
            Point(player, (100, 100));
            Assert.Equal(81, Selected().Count);
            Assert.Equal(81, Count(player.Run("show SelectedTiles"), "SelectedTile(Clone)"));
            // Circle mode with size 4 keeps every cell within squared distance 16 of the centre.
            player.Run($"choose {Edition}SelectionType 1");
            Point(player, (100, 100));
            Assert.Contains((100u, 100u), Selected());
            Assert.All(Selected(), c => Assert.InRange(Math.Pow(c.u - 100.0, 2) + Math.Pow(c.v - 100.0, 2), 0, 16));
            // Line mode: press at (90,100), drag to (110,100). The Line shape's z scale equals the
            // distance from the start cell centre to the shapes' position.
            player.Run($"choose {Edition}SelectionType 3");
            Point(player, (90, 100), "down");
            Point(player, (110, 100), "down");
            EdenParcelManager.LocationCenter(90, 100, out float x, out float z, out _);
            var shapes = GameObject.Find("Cursor/Shapes").transform;
            Assert.Equal(Vector3.Distance(new Vector3(x, 0f, z), shapes.position), shapes.Find("Line").localScale.z, 3);
            Point(player, (110, 100), "up");
            // After release, the 21 cells from u 90 to 110 on row 100 are selected, in scan order.
            Assert.Equal(Enumerable.Range(90, 21).Select(u => ((uint)u, 100u)), Selected());
        }

        [Fact]
        public void MarksOnTheSelectionThinningPlantingAndBeaconsChangeTheParcel()
        {
            using var player = Offline();
            Populate(player);
            // Size 10 gives a 21 × 21 square of 441 cells.
            Run(player, $"click {Menu}Toggles/Edition", $"choose {Edition}SelectionType 0", $"choose {Edition}SizeSelection/SliderSizeSelection 10");
            Point(player, (100, 100));
            var square = Selected();
            var marked = Group(EdenParcelManager.TreeGroup()).Where(t => square.Contains(Cell(t))).ToList();
            Assert.NotEmpty(marked);
            // The marks are listed in the same order as the button names they are zipped with.
            // Each click sets that mark on every tree in the square.
            var marks = new[] { EdenInterface.MarkTypeNone(), EdenInterface.MarkTypeKeep(), EdenInterface.MarkTypeCut(), EdenInterface.MarkTypeSkid(),
                EdenInterface.MarkTypeUnblock(), EdenInterface.MarkTypeLog(), EdenInterface.MarkTypeFull() };
            foreach (var (name, mark) in new[] { "None", "Keep", "Cut", "Skid", "Unblock", "Log", "Full" }.Zip(marks))
            {
                player.Run($"click {Edition}Mark{name}");
                Assert.All(marked, t => Assert.Equal(mark, EdenInterface.EntityMark(t)));
            }
            // The trees are marked Cut again before thinning, and the marked tiles appear as mark_
            // children.
            player.Run($"click {Edition}MarkCut");
            Assert.Contains("mark_", player.Run("show MarkedTiles"));
            var cut = marked.Select(Cell).ToList();
            int trees = Group(EdenParcelManager.TreeGroup()).Count, stumps = Group(EdenParcelManager.StumpGroup()).Count;

            // Thinning turns each cut tree into a stump, and MarkedTiles is left with no children.
            Run(player, $"click {Edition}ApplyThinningButton", "wait 0.5");
            Assert.Equal(trees - cut.Count, Group(EdenParcelManager.TreeGroup()).Count);
            Assert.Equal(stumps + cut.Count, Group(EdenParcelManager.StumpGroup()).Count);
            Assert.Equal(trees - cut.Count, Object.FindObjectOfType<TreeManager>().TreeList.Count);
            Assert.Equal("MarkedTiles", player.Run("show MarkedTiles"));

            // Every tree in the square was cut, so any tree found there now was planted. Each is
            // an oak aged 5 to 10, at least 5 apart from the others.
            Run(player, $"click {Edition}RootTreeSpecies/SpeciesCheck(Clone)[8]", $"click {Edition}PlantButton", "wait 0.5");
            var planted = Group(EdenParcelManager.TreeGroup()).Where(t => square.Contains(Cell(t))).ToList();
            Assert.NotEmpty(planted);
            Assert.All(planted, t => Assert.Equal(BrivaTec.MisaRia.Common.Data.TreeSpecies.Oak, EdenTypeTools.getTreeSpecieFromName(Name(EdenInterface.TreeSpecies(t)))));
            Assert.All(planted, t => Assert.InRange(EdenInterface.TreeAge(t), 5, 10));
            Assert.All(planted, t => Assert.All(planted.Where(o => o != t), o => Assert.True(Vector2.Distance(Position(t), Position(o)) >= 5f)));

            // An empty cell in the square gets the beacon in single-cell mode 2.
            var empty = square.First(c => EdenInterface.MapPeek(EdenParcelManager.ContentMap(), c.u, c.v) == EdenInterface.ContentTypeEmpty());
            Run(player, $"choose {Edition}SelectionType 2");
            Point(player, empty);
            Run(player, $"click {Edition}PlantBeaconButton", $"type {Edition}InputFieldBeaconTag B1", $"type {Edition}InputFieldBeaconContent Point de vue",
                $"click {Edition}EditBeaconButton");
            var beacon = Assert.Single(Group(EdenParcelManager.BeaconGroup()));
            Assert.Equal(empty, Cell(beacon));
            // Selecting another cell clears the beacon fields, and coming back fills them again.
            Point(player, (100, 100));
            Assert.Contains("InputFieldBeaconTag [input: \"\"]", player.Run($"show {Edition}"));
            Point(player, empty);
            string edition = player.Run($"show {Edition}");
            Assert.Contains("InputFieldBeaconTag [input: \"B1\"]", edition);
            Assert.Contains("InputFieldBeaconContent [input: \"Point de vue\"]", edition);
        }

        [Fact]
        public void SpeciesParametersCameraMovesGrowthAndQuitWork()
        {
            using var player = Offline();
            Generate(player);
            var camera = Camera.main.transform;
            // The camera starts looking straight down from (15, 100, 50).
            Assert.Equal((new Vector3(15f, 100f, 50f), new Vector3(90f, 0f, 0f)), (camera.position, camera.eulerAngles));
            // Three scroll steps lower the camera by 1.
            player.Run("mouse 960 540 scroll 3");
            Assert.Equal(99f, camera.position.y, 3);
            // A 100 px middle drag moves x by 100 / 30 × 10 ≈ 33.33, to about 48.33.
            Run(player, "mouse 960 540 middle down", "mouse 860 540 middle down", "mouse 860 540 middle up");
            Assert.Equal(15f + 100f / 30f * 10f, camera.position.x, 3);
            Run(player, "mouse 860 540 right down", "mouse 860 440 right down", "mouse 860 440 right up");
            Assert.NotEqual(90f, camera.eulerAngles.x, 1);
            // R puts the camera back at its start position and O turns on orthographic view.
            Run(player, "key R", "key O");
            Assert.Equal(new Vector3(15f, 100f, 50f), camera.position);
            Assert.True(Camera.main.orthographic);

            Run(player, $"click {Menu}Toggles/Edition", $"choose {Edition}DropdownSpecies 8");
            var oak = EdenInterface.GroupElement(EdenParcelManager.TreeCatalog(), 8);
            EdenInterface.TreeSpeciesLiftime(oak, out int lower, out _);
            Assert.Contains($"InputSpeciesLifeMin [input: \"{lower}\"]", player.Run($"show {Edition}"));
            // A minimum above the maximum raises the maximum, so 150 and 100 both become 150.
            Run(player, $"type {Edition}InputSpeciesLifeMin 150", $"type {Edition}InputSpeciesLifeMax 100", $"click {Edition}UpdateSpeciesButton");
            Assert.True(EdenInterface.TreeSpeciesLiftime(oak, out lower, out int upper));
            Assert.Equal((150, 150), (lower, upper));
            Assert.Equal("oak", Name(oak));
            // An empty minimum is taken as 0, and the field then shows 0.
            Run(player, $"type {Edition}InputSpeciesLifeMin ", $"type {Edition}InputSpeciesLifeMax 90", $"click {Edition}UpdateSpeciesButton");
            Assert.True(EdenInterface.TreeSpeciesLiftime(oak, out lower, out upper));
            Assert.Equal((0, 90), (lower, upper));
            Assert.Contains("InputSpeciesLifeMin [input: \"0\"]", player.Run($"show {Edition}"));

            Run(player, $"type {Edition}InputFieldNbYears 20", $"click {Edition}UpdateYearButton");
            Assert.Matches("Progression \\[text: \"\\d+ années sur 20\"\\]", player.Run($"show {Menu}AdvancePopup"));
            player.Run("wait 1");
            Assert.Equal(20, EdenParcelManager.Date());

            // A wantsToQuit handler that returns false cancels the quit, yet the quit button still
            // writes lastVersion with date 20.
            Func<bool> stay = () => false;
            Application.wantsToQuit += stay;
            player.Run($"click {Menu}QuitButton");
            Application.wantsToQuit -= stay;
            Assert.Contains("\"date\":20,", File.ReadAllText("Data/RecentJS/lastVersion"));
        }
    }
}
