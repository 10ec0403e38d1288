// Stand-in for the native Eden library Forest.dll: the in-memory parcel model.
//
// A parcel is a grid of square cells of 0.5 m (cell (u, v) covers x in [u/2, u/2 + 0.5[ and
// y in [v/2, v/2 + 0.5[, in metres), with raster maps (elevation, content, land, light,
// selection, compaction, decompacting), groups of entities (trees, shrubs, stumps, ground
// trunks, beacons) and the species catalogues. Every object handed to the caller is a Node,
// whose address is the IntPtr that C# keeps. Nodes stay alive until their parcel is released
// (an entity removed from its group is only unlisted), so a pointer that C# still holds never
// dangles; the registry tells the kind of each live node, so a wrong or null pointer is refused.
#pragma once

#include <cstdint>
#include <memory>
#include <string>
#include <vector>

// Only the extern "C" entry points of Forest.cpp are exported from the library.
#pragma GCC visibility push(hidden)

namespace eden
{
    // ---- Constants. Mark, content, land and regeneration values are those of the C# enums in
    // EdenTypeTools (EdenParcelManager.cs); status, feature and micro-habitat values are the
    // stand-in's own (the C# code only compares them with the library's). ----

    constexpr float kCellSize = 0.5f;        // metres per cell
    constexpr uint32_t kDefaultCells = 200;  // default parcel: 200 x 200 cells = 100 m x 100 m
    constexpr int kGrowthPoints = 5;         // height-growth points per tree species

    enum Mark : int { MarkNone = 0, MarkKeep = 1, MarkCut = 2, MarkSkid = 4, MarkLog = 6, MarkUnblock = 8, MarkFull = 14 };

    enum Content : uint32_t
    {
        ContentEmpty = 0x00, ContentClear = 0x10, ContentHerbaceous1 = 0x11, ContentHerbaceous2 = 0x12,
        ContentRubus1 = 0x14, ContentRubus2 = 0x18, ContentShrub = 0x20, ContentTree = 0x40,
        ContentGroundTrunk = 0x42, ContentStump = 0x48, ContentBeacon = 0x80, ContentBoulder = 0x82,
        ContentPath = 0x84, ContentWater = 0x88
    };

    enum Land : uint32_t { LandLowland = 0x00, LandWetland = 0x40, LandMountain = 0x80 };

    enum Status : int { StatusNone = 0, StatusAlive = 1, StatusDead = 2 };

    enum Feature : int { FeatureNone = 0, FeatureFork = 1, FeatureBurl = 2, FeatureGnarl = 3 };

    // Micro-habitats are bits of a tree's mask.
    enum MicroHabitat : int
    {
        HabitatTrunkCavity = 1, HabitatFootCavity = 2, HabitatCrackOrPeelOff = 4,
        HabitatMushroom = 8, HabitatSapFlow = 16, HabitatDeadBranch = 32
    };
    constexpr int kHabitatCount = 6;

    enum Regeneration : int { RegenerationNone = 0, RegenerationUniform = 1, RegenerationWeighted = 2, RegenerationProportional = 3 };

    // Index 0, 1, 2 of per-land-type arrays.
    int LandIndex(uint32_t land);

    // ---- Nodes ----

    enum class Kind { Parcel, Map, Group, TreeSpecies, ShrubSpecies, Tree, Shrub, Stump, GroundTrunk, Beacon, Branch };

    struct Node
    {
        const Kind kind;
        int id = 0;
        explicit Node(Kind k);
        virtual ~Node();
        Node(const Node&) = delete;
        Node& operator=(const Node&) = delete;
    };

    // The kind of a live node, or false when the pointer is not one.
    bool NodeKind(const void* pointer, Kind& kind);

    // The node as T when the pointer is a live node of T's kind, else nullptr.
    template <class T>
    T* As(const void* pointer)
    {
        Kind kind;
        if (!NodeKind(pointer, kind) || kind != T::kKind)
            return nullptr;
        return static_cast<T*>(static_cast<Node*>(const_cast<void*>(pointer)));
    }

    // Deterministic random numbers (splitmix64), one generator a parcel.
    struct Random
    {
        uint64_t state = 0x4D697361526961ull;
        uint64_t Next();
        double Uniform();                                  // [0, 1[
        double Uniform(double low, double high) { return low + (high - low) * Uniform(); }
        bool Chance(double p) { return Uniform() < p; }
        uint32_t Below(uint32_t n) { return n == 0 ? 0 : uint32_t(Next() % n); }
    };

    struct Parcel;

    struct Map : Node
    {
        static constexpr Kind kKind = Kind::Map;
        uint32_t width = 0, height = 0;
        // Values are kept as floats. A coded map (content, land, light, selection) holds whole
        // numbers; a real map (elevation, compaction, decompacting) reads as code = value / unit.
        bool real = false;
        float unit = 1.0f;
        uint32_t depth = 8;
        std::vector<float> values;

        Map() : Node(Kind::Map) {}
        void Resize(uint32_t w, uint32_t h, float fill = 0.0f);
        bool Inside(uint32_t u, uint32_t v) const { return u < width && v < height; }
        float Get(uint32_t u, uint32_t v) const { return Inside(u, v) ? values[size_t(v) * width + u] : 0.0f; }
        void Set(uint32_t u, uint32_t v, float value) { if (Inside(u, v)) values[size_t(v) * width + u] = value; }
        uint32_t Peek(uint32_t u, uint32_t v) const;
        void Poke(uint32_t u, uint32_t v, uint32_t code);
    };

    struct Group : Node
    {
        static constexpr Kind kKind = Kind::Group;
        std::vector<Node*> items;
        Group() : Node(Kind::Group) {}
        void Remove(Node* node);
    };

    struct TreeSpecies : Node
    {
        static constexpr Kind kKind = Kind::TreeSpecies;
        std::string name;
        int lifeMin = 100, lifeMax = 200;         // years: mortality rises from lifeMin, certain at lifeMax
        float templateDiameter = 0.6f;            // m at 1.30 m, reached around the template height
        float templateHeight = 28.0f;             // m
        int growthAge[kGrowthPoints] = {0, 10, 30, 60, 120};
        float growthRate[kGrowthPoints] = {0.3f, 0.45f, 0.35f, 0.2f, 0.05f}; // metres a year at that age
        float landAdaptation[3] = {1.0f, 0.5f, 0.5f}; // lowland, wetland, mountain: 0 (unfit) to 1
        float compactionLimit = 0.5f;             // soil compaction (0..1) above which it suffers
        bool sciaphilic = false;                  // shade-tolerant
        float shape[6] = {0.0f, 0.5f, 0.5f, 1.5f, 2.0f, 4.0f}; // min/max magnitude, frequency 1, frequency 2
        float branching[4] = {2.0f, 20.0f, 60.0f, 0.3f};        // density (a metre of crown), lifetime (years), tilt (degrees), sagging (0..1)
        float featureProb = 0.1f;                 // chance of a fork, burl or gnarl
        float microHabitatProb = 0.3f;            // drives the yearly chance of a new micro-habitat
        float regenerationWeight = 1.0f;          // 0..1, share in natural regeneration

        TreeSpecies() : Node(Kind::TreeSpecies) {}
        float GrowthRate(float age) const;        // m a year, interpolated between the points
    };

    struct ShrubSpecies : Node
    {
        static constexpr Kind kKind = Kind::ShrubSpecies;
        std::string name;
        float maxHeight = 5.0f, growth = 0.3f;
        int lifetime = 50;
        float landWeight[3] = {1.0f, 0.5f, 0.5f}; // lowland, wetland, mountain
        ShrubSpecies() : Node(Kind::ShrubSpecies) {}
    };

    struct Entity : Node
    {
        Parcel* parcel = nullptr;
        float x = 0.0f, y = 0.0f;   // metres
        uint32_t u = 0, v = 0;      // cell
        int mark = MarkNone;
        std::string tag, text;
        explicit Entity(Kind k) : Node(k) {}
    };

    bool IsEntityKind(Kind kind);
    Entity* AsEntity(const void* pointer);

    struct Branch : Node
    {
        static constexpr Kind kKind = Kind::Branch;
        float height = 0.0f, length = 0.0f, azimuth = 0.0f, zenith = 0.0f;
        bool dead = false, fork = false;
        Branch() : Node(Kind::Branch) {}
    };

    struct Tree : Entity
    {
        static constexpr Kind kKind = Kind::Tree;
        TreeSpecies* species = nullptr;
        int age = 0;
        float height = 0.3f, diameter = 0.005f;        // m, m at 1.30 m
        float crownDiameter = 0.3f, crownHeight = 0.2f; // m
        float exposure = 1.0f;                          // light reaching the crown, 0..1
        int status = StatusAlive;
        int deadYears = 0;
        float azimuth = 0.0f, zenith = 0.0f;            // lean, degrees
        float shape[3] = {0.0f, 1.0f, 3.0f};            // trunk magnitude, frequency 1, frequency 2
        int feature = FeatureNone;
        float featureHeight = 0.0f, featureScale = 0.0f;
        bool featureDrawn = false;                      // the feature draw happens once, at 3 m
        int microHabitats = 0;                          // MicroHabitat bits
        Group* branches = nullptr;                      // built on demand from the tree's state
        bool branchesDirty = true;
        Tree() : Entity(Kind::Tree) {}
        float TrunkHeight() const { return height - crownHeight; }
    };

    struct Shrub : Entity
    {
        static constexpr Kind kKind = Kind::Shrub;
        ShrubSpecies* species = nullptr;
        int age = 0;
        float height = 0.3f;
        Shrub() : Entity(Kind::Shrub) {}
    };

    struct Stump : Entity
    {
        static constexpr Kind kKind = Kind::Stump;
        int age = 0;
        float height = 0.3f, diameter = 0.1f;
        bool natural = false;       // left by a dead tree that broke, not by a felling
        Tree* tree = nullptr;       // the tree it was
        Stump() : Entity(Kind::Stump) {}
    };

    struct GroundTrunk : Entity
    {
        static constexpr Kind kKind = Kind::GroundTrunk;
        int age = 0;                // years on the ground
        float length = 1.0f, diameter = 0.1f;
        float azimuth = 0.0f, zenith = 90.0f; // degrees; zenith 90 = lying flat
        Tree* tree = nullptr;       // the tree it was
        GroundTrunk() : Entity(Kind::GroundTrunk) {}
    };

    struct Beacon : Entity
    {
        static constexpr Kind kKind = Kind::Beacon;
        Beacon() : Entity(Kind::Beacon) {}
    };

    struct Parcel : Node
    {
        static constexpr Kind kKind = Kind::Parcel;
        uint32_t width = kDefaultCells, height = kDefaultCells;
        float elevationMin = 0.0f, elevationMax = 0.0f; // the range that 8-bit elevation images cover
        float waterLevel = 0.0f;
        int date = 0;                                   // years simulated
        int nextId = 1;
        Random random;
        int regenerationMode = RegenerationWeighted;
        uint32_t regenerationRate = 100;                // seedling attempts a hectare a year
        float featureProb = 0.1f;

        Map *elevation, *content, *land, *light, *selection, *compaction, *decompacting;
        Group *trees, *shrubs, *stumps, *groundTrunks, *beacons, *treeCatalog, *shrubCatalog;

        std::vector<std::unique_ptr<Node>> owned;       // every node of the parcel, listed or not

        Parcel();
        // A new node of the parcel. Entities, branches and species get the next id (NodeId);
        // maps and groups have none.
        template <class T>
        T* Create()
        {
            owned.push_back(std::make_unique<T>());
            T* node = static_cast<T*>(owned.back().get());
            if (T::kKind != Kind::Map && T::kKind != Kind::Group)
                node->id = nextId++;
            return node;
        }

        // Size, maps and catalogues.
        void Resize(uint32_t w, uint32_t h);
        void CreateCatalogues();
        TreeSpecies* FindTreeSpecies(const std::string& name) const;
        ShrubSpecies* FindShrubSpecies(const std::string& name) const;

        // Positions.
        bool Locate(float px, float py, uint32_t& cu, uint32_t& cv) const; // false (clamped) outside
        float CellX(uint32_t cu) const { return (float(cu) + 0.5f) * kCellSize; }
        float CellY(uint32_t cv) const { return (float(cv) + 0.5f) * kCellSize; }
        float Elevation(uint32_t cu, uint32_t cv) const { return elevation->Get(cu, cv); }
        float CellArea() const { return kCellSize * kCellSize; }
        float Hectares() const { return float(width) * float(height) * CellArea() / 10000.0f; }

        // Cells.
        uint32_t ContentAt(uint32_t cu, uint32_t cv) const { return content->Peek(cu, cv); }
        bool IsGround(uint32_t code) const; // empty, clear or ground vegetation: free for an entity
        bool IsUsable(uint32_t code) const; // not water, boulder or path
        void ClearCell(uint32_t cu, uint32_t cv);
        bool PickFreeCell(uint32_t& cu, uint32_t& cv, int tries);

        // Entities.
        Tree* AddTree(TreeSpecies* species, float px, float py, int age);
        Shrub* AddShrub(ShrubSpecies* species, float px, float py, int age);
        Stump* AddStump(Tree* from, float stumpHeight, bool natural);
        GroundTrunk* AddGroundTrunk(Tree* from, uint32_t cu, uint32_t cv, float length, float azimuth);
        Beacon* AddBeacon(float px, float py);
        void Unlist(Group* group, Entity* entity);
        void RestampEntities();

        // Trees.
        void DrawTreeLooks(Tree* tree);           // lean and trunk shape
        void DrawFeature(Tree* tree);             // once, when the tree reaches 3 m
        void GrowTree(Tree* tree, float lightFactor, float years);
        void UpdateCrown(Tree* tree);
        void BuildBranches(Tree* tree);

        // Simulation (Growth.cpp).
        void ComputeLight();
        int MarkRegion(Group* group, uint32_t region, int marker);
        void CommitMarks();
        void Update(int years);
        int SpreadSeeds(TreeSpecies* species, uint32_t n);

        // Statistics (Growth.cpp).
        float UsableArea() const;
        float Covering() const;
        void CountStanding(float minHeight, float minDiameter, int& alive, int& dead) const;
        float BasalAreaPerHa() const;
        float CanopyHeight() const;
        float AverageDiameter() const;
        float AverageHeightDiameterRatio() const;
        int TreeSpeciesIbp() const;
        int VegetalLayersIbp() const;
        int BigStandingDeadTreesIbp() const;
        int BigGroundTrunksIbp() const;
        int BigLivingTreesIbp() const;
        int MicroHabitatsIbp() const;
        int RockyAreasIbp() const;
        int WaterAreaIbp() const;

    private:
        void YearOfGrowth();
    };

    // ---- Files (Storage.cpp) ----

    std::string NormalisePath(const std::string& path);     // '\' becomes '/'
    Parcel* MakeParcelFromGround(const std::string& folder, float z, int regenerationMode, uint32_t regenerationRate, float featureProb);
    Parcel* LoadParcelFile(const std::string& path);
    bool SaveParcelFile(Parcel* parcel, const std::string& path);
    int ImportTreesFile(Parcel* parcel, const std::string& path);
    bool ExportTreesFile(Parcel* parcel, const std::string& path);

    // ---- Log (Forest.cpp) ----

    void Log(const char* format, ...);
}

#pragma GCC visibility pop
