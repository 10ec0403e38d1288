// Stand-in for the native Eden library Forest.dll: the exported C entry points.
//
// The C# side declares them in EdenInterface.cs ([DllImport("Forest.dll"), Cdecl], default
// marshalling): strings are ANSI char*, a C# bool is a 4-byte Win32 BOOL (int 0/1 here),
// StringBuilder buffers come as char* with their length, out parameters as pointers. Only the
// entry points that a line of the project calls are exported (and NumHeightGrowthPoint, which
// parcelEditorMenuEdition.cs calls). Every call takes one global lock: the simulator calls the
// library from worker threads. A null or unknown pointer gives 0 / false / null.
#include "Model.h"

#include <algorithm>
#include <cstdarg>
#include <cstdio>
#include <cstring>
#include <ctime>
#include <mutex>
#include <string>

#define EDEN_API extern "C" __attribute__((visibility("default")))

using namespace eden;

namespace
{
    std::mutex g_lock;
    FILE* g_log = nullptr;

    int Copy(const std::string& text, char* dst, int len)
    {
        if (!dst || len <= 0)
            return 0;
        int n = int(std::min(text.size(), size_t(len - 1)));
        std::memcpy(dst, text.data(), size_t(n));
        dst[n] = '\0';
        return n;
    }

    Parcel* P(void* p) { return As<Parcel>(p); }
    Map* M(void* p) { return As<Map>(p); }
    Tree* T(void* p) { return As<Tree>(p); }
    TreeSpecies* S(void* p) { return As<TreeSpecies>(p); }
    void* H(Node* node) { return node; } // the handle that C# keeps
}

namespace eden
{
    void Log(const char* format, ...)
    {
        if (!g_log)
            return;
        std::time_t now = std::time(nullptr);
        char stamp[32];
        std::strftime(stamp, sizeof(stamp), "%Y-%m-%d %H:%M:%S", std::localtime(&now));
        std::fprintf(g_log, "%s ", stamp);
        va_list args;
        va_start(args, format);
        std::vfprintf(g_log, format, args);
        va_end(args);
        std::fputc('\n', g_log);
        std::fflush(g_log);
    }
}

#define LOCK std::lock_guard<std::mutex> guard(g_lock)

// ---- Library ----

EDEN_API uint32_t LibraryVersion() { return 10000; } // 1.00.00

// Log lines go to dirpath/filename ("" = the working directory), from the start of the file.
EDEN_API int SetLogFile(const char* dirpath, const char* filename)
{
    LOCK;
    if (g_log)
        std::fclose(g_log);
    std::string dir = NormalisePath(dirpath ? dirpath : "");
    std::string path = (dir.empty() ? "" : dir + "/") + (filename ? filename : "");
    g_log = filename && *filename ? std::fopen(path.c_str(), "w") : nullptr;
    Log("Eden stand-in %u: log started", LibraryVersion());
    return g_log != nullptr;
}

// ---- Nodes and entities ----

EDEN_API int NodeId(void* node)
{
    LOCK;
    Kind kind;
    return NodeKind(node, kind) ? static_cast<Node*>(node)->id : 0;
}

// dim 0 = x, 1 = y (metres across the parcel), 2 = z (elevation of the entity's cell).
EDEN_API float EntityPosCoord(void* entity, uint32_t dim)
{
    LOCK;
    Entity* e = AsEntity(entity);
    if (!e)
        return 0.0f;
    return dim == 0 ? e->x : dim == 1 ? e->y : dim == 2 ? e->parcel->Elevation(e->u, e->v) : 0.0f;
}

// dim 0 = u, 1 = v (cell).
EDEN_API uint32_t EntityLocation(void* entity, uint32_t dim)
{
    LOCK;
    Entity* e = AsEntity(entity);
    return !e ? 0 : dim == 0 ? e->u : dim == 1 ? e->v : 0;
}

EDEN_API int EntityMark(void* entity)
{
    LOCK;
    Entity* e = AsEntity(entity);
    return e ? e->mark : MarkNone;
}

EDEN_API int EntitySetMark(void* entity, int mark)
{
    LOCK;
    Entity* e = AsEntity(entity);
    if (e)
        e->mark = mark;
    return e != nullptr;
}

EDEN_API int EntityTag(void* entity, char* dst, int len)
{
    LOCK;
    Entity* e = AsEntity(entity);
    return Copy(e ? e->tag : "", dst, len);
}

EDEN_API int EntitySetTag(void* entity, const char* tag)
{
    LOCK;
    Entity* e = AsEntity(entity);
    if (e)
        e->tag = tag ? tag : "";
    return e != nullptr;
}

EDEN_API int EntityText(void* entity, char* dst, int len)
{
    LOCK;
    Entity* e = AsEntity(entity);
    return Copy(e ? e->text : "", dst, len);
}

EDEN_API int EntitySetText(void* entity, const char* text)
{
    LOCK;
    Entity* e = AsEntity(entity);
    if (e)
        e->text = text ? text : "";
    return e != nullptr;
}

// ---- Maps ----

EDEN_API uint32_t MapWidth(void* map) { LOCK; Map* m = M(map); return m ? m->width : 0; }
EDEN_API uint32_t MapHeight(void* map) { LOCK; Map* m = M(map); return m ? m->height : 0; }
EDEN_API uint32_t MapDepth(void* map) { LOCK; Map* m = M(map); return m ? m->depth : 0; } // bits a cell

EDEN_API uint32_t MapPeek(void* map, uint32_t u, uint32_t v)
{
    LOCK;
    Map* m = M(map);
    return m ? m->Peek(u, v) : 0;
}

EDEN_API int MapPoke(void* map, uint32_t value, uint32_t u, uint32_t v)
{
    LOCK;
    Map* m = M(map);
    if (!m || !m->Inside(u, v))
        return 0;
    m->Poke(u, v, value);
    return 1;
}

// Corners included, in any order; the part outside the map is ignored.
EDEN_API int MapPokeRectangle(void* map, uint32_t value, uint32_t u1, uint32_t v1, uint32_t u2, uint32_t v2)
{
    LOCK;
    Map* m = M(map);
    if (!m)
        return 0;
    for (uint32_t v = std::min(v1, v2); v <= std::max(v1, v2) && v < m->height; v++)
        for (uint32_t u = std::min(u1, u2); u <= std::max(u1, u2) && u < m->width; u++)
            m->Poke(u, v, value);
    return 1;
}

// The quadrilateral with these corners (in order around it), edges included.
EDEN_API int MapPokeQuad(void* map, uint32_t value, uint32_t u0, uint32_t v0, uint32_t u1, uint32_t v1, uint32_t u2,
                         uint32_t v2, uint32_t u3, uint32_t v3)
{
    LOCK;
    Map* m = M(map);
    if (!m)
        return 0;
    const double qu[4] = {double(u0), double(u1), double(u2), double(u3)};
    const double qv[4] = {double(v0), double(v1), double(v2), double(v3)};
    double minU = qu[0], maxU = qu[0], minV = qv[0], maxV = qv[0];
    for (int i = 1; i < 4; i++)
    {
        minU = std::min(minU, qu[i]), maxU = std::max(maxU, qu[i]);
        minV = std::min(minV, qv[i]), maxV = std::max(maxV, qv[i]);
    }
    for (uint32_t v = uint32_t(minV); v <= uint32_t(maxV) && v < m->height; v++)
        for (uint32_t u = uint32_t(minU); u <= uint32_t(maxU) && u < m->width; u++)
        {
            // Inside by the even-odd rule, or within half a cell of an edge.
            bool inside = false, onEdge = false;
            for (int i = 0, j = 3; i < 4; j = i++)
            {
                if ((qv[i] > v) != (qv[j] > v) && u < (qu[j] - qu[i]) * (v - qv[i]) / (qv[j] - qv[i]) + qu[i])
                    inside = !inside;
                double eu = qu[j] - qu[i], ev = qv[j] - qv[i], l2 = eu * eu + ev * ev;
                double t = l2 > 0 ? std::clamp(((u - qu[i]) * eu + (v - qv[i]) * ev) / l2, 0.0, 1.0) : 0.0;
                double du = qu[i] + t * eu - u, dv = qv[i] + t * ev - v;
                onEdge = onEdge || du * du + dv * dv <= 0.25;
            }
            if (inside || onEdge)
                m->Poke(u, v, value);
        }
    return 1;
}

// Cells within r cells of (u, v); r = 0 is the cell alone.
EDEN_API int MapPokeCircle(void* map, uint32_t value, uint32_t u, uint32_t v, uint32_t r)
{
    LOCK;
    Map* m = M(map);
    if (!m)
        return 0;
    long long cu = u, cv = v, radius = r;
    for (long long dv = std::max(-radius, -cv); dv <= radius && cv + dv < m->height; dv++)
        for (long long du = std::max(-radius, -cu); du <= radius && cu + du < m->width; du++)
            if (du * du + dv * dv <= radius * radius)
                m->Poke(uint32_t(cu + du), uint32_t(cv + dv), value);
    return 1;
}

// Sets the cells of that value to 0; returns how many there were.
EDEN_API int MapUnset(void* map, uint32_t value)
{
    LOCK;
    Map* m = M(map);
    if (!m)
        return 0;
    int count = 0;
    for (uint32_t v = 0; v < m->height; v++)
        for (uint32_t u = 0; u < m->width; u++)
            if (m->Peek(u, v) == value)
            {
                m->Poke(u, v, 0);
                count++;
            }
    return count;
}

EDEN_API float MapRecall(void* map, uint32_t u, uint32_t v)
{
    LOCK;
    Map* m = M(map);
    return m ? m->Get(u, v) : 0.0f;
}

EDEN_API int MapStore(void* map, float value, uint32_t u, uint32_t v)
{
    LOCK;
    Map* m = M(map);
    if (!m || !m->Inside(u, v))
        return 0;
    m->Set(u, v, value);
    return 1;
}

// ---- Groups ----

EDEN_API int GroupSize(void* group)
{
    LOCK;
    Group* g = As<Group>(group);
    return g ? int(g->items.size()) : 0;
}

EDEN_API void* GroupElement(void* group, int pos)
{
    LOCK;
    Group* g = As<Group>(group);
    return g && pos >= 0 && size_t(pos) < g->items.size() ? g->items[size_t(pos)] : nullptr;
}

// ---- Parcel life cycle ----

// A parcel from a ground folder; z is the height range used when ground.ini gives none.
EDEN_API void* MakeParcel(const char* dirpath, float z, int rMode, uint32_t rRate, float fProb)
{
    LOCK;
    return H(MakeParcelFromGround(dirpath ? dirpath : "", z, rMode, rRate, fProb));
}

EDEN_API void* LoadParcel(const char* filepath)
{
    LOCK;
    return filepath ? H(LoadParcelFile(filepath)) : nullptr;
}

EDEN_API int ParcelSave(void* parcel, const char* filepath)
{
    LOCK;
    Parcel* p = P(parcel);
    return p && filepath && SaveParcelFile(p, filepath);
}

EDEN_API int ParcelRelease(void* parcel)
{
    LOCK;
    Parcel* p = P(parcel);
    delete p;
    return p != nullptr;
}

// n seedlings of that species on random free cells; false for an unknown species.
EDEN_API int ParcelSpreadSeeds(void* parcel, const char* species, uint32_t n)
{
    LOCK;
    Parcel* p = P(parcel);
    TreeSpecies* sp = p && species ? p->FindTreeSpecies(species) : nullptr;
    if (!sp)
        return 0;
    int placed = p->SpreadSeeds(sp, n);
    Log("ParcelSpreadSeeds %s: %d of %u placed", species, placed, n);
    return 1;
}

// A tree of that age at (x, y) metres; null when the species is unknown or the cell is taken.
EDEN_API void* ParcelInsertTree(void* parcel, const char* species, int age, float x, float y)
{
    LOCK;
    Parcel* p = P(parcel);
    if (!p || !species)
        return nullptr;
    Tree* t = p->AddTree(p->FindTreeSpecies(species), x, y, age);
    if (t)
        p->ComputeLight();
    return H(t);
}

EDEN_API int ParcelExportTrees(void* parcel, const char* filepath)
{
    LOCK;
    Parcel* p = P(parcel);
    return p && filepath && ExportTreesFile(p, filepath);
}

EDEN_API int ParcelImportTrees(void* parcel, const char* filepath)
{
    LOCK;
    Parcel* p = P(parcel);
    return p && filepath ? ImportTreesFile(p, filepath) : 0;
}

// Commits the marks, then simulates n years (n = 0: the marks only).
EDEN_API int ParcelUpdate(void* parcel, int n)
{
    LOCK;
    Parcel* p = P(parcel);
    if (!p || n < 0)
        return 0;
    p->Update(n);
    Log("ParcelUpdate %d: year %d, %zu trees, %zu shrubs, %zu stumps, %zu ground trunks", n, p->date,
        p->trees->items.size(), p->shrubs->items.size(), p->stumps->items.size(), p->groundTrunks->items.size());
    return 1;
}

EDEN_API int ParcelCommitMarks(void* parcel)
{
    LOCK;
    Parcel* p = P(parcel);
    if (p)
        p->CommitMarks();
    return p != nullptr;
}

EDEN_API uint32_t ParcelSchema(void* parcel) { LOCK; return P(parcel) ? 1 : 0; } // the model's layout
EDEN_API uint32_t ParcelFormat(void* parcel) { LOCK; return P(parcel) ? 1 : 0; } // the file format version
EDEN_API int ParcelDate(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->date : 0; }
EDEN_API float ParcelWaterLevel(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->waterLevel : 0.0f; }

EDEN_API int ParcelSetWaterLevel(void* parcel, float h)
{
    LOCK;
    Parcel* p = P(parcel);
    if (p)
        p->waterLevel = h;
    return p != nullptr;
}

// ---- Parcel maps and cells ----

EDEN_API void* ParcelElevationMap(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->elevation) : nullptr; }
EDEN_API void* ParcelContentMap(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->content) : nullptr; }
EDEN_API void* ParcelLandMap(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->land) : nullptr; }
EDEN_API void* ParcelLightMap(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->light) : nullptr; }
EDEN_API void* ParcelSelectionMap(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->selection) : nullptr; }
EDEN_API void* ParcelCompactionMap(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->compaction) : nullptr; }
EDEN_API void* ParcelDecompactingMap(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->decompacting) : nullptr; }

// The cell holding (x, y) metres: u = floor(x / 0.5), v = floor(y / 0.5). Outside the parcel:
// false, and the nearest cell.
EDEN_API int ParcelPositionLocation(void* parcel, float x, float y, uint32_t* u, uint32_t* v)
{
    LOCK;
    Parcel* p = P(parcel);
    uint32_t cu = 0, cv = 0;
    bool inside = p && p->Locate(x, y, cu, cv);
    if (u)
        *u = cu;
    if (v)
        *v = cv;
    return inside;
}

// The centre of a cell: x = (u + 0.5) * 0.5, y = (v + 0.5) * 0.5, z = its elevation.
EDEN_API int ParcelLocationCenter(void* parcel, uint32_t u, uint32_t v, float* x, float* y, float* z)
{
    LOCK;
    Parcel* p = P(parcel);
    bool inside = p && u < p->width && v < p->height;
    if (x)
        *x = p ? p->CellX(u) : 0.0f;
    if (y)
        *y = p ? p->CellY(v) : 0.0f;
    if (z)
        *z = inside ? p->Elevation(u, v) : 0.0f;
    return inside;
}

// ---- Parcel groups and catalogues ----

EDEN_API void* ParcelTreeGroup(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->trees) : nullptr; }
EDEN_API void* ParcelTreeCatalog(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->treeCatalog) : nullptr; }
EDEN_API void* ParcelShrubGroup(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->shrubs) : nullptr; }
EDEN_API void* ParcelShrubCatalog(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->shrubCatalog) : nullptr; }
EDEN_API void* ParcelStumpGroup(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->stumps) : nullptr; }
EDEN_API void* ParcelGroundTrunkGroup(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->groundTrunks) : nullptr; }
EDEN_API void* ParcelBeaconGroup(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? H(p->beacons) : nullptr; }

// ---- Marking: the entities whose cell has that value in the selection map ----

EDEN_API int ParcelMarkRegionTrees(void* parcel, uint32_t region, int marker)
{
    LOCK;
    Parcel* p = P(parcel);
    return p ? p->MarkRegion(p->trees, region, marker) : 0;
}

EDEN_API int ParcelMarkRegionShrubs(void* parcel, uint32_t region, int marker)
{
    LOCK;
    Parcel* p = P(parcel);
    return p ? p->MarkRegion(p->shrubs, region, marker) : 0;
}

EDEN_API int ParcelMarkRegionGroundTrunks(void* parcel, uint32_t region, int marker)
{
    LOCK;
    Parcel* p = P(parcel);
    return p ? p->MarkRegion(p->groundTrunks, region, marker) : 0;
}

EDEN_API int ParcelMarkRegionStumps(void* parcel, uint32_t region, int marker)
{
    LOCK;
    Parcel* p = P(parcel);
    return p ? p->MarkRegion(p->stumps, region, marker) : 0;
}

EDEN_API int ParcelMarkRegionBeacons(void* parcel, uint32_t region, int marker)
{
    LOCK;
    Parcel* p = P(parcel);
    return p ? p->MarkRegion(p->beacons, region, marker) : 0;
}

EDEN_API int MarkTypeNone() { return MarkNone; }
EDEN_API int MarkTypeKeep() { return MarkKeep; }
EDEN_API int MarkTypeCut() { return MarkCut; }
EDEN_API int MarkTypeSkid() { return MarkSkid; }
EDEN_API int MarkTypeUnblock() { return MarkUnblock; }
EDEN_API int MarkTypeLog() { return MarkLog; }
EDEN_API int MarkTypeFull() { return MarkFull; }

// ---- Beacons ----

EDEN_API void* ParcelInsertBeacon(void* parcel, float x, float y)
{
    LOCK;
    Parcel* p = P(parcel);
    return p ? H(p->AddBeacon(x, y)) : nullptr;
}

// ---- Statistics and IBP ----

EDEN_API float ParcelGlobalArea(void* parcel)
{
    LOCK;
    Parcel* p = P(parcel);
    return p ? float(p->width) * float(p->height) * p->CellArea() : 0.0f; // m²
}

EDEN_API float ParcelUsableArea(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->UsableArea() : 0.0f; } // m² of land
EDEN_API float ParcelCovering(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->Covering() : 0.0f; } // share of the usable area under crowns

// Standing trees at least minH high and minD thick: returns alive + dead.
EDEN_API int ParcelCountStandingTrees(void* parcel, float minH, float minD, int* alive, int* dead)
{
    LOCK;
    Parcel* p = P(parcel);
    int a = 0, d = 0;
    if (p)
        p->CountStanding(minH, minD, a, d);
    if (alive)
        *alive = a;
    if (dead)
        *dead = d;
    return a + d;
}

EDEN_API float ParcelDeadTreesPerHa(void* parcel)
{
    LOCK;
    Parcel* p = P(parcel);
    if (!p || p->Hectares() <= 0.0f)
        return 0.0f;
    int alive, dead;
    p->CountStanding(0.0f, 0.0f, alive, dead);
    return float(dead) / p->Hectares();
}

EDEN_API float ParcelBasalAreaPerHa(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->BasalAreaPerHa() : 0.0f; }
EDEN_API float ParcelCanopyHeight(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->CanopyHeight() : 0.0f; }
EDEN_API float ParcelAverageDiameter(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->AverageDiameter() : 0.0f; }
EDEN_API float ParcelAverageHeightDiameterRatio(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->AverageHeightDiameterRatio() : 0.0f; }
EDEN_API int ParcelTreeSpeciesIBP(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->TreeSpeciesIbp() : 0; }
EDEN_API int ParcelVegatalLayersIBP(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->VegetalLayersIbp() : 0; }
EDEN_API int ParcelBigStandingDeadTreesIBP(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->BigStandingDeadTreesIbp() : 0; }
EDEN_API int ParcelBigGroundTrunksIBP(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->BigGroundTrunksIbp() : 0; }
EDEN_API int ParcelBigLivingTreesIBP(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->BigLivingTreesIbp() : 0; }
EDEN_API int ParcelMicroHabitatsIBP(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->MicroHabitatsIbp() : 0; }
EDEN_API int ParcelRockyAreasIBP(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->RockyAreasIbp() : 0; }
EDEN_API int ParcelWaterAreaIBP(void* parcel) { LOCK; Parcel* p = P(parcel); return p ? p->WaterAreaIbp() : 0; }

EDEN_API int ParcelIBP(void* parcel)
{
    LOCK;
    Parcel* p = P(parcel);
    if (!p)
        return 0;
    return p->TreeSpeciesIbp() + p->VegetalLayersIbp() + p->BigStandingDeadTreesIbp() + p->BigGroundTrunksIbp() +
           p->BigLivingTreesIbp() + p->MicroHabitatsIbp() + p->RockyAreasIbp() + p->WaterAreaIbp();
}

// ---- Type values (the C# EdenTypeTools enums carry the same numbers) ----

EDEN_API uint32_t ContentTypeEmpty() { return ContentEmpty; }
EDEN_API uint32_t ContentTypeClear() { return ContentClear; }
EDEN_API uint32_t ContentTypeHerbaceous1() { return ContentHerbaceous1; }
EDEN_API uint32_t ContentTypeHerbaceous2() { return ContentHerbaceous2; }
EDEN_API uint32_t ContentTypeRubus1() { return ContentRubus1; }
EDEN_API uint32_t ContentTypeRubus2() { return ContentRubus2; }
EDEN_API uint32_t ContentTypeShrub() { return ContentShrub; }
EDEN_API uint32_t ContentTypeTree() { return ContentTree; }
EDEN_API uint32_t ContentTypeGroundTrunk() { return ContentGroundTrunk; }
EDEN_API uint32_t ContentTypeStump() { return ContentStump; }
EDEN_API uint32_t ContentTypeBeacon() { return ContentBeacon; }
EDEN_API uint32_t ContentTypeBoulder() { return ContentBoulder; }
EDEN_API uint32_t ContentTypePath() { return ContentPath; }
EDEN_API uint32_t ContentTypeWater() { return ContentWater; }
EDEN_API uint32_t LandTypeLowland() { return LandLowland; }
EDEN_API uint32_t LandTypeWetland() { return LandWetland; }
EDEN_API uint32_t LandTypeMountain() { return LandMountain; }
EDEN_API int StatusTypeAlive() { return StatusAlive; }
EDEN_API int FeatureTypeNone() { return FeatureNone; }
EDEN_API int FeatureTypeFork() { return FeatureFork; }
EDEN_API int FeatureTypeBurl() { return FeatureBurl; }
EDEN_API int FeatureTypeGnarl() { return FeatureGnarl; }
EDEN_API int MicroHabitatTrunkCavity() { return HabitatTrunkCavity; }
EDEN_API int MicroHabitatFootCavity() { return HabitatFootCavity; }
EDEN_API int MicroHabitatCrackOrPeelOff() { return HabitatCrackOrPeelOff; }
EDEN_API int MicroHabitatMushroom() { return HabitatMushroom; }
EDEN_API int MicroHabitatSapFlow() { return HabitatSapFlow; }
EDEN_API int MicroHabitatDeadBranch() { return HabitatDeadBranch; }
EDEN_API int RegenerationModeNone() { return RegenerationNone; }
EDEN_API int RegenerationModeUniform() { return RegenerationUniform; }
EDEN_API int RegenerationModeWeighted() { return RegenerationWeighted; }
EDEN_API int RegenerationModeProportional() { return RegenerationProportional; }

// ---- Trees ----

EDEN_API int TreeAge(void* tree) { LOCK; Tree* t = T(tree); return t ? t->age : 0; }
EDEN_API float TreeHeight(void* tree) { LOCK; Tree* t = T(tree); return t ? t->height : 0.0f; }
EDEN_API float TreeLightExposure(void* tree) { LOCK; Tree* t = T(tree); return t ? t->exposure : 0.0f; } // 0..1
EDEN_API float TreeTrunkDiameter(void* tree) { LOCK; Tree* t = T(tree); return t ? t->diameter : 0.0f; } // m at 1.30 m
EDEN_API float TreeTrunkHeight(void* tree) { LOCK; Tree* t = T(tree); return t ? t->TrunkHeight() : 0.0f; } // below the crown

// Trunk height over diameter (both in metres), as TreeData.HeightByDiameter computes it.
EDEN_API float TreeTrunkHeightDiameterRatio(void* tree)
{
    LOCK;
    Tree* t = T(tree);
    return t && t->diameter > 0.0f ? t->TrunkHeight() / t->diameter : 0.0f;
}

// 0 = magnitude, 1 = frequency 1, 2 = frequency 2.
EDEN_API float TreeTrunkShapeParam(void* tree, uint32_t i) { LOCK; Tree* t = T(tree); return t && i < 3 ? t->shape[i] : 0.0f; }
EDEN_API float TreeAzimuthalAngle(void* tree) { LOCK; Tree* t = T(tree); return t ? t->azimuth : 0.0f; } // degrees
EDEN_API float TreeZenithalAngle(void* tree) { LOCK; Tree* t = T(tree); return t ? t->zenith : 0.0f; }   // degrees of lean
EDEN_API float TreeCrownDiameter(void* tree) { LOCK; Tree* t = T(tree); return t ? t->crownDiameter : 0.0f; }
EDEN_API float TreeCrownHeight(void* tree) { LOCK; Tree* t = T(tree); return t ? t->crownHeight : 0.0f; }
EDEN_API void* TreeSpecies(void* tree) { LOCK; Tree* t = T(tree); return t ? H(t->species) : nullptr; }
EDEN_API int TreeStatus(void* tree) { LOCK; Tree* t = T(tree); return t ? t->status : StatusNone; }
EDEN_API int TreeFeature(void* tree) { LOCK; Tree* t = T(tree); return t ? t->feature : FeatureNone; }
EDEN_API float TreeFeatureHeight(void* tree) { LOCK; Tree* t = T(tree); return t ? t->featureHeight : 0.0f; }
EDEN_API float TreeFeatureScaling(void* tree) { LOCK; Tree* t = T(tree); return t ? t->featureScale : 0.0f; }
EDEN_API int TreeMicroHabitat(void* tree, int habitat) { LOCK; Tree* t = T(tree); return t && (t->microHabitats & habitat) != 0; }

EDEN_API void* TreeBranchGroup(void* tree)
{
    LOCK;
    Tree* t = T(tree);
    if (!t)
        return nullptr;
    t->parcel->BuildBranches(t);
    return H(t->branches);
}

// ---- Tree species (elements of the tree catalogue) ----

EDEN_API int TreeSpeciesName(void* species, char* dst, int len) { LOCK; auto* s = S(species); return Copy(s ? s->name : "", dst, len); }

EDEN_API int TreeSpeciesLiftime(void* species, int* lower, int* upper)
{
    LOCK;
    auto* s = S(species);
    if (lower)
        *lower = s ? s->lifeMin : 0;
    if (upper)
        *upper = s ? s->lifeMax : 0;
    return s != nullptr;
}

EDEN_API int TreeSpeciesSetLiftime(void* species, int lower, int upper)
{
    LOCK;
    auto* s = S(species);
    if (s)
        s->lifeMin = lower, s->lifeMax = std::max(lower, upper);
    return s != nullptr;
}

EDEN_API int TreeSpeciesTemplate(void* species, float* d, float* h)
{
    LOCK;
    auto* s = S(species);
    if (d)
        *d = s ? s->templateDiameter : 0.0f;
    if (h)
        *h = s ? s->templateHeight : 0.0f;
    return s != nullptr;
}

EDEN_API int TreeSpeciesSetTemplate(void* species, float d, float h)
{
    LOCK;
    auto* s = S(species);
    if (s)
        s->templateDiameter = d, s->templateHeight = h;
    return s != nullptr;
}

EDEN_API int NumHeightGrowthPoint() { return kGrowthPoints; }

// Point i: from that age on, the tree grows mpy metres a year (rates in between are interpolated).
EDEN_API int TreeSpeciesHeightGrowth(void* species, int i, int* age, float* mpy)
{
    LOCK;
    auto* s = S(species);
    bool ok = s && i >= 0 && i < kGrowthPoints;
    if (age)
        *age = ok ? s->growthAge[i] : 0;
    if (mpy)
        *mpy = ok ? s->growthRate[i] : 0.0f;
    return ok;
}

EDEN_API int TreeSpeciesSetHeightGrowth(void* species, int i, int age, float mpy)
{
    LOCK;
    auto* s = S(species);
    bool ok = s && i >= 0 && i < kGrowthPoints;
    if (ok)
        s->growthAge[i] = age, s->growthRate[i] = mpy;
    return ok;
}

EDEN_API float TreeSpeciesLandTypeAdaptation(void* species, uint32_t landtype)
{
    LOCK;
    auto* s = S(species);
    bool known = landtype == LandLowland || landtype == LandWetland || landtype == LandMountain;
    return s && known ? s->landAdaptation[LandIndex(landtype)] : 0.0f;
}

EDEN_API int TreeSpeciesSetLandTypeAdaptation(void* species, uint32_t landtype, float factor)
{
    LOCK;
    auto* s = S(species);
    bool ok = s && (landtype == LandLowland || landtype == LandWetland || landtype == LandMountain);
    if (ok)
        s->landAdaptation[LandIndex(landtype)] = factor;
    return ok;
}

EDEN_API float TreeSpeciesCompactionLimit(void* species) { LOCK; auto* s = S(species); return s ? s->compactionLimit : 0.0f; }

EDEN_API int TreeSpeciesSetCompactionLimit(void* species, float threshold)
{
    LOCK;
    auto* s = S(species);
    if (s)
        s->compactionLimit = threshold;
    return s != nullptr;
}

EDEN_API int TreeSpeciesSciaphilic(void* species) { LOCK; auto* s = S(species); return s && s->sciaphilic; }

EDEN_API int TreeSpeciesSetSciaphilic(void* species, int state)
{
    LOCK;
    auto* s = S(species);
    if (s)
        s->sciaphilic = state != 0;
    return s != nullptr;
}

EDEN_API int TreeSpeciesShape(void* species, float* minMag, float* maxMag, float* minF1, float* maxF1, float* minF2, float* maxF2)
{
    LOCK;
    auto* s = S(species);
    float* out[6] = {minMag, maxMag, minF1, maxF1, minF2, maxF2};
    for (int i = 0; i < 6; i++)
        if (out[i])
            *out[i] = s ? s->shape[i] : 0.0f;
    return s != nullptr;
}

EDEN_API int TreeSpeciesSetShape(void* species, float minMag, float maxMag, float minF1, float maxF1, float minF2, float maxF2)
{
    LOCK;
    auto* s = S(species);
    if (s)
    {
        const float in[6] = {minMag, maxMag, minF1, maxF1, minF2, maxF2};
        std::copy(in, in + 6, s->shape);
    }
    return s != nullptr;
}

EDEN_API int TreeSpeciesBranching(void* species, float* density, float* lifetime, float* tilt, float* sagging)
{
    LOCK;
    auto* s = S(species);
    float* out[4] = {density, lifetime, tilt, sagging};
    for (int i = 0; i < 4; i++)
        if (out[i])
            *out[i] = s ? s->branching[i] : 0.0f;
    return s != nullptr;
}

EDEN_API int TreeSpeciesSetBranching(void* species, float density, float lifetime, float tilt, float sagging)
{
    LOCK;
    auto* s = S(species);
    if (s)
    {
        const float in[4] = {density, lifetime, tilt, sagging};
        std::copy(in, in + 4, s->branching);
    }
    return s != nullptr;
}

EDEN_API float TreeSpeciesFeatureProb(void* species) { LOCK; auto* s = S(species); return s ? s->featureProb : 0.0f; }

EDEN_API int TreeSpeciesSetFeatureProb(void* species, float p)
{
    LOCK;
    auto* s = S(species);
    if (s)
        s->featureProb = p;
    return s != nullptr;
}

EDEN_API float TreeSpeciesMicroHabitatProb(void* species) { LOCK; auto* s = S(species); return s ? s->microHabitatProb : 0.0f; }

EDEN_API int TreeSpeciesSetMicroHabitatProb(void* species, float p)
{
    LOCK;
    auto* s = S(species);
    if (s)
        s->microHabitatProb = p;
    return s != nullptr;
}

EDEN_API float TreeSpeciesRegenerationWeigth(void* species) { LOCK; auto* s = S(species); return s ? s->regenerationWeight : 0.0f; }

EDEN_API int TreeSpeciesSetRegenerationWeight(void* species, float w)
{
    LOCK;
    auto* s = S(species);
    if (s)
        s->regenerationWeight = w;
    return s != nullptr;
}

// ---- Branches ----

EDEN_API float BranchHeight(void* branch) { LOCK; Branch* b = As<Branch>(branch); return b ? b->height : 0.0f; }   // m above the foot
EDEN_API float BranchLength(void* branch) { LOCK; Branch* b = As<Branch>(branch); return b ? b->length : 0.0f; }
EDEN_API float BranchAzimuthalAngle(void* branch) { LOCK; Branch* b = As<Branch>(branch); return b ? b->azimuth : 0.0f; } // degrees
EDEN_API float BranchZenithalAngle(void* branch) { LOCK; Branch* b = As<Branch>(branch); return b ? b->zenith : 0.0f; }   // degrees from vertical
EDEN_API int BranchDead(void* branch) { LOCK; Branch* b = As<Branch>(branch); return b && b->dead; }
EDEN_API int BranchFork(void* branch) { LOCK; Branch* b = As<Branch>(branch); return b && b->fork; }

// ---- Shrubs ----

EDEN_API int ShrubAge(void* shrub) { LOCK; Shrub* s = As<Shrub>(shrub); return s ? s->age : 0; }
EDEN_API float ShrubHeight(void* shrub) { LOCK; Shrub* s = As<Shrub>(shrub); return s ? s->height : 0.0f; }
EDEN_API void* ShrubSpecies(void* shrub) { LOCK; Shrub* s = As<Shrub>(shrub); return s ? H(s->species) : nullptr; }

EDEN_API int ShrubSpeciesName(void* species, char* dst, int len)
{
    LOCK;
    auto* s = As<eden::ShrubSpecies>(species);
    return Copy(s ? s->name : "", dst, len);
}

// ---- Stumps ----

EDEN_API int StumpAge(void* stump) { LOCK; Stump* s = As<Stump>(stump); return s ? s->age : 0; }
EDEN_API float StumpHeight(void* stump) { LOCK; Stump* s = As<Stump>(stump); return s ? s->height : 0.0f; }
EDEN_API float StumpDiameter(void* stump) { LOCK; Stump* s = As<Stump>(stump); return s ? s->diameter : 0.0f; }
EDEN_API int StumpNatural(void* stump) { LOCK; Stump* s = As<Stump>(stump); return s && s->natural; }
EDEN_API void* StumpTree(void* stump) { LOCK; Stump* s = As<Stump>(stump); return s ? H(s->tree) : nullptr; }

// ---- Ground trunks (lying dead trees) ----

EDEN_API void* GroundTrunkTree(void* trunk) { LOCK; GroundTrunk* g = As<GroundTrunk>(trunk); return g ? H(g->tree) : nullptr; }
EDEN_API int GroundTrunkAge(void* trunk) { LOCK; GroundTrunk* g = As<GroundTrunk>(trunk); return g ? g->age : 0; }
EDEN_API float GroundTrunkLength(void* trunk) { LOCK; GroundTrunk* g = As<GroundTrunk>(trunk); return g ? g->length : 0.0f; }
EDEN_API float GroundTrunkDiameter(void* trunk) { LOCK; GroundTrunk* g = As<GroundTrunk>(trunk); return g ? g->diameter : 0.0f; }
EDEN_API float GroundTrunkAzimuthalAngle(void* trunk) { LOCK; GroundTrunk* g = As<GroundTrunk>(trunk); return g ? g->azimuth : 0.0f; }
EDEN_API float GroundTrunkZenithalAngle(void* trunk) { LOCK; GroundTrunk* g = As<GroundTrunk>(trunk); return g ? g->zenith : 0.0f; }
