// Stand-in for the native Eden library Forest.dll: light, marks, the yearly update of the parcel,
// and the stand statistics and IBP (potential biodiversity index) scores.
//
// One year: the light under the crowns is computed (each crown lets 25 % of the light through);
// living trees grow in height by their species' height-growth points, scaled by light, land
// adaptation and soil compaction, and in diameter with height; a few die (old age, shade,
// unfit land, compacted soil): small ones vanish, others stand dead and later fall, as a ground
// trunk, sometimes leaving a broken (natural) stump; stumps and ground trunks decay; shrubs grow
// and die; seedlings and shrubs come up in the light by the parcel's regeneration mode; the
// ground vegetation (herbaceous, then brambles) spreads in the light on 3 cells in 10 and
// recedes in the shade; compaction recovers by the decompacting map plus 0.01 a year.
#include "Model.h"

#include <algorithm>
#include <cmath>
#include <functional>

namespace eden
{
    namespace
    {
        constexpr float kCrownTransmission = 0.25f;

        // Calls f(cell index) for each cell under the tree's crown (at least its own cell).
        void ForEachCrownCell(const Parcel& parcel, const Tree* t, const std::function<void(size_t)>& f)
        {
            float r = t->crownDiameter * 0.5f;
            int reach = int(std::ceil(r / kCellSize));
            for (int dv = -reach; dv <= reach; dv++)
                for (int du = -reach; du <= reach; du++)
                {
                    int cu = int(t->u) + du, cv = int(t->v) + dv;
                    if (cu < 0 || cv < 0 || cu >= int(parcel.width) || cv >= int(parcel.height))
                        continue;
                    float dx = parcel.CellX(uint32_t(cu)) - t->x, dy = parcel.CellY(uint32_t(cv)) - t->y;
                    if ((du == 0 && dv == 0) || dx * dx + dy * dy <= r * r)
                        f(size_t(cv) * parcel.width + size_t(cu));
                }
        }

        // Ground vegetation takes hold on 3 cells in 10 only (tufts and patches, not a carpet).
        bool Fertile(uint32_t u, uint32_t v)
        {
            uint32_t h = u * 73856093u ^ v * 19349663u;
            h ^= h >> 13;
            h *= 0x5bd1e995u;
            h ^= h >> 15;
            return h % 10u < 3u;
        }

        float LightFactor(const Tree* t)
        {
            return t->species->sciaphilic ? 0.35f + 0.65f * t->exposure : 0.1f + 0.9f * t->exposure;
        }

        int Score(int value, int forOne, int forTwo, int forFive)
        {
            return value >= forFive ? 5 : value >= forTwo ? 2 : value >= forOne ? 1 : 0;
        }

        int PerHa(int count, float hectares)
        {
            return hectares > 0.0f ? int(std::floor(float(count) / hectares + 1e-4f)) : count;
        }
    }

    // ---- Light ----

    void Parcel::ComputeLight()
    {
        size_t cells = size_t(width) * height;
        std::vector<uint8_t> cover(cells, 0);
        std::vector<float> top(cells, 0.0f);
        for (Node* node : trees->items)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->status != StatusAlive)
                continue;
            ForEachCrownCell(*this, t, [&](size_t i) {
                cover[i] = uint8_t(std::min(255, cover[i] + 1));
                top[i] = std::max(top[i], t->height);
            });
        }
        for (size_t i = 0; i < cells; i++)
            light->values[i] = std::round(255.0f * std::pow(kCrownTransmission, float(cover[i])));
        // A tree's exposure: the share of its crown cells where it is the highest crown; under
        // other crowns it gets what they let through.
        for (Node* node : trees->items)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->status != StatusAlive)
                continue;
            float sum = 0.0f;
            int count = 0;
            ForEachCrownCell(*this, t, [&](size_t i) {
                sum += t->height >= top[i] - 1e-4f ? 1.0f : std::pow(kCrownTransmission, float(cover[i] - 1));
                count++;
            });
            float exposure = count > 0 ? sum / float(count) : 1.0f;
            if (std::fabs(exposure - t->exposure) > 1e-6f)
                t->branchesDirty = true;
            t->exposure = exposure;
        }
    }

    // ---- Marks ----

    int Parcel::MarkRegion(Group* group, uint32_t region, int marker)
    {
        int count = 0;
        for (Node* node : group->items)
        {
            auto* e = static_cast<Entity*>(node);
            if (selection->Peek(e->u, e->v) == region)
            {
                e->mark = marker;
                count++;
            }
        }
        return count;
    }

    // Cut (bit 2): a tree is felled and leaves a stump; a shrub, stump, ground trunk or beacon is
    // removed. Skid (bit 4): the log is skidded out, which compacts its cell; a ground trunk is
    // taken away. Unblock (bit 8): the ground is cleared around the entity, a felled tree leaves no
    // stump, a stump is pulled out. Log = Cut + Skid, Full = Cut + Skid + Unblock. Keep stays;
    // every other mark is cleared once carried out.
    void Parcel::CommitMarks()
    {
        auto compact = [this](const Entity* e) { compaction->Set(e->u, e->v, std::max(compaction->Get(e->u, e->v), 0.6f)); };
        auto unblock = [this](const Entity* e) {
            for (int dv = -1; dv <= 1; dv++)
                for (int du = -1; du <= 1; du++)
                {
                    uint32_t cu = e->u + uint32_t(du), cv = e->v + uint32_t(dv);
                    if (content->Inside(cu, cv) && ContentAt(cu, cv) != ContentClear && IsGround(ContentAt(cu, cv)))
                        content->Poke(cu, cv, ContentEmpty);
                }
        };
        auto removeMarked = [this, &compact](Group* group, int removingBits) {
            std::vector<Node*> items = group->items;
            for (Node* node : items)
            {
                auto* e = static_cast<Entity*>(node);
                if (e->mark & removingBits)
                {
                    if (e->mark & MarkSkid)
                        compact(e);
                    Unlist(group, e);
                }
                if (e->mark != MarkKeep)
                    e->mark = MarkNone;
            }
        };
        removeMarked(shrubs, MarkCut | MarkUnblock);
        removeMarked(stumps, MarkCut | MarkUnblock);
        removeMarked(groundTrunks, MarkCut | MarkSkid | MarkUnblock);
        removeMarked(beacons, MarkCut | MarkUnblock);

        std::vector<Node*> items = trees->items;
        for (Node* node : items)
        {
            auto* t = static_cast<Tree*>(node);
            int mark = t->mark;
            if (mark == MarkKeep || mark == MarkNone)
                continue;
            if (mark & MarkSkid)
                compact(t);
            if (mark & MarkUnblock)
                unblock(t);
            if (mark & MarkCut)
            {
                Unlist(trees, t);
                if (!(mark & MarkUnblock))
                    AddStump(t, float(random.Uniform(0.2, 0.4)), false);
            }
            t->mark = MarkNone;
        }
        RestampEntities();
        ComputeLight();
    }

    // ---- Update ----

    void Parcel::Update(int years)
    {
        CommitMarks();
        for (int year = 0; year < years; year++)
        {
            YearOfGrowth();
            date++;
        }
    }

    void Parcel::YearOfGrowth()
    {
        ComputeLight();
        float hectares = Hectares();

        // Living trees grow, gather micro-habitats, and some die.
        std::vector<Tree*> dying;
        for (Node* node : trees->items)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->status != StatusAlive)
                continue;
            const TreeSpecies* sp = t->species;
            GrowTree(t, LightFactor(t), 1.0f);
            t->age++;
            DrawFeature(t);
            if (t->diameter >= 0.2f && random.Chance(sp->microHabitatProb * std::min(2.0f, t->diameter / 0.5f) * 0.1f))
                t->microHabitats |= 1 << random.Below(kHabitatCount);

            double p = 0.002;
            if (t->age >= sp->lifeMax)
                p = 1.0;
            else if (t->age >= sp->lifeMin)
                p += 0.01 + 0.09 * double(t->age - sp->lifeMin) / double(std::max(1, sp->lifeMax - sp->lifeMin));
            float shadeLimit = sp->sciaphilic ? 0.05f : 0.2f;
            if (t->exposure < shadeLimit)
                p += (sp->sciaphilic ? 0.05 : 0.15) * (1.0 - t->exposure / shadeLimit);
            float adaptation = sp->landAdaptation[LandIndex(land->Peek(t->u, t->v))];
            if (adaptation < 0.3f)
                p += (0.3 - adaptation) * 0.3;
            if (compaction->Get(t->u, t->v) > sp->compactionLimit)
                p += 0.02;
            if (random.Chance(p))
                dying.push_back(t);
        }
        for (Tree* t : dying)
        {
            if (t->diameter < 0.08f)
                Unlist(trees, t); // small trees just vanish
            else
            {
                t->status = StatusDead;
                t->deadYears = 0;
                t->crownDiameter *= 0.6f;
                t->branchesDirty = true;
            }
        }

        // Dead standing trees fall: uprooted (the trunk lies on its cell) or broken (a natural
        // stump stays, the trunk lies a few cells away in the direction of the fall).
        std::vector<Node*> standing = trees->items;
        for (Node* node : standing)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->status != StatusDead || std::find(dying.begin(), dying.end(), t) != dying.end())
                continue;
            t->deadYears++;
            if (t->diameter >= 0.1f && random.Chance(t->species->microHabitatProb * 0.2f))
                t->microHabitats |= 1 << random.Below(kHabitatCount);
            if (!random.Chance(0.05 + 0.03 * t->deadYears))
                continue;
            Unlist(trees, t);
            float azimuth = float(random.Uniform(0.0, 360.0));
            if (random.Chance(0.5))
            {
                AddGroundTrunk(t, t->u, t->v, t->height, azimuth);
                continue;
            }
            float stumpHeight = std::min(t->height * 0.5f, float(random.Uniform(0.8, 2.5)));
            AddStump(t, stumpHeight, true);
            float radians = azimuth * 3.14159265f / 180.0f;
            for (int distance = 2; distance <= 4; distance++)
            {
                int cu = int(t->u) + int(std::lround(std::cos(radians) * distance));
                int cv = int(t->v) + int(std::lround(std::sin(radians) * distance));
                if (cu >= 0 && cv >= 0 && content->Inside(uint32_t(cu), uint32_t(cv)) && IsGround(ContentAt(uint32_t(cu), uint32_t(cv))))
                {
                    AddGroundTrunk(t, uint32_t(cu), uint32_t(cv), t->height - stumpHeight, azimuth);
                    break;
                }
            }
        }

        // Stumps and ground trunks decay, the thin ones first.
        for (Node* node : std::vector<Node*>(stumps->items))
        {
            auto* s = static_cast<Stump*>(node);
            if (++s->age > 10 + int(40.0f * s->diameter))
                Unlist(stumps, s);
        }
        for (Node* node : std::vector<Node*>(groundTrunks->items))
        {
            auto* g = static_cast<GroundTrunk*>(node);
            if (++g->age > 15 + int(50.0f * g->diameter))
                Unlist(groundTrunks, g);
        }

        // Shrubs grow in the light and die of age or deep shade.
        for (Node* node : std::vector<Node*>(shrubs->items))
        {
            auto* s = static_cast<Shrub*>(node);
            float groundLight = light->Get(s->u, s->v) / 255.0f;
            s->age++;
            s->height = std::min(s->species->maxHeight, s->height + s->species->growth * (0.3f + 0.7f * groundLight));
            if (s->age > s->species->lifetime || (groundLight < 0.1f && random.Chance(0.1)))
                Unlist(shrubs, s);
        }

        // Natural regeneration: seedlings and shrubs on free, lit ground.
        if (regenerationMode != RegenerationNone)
        {
            std::vector<double> weights;
            double total = 0.0;
            for (Node* node : treeCatalog->items)
            {
                auto* sp = static_cast<TreeSpecies*>(node);
                double w = std::max(0.0f, sp->regenerationWeight);
                if (regenerationMode == RegenerationUniform)
                    w = w > 0.0 ? 1.0 : 0.0;
                else if (regenerationMode == RegenerationProportional)
                {
                    int seedTrees = 0;
                    for (Node* tn : trees->items)
                    {
                        auto* t = static_cast<Tree*>(tn);
                        seedTrees += t->species == sp && t->status == StatusAlive && t->height >= 5.0f ? 1 : 0;
                    }
                    w *= seedTrees;
                }
                weights.push_back(w);
                total += w;
            }
            int attempts = int(std::lround(double(regenerationRate) * hectares));
            for (int i = 0; total > 0.0 && i < attempts; i++)
            {
                uint32_t cu = random.Below(width), cv = random.Below(height);
                uint32_t code = ContentAt(cu, cv);
                if (!IsGround(code) || code == ContentRubus2 || code == ContentClear)
                    continue;
                double pick = random.Uniform() * total;
                size_t k = 0;
                while (k + 1 < weights.size() && pick >= weights[k])
                    pick -= weights[k++];
                auto* sp = static_cast<TreeSpecies*>(treeCatalog->items[k]);
                float groundLight = light->Get(cu, cv) / 255.0f;
                if (groundLight < (sp->sciaphilic ? 0.1f : 0.35f) || compaction->Get(cu, cv) > sp->compactionLimit ||
                    !random.Chance(sp->landAdaptation[LandIndex(land->Peek(cu, cv))]))
                    continue;
                AddTree(sp, CellX(cu) + float(random.Uniform(-0.2, 0.2)), CellY(cv) + float(random.Uniform(-0.2, 0.2)), 0);
            }
            int shrubAttempts = int(std::lround(double(regenerationRate) * 0.1 * hectares));
            for (int i = 0; i < shrubAttempts; i++)
            {
                uint32_t cu = random.Below(width), cv = random.Below(height);
                if (!IsGround(ContentAt(cu, cv)) || ContentAt(cu, cv) == ContentClear || light->Get(cu, cv) < 0.3f * 255.0f)
                    continue;
                int landIndex = LandIndex(land->Peek(cu, cv));
                double shrubTotal = 0.0;
                for (Node* node : shrubCatalog->items)
                    shrubTotal += static_cast<ShrubSpecies*>(node)->landWeight[landIndex];
                double pick = random.Uniform() * shrubTotal;
                for (Node* node : shrubCatalog->items)
                {
                    auto* sp = static_cast<ShrubSpecies*>(node);
                    if (pick < sp->landWeight[landIndex])
                    {
                        AddShrub(sp, CellX(cu) + float(random.Uniform(-0.2, 0.2)), CellY(cv) + float(random.Uniform(-0.2, 0.2)), 0);
                        break;
                    }
                    pick -= sp->landWeight[landIndex];
                }
            }
        }

        // Ground vegetation and soil compaction.
        for (uint32_t cv = 0; cv < height; cv++)
            for (uint32_t cu = 0; cu < width; cu++)
            {
                float c = compaction->Get(cu, cv);
                if (c > 0.0f)
                    compaction->Set(cu, cv, std::max(0.0f, c - decompacting->Get(cu, cv) - 0.01f));
                uint32_t code = ContentAt(cu, cv);
                if (!IsGround(code))
                    continue;
                if (compaction->Get(cu, cv) >= 0.5f)
                {
                    content->Poke(cu, cv, ContentClear);
                    continue;
                }
                float groundLight = light->Get(cu, cv) / 255.0f;
                uint32_t next = code;
                if (code == ContentClear)
                    next = ContentEmpty;
                else if (groundLight >= 0.5f && Fertile(cu, cv))
                {
                    bool wet = land->Peek(cu, cv) == LandWetland; // reeds and grasses, no brambles
                    if (code == ContentEmpty && random.Chance(0.25))
                        next = ContentHerbaceous1;
                    else if (code == ContentHerbaceous1 && random.Chance(0.3))
                        next = ContentHerbaceous2;
                    else if (code == ContentHerbaceous2 && !wet && random.Chance(0.08))
                        next = ContentRubus1;
                    else if (code == ContentRubus1 && random.Chance(0.2))
                        next = ContentRubus2;
                }
                else if ((groundLight < 0.3f || !Fertile(cu, cv)) && code != ContentEmpty && random.Chance(0.3))
                    next = code == ContentRubus2 ? ContentRubus1 : code == ContentRubus1 ? ContentHerbaceous2
                         : code == ContentHerbaceous2 ? ContentHerbaceous1 : ContentEmpty;
                content->Poke(cu, cv, next);
            }

        for (Node* node : trees->items)
            UpdateCrown(static_cast<Tree*>(node));
        ComputeLight();
    }

    int Parcel::SpreadSeeds(TreeSpecies* species, uint32_t n)
    {
        int placed = 0;
        for (uint32_t i = 0; i < n; i++)
        {
            uint32_t cu, cv;
            if (!PickFreeCell(cu, cv, 400))
                break;
            if (AddTree(species, CellX(cu) + float(random.Uniform(-0.2, 0.2)), CellY(cv) + float(random.Uniform(-0.2, 0.2)), 1))
                placed++;
        }
        ComputeLight();
        return placed;
    }

    // ---- Statistics ----

    float Parcel::UsableArea() const
    {
        size_t usable = 0;
        for (float code : content->values)
            usable += IsUsable(uint32_t(code)) ? 1 : 0;
        return float(usable) * CellArea();
    }

    float Parcel::Covering() const
    {
        size_t usable = 0, covered = 0;
        for (size_t i = 0; i < content->values.size(); i++)
            if (IsUsable(uint32_t(content->values[i])))
            {
                usable++;
                covered += light->values[i] < 255.0f ? 1 : 0;
            }
        return usable > 0 ? float(covered) / float(usable) : 0.0f;
    }

    void Parcel::CountStanding(float minHeight, float minDiameter, int& alive, int& dead) const
    {
        alive = dead = 0;
        for (Node* node : trees->items)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->height >= minHeight && t->diameter >= minDiameter)
                (t->status == StatusAlive ? alive : dead)++;
        }
    }

    float Parcel::BasalAreaPerHa() const
    {
        double sum = 0.0;
        for (Node* node : trees->items)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->status == StatusAlive && t->height >= 1.3f)
                sum += 3.14159265 * t->diameter * t->diameter / 4.0;
        }
        return Hectares() > 0.0f ? float(sum / Hectares()) : 0.0f;
    }

    // Dominant height: mean height of the 100 tallest living trees a hectare.
    float Parcel::CanopyHeight() const
    {
        std::vector<float> heights;
        for (Node* node : trees->items)
            if (static_cast<Tree*>(node)->status == StatusAlive)
                heights.push_back(static_cast<Tree*>(node)->height);
        if (heights.empty())
            return 0.0f;
        size_t n = std::min(heights.size(), size_t(std::max(1L, std::lround(100.0 * Hectares()))));
        std::partial_sort(heights.begin(), heights.begin() + long(n), heights.end(), std::greater<float>());
        double sum = 0.0;
        for (size_t i = 0; i < n; i++)
            sum += heights[i];
        return float(sum / double(n));
    }

    float Parcel::AverageDiameter() const
    {
        double sum = 0.0;
        int count = 0;
        for (Node* node : trees->items)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->status == StatusAlive && t->height >= 1.3f)
            {
                sum += t->diameter;
                count++;
            }
        }
        return count > 0 ? float(sum / count) : 0.0f;
    }

    // Trunk height over diameter, as the C# code computes it for a tree (TreeData.HeightByDiameter).
    float Parcel::AverageHeightDiameterRatio() const
    {
        double sum = 0.0;
        int count = 0;
        for (Node* node : trees->items)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->status == StatusAlive && t->TrunkHeight() > 1.3f && t->diameter > 0.0f)
            {
                sum += t->TrunkHeight() / t->diameter;
                count++;
            }
        }
        return count > 0 ? float(sum / count) : 0.0f;
    }

    // Scores 0, 1, 2 or 5, as in the IBP. Densities are counted a hectare.

    int Parcel::TreeSpeciesIbp() const
    {
        std::vector<const TreeSpecies*> seen;
        for (Node* node : trees->items)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->status == StatusAlive && t->height >= 1.3f && std::find(seen.begin(), seen.end(), t->species) == seen.end())
                seen.push_back(t->species);
        }
        return Score(int(seen.size()), 2, 3, 5);
    }

    // Layers: herbaceous, low woody (< 1.5 m), shrub (1.5-7 m), lower tree (7-20 m), upper tree (> 20 m).
    int Parcel::VegetalLayersIbp() const
    {
        size_t usable = 0, herbaceous = 0;
        for (float value : content->values)
        {
            uint32_t code = uint32_t(value);
            usable += IsUsable(code) ? 1 : 0;
            herbaceous += (code >= ContentHerbaceous1 && code <= ContentRubus2) ? 1 : 0;
        }
        int stems[4] = {0, 0, 0, 0};
        auto count = [&stems](float h) { stems[h < 1.5f ? 0 : h < 7.0f ? 1 : h < 20.0f ? 2 : 3]++; };
        for (Node* node : trees->items)
            if (static_cast<Tree*>(node)->status == StatusAlive)
                count(static_cast<Tree*>(node)->height);
        for (Node* node : shrubs->items)
            count(static_cast<Shrub*>(node)->height);
        int layers = usable > 0 && herbaceous * 20 >= usable ? 1 : 0;
        const int needed[4] = {20, 20, 10, 10};
        for (int i = 0; i < 4; i++)
            layers += PerHa(stems[i], Hectares()) >= needed[i] ? 1 : 0;
        return layers >= 5 ? 5 : layers >= 3 ? 2 : layers >= 2 ? 1 : 0;
    }

    int Parcel::BigStandingDeadTreesIbp() const
    {
        int medium = 0, big = 0;
        for (Node* node : trees->items)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->status != StatusDead)
                continue;
            medium += t->diameter >= 0.175f ? 1 : 0;
            big += t->diameter >= 0.375f ? 1 : 0;
        }
        big = PerHa(big, Hectares());
        return big >= 3 ? 5 : big >= 1 ? 2 : PerHa(medium, Hectares()) >= 1 ? 1 : 0;
    }

    int Parcel::BigGroundTrunksIbp() const
    {
        int medium = 0, big = 0;
        for (Node* node : groundTrunks->items)
        {
            auto* g = static_cast<GroundTrunk*>(node);
            medium += g->diameter >= 0.175f ? 1 : 0;
            big += g->diameter >= 0.375f ? 1 : 0;
        }
        big = PerHa(big, Hectares());
        return big >= 3 ? 5 : big >= 1 ? 2 : PerHa(medium, Hectares()) >= 1 ? 1 : 0;
    }

    int Parcel::BigLivingTreesIbp() const
    {
        int big = 0, veryBig = 0;
        for (Node* node : trees->items)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->status != StatusAlive)
                continue;
            big += t->diameter >= 0.475f ? 1 : 0;
            veryBig += t->diameter >= 0.675f ? 1 : 0;
        }
        veryBig = PerHa(veryBig, Hectares());
        return veryBig >= 5 ? 5 : veryBig >= 1 ? 2 : PerHa(big, Hectares()) >= 1 ? 1 : 0;
    }

    int Parcel::MicroHabitatsIbp() const
    {
        int bearing = 0;
        for (Node* node : trees->items)
            bearing += static_cast<Tree*>(node)->microHabitats != 0 ? 1 : 0;
        return Score(PerHa(bearing, Hectares()), 1, 3, 6);
    }

    int Parcel::RockyAreasIbp() const
    {
        size_t rocky = size_t(std::count(content->values.begin(), content->values.end(), float(ContentBoulder)));
        return rocky == 0 ? 0 : rocky * 100 >= content->values.size() ? 5 : 2;
    }

    int Parcel::WaterAreaIbp() const
    {
        size_t water = size_t(std::count(content->values.begin(), content->values.end(), float(ContentWater)));
        return water == 0 ? 0 : water * 100 >= content->values.size() ? 5 : 2;
    }
}
