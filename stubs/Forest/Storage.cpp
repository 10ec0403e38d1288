// Stand-in for the native Eden library Forest.dll: making a parcel from a ground folder, and the
// stand-in's own parcel file format.
//
// A ground folder (written by the parcel editor) holds ground.ini (lines HMIN|x, HMAX|x, WATER|x)
// and PNG maps: elevation.png (grey g gives HMIN + g/255 * (HMAX - HMIN) metres), water.mask.png,
// boulder.mask.png, paths.mask.png (non-zero = present), land.png (0x00 lowland, 0x40 wetland,
// 0x80 mountain), selection.png, compaction.png and decompacting.png (g/255). One pixel is one
// 0.5 m cell; the bottom row of an image is v = 0, as in Unity's Texture2D.
//
// A saved parcel is a JSON file (header, species catalogues, entities) plus a folder named after
// the file without its extension and ".data" ("Data/Plots/Mountain.json" ->
// "Data/Plots/Mountain.data/") with 8-bit grey PNG maps: elevation.png, land.png, content.png,
// compaction.png, decompacting.png, selection.png, light.png. Branches are rebuilt on demand.
#include "Json.h"
#include "Model.h"
#include "Png.h"

#include <charconv>
#include <cmath>
#include <filesystem>
#include <fstream>
#include <sstream>

namespace fs = std::filesystem;

namespace eden
{
    namespace
    {
        const char* const kHabitatNames[kHabitatCount] = {"trunk-cavity", "foot-cavity", "crack-or-peel-off",
                                                          "mushroom", "sap-flow", "dead-branch"};
        const char* const kFeatureNames[4] = {"none", "fork", "burl", "gnarl"};
        const char* const kFormat = "MisaRia Eden stand-in parcel";

        bool ReadText(const std::string& path, std::string& text)
        {
            std::ifstream in(path, std::ios::binary);
            if (!in)
                return false;
            std::ostringstream buffer;
            buffer << in.rdbuf();
            text = buffer.str();
            return true;
        }

        bool ParseFloat(const std::string& s, float& value)
        {
            size_t start = s.find_first_not_of(" \t\r");
            if (start == std::string::npos)
                return false;
            size_t end = s.find_last_not_of(" \t\r");
            std::string t = s.substr(start, end - start + 1);
            for (char& c : t)
                if (c == ',')
                    c = '.'; // a French-formatted number
            if (!t.empty() && t[0] == '+')
                t.erase(0, 1);
            auto result = std::from_chars(t.data(), t.data() + t.size(), value);
            return result.ec == std::errc() && result.ptr == t.data() + t.size();
        }

        // "Data/Plots/Mountain.json" -> "Data/Plots/Mountain.data"; "Data/RecentJS/tiny_0" -> "Data/RecentJS/tiny_0.data".
        std::string DataFolder(const std::string& path)
        {
            fs::path p(path);
            return (p.parent_path() / (p.stem().string() + ".data")).string();
        }

        // Reads a map image into a map of the parcel's size (nearest pixel when sizes differ),
        // turning each grey value with `convert`.
        template <class Convert>
        bool ReadMapImage(const std::string& path, Map* map, Convert convert)
        {
            GreyImage image;
            if (!ReadPng(path, image))
                return false;
            for (uint32_t v = 0; v < map->height; v++)
                for (uint32_t u = 0; u < map->width; u++)
                {
                    uint32_t px = uint32_t(uint64_t(u) * image.width / map->width);
                    uint32_t py = uint32_t(uint64_t(v) * image.height / map->height);
                    uint8_t grey = image.pixels[size_t(image.height - 1 - py) * image.width + px];
                    map->Set(u, v, convert(grey));
                }
            return true;
        }

        template <class Convert>
        bool WriteMapImage(const std::string& path, const Map* map, Convert convert)
        {
            GreyImage image;
            image.width = map->width;
            image.height = map->height;
            image.pixels.resize(size_t(map->width) * map->height);
            for (uint32_t v = 0; v < map->height; v++)
                for (uint32_t u = 0; u < map->width; u++)
                {
                    float value = convert(map->Get(u, v));
                    image.pixels[size_t(map->height - 1 - v) * map->width + u] =
                        uint8_t(std::lround(std::fmin(255.0f, std::fmax(0.0f, value))));
                }
            return WritePng(path, image);
        }

        uint32_t LandFromGrey(uint8_t grey)
        {
            return grey < 0x20 ? LandLowland : grey < 0x60 ? LandWetland : LandMountain;
        }

        float ElevationFromGrey(const Parcel* parcel, uint8_t grey)
        {
            return parcel->elevationMin + float(grey) / 255.0f * (parcel->elevationMax - parcel->elevationMin);
        }

        float GreyFromElevation(const Parcel* parcel, float elevation)
        {
            float range = parcel->elevationMax - parcel->elevationMin;
            return range > 0.0f ? (elevation - parcel->elevationMin) / range * 255.0f : 0.0f;
        }

        // ---- JSON writing ----

        std::string Num(double value, int decimals = 3) { return JsonNumber(value, decimals); }

        // A coordinate with the fewest decimals (3 or more) that still reads back in the same cell.
        std::string Coordinate(float value, uint32_t cell)
        {
            std::string text;
            for (int decimals = 3; decimals <= 9; decimals += 2)
            {
                text = Num(value, decimals);
                float back = 0.0f;
                std::from_chars(text.data(), text.data() + text.size(), back);
                if (back >= 0.0f && uint32_t(std::floor(back / kCellSize)) == cell)
                    break;
            }
            return text;
        }

        std::string EntityHead(const Entity* e)
        {
            return "\"id\":" + std::to_string(e->id) + ",\"x\":" + Coordinate(e->x, e->u) + ",\"y\":" + Coordinate(e->y, e->v);
        }

        std::string EntityTail(const Entity* e)
        {
            std::string s;
            if (e->mark != MarkNone)
                s += ",\"mark\":" + std::to_string(e->mark);
            if (!e->tag.empty())
                s += ",\"tag\":" + JsonString(e->tag);
            if (!e->text.empty())
                s += ",\"text\":" + JsonString(e->text);
            return s;
        }

        std::string TreeJson(const Tree* t)
        {
            std::string s = "{" + EntityHead(t) + ",\"species\":" + JsonString(t->species->name) +
                            ",\"age\":" + std::to_string(t->age) + ",\"height\":" + Num(t->height, 2) +
                            ",\"diameter\":" + Num(t->diameter, 4) + ",\"crown\":[" + Num(t->crownDiameter, 2) + "," +
                            Num(t->crownHeight, 2) + "],\"light\":" + Num(t->exposure, 2) + ",\"lean\":[" +
                            Num(t->azimuth, 1) + "," + Num(t->zenith, 2) + "],\"shape\":[" + Num(t->shape[0], 3) + "," +
                            Num(t->shape[1], 3) + "," + Num(t->shape[2], 3) + "]";
            if (t->status == StatusDead)
                s += ",\"status\":\"dead\",\"deadYears\":" + std::to_string(t->deadYears);
            // The feature is drawn once, at 3 m: absent = not drawn yet, "none" = drawn, none came.
            if (t->featureDrawn && t->feature == FeatureNone)
                s += ",\"feature\":\"none\"";
            else if (t->featureDrawn)
                s += ",\"feature\":{\"type\":\"" + std::string(kFeatureNames[t->feature]) + "\",\"height\":" +
                     Num(t->featureHeight, 2) + ",\"scale\":" + Num(t->featureScale, 2) + "}";
            if (t->microHabitats != 0)
            {
                s += ",\"microHabitats\":[";
                bool first = true;
                for (int i = 0; i < kHabitatCount; i++)
                    if (t->microHabitats & (1 << i))
                    {
                        s += std::string(first ? "" : ",") + "\"" + kHabitatNames[i] + "\"";
                        first = false;
                    }
                s += "]";
            }
            return s + EntityTail(t) + "}";
        }

        std::string TreeSpeciesJson(const TreeSpecies* sp)
        {
            std::string s = "{\"name\":" + JsonString(sp->name) + ",\"lifetime\":[" + std::to_string(sp->lifeMin) + "," +
                            std::to_string(sp->lifeMax) + "],\"template\":{\"diameter\":" + Num(sp->templateDiameter) +
                            ",\"height\":" + Num(sp->templateHeight) + "},\"heightGrowth\":[";
            for (int i = 0; i < kGrowthPoints; i++)
                s += std::string(i ? "," : "") + "[" + std::to_string(sp->growthAge[i]) + "," + Num(sp->growthRate[i]) + "]";
            s += "],\"landAdaptation\":{\"lowland\":" + Num(sp->landAdaptation[0]) + ",\"wetland\":" +
                 Num(sp->landAdaptation[1]) + ",\"mountain\":" + Num(sp->landAdaptation[2]) + "}" +
                 ",\"compactionLimit\":" + Num(sp->compactionLimit) + ",\"sciaphilic\":" +
                 (sp->sciaphilic ? "true" : "false") + ",\"shape\":{\"magnitude\":[" + Num(sp->shape[0]) + "," +
                 Num(sp->shape[1]) + "],\"frequency1\":[" + Num(sp->shape[2]) + "," + Num(sp->shape[3]) +
                 "],\"frequency2\":[" + Num(sp->shape[4]) + "," + Num(sp->shape[5]) + "]}" +
                 ",\"branching\":{\"density\":" + Num(sp->branching[0]) + ",\"lifetime\":" + Num(sp->branching[1]) +
                 ",\"tilt\":" + Num(sp->branching[2]) + ",\"sagging\":" + Num(sp->branching[3]) + "}" +
                 ",\"featureProb\":" + Num(sp->featureProb) + ",\"microHabitatProb\":" + Num(sp->microHabitatProb) +
                 ",\"regenerationWeight\":" + Num(sp->regenerationWeight) + "}";
            return s;
        }

        std::string ShrubSpeciesJson(const ShrubSpecies* sp)
        {
            return "{\"name\":" + JsonString(sp->name) + ",\"maxHeight\":" + Num(sp->maxHeight) + ",\"growth\":" +
                   Num(sp->growth) + ",\"lifetime\":" + std::to_string(sp->lifetime) + ",\"landWeight\":{\"lowland\":" +
                   Num(sp->landWeight[0]) + ",\"wetland\":" + Num(sp->landWeight[1]) + ",\"mountain\":" +
                   Num(sp->landWeight[2]) + "}}";
        }

        // ---- JSON reading ----

        void ReadEntity(const JsonValue& j, Entity* e, Parcel* parcel)
        {
            e->parcel = parcel;
            e->x = float(j["x"].Num());
            e->y = float(j["y"].Num());
            parcel->Locate(e->x, e->y, e->u, e->v);
            e->mark = int(j["mark"].Num(MarkNone));
            e->tag = j["tag"].Str();
            e->text = j["text"].Str();
            if (j["id"].Num() > 0)
                e->id = int(j["id"].Num());
        }

        // A tree from its JSON object; null when its species is unknown.
        Tree* ReadTree(const JsonValue& j, Parcel* parcel)
        {
            TreeSpecies* species = parcel->FindTreeSpecies(j["species"].Str());
            if (!species)
            {
                Log("LoadParcel: tree %d of unknown species '%s' skipped", int(j["id"].Num()), j["species"].Str().c_str());
                return nullptr;
            }
            Tree* t = parcel->Create<Tree>();
            ReadEntity(j, t, parcel);
            t->species = species;
            t->branches = parcel->Create<Group>();
            t->age = int(j["age"].Num());
            t->height = float(j["height"].Num(0.3));
            t->diameter = float(j["diameter"].Num(0.005));
            t->crownDiameter = float(j["crown"][0].Num(0.3));
            t->crownHeight = float(j["crown"][1].Num(0.2));
            t->exposure = float(j["light"].Num(1.0));
            t->azimuth = float(j["lean"][0].Num());
            t->zenith = float(j["lean"][1].Num());
            for (int i = 0; i < 3; i++)
                t->shape[i] = float(j["shape"][size_t(i)].Num(t->shape[i]));
            if (j["status"].Str() == "dead")
            {
                t->status = StatusDead;
                t->deadYears = int(j["deadYears"].Num());
            }
            const JsonValue& feature = j["feature"];
            if (feature.Str() == "none")
                t->featureDrawn = true;
            else if (feature.type == JsonValue::Type::Object)
            {
                t->featureDrawn = true;
                for (int i = 0; i < 4; i++)
                    if (feature["type"].Str() == kFeatureNames[i])
                        t->feature = i;
                t->featureHeight = float(feature["height"].Num());
                t->featureScale = float(feature["scale"].Num());
            }
            for (const JsonValue& habitat : j["microHabitats"].items)
                for (int i = 0; i < kHabitatCount; i++)
                    if (habitat.Str() == kHabitatNames[i])
                        t->microHabitats |= 1 << i;
            return t;
        }

        void ReadTreeSpecies(const JsonValue& j, TreeSpecies* sp)
        {
            sp->lifeMin = int(j["lifetime"][0].Num(sp->lifeMin));
            sp->lifeMax = int(j["lifetime"][1].Num(sp->lifeMax));
            sp->templateDiameter = float(j["template"]["diameter"].Num(sp->templateDiameter));
            sp->templateHeight = float(j["template"]["height"].Num(sp->templateHeight));
            for (int i = 0; i < kGrowthPoints; i++)
            {
                sp->growthAge[i] = int(j["heightGrowth"][size_t(i)][0].Num(sp->growthAge[i]));
                sp->growthRate[i] = float(j["heightGrowth"][size_t(i)][1].Num(sp->growthRate[i]));
            }
            const char* lands[3] = {"lowland", "wetland", "mountain"};
            for (int i = 0; i < 3; i++)
                sp->landAdaptation[i] = float(j["landAdaptation"][lands[i]].Num(sp->landAdaptation[i]));
            sp->compactionLimit = float(j["compactionLimit"].Num(sp->compactionLimit));
            sp->sciaphilic = j["sciaphilic"].Bool(sp->sciaphilic);
            const char* shapes[3] = {"magnitude", "frequency1", "frequency2"};
            for (int i = 0; i < 3; i++)
            {
                sp->shape[2 * i] = float(j["shape"][shapes[i]][0].Num(sp->shape[2 * i]));
                sp->shape[2 * i + 1] = float(j["shape"][shapes[i]][1].Num(sp->shape[2 * i + 1]));
            }
            const char* branching[4] = {"density", "lifetime", "tilt", "sagging"};
            for (int i = 0; i < 4; i++)
                sp->branching[i] = float(j["branching"][branching[i]].Num(sp->branching[i]));
            sp->featureProb = float(j["featureProb"].Num(sp->featureProb));
            sp->microHabitatProb = float(j["microHabitatProb"].Num(sp->microHabitatProb));
            sp->regenerationWeight = float(j["regenerationWeight"].Num(sp->regenerationWeight));
        }

        void ReadShrubSpecies(const JsonValue& j, ShrubSpecies* sp)
        {
            sp->maxHeight = float(j["maxHeight"].Num(sp->maxHeight));
            sp->growth = float(j["growth"].Num(sp->growth));
            sp->lifetime = int(j["lifetime"].Num(sp->lifetime));
            const char* lands[3] = {"lowland", "wetland", "mountain"};
            for (int i = 0; i < 3; i++)
                sp->landWeight[i] = float(j["landWeight"][lands[i]].Num(sp->landWeight[i]));
        }
    }

    std::string NormalisePath(const std::string& path)
    {
        std::string out = path;
        for (char& c : out)
            if (c == '\\')
                c = '/';
        return out;
    }

    Parcel* MakeParcelFromGround(const std::string& folderPath, float z, int regenerationMode,
                                 uint32_t regenerationRate, float featureProb)
    {
        std::string folder = NormalisePath(folderPath);
        if (folder.empty())
            folder = ".";
        auto file = [&folder](const char* name) { return folder + "/" + name; };

        auto* parcel = new Parcel();
        parcel->regenerationMode = regenerationMode;
        parcel->regenerationRate = regenerationRate;
        parcel->featureProb = featureProb;
        parcel->elevationMin = 0.0f;
        parcel->elevationMax = z;

        // ground.ini: HMIN|x, HMAX|x, WATER|x
        bool hasWater = false;
        std::string ini;
        if (ReadText(file("ground.ini"), ini))
        {
            std::istringstream lines(ini);
            std::string line;
            while (std::getline(lines, line))
            {
                size_t bar = line.find('|');
                float value;
                if (bar == std::string::npos || !ParseFloat(line.substr(bar + 1), value))
                    continue;
                std::string key = line.substr(0, bar);
                if (key == "HMIN")
                    parcel->elevationMin = value;
                else if (key == "HMAX")
                    parcel->elevationMax = value;
                else if (key == "WATER")
                {
                    parcel->waterLevel = value;
                    hasWater = true;
                }
            }
        }
        if (!hasWater)
            parcel->waterLevel = parcel->elevationMin;

        // The elevation map gives the size; without it the parcel is flat and of the default size.
        GreyImage elevation;
        bool hasElevation = ReadPng(file("elevation.png"), elevation);
        parcel->Resize(hasElevation ? elevation.width : kDefaultCells, hasElevation ? elevation.height : kDefaultCells);
        parcel->CreateCatalogues();
        for (Node* node : parcel->treeCatalog->items)
            static_cast<TreeSpecies*>(node)->featureProb = featureProb;

        if (hasElevation)
            ReadMapImage(file("elevation.png"), parcel->elevation, [parcel](uint8_t g) { return ElevationFromGrey(parcel, g); });
        else
            parcel->elevation->Resize(parcel->width, parcel->height, parcel->elevationMin);
        ReadMapImage(file("land.png"), parcel->land, [](uint8_t g) { return float(LandFromGrey(g)); });
        ReadMapImage(file("selection.png"), parcel->selection, [](uint8_t g) { return float(g); });
        ReadMapImage(file("compaction.png"), parcel->compaction, [](uint8_t g) { return g / 255.0f; });
        ReadMapImage(file("decompacting.png"), parcel->decompacting, [](uint8_t g) { return g / 255.0f; });

        // Content: water, boulders and paths from their masks, empty ground elsewhere.
        Map water, boulders, paths;
        for (Map* mask : {&water, &boulders, &paths})
            mask->Resize(parcel->width, parcel->height);
        bool hasWaterMask = ReadMapImage(file("water.mask.png"), &water, [](uint8_t g) { return float(g); });
        ReadMapImage(file("boulder.mask.png"), &boulders, [](uint8_t g) { return float(g); });
        ReadMapImage(file("paths.mask.png"), &paths, [](uint8_t g) { return float(g); });
        for (uint32_t v = 0; v < parcel->height; v++)
            for (uint32_t u = 0; u < parcel->width; u++)
            {
                uint32_t code = ContentEmpty;
                bool flooded = hasWaterMask ? water.Get(u, v) > 0 : (hasWater && parcel->Elevation(u, v) < parcel->waterLevel);
                if (flooded)
                    code = ContentWater;
                else if (boulders.Get(u, v) > 0)
                    code = ContentBoulder;
                else if (paths.Get(u, v) > 0)
                    code = ContentPath;
                else if (parcel->compaction->Get(u, v) >= 0.5f)
                    code = ContentClear;
                parcel->content->Poke(u, v, code);
            }
        parcel->ComputeLight();
        Log("MakeParcel '%s': %ux%u cells, elevation %.2f..%.2f m, water %.2f m%s", folder.c_str(), parcel->width,
            parcel->height, parcel->elevationMin, parcel->elevationMax, parcel->waterLevel,
            hasElevation ? "" : " (no elevation.png: flat)");
        return parcel;
    }

    Parcel* LoadParcelFile(const std::string& filePath)
    {
        std::string path = NormalisePath(filePath);
        std::string text;
        JsonValue root;
        if (!ReadText(path, text) || !ParseJson(text, root) || root["format"].Str() != kFormat)
        {
            Log("LoadParcel '%s': missing or unreadable", path.c_str());
            return nullptr;
        }
        std::string data = DataFolder(path);

        auto* parcel = new Parcel();
        uint32_t w = uint32_t(root["width"].Num(kDefaultCells)), h = uint32_t(root["height"].Num(kDefaultCells));
        if (w == 0 || h == 0 || w > 8192 || h > 8192)
            w = h = kDefaultCells;
        parcel->Resize(w, h);
        parcel->elevationMin = float(root["elevationMin"].Num());
        parcel->elevationMax = float(root["elevationMax"].Num());
        parcel->waterLevel = float(root["waterLevel"].Num(parcel->elevationMin));
        parcel->date = int(root["date"].Num());
        parcel->regenerationMode = int(root["regenerationMode"].Num(RegenerationWeighted));
        parcel->regenerationRate = uint32_t(root["regenerationRate"].Num(100));
        parcel->featureProb = float(root["featureProb"].Num(0.1));
        const std::string& random = root["random"].Str();
        std::from_chars(random.data(), random.data() + random.size(), parcel->random.state, 16);

        // Catalogues: the stand-in's species, with the parameters the file gives.
        parcel->CreateCatalogues();
        for (const JsonValue& j : root["treeSpecies"].items)
            if (TreeSpecies* sp = parcel->FindTreeSpecies(j["name"].Str()))
                ReadTreeSpecies(j, sp);
        for (const JsonValue& j : root["shrubSpecies"].items)
            if (ShrubSpecies* sp = parcel->FindShrubSpecies(j["name"].Str()))
                ReadShrubSpecies(j, sp);

        // Maps.
        parcel->elevation->Resize(w, h, parcel->elevationMin);
        ReadMapImage(data + "/elevation.png", parcel->elevation, [parcel](uint8_t g) { return ElevationFromGrey(parcel, g); });
        ReadMapImage(data + "/land.png", parcel->land, [](uint8_t g) { return float(LandFromGrey(g)); });
        ReadMapImage(data + "/content.png", parcel->content, [](uint8_t g) { return float(g); });
        ReadMapImage(data + "/compaction.png", parcel->compaction, [](uint8_t g) { return g / 255.0f; });
        ReadMapImage(data + "/decompacting.png", parcel->decompacting, [](uint8_t g) { return g / 255.0f; });
        ReadMapImage(data + "/selection.png", parcel->selection, [](uint8_t g) { return float(g); });
        // Entities are restamped below: their cells start as ground.
        for (uint32_t v = 0; v < h; v++)
            for (uint32_t u = 0; u < w; u++)
                if (!parcel->IsGround(parcel->ContentAt(u, v)) && parcel->IsUsable(parcel->ContentAt(u, v)))
                    parcel->content->Poke(u, v, ContentEmpty);

        // Entities keep the ids of the file; nodes made from here on get ids after them.
        parcel->nextId = std::max(parcel->nextId, int(root["nextId"].Num(0)));
        for (const JsonValue& j : root["trees"].items)
            if (Tree* t = ReadTree(j, parcel))
                parcel->trees->items.push_back(t);
        for (const JsonValue& j : root["shrubs"].items)
        {
            ShrubSpecies* species = parcel->FindShrubSpecies(j["species"].Str());
            if (!species)
                continue;
            Shrub* s = parcel->Create<Shrub>();
            ReadEntity(j, s, parcel);
            s->species = species;
            s->age = int(j["age"].Num());
            s->height = float(j["height"].Num(0.3));
            parcel->shrubs->items.push_back(s);
        }
        for (const JsonValue& j : root["stumps"].items)
        {
            Stump* s = parcel->Create<Stump>();
            ReadEntity(j, s, parcel);
            s->age = int(j["age"].Num());
            s->height = float(j["height"].Num(0.3));
            s->diameter = float(j["diameter"].Num(0.1));
            s->natural = j["natural"].Bool();
            s->tree = ReadTree(j["tree"], parcel);
            parcel->stumps->items.push_back(s);
        }
        for (const JsonValue& j : root["groundTrunks"].items)
        {
            GroundTrunk* g = parcel->Create<GroundTrunk>();
            ReadEntity(j, g, parcel);
            g->age = int(j["age"].Num());
            g->length = float(j["length"].Num(1.0));
            g->diameter = float(j["diameter"].Num(0.1));
            g->azimuth = float(j["azimuth"].Num());
            g->zenith = float(j["zenith"].Num(90.0));
            g->tree = ReadTree(j["tree"], parcel);
            parcel->groundTrunks->items.push_back(g);
        }
        for (const JsonValue& j : root["beacons"].items)
        {
            Beacon* b = parcel->Create<Beacon>();
            ReadEntity(j, b, parcel);
            parcel->beacons->items.push_back(b);
        }
        int highest = 0;
        for (const auto& node : parcel->owned)
            highest = std::max(highest, node->id);
        parcel->nextId = std::max(int(root["nextId"].Num(0)), highest + 1);

        parcel->RestampEntities();
        if (!ReadMapImage(data + "/light.png", parcel->light, [](uint8_t g) { return float(g); }))
            parcel->ComputeLight();
        Log("LoadParcel '%s': %ux%u cells, year %d, %zu trees, %zu shrubs, %zu stumps, %zu ground trunks, %zu beacons",
            path.c_str(), w, h, parcel->date, parcel->trees->items.size(), parcel->shrubs->items.size(),
            parcel->stumps->items.size(), parcel->groundTrunks->items.size(), parcel->beacons->items.size());
        return parcel;
    }

    bool SaveParcelFile(Parcel* parcel, const std::string& filePath)
    {
        std::string path = NormalisePath(filePath);
        std::string data = DataFolder(path);
        std::error_code error;
        fs::path parent = fs::path(path).parent_path();
        if (!parent.empty())
            fs::create_directories(parent, error);
        fs::create_directories(data, error);

        char random[32];
        std::snprintf(random, sizeof(random), "%016llx", static_cast<unsigned long long>(parcel->random.state));
        std::ostringstream out;
        out << "{\n\"format\":\"" << kFormat << "\",\"version\":1,\n"
            << "\"width\":" << parcel->width << ",\"height\":" << parcel->height << ",\"cellSize\":" << Num(kCellSize)
            << ",\"elevationMin\":" << Num(parcel->elevationMin) << ",\"elevationMax\":" << Num(parcel->elevationMax)
            << ",\"waterLevel\":" << Num(parcel->waterLevel) << ",\n\"date\":" << parcel->date
            << ",\"nextId\":" << parcel->nextId << ",\"random\":\"" << random << "\""
            << ",\"regenerationMode\":" << parcel->regenerationMode << ",\"regenerationRate\":" << parcel->regenerationRate
            << ",\"featureProb\":" << Num(parcel->featureProb) << ",\n"
            << "\"maps\":{\"elevation\":\"elevation.png\",\"land\":\"land.png\",\"content\":\"content.png\","
            << "\"compaction\":\"compaction.png\",\"decompacting\":\"decompacting.png\",\"selection\":\"selection.png\",\"light\":\"light.png\"},\n";

        auto list = [&out](const char* name, const std::vector<Node*>& items, auto write, bool last = false) {
            out << "\"" << name << "\":[";
            for (size_t i = 0; i < items.size(); i++)
                out << (i ? ",\n" : "\n") << write(items[i]);
            out << (items.empty() ? "]" : "\n]") << (last ? "\n" : ",\n");
        };
        list("treeSpecies", parcel->treeCatalog->items, [](Node* n) { return TreeSpeciesJson(static_cast<TreeSpecies*>(n)); });
        list("shrubSpecies", parcel->shrubCatalog->items, [](Node* n) { return ShrubSpeciesJson(static_cast<ShrubSpecies*>(n)); });
        list("trees", parcel->trees->items, [](Node* n) { return TreeJson(static_cast<Tree*>(n)); });
        list("shrubs", parcel->shrubs->items, [](Node* n) {
            auto* s = static_cast<Shrub*>(n);
            return "{" + EntityHead(s) + ",\"species\":" + JsonString(s->species->name) + ",\"age\":" +
                   std::to_string(s->age) + ",\"height\":" + Num(s->height, 2) + EntityTail(s) + "}";
        });
        list("stumps", parcel->stumps->items, [](Node* n) {
            auto* s = static_cast<Stump*>(n);
            return "{" + EntityHead(s) + ",\"age\":" + std::to_string(s->age) + ",\"height\":" + Num(s->height, 2) +
                   ",\"diameter\":" + Num(s->diameter, 3) + ",\"natural\":" + (s->natural ? "true" : "false") +
                   EntityTail(s) + (s->tree ? ",\"tree\":" + TreeJson(s->tree) : "") + "}";
        });
        list("groundTrunks", parcel->groundTrunks->items, [](Node* n) {
            auto* g = static_cast<GroundTrunk*>(n);
            return "{" + EntityHead(g) + ",\"age\":" + std::to_string(g->age) + ",\"length\":" + Num(g->length, 2) +
                   ",\"diameter\":" + Num(g->diameter, 3) + ",\"azimuth\":" + Num(g->azimuth, 1) + ",\"zenith\":" +
                   Num(g->zenith, 1) + EntityTail(g) + (g->tree ? ",\"tree\":" + TreeJson(g->tree) : "") + "}";
        });
        list("beacons", parcel->beacons->items, [](Node* n) {
            auto* b = static_cast<Beacon*>(n);
            return "{" + EntityHead(b) + EntityTail(b) + "}";
        }, true);
        out << "}\n";

        std::ofstream file(path, std::ios::binary | std::ios::trunc);
        if (!file)
        {
            Log("ParcelSave '%s': cannot write", path.c_str());
            return false;
        }
        file << out.str();
        file.close();

        bool ok = !file.fail();
        ok = WriteMapImage(data + "/elevation.png", parcel->elevation, [parcel](float e) { return GreyFromElevation(parcel, e); }) && ok;
        ok = WriteMapImage(data + "/land.png", parcel->land, [](float value) { return value; }) && ok;
        ok = WriteMapImage(data + "/content.png", parcel->content, [](float value) { return value; }) && ok;
        ok = WriteMapImage(data + "/compaction.png", parcel->compaction, [](float value) { return value * 255.0f; }) && ok;
        ok = WriteMapImage(data + "/decompacting.png", parcel->decompacting, [](float value) { return value * 255.0f; }) && ok;
        ok = WriteMapImage(data + "/selection.png", parcel->selection, [](float value) { return value; }) && ok;
        ok = WriteMapImage(data + "/light.png", parcel->light, [](float value) { return value; }) && ok;
        Log("ParcelSave '%s' (+ '%s'): %s", path.c_str(), data.c_str(), ok ? "done" : "failed");
        return ok;
    }

    // A .trees file: one "species x y age" line a tree (or a shrub, by its species name), in
    // metres and years, separated by spaces, tabs or ';'; '#' starts a comment.
    int ImportTreesFile(Parcel* parcel, const std::string& filePath)
    {
        std::string path = NormalisePath(filePath);
        std::string text;
        if (!ReadText(path, text))
        {
            Log("ParcelImportTrees '%s': missing or unreadable", path.c_str());
            return 0;
        }
        std::istringstream lines(text);
        std::string line;
        int count = 0;
        while (std::getline(lines, line))
        {
            line = line.substr(0, line.find('#'));
            for (char& c : line)
                if (c == ';' || c == '\t')
                    c = ' ';
            std::istringstream fields(line);
            std::string name, xs, ys, ages;
            float x, y, age = 0.0f;
            if (!(fields >> name >> xs >> ys) || !ParseFloat(xs, x) || !ParseFloat(ys, y))
                continue;
            if (fields >> ages)
                ParseFloat(ages, age);
            if (TreeSpecies* species = parcel->FindTreeSpecies(name))
                count += parcel->AddTree(species, x, y, int(age)) ? 1 : 0;
            else if (ShrubSpecies* shrub = parcel->FindShrubSpecies(name))
                count += parcel->AddShrub(shrub, x, y, int(age)) ? 1 : 0;
        }
        parcel->ComputeLight();
        Log("ParcelImportTrees '%s': %d inserted", path.c_str(), count);
        return count;
    }

    bool ExportTreesFile(Parcel* parcel, const std::string& filePath)
    {
        std::string path = NormalisePath(filePath);
        std::ofstream out(path, std::ios::binary | std::ios::trunc);
        if (!out)
            return false;
        out << "# species x y age\n";
        for (Node* node : parcel->trees->items)
        {
            auto* t = static_cast<Tree*>(node);
            if (t->status == StatusAlive)
                out << t->species->name << ' ' << Num(t->x) << ' ' << Num(t->y) << ' ' << t->age << '\n';
        }
        for (Node* node : parcel->shrubs->items)
        {
            auto* s = static_cast<Shrub*>(node);
            out << s->species->name << ' ' << Num(s->x) << ' ' << Num(s->y) << ' ' << s->age << '\n';
        }
        return !out.fail();
    }
}
