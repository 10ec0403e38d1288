/*
 * Builds the forest objects in code and returns the managers that other scenes wire to. Build
 * creates the data provider, then the terrain with its grass, clutter and textures, then the tree
 * manager with its factories and BRGs, and finally four entity groups through Entities. Parts
 * collects what ParcelEditorScene hands to its plot initializer. Private fields are filled by name
 * through SceneBuilder.Set, prefabs come from EngineLoop.NewPrefab, and each clickable object
 * carries a RaycastInteractiveItem. The terrain's layer number also builds the spawners' layer
 * mask, so the two change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaTec.Framework.Interaction;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Generation;
using BrivaTec.MisaRia.Simulator.Shrubs;
using BrivaTec.MisaRia.Simulator.Terrain;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;
using Tree = BrivaTec.MisaRia.Simulator.Trees.Tree;

namespace MisaRia.Player
{
    /// <summary>
    /// The forest of a plot, as the Simulator's and the Parcel Editor's scenes hold it: the Eden data provider;
    /// the terrain (heights 257, alphamaps 256, four layers, a collider on the "Terrain" layer whose clicks go
    /// to the interaction manager) with its grass, clutter, water and layer textures; the trees drawn by BRG
    /// (a prefab per species, flaw and branch prefabs, the trunk BRG); the dead trees, stumps, shrubs and
    /// sub-vegetation, each with its manager, its pool (prefabs per species name and variation) and its BRGs.
    /// </summary>
    public static class ForestScene
    {
        /// <summary>
        /// Layer 8 is given to the terrain object and, as the bit 1 &lt;&lt; 8 = 256, to every
        /// spawner's layer mask.
        /// </summary>
        public const int TerrainLayer = 8;

        /// <summary>
        /// References handed back to the caller. Each group's ForestEntityBrg belongs to the
        /// ForestEntityManager of the same group.
        /// </summary>
        public sealed class Parts
        {
            public SilvaTerrain SilvaTerrain;
            public TreeManager TreeManager;
            public TreeBrgManager TreeBrgManager;
            public ForestEntityManager DeadTrees, Stumps, Shrubs, SubVegetation;
            public ForestEntityBrg DeadTreeBrg, StumpBrg, ShrubBrg, SubVegetationBrg;
        }

        public static Parts Build()
        {
            // The data provider sits at the scene root, outside the Forest object.
            SceneBuilder.Object("ForestDataProvider").AddComponent<ForestDataProvider>();
            var forest = SceneBuilder.Object("Forest");
            var parts = new Parts { SilvaTerrain = BuildTerrain(forest) };

            var treeManager = SceneBuilder.Object("TreeManager", forest);
            // _useBRG is set by name, like every private field that SceneBuilder.Set fills here.
            parts.TreeManager = SceneBuilder.Set(treeManager.AddComponent<TreeManager>(), ("_useBRG", true));
            // One species list feeds the tree prefab, the branch directory and the branch
            // dictionaries, so all three have the same keys.
            var species = Enum.GetValues(typeof(TreeSpecies)).Cast<TreeSpecies>().ToList();
            SceneBuilder.Set(SceneBuilder.Object("TreeFactory", treeManager).AddComponent<TreeFactory>(),
                ("_treePrefabDict", species.ToDictionary(s => s, TreePrefab)));
            // One flaw prefab per FlawType value, named after the value followed by "Flaw".
            SceneBuilder.Set(SceneBuilder.Object("TreeFlawFactory", treeManager).AddComponent<TreeFlawFactory>(),
                ("_flawPrefabs", Enum.GetValues(typeof(FlawType)).Cast<FlawType>().ToDictionary(f => f, f => Model(f + "Flaw"))));
            // Each species gets four branch prefabs, named "{species}Branch_1_0" to
            // "{species}Branch_1_3", plus a directory name equal to the species name.
            SceneBuilder.Set(SceneBuilder.Object("TreeBranchFactory", treeManager).AddComponent<TreeBranchFactory>(), ("_poolSize", 2),
                ("_treeBranchDirectoryDictionary", species.ToDictionary(s => s, s => s.ToString())),
                ("_treeBranchDictionary", species.ToDictionary(s => s, s => Enumerable.Range(0, 4).Select(i => Model($"{s}Branch_1_{i}")).ToList())));
            parts.TreeBrgManager = SceneBuilder.Object("TreeBrgManager", treeManager).AddComponent<TreeBrgManager>();
            // The trunk BRG gets a new empty Mesh and a new Material.
            SceneBuilder.Set(SceneBuilder.Object("TreeTrunkBRG", treeManager).AddComponent<TreeTrunkBRG>(), ("_treeMesh", new Mesh()), ("_treeMaterial", new Material()));

            (parts.DeadTrees, parts.DeadTreeBrg) = Entities<DeadTree>(forest, "DeadTrees", new DeadTreeVariationIndexCalculator(), new[] { "DeadTree" }, 1);
            (parts.Stumps, parts.StumpBrg) = Entities<Stump>(forest, "Stumps", null, new[] { "Stump" }, 1);
            (parts.Shrubs, parts.ShrubBrg) = Entities<Shrub>(forest, "Shrubs", new ShrubVariationIndexCalculator(), Enum.GetNames(typeof(ShrubSpecies)), 4);
            (parts.SubVegetation, parts.SubVegetationBrg) = Entities<BrivaTec.MisaRia.Simulator.SubVegetation.SubVegetation>(forest, "SubVegetation",
                new SubVegetationVariationIndexCalculator(), Enum.GetNames(typeof(SubVegetationType)), 9);
            // The Parts fields are all set by now: the terrain in the initializer, the tree parts
            // above and the four entity groups from Entities.
            return parts;
        }

        /// <summary>
        /// Builds the engine terrain and the SilvaTerrain wrapper that holds it. The heightmap
        /// resolution of 257 is one more than the alphamap's 256, as Unity terrains take a power of
        /// two plus one.
        /// </summary>
        private static SilvaTerrain BuildTerrain(GameObject forest)
        {
            var go = SceneBuilder.Object("Terrain", forest);
            go.layer = TerrainLayer;
            // Four empty terrain layers give the alphamap four channels.
            var data = new TerrainData { heightmapResolution = 257, alphamapResolution = 256, terrainLayers = Enumerable.Range(0, 4).Select(_ => new TerrainLayer()).ToArray() };
            var terrain = go.AddComponent<UnityEngine.Terrain>();
            terrain.terrainData = data;
            // The collider shares the same TerrainData, so raycasts hit the surface that is drawn.
            go.AddComponent<TerrainCollider>().terrainData = data;
            // A reach of 100 for raycast interaction, the same as Clickable gives to every prefab.
            go.AddComponent<RaycastInteractiveItem>().InteractionDistance = 100f;
            go.AddComponent<TerrainInteraction>();
            go.AddComponent<TerrainReference>();

            var silva = SceneBuilder.Object("SilvaTerrain", forest).AddComponent<SilvaTerrain>();
            var grass = SceneBuilder.Object("Grass", silva.gameObject);
            // Grass is placed at (50, 0, 50), and clutter takes the same position.
            grass.transform.position = new Vector3(50f, 0f, 50f);
            SceneBuilder.Set(grass.AddComponent<GrassPointCloudRenderer>(), ("_useRandomUVOffset", true), ("_meshFilter", grass.AddComponent<MeshFilter>()),
                ("Spawner", Spawner(terrain, 40)));
            var clutter = SceneBuilder.Object("Clutter", silva.gameObject);
            clutter.transform.position = grass.transform.position;
            // The rock prefab has a mesh filter and a renderer with one material, and clutter's
            // GenericBrg takes it as _prefab.
            var rock = EngineLoop.NewPrefab("Rock");
            rock.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            rock.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material() };
            SceneBuilder.Set(clutter.AddComponent<GenericBrg>(), ("_prefab", rock), ("Spawner", Spawner(terrain, 10)));
            var textures = ScriptableObject.CreateInstance<ScriptableObjectTextureProvider>();
            // Five texture ids, each mapped to blank diffuse, normal and mask textures with a
            // normal scale of 1.
            SceneBuilder.Set(textures, ("_textureDictionary", new[] { "Grass", "Moss", "Soil", "DirtRoad", "Default" }
                .ToDictionary(id => id, id => new TerrainLayerTextures { DiffuseTexture = SceneBuilder.Blank(), NormalMap = SceneBuilder.Blank(), MaskMapTexture = SceneBuilder.Blank(), NormalScale = 1f })));
            // Water is an empty child object; the clutter BRG list holds only the one clutter BRG.
            SceneBuilder.Set(silva, ("_terrain", terrain), ("_water", SceneBuilder.Object("Water", silva.gameObject)), ("_watermaterial", new Material()),
                ("_clutterBrgList", new List<GenericBrg> { clutter.GetComponent<GenericBrg>() }), ("_terrainTextureProvider", textures),
                ("_noiseTexture", SceneBuilder.Blank()), ("_grassDensityTexture", SceneBuilder.Blank()));
            return silva;
        }

        /// <summary>
        /// Each spawner covers a 100 by 100 area, keeps 0.5 from its borders and hits only the
        /// terrain layer. Grass asks for 40 instances and clutter for 10.
        /// </summary>
        private static Spawner Spawner(UnityEngine.Terrain terrain, int count)
            => SceneBuilder.Set(new Spawner { Size = new Vector2(100f, 100f) }, ("_layerMask", (LayerMask)(1 << TerrainLayer)),
                ("_instanceNumber", count), ("_distanceFromBorders", 0.5f), ("_terrain", terrain));

        /// <summary>A tree prefab: the trunk under the detailed parent (flaws and branches go there too), the simple parent, and a click target.</summary>
        private static Tree TreePrefab(TreeSpecies species)
        {
            // Named species + "Tree". The trunk with its "Bark" renderer sits under the "Real"
            // child, which becomes _realParent.
            var prefab = EngineLoop.NewPrefab(species + "Tree");
            var real = SceneBuilder.Object("Real", prefab);
            var trunk = SceneBuilder.Object("Trunk", real);
            SceneBuilder.Renderer("Bark", trunk);
            Clickable(prefab);
            var tree = SceneBuilder.Set(prefab.AddComponent<Tree>(), ("_realParent", real.transform), ("_trunkTransform", trunk.transform));
            return SceneBuilder.Fill(tree);
        }

        /// <summary>An entity manager with its pool (variations of a prefab per species name) and its BRGs (one per variation).</summary>
        private static (ForestEntityManager, ForestEntityBrg) Entities<T>(GameObject forest, string name, IVariationIndexCalculator calculator, string[] names, int variations)
            where T : Component
        {
            // The pool keeps a pool size of 1. The manager uses BRG drawing through the
            // ForestEntityBrg built here.
            var go = SceneBuilder.Object(name, forest);
            var pool = SceneBuilder.Set(go.AddComponent<ForestEntityPool>(), ("_poolSize", 1),
                ("_prefabDict", names.ToDictionary(n => n, n => Enumerable.Range(0, n == "Green" ? 2 : variations).Select(i => EntityPrefab<T>($"{n}_{i}")).ToList())));
            var brg = go.AddComponent<ForestEntityBrg>();
            // One UrpLitBRG per prefab variation, under the same key, so BRG and prefab lists line
            // up index by index.
            brg.ForestEntityBrgs = pool.PrefabDict.ToDictionary(p => p.Key, p => p.Value.Select(_ => new UrpLitBRG { Mesh = new Mesh(), Materials = new List<Material> { new Material() } }).ToList());
            // The calculator may be null, as it is for stumps.
            var manager = SceneBuilder.Set(go.AddComponent<ForestEntityManager>(), ("_entityPool", pool), ("_useBRG", true), ("_entityBrg", brg),
                ("_variationIndexCalculator", calculator));
            return (manager, brg);
        }

        /// <summary>
        /// Shrubs get a capsule collider, which is also stored in their _collider field. Dead trees
        /// and stumps get a box collider, and other entity types get none. Every prefab is made
        /// clickable.
        /// </summary>
        private static GameObject EntityPrefab<T>(string name) where T : Component
        {
            var prefab = EngineLoop.NewPrefab(name);
            SceneBuilder.Renderer("Mesh", prefab);
            var entity = prefab.AddComponent<T>();
            if (entity is Shrub)
            {
                SceneBuilder.Set(entity, ("_collider", prefab.AddComponent<CapsuleCollider>()));
            }
            else if (entity is DeadTree || entity is Stump)
            {
                prefab.AddComponent<BoxCollider>();
            }
            Clickable(prefab);
            return prefab;
        }

        /// <summary>A prefab holding one plain renderer as its first child (flaws, branches, clutter).</summary>
        private static GameObject Model(string name)
        {
            // The "Mesh" renderer is the prefab's only part.
            var prefab = EngineLoop.NewPrefab(name);
            SceneBuilder.Renderer("Mesh", prefab);
            return prefab;
        }

        private static void Clickable(GameObject go)
        {
            // The same reach of 100 as the terrain's interactive item.
            SceneBuilder.Events(go.AddComponent<RaycastInteractiveItem>()).InteractionDistance = 100f;
        }
    }
}
