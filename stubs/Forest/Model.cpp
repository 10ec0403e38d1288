// Stand-in for the native Eden library Forest.dll: nodes, maps, catalogues and entities of the
// in-memory parcel model (see Model.h).
#include "Model.h"

#include <algorithm>
#include <cmath>
#include <unordered_map>

namespace eden
{
    namespace
    {
        // Every live node and its kind. Only touched under the library's mutex (Forest.cpp).
        std::unordered_map<const void*, Kind>& Registry()
        {
            static std::unordered_map<const void*, Kind> registry;
            return registry;
        }

        struct TreeDefaults
        {
            const char* name;
            int lifeMin, lifeMax;
            float diameter, height;
            int ages[kGrowthPoints];
            float rates[kGrowthPoints];
            float land[3]; // lowland, wetland, mountain
            float compaction;
            bool sciaphilic;
        };

        // In the order of the C# TreeSpecies enum (the parcel editor indexes the catalogue with it),
        // with the native names of EdenTypeTools.getTreeSpecieName.
        const TreeDefaults kTrees[] = {
            {"alder", 80, 120, 0.45f, 25, {0, 10, 25, 50, 80}, {0.5f, 0.7f, 0.45f, 0.2f, 0.05f}, {0.8f, 1.0f, 0.4f}, 0.6f, false},
            {"hornbeam", 120, 180, 0.5f, 22, {0, 10, 30, 60, 100}, {0.3f, 0.4f, 0.3f, 0.15f, 0.05f}, {1.0f, 0.6f, 0.5f}, 0.5f, true},
            {"ash", 150, 200, 0.6f, 30, {0, 10, 30, 60, 100}, {0.5f, 0.6f, 0.4f, 0.2f, 0.05f}, {0.9f, 0.9f, 0.5f}, 0.5f, false},
            {"tilia", 200, 400, 0.7f, 28, {0, 10, 30, 70, 120}, {0.35f, 0.45f, 0.35f, 0.15f, 0.05f}, {0.9f, 0.5f, 0.6f}, 0.5f, true},
            {"elm", 120, 250, 0.6f, 28, {0, 10, 30, 60, 100}, {0.4f, 0.55f, 0.4f, 0.2f, 0.05f}, {1.0f, 0.8f, 0.4f}, 0.5f, false},
            {"maple", 150, 250, 0.6f, 25, {0, 10, 30, 60, 100}, {0.45f, 0.55f, 0.35f, 0.15f, 0.05f}, {0.9f, 0.5f, 0.9f}, 0.5f, true},
            {"beech", 200, 300, 0.8f, 32, {0, 10, 30, 70, 120}, {0.2f, 0.35f, 0.4f, 0.2f, 0.05f}, {0.9f, 0.3f, 1.0f}, 0.4f, true},
            {"spruce", 150, 300, 0.7f, 35, {0, 10, 30, 70, 120}, {0.25f, 0.5f, 0.45f, 0.2f, 0.05f}, {0.5f, 0.4f, 1.0f}, 0.5f, true},
            {"oak", 300, 500, 0.9f, 30, {0, 10, 30, 70, 150}, {0.3f, 0.45f, 0.35f, 0.2f, 0.05f}, {1.0f, 0.6f, 0.5f}, 0.6f, false},
        };

        struct ShrubDefaults
        {
            const char* name;
            float maxHeight, growth;
            int lifetime;
            float land[3];
        };

        // In the order of the C# ShrubSpecies enum, with EdenTypeTools.getShrubSpeciesName's names.
        const ShrubDefaults kShrubs[] = {
            {"hawthorn", 5, 0.3f, 60, {1.0f, 0.3f, 0.5f}},
            {"hazel", 6, 0.4f, 50, {1.0f, 0.4f, 0.6f}},
            {"holly", 8, 0.2f, 100, {0.6f, 0.2f, 0.8f}},
            {"ash-willow", 5, 0.5f, 40, {0.3f, 1.0f, 0.2f}},
            {"frangula", 4, 0.35f, 40, {0.5f, 1.0f, 0.3f}},
            {"red-willow", 6, 0.5f, 40, {0.2f, 1.0f, 0.3f}},
            {"black-elderberry", 6, 0.5f, 30, {1.0f, 0.6f, 0.5f}},
            {"mountain-hazel", 5, 0.35f, 50, {0.2f, 0.1f, 1.0f}},
        };
    }

    // ---- Nodes ----

    Node::Node(Kind k) : kind(k) { Registry()[this] = k; }

    Node::~Node() { Registry().erase(this); }

    bool NodeKind(const void* pointer, Kind& kind)
    {
        if (!pointer)
            return false;
        auto found = Registry().find(pointer);
        if (found == Registry().end())
            return false;
        kind = found->second;
        return true;
    }

    bool IsEntityKind(Kind kind)
    {
        return kind == Kind::Tree || kind == Kind::Shrub || kind == Kind::Stump || kind == Kind::GroundTrunk || kind == Kind::Beacon;
    }

    Entity* AsEntity(const void* pointer)
    {
        Kind kind;
        if (!NodeKind(pointer, kind) || !IsEntityKind(kind))
            return nullptr;
        return static_cast<Entity*>(static_cast<Node*>(const_cast<void*>(pointer)));
    }

    int LandIndex(uint32_t land)
    {
        return land == LandWetland ? 1 : land == LandMountain ? 2 : 0;
    }

    uint64_t Random::Next()
    {
        uint64_t z = (state += 0x9E3779B97F4A7C15ull);
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9ull;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBull;
        return z ^ (z >> 31);
    }

    double Random::Uniform()
    {
        return double(Next() >> 11) * (1.0 / 9007199254740992.0);
    }

    // ---- Maps and groups ----

    void Map::Resize(uint32_t w, uint32_t h, float fill)
    {
        width = w;
        height = h;
        values.assign(size_t(w) * h, fill);
    }

    uint32_t Map::Peek(uint32_t u, uint32_t v) const
    {
        float value = Get(u, v);
        if (real)
            value /= unit;
        return value <= 0.0f ? 0u : uint32_t(std::lround(value));
    }

    void Map::Poke(uint32_t u, uint32_t v, uint32_t code)
    {
        Set(u, v, real ? float(code) * unit : float(code));
    }

    void Group::Remove(Node* node)
    {
        items.erase(std::remove(items.begin(), items.end(), node), items.end());
    }

    float TreeSpecies::GrowthRate(float age) const
    {
        if (age <= float(growthAge[0]))
            return growthRate[0];
        for (int i = 1; i < kGrowthPoints; i++)
            if (age < float(growthAge[i]))
            {
                float span = float(growthAge[i] - growthAge[i - 1]);
                float t = span > 0.0f ? (age - float(growthAge[i - 1])) / span : 1.0f;
                return growthRate[i - 1] + t * (growthRate[i] - growthRate[i - 1]);
            }
        return growthRate[kGrowthPoints - 1];
    }

    // ---- Parcel ----

    Parcel::Parcel() : Node(Kind::Parcel)
    {
        elevation = Create<Map>();
        content = Create<Map>();
        land = Create<Map>();
        light = Create<Map>();
        selection = Create<Map>();
        compaction = Create<Map>();
        decompacting = Create<Map>();
        elevation->real = compaction->real = decompacting->real = true;
        compaction->unit = decompacting->unit = 1.0f / 255.0f;
        elevation->depth = selection->depth = compaction->depth = decompacting->depth = 32;
        trees = Create<Group>();
        shrubs = Create<Group>();
        stumps = Create<Group>();
        groundTrunks = Create<Group>();
        beacons = Create<Group>();
        treeCatalog = Create<Group>();
        shrubCatalog = Create<Group>();
    }

    void Parcel::Resize(uint32_t w, uint32_t h)
    {
        width = w;
        height = h;
        for (Map* map : {elevation, content, land, light, selection, compaction, decompacting})
            map->Resize(w, h);
        light->Resize(w, h, 255.0f);
    }

    void Parcel::CreateCatalogues()
    {
        if (!treeCatalog->items.empty())
            return;
        for (const TreeDefaults& d : kTrees)
        {
            auto* sp = Create<TreeSpecies>();
            sp->name = d.name;
            sp->lifeMin = d.lifeMin;
            sp->lifeMax = d.lifeMax;
            sp->templateDiameter = d.diameter;
            sp->templateHeight = d.height;
            std::copy(d.ages, d.ages + kGrowthPoints, sp->growthAge);
            std::copy(d.rates, d.rates + kGrowthPoints, sp->growthRate);
            std::copy(d.land, d.land + 3, sp->landAdaptation);
            sp->compactionLimit = d.compaction;
            sp->sciaphilic = d.sciaphilic;
            sp->featureProb = featureProb;
            treeCatalog->items.push_back(sp);
        }
        for (const ShrubDefaults& d : kShrubs)
        {
            auto* sp = Create<ShrubSpecies>();
            sp->name = d.name;
            sp->maxHeight = d.maxHeight;
            sp->growth = d.growth;
            sp->lifetime = d.lifetime;
            std::copy(d.land, d.land + 3, sp->landWeight);
            shrubCatalog->items.push_back(sp);
        }
    }

    TreeSpecies* Parcel::FindTreeSpecies(const std::string& name) const
    {
        for (Node* node : treeCatalog->items)
            if (static_cast<TreeSpecies*>(node)->name == name)
                return static_cast<TreeSpecies*>(node);
        return nullptr;
    }

    ShrubSpecies* Parcel::FindShrubSpecies(const std::string& name) const
    {
        for (Node* node : shrubCatalog->items)
            if (static_cast<ShrubSpecies*>(node)->name == name)
                return static_cast<ShrubSpecies*>(node);
        return nullptr;
    }

    bool Parcel::Locate(float px, float py, uint32_t& cu, uint32_t& cv) const
    {
        float fu = std::floor(px / kCellSize), fv = std::floor(py / kCellSize);
        bool inside = std::isfinite(fu) && std::isfinite(fv) && fu >= 0.0f && fv >= 0.0f && fu < float(width) && fv < float(height);
        cu = uint32_t(std::clamp(std::isfinite(fu) ? fu : 0.0f, 0.0f, float(width - 1)));
        cv = uint32_t(std::clamp(std::isfinite(fv) ? fv : 0.0f, 0.0f, float(height - 1)));
        return inside;
    }

    bool Parcel::IsGround(uint32_t code) const
    {
        return code == ContentEmpty || code == ContentClear || code == ContentHerbaceous1 || code == ContentHerbaceous2 ||
               code == ContentRubus1 || code == ContentRubus2;
    }

    bool Parcel::IsUsable(uint32_t code) const
    {
        return code != ContentWater && code != ContentBoulder && code != ContentPath;
    }

    void Parcel::ClearCell(uint32_t cu, uint32_t cv)
    {
        content->Poke(cu, cv, compaction->Get(cu, cv) >= 0.5f ? ContentClear : ContentEmpty);
    }

    bool Parcel::PickFreeCell(uint32_t& cu, uint32_t& cv, int tries)
    {
        for (int i = 0; i < tries; i++)
        {
            cu = random.Below(width);
            cv = random.Below(height);
            if (IsGround(ContentAt(cu, cv)))
                return true;
        }
        return false;
    }

    // ---- Entities ----

    Tree* Parcel::AddTree(TreeSpecies* species, float px, float py, int age)
    {
        uint32_t cu, cv;
        if (!species || !Locate(px, py, cu, cv) || !IsGround(ContentAt(cu, cv)))
            return nullptr;
        Tree* t = Create<Tree>();
        t->parcel = this;
        t->x = px;
        t->y = py;
        t->u = cu;
        t->v = cv;
        t->species = species;
        t->branches = Create<Group>();
        t->height = 0.15f;
        t->diameter = 0.004f;
        DrawTreeLooks(t);
        // A tree inserted with an age has grown that many years in fairly open conditions.
        for (int year = 0; year < age; year++)
        {
            GrowTree(t, 0.85f, 1.0f);
            t->age++;
            DrawFeature(t);
        }
        UpdateCrown(t);
        content->Poke(cu, cv, ContentTree);
        trees->items.push_back(t);
        return t;
    }

    Shrub* Parcel::AddShrub(ShrubSpecies* species, float px, float py, int age)
    {
        uint32_t cu, cv;
        if (!species || !Locate(px, py, cu, cv) || !IsGround(ContentAt(cu, cv)))
            return nullptr;
        Shrub* s = Create<Shrub>();
        s->parcel = this;
        s->x = px;
        s->y = py;
        s->u = cu;
        s->v = cv;
        s->species = species;
        s->age = std::max(0, age);
        s->height = std::min(species->maxHeight, 0.2f + species->growth * float(s->age));
        content->Poke(cu, cv, ContentShrub);
        shrubs->items.push_back(s);
        return s;
    }

    Stump* Parcel::AddStump(Tree* from, float stumpHeight, bool natural)
    {
        if (!IsGround(ContentAt(from->u, from->v)))
            return nullptr;
        Stump* s = Create<Stump>();
        s->parcel = this;
        s->x = from->x;
        s->y = from->y;
        s->u = from->u;
        s->v = from->v;
        s->height = stumpHeight;
        s->diameter = from->diameter * 1.15f; // wider at the foot than at 1.30 m
        s->natural = natural;
        s->tree = from;
        content->Poke(s->u, s->v, ContentStump);
        stumps->items.push_back(s);
        return s;
    }

    GroundTrunk* Parcel::AddGroundTrunk(Tree* from, uint32_t cu, uint32_t cv, float length, float azimuth)
    {
        if (!IsGround(ContentAt(cu, cv)))
            return nullptr;
        GroundTrunk* g = Create<GroundTrunk>();
        g->parcel = this;
        bool ownCell = cu == from->u && cv == from->v;
        g->x = ownCell ? from->x : CellX(cu);
        g->y = ownCell ? from->y : CellY(cv);
        g->u = cu;
        g->v = cv;
        g->length = std::max(0.5f, length);
        g->diameter = from->diameter;
        g->azimuth = azimuth;
        g->zenith = float(random.Uniform(87.0, 93.0));
        g->tree = from;
        content->Poke(cu, cv, ContentGroundTrunk);
        groundTrunks->items.push_back(g);
        return g;
    }

    Beacon* Parcel::AddBeacon(float px, float py)
    {
        uint32_t cu, cv;
        if (!Locate(px, py, cu, cv) || !IsGround(ContentAt(cu, cv)))
            return nullptr;
        Beacon* b = Create<Beacon>();
        b->parcel = this;
        b->x = px;
        b->y = py;
        b->u = cu;
        b->v = cv;
        content->Poke(cu, cv, ContentBeacon);
        beacons->items.push_back(b);
        return b;
    }

    void Parcel::Unlist(Group* group, Entity* entity)
    {
        group->Remove(entity);
        ClearCell(entity->u, entity->v);
    }

    void Parcel::RestampEntities()
    {
        const std::pair<Group*, uint32_t> groups[] = {{trees, ContentTree}, {shrubs, ContentShrub}, {stumps, ContentStump},
                                                      {groundTrunks, ContentGroundTrunk}, {beacons, ContentBeacon}};
        for (const auto& group : groups)
            for (Node* node : group.first->items)
            {
                auto* e = static_cast<Entity*>(node);
                content->Poke(e->u, e->v, group.second);
            }
    }

    // ---- Trees ----

    void Parcel::DrawTreeLooks(Tree* t)
    {
        const float* s = t->species->shape;
        t->azimuth = float(random.Uniform(0.0, 360.0));
        t->zenith = float(random.Uniform(0.0, 3.0));
        t->shape[0] = float(random.Uniform(s[0], s[1]));
        t->shape[1] = float(random.Uniform(s[2], s[3]));
        t->shape[2] = float(random.Uniform(s[4], s[5]));
    }

    void Parcel::DrawFeature(Tree* t)
    {
        if (t->featureDrawn || t->height < 3.0f)
            return;
        t->featureDrawn = true;
        if (!random.Chance(t->species->featureProb))
            return;
        t->feature = FeatureFork + int(random.Below(3));
        t->featureHeight = t->height * float(random.Uniform(0.3, 0.8));
        t->featureScale = t->feature == FeatureFork ? float(random.Uniform(0.5, 0.9)) : float(random.Uniform(0.8, 1.5));
    }

    void Parcel::GrowTree(Tree* t, float lightFactor, float years)
    {
        const TreeSpecies* sp = t->species;
        float landFactor = 0.3f + 0.7f * sp->landAdaptation[LandIndex(land->Peek(t->u, t->v))];
        float soilFactor = compaction->Get(t->u, t->v) > sp->compactionLimit ? 0.5f : 1.0f;
        float growth = lightFactor * landFactor * soilFactor;
        float dh = sp->GrowthRate(float(t->age)) * growth * years;
        float cap = 1.2f * sp->templateHeight;
        dh = std::max(0.0f, std::min(dh, cap - t->height));
        t->height += dh;
        // Diameter follows height (the template's ratio) and keeps thickening slowly in light.
        float ratio = sp->templateHeight > 0.0f ? sp->templateDiameter / sp->templateHeight : 0.02f;
        t->diameter += ratio * dh * 0.8f + 0.003f * growth * years;
    }

    void Parcel::UpdateCrown(Tree* t)
    {
        if (t->status == StatusAlive)
        {
            t->crownDiameter = std::clamp(0.3f + 15.0f * t->diameter, 0.3f, 14.0f);
            float share = t->height < 1.5f ? 0.7f : 0.3f + 0.4f * t->exposure;
            t->crownHeight = std::max(0.1f, share * t->height);
        }
        t->branchesDirty = true;
    }

    void Parcel::BuildBranches(Tree* t)
    {
        if (!t->branchesDirty)
            return;
        const float* b = t->species->branching; // density, lifetime, tilt, sagging
        size_t count = size_t(std::clamp(int(b[0] * t->crownHeight + 0.5f), 0, 24));
        auto& items = t->branches->items;
        while (items.size() < count)
            items.push_back(Create<Branch>());
        items.resize(count);
        // The lower part of the crown is dead: more so in shade and for short-lived branches.
        float deadShare = t->status != StatusAlive ? 1.0f
                                                   : std::clamp((1.0f - t->exposure) * 0.4f * 20.0f / std::max(b[1], 1.0f), 0.0f, 0.8f);
        float start = float((uint32_t(t->id) * 2654435761u) % 360u);
        for (size_t i = 0; i < count; i++)
        {
            auto* branch = static_cast<Branch*>(items[i]);
            float rel = (float(i) + 0.5f) / float(count); // 0 = bottom of the crown, 1 = top
            branch->height = t->TrunkHeight() + rel * t->crownHeight;
            branch->length = std::max(0.1f, t->crownDiameter * 0.5f * (1.0f - 0.7f * rel));
            branch->azimuth = std::fmod(start + 137.5f * float(i), 360.0f);
            branch->zenith = std::clamp(b[2] + b[3] * 30.0f * (1.0f - rel), 0.0f, 150.0f);
            branch->dead = rel < deadShare;
            branch->fork = t->feature == FeatureFork && branch->height > t->featureHeight && i % 2 == 1;
        }
        t->branchesDirty = false;
    }
}
