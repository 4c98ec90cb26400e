// Stand-in for Melmedex.Meshing.InterfaceWrapper.dll: region lengths, areas and volumes, host component
// entities, skin replacement, the exterior faces selector, and volume fill region catalogs.
#include "model.h"
#include <algorithm>
#include <cmath>
#include <cstdlib>
#include <mutex>

namespace {
struct V { double x, y, z; };
V operator-(V a, V b) { return {a.x - b.x, a.y - b.y, a.z - b.z}; }
V cross(V a, V b) { return {a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x}; }
double dot(V a, V b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
double length(V a) { return std::sqrt(dot(a, a)); }

// Solids split into tetrahedra by their corner nodes (quadratic ones start with their corners).
const std::vector<std::vector<int>> kTets[] = {
    {{0, 1, 2, 3}},                                                                         // tetrahedron
    {{0, 1, 2, 6}, {0, 2, 3, 6}, {0, 3, 7, 6}, {0, 7, 4, 6}, {0, 4, 5, 6}, {0, 5, 1, 6}},   // hexahedron
    {{0, 1, 2, 3}, {1, 2, 3, 4}, {2, 3, 4, 5}},                                             // wedge
    {{0, 1, 2, 4}, {0, 2, 3, 4}}};                                                          // pyramid

std::vector<V> corners(Element* e) {
    std::vector<V> p;
    size_t n = cornerCount(e->type) ? cornerCount(e->type) : e->nodes.size();
    for (size_t i = 0; i < n && i < e->nodes.size(); ++i) {
        Node* node = e->c->nodes.find(e->nodes[i]);
        p.push_back(node ? V{node->x, node->y, node->z} : V{0, 0, 0});
    }
    return p;
}

// Newell's normal of a 2-D element; its length is twice the area.
V normal(Element* e) {
    auto p = corners(e);
    V n{0, 0, 0};
    for (size_t i = 1; i + 1 < p.size(); ++i) {
        V t = cross(p[i] - p[0], p[i + 1] - p[0]);
        n = {n.x + t.x, n.y + t.y, n.z + t.z};
    }
    return n;
}

double measure(Element* e) {
    auto p = corners(e);
    switch (dimensionOf(e->type)) {
    case 1: return length(p[1] - p[0]);
    case 2: return length(normal(e)) / 2;
    case 3: {
        int shape = e->type == 9 || e->type == 10 ? 0 : e->type == 11 || e->type == 12 ? 1 : e->type == 13 || e->type == 14 ? 2 : 3;
        double v = 0;
        for (auto& t : kTets[shape]) v += std::fabs(dot(p[t[1]] - p[t[0]], cross(p[t[2]] - p[t[0]], p[t[3]] - p[t[0]]))) / 6;
        return e->type == 19 ? 0 : v;
    }
    }
    return 0;
}

// The sum over the region's elements of the given dimension.
double regionMeasure(Container* c, uint64_t regionId, int dimension) {
    Region* r = regionOrFail(c, c->eh, regionId);
    double sum = 0;
    for (uint64_t id : r ? r->elems : std::vector<uint64_t>())
        if (Element* e = c->elems.find(id))
            if (dimensionOf(e->type) == dimension) sum += measure(e);
    return sum;
}

std::mutex entitiesLock;
std::map<void*, std::pair<int32_t, std::vector<int32_t>>> componentEntities;   // by the host component's IUnknown

void giveEntities(const std::vector<int32_t>& ids, int32_t* n, int32_t** entities) {
    *n = (int32_t)ids.size(), *entities = nullptr;
    if (ids.empty()) return;
    *entities = static_cast<int32_t*>(malloc(ids.size() * sizeof(int32_t)));
    std::copy(ids.begin(), ids.end(), *entities);
}

bool neighbours(Element* a, Element* b, bool useMidNodes) {
    size_t na = useMidNodes ? a->nodes.size() : corners(a).size(), nb = useMidNodes ? b->nodes.size() : corners(b).size();
    int shared = 0;
    for (size_t i = 0; i < na; ++i) shared += std::count(b->nodes.begin(), b->nodes.begin() + nb, a->nodes[i]) > 0;
    return shared >= 2;
}
}  // namespace

API double MDC_GetMeshRegionLength(Container* c, uint64_t regionId) { return regionMeasure(c, regionId, 1); }
API double MDC_GetMeshRegionArea(Container* c, uint64_t regionId) { return regionMeasure(c, regionId, 2); }
API double MDC_GetMeshRegionVolume(Container* c, uint64_t regionId) { return regionMeasure(c, regionId, 3); }

API void SET_AnsComponentEntities(void* component, int32_t type, int32_t n, const int32_t* entities) {
    std::lock_guard<std::mutex> g(entitiesLock);
    componentEntities[component] = {type, std::vector<int32_t>(entities, entities + n)};
}

API void GET_AnsComponentsEntities(void* component, int32_t* n, int32_t** entities) {
    std::lock_guard<std::mutex> g(entitiesLock);
    auto it = componentEntities.find(component);
    giveEntities(it == componentEntities.end() ? std::vector<int32_t>() : it->second.second, n, entities);
}

API void FREE_AnsComponentsEntities(int32_t* entities) { free(entities); }

// The entities kept for the collection become the ids of the 2-D elements of the host assembly mesh's file.
API void ReplaceSkinComponents(void* collection, void* assemblyMesh) {
    MeshData d;
    int unit = 0;
    if (!readAssemblyMeshFile(assemblyMesh, nullptr, d, unit)) return;
    std::lock_guard<std::mutex> g(entitiesLock);
    auto& kept = componentEntities[collection].second;
    kept.clear();
    for (Element& e : d.elems)
        if (dimensionOf(e.type) == 2) kept.push_back((int32_t)e.id);
}

// The 2-D elements reachable from the seeds through shared edges across which the normals differ by at most
// the angle.
API void RunExteriorFacesSelector(Topology* t, int32_t nSeeds, const int32_t* seeds, bool useMidNodes, double angle,
                                  int32_t* n, int32_t** entities) {
    Container* c = t->c;
    std::vector<Element*> faces = c->elems.where([](Element& e) { return dimensionOf(e.type) == 2; }), todo;
    std::set<uint64_t> found;
    for (int32_t i = 0; i < nSeeds; ++i) {
        Element* e = c->elems.find(seeds[i]);
        if (!e || dimensionOf(e->type) != 2) {
            fail(handlerOf(t), "No 2-D element " + std::to_string(seeds[i]));
            return giveEntities({}, n, entities);
        }
        if (found.insert(e->id).second) todo.push_back(e);
    }
    double limit = std::cos(angle * M_PI / 180);
    while (!todo.empty()) {
        Element* e = todo.back();
        todo.pop_back();
        V a = normal(e);
        for (Element* f : faces) {
            V b = normal(f);
            if (!found.count(f->id) && neighbours(e, f, useMidNodes) && dot(a, b) >= limit * length(a) * length(b) - 1e-12)
                found.insert(f->id), todo.push_back(f);
        }
    }
    giveEntities(std::vector<int32_t>(found.begin(), found.end()), n, entities);
}

API void VFRC_CreateVolumeFillCatalog(Catalog* rc, Catalog** created) {
    Container* c = rc->c;
    c->catalogs.push_back(std::make_unique<Catalog>(Catalog{c, {}}));
    for (uint64_t id : rc->regions)
        if (Region* r = c->regions.find(id))
            if (regionDimension(r) == 3) c->catalogs.back()->regions.push_back(id);
    *created = c->catalogs.back().get();
}

// Writes the catalog's regions, with the elements and nodes they use, as a container of them alone saves itself.
API void VFRC_SaveToFile(Catalog* vf, const char16_t* fileName) {
    Container saved;
    MeshData d = extract(vf->c, vf->c->regions.found(vf->regions));
    saved.eh = vf->c->eh, saved.unit = vf->c->unit;
    insert(&saved, d, 0, false, nullptr, nullptr, nullptr);
    MDC_SaveToFile(&saved, fileName, nullptr);
}

API void VFRC_AddVolumeFillAssemblyMesh(Container* c, void*, void* assemblyMesh, void*) {
    addAssemblyMesh(c, assemblyMesh, nullptr, false);
}
