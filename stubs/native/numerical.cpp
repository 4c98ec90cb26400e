// Stand-in for Melmedex.Meshing.InterfaceWrapper.dll: numerical meshes, their independent regions, and
// independent nodes.
#include "model.h"
#include <algorithm>
#include <cmath>

namespace {
// An independent region of nm: newId when non-zero (an id in use is an error), else the largest id + 1.
bool idFree(NumMesh* nm, uint64_t newId) {
    if (newId && nm->c->regions.find(newId)) {
        fail(handlerOf(nm), "Region id " + std::to_string(newId) + " is in use");
        return false;
    }
    return true;
}

Region* independent(NumMesh* nm, uint64_t newId, std::vector<uint64_t> nodes, std::vector<uint64_t> elems) {
    return idFree(nm, newId) ? newRegion(nm->c, newId, kIndependent, nodes, elems, nm) : nullptr;
}

Region* source(NumMesh* nm, uint64_t id) { return regionOrFail(nm->c, handlerOf(nm), id); }

// The regions named by n ids, or an empty list (with an error) when one does not exist.
std::vector<Region*> sources(NumMesh* nm, int32_t n, const uint64_t* ids) {
    std::vector<Region*> r;
    for (int32_t i = 0; i < n; ++i)
        if (Region* s = source(nm, ids[i])) r.push_back(s);
        else return {};
    return r;
}

uint64_t pointNode(Region* point) {
    auto nodes = regionNodes(point->c, *point);
    return nodes.empty() ? 0 : *nodes.begin();
}

// A node of the numerical meshes at that point, with the largest node id + 1.
Node* newNode(Container* c, double x, double y, double z) {
    Node n;
    n.id = c->nodes.maxId() + 1, n.x = x, n.y = y, n.z = z, n.numerical = true;
    return c->nodes.add(std::move(n));
}

uint64_t newElement(NumMesh* nm, int type, std::vector<uint64_t> nodes) {
    Element e;
    e.id = nm->c->elems.maxId() + 1, e.type = type, e.nodes = nodes, e.numerical = true, e.c = nm->c;
    nm->elems.push_back(e.id);
    return nm->c->elems.add(std::move(e))->id;
}

bool near(Container* c, const std::set<uint64_t>& nodes, const std::vector<Node*>& others, double tolerance) {
    for (uint64_t id : nodes)
        if (Node* n = c->nodes.find(id))
            for (Node* o : others)
                if (std::hypot(n->x - o->x, n->y - o->y, n->z - o->z) <= tolerance) return true;
    return false;
}

// The elements of from that have a node within tolerance of a node of to.
std::vector<uint64_t> nearElements(Container* c, const std::vector<Region*>& from, const std::vector<Region*>& to, double tolerance) {
    std::vector<Node*> others;
    for (Region* r : to)
        for (uint64_t id : regionNodes(c, *r))
            if (Node* n = c->nodes.find(id)) others.push_back(n);
    std::vector<uint64_t> r;
    for (Region* region : from)
        for (uint64_t id : region->elems)
            if (Element* e = c->elems.find(id))
                if (near(c, std::set<uint64_t>(e->nodes.begin(), e->nodes.end()), others, tolerance)) r.push_back(id);
    return r;
}

bool isIndependentOf(NumMesh* nm, uint64_t id) {
    if (std::count(nm->regions.begin(), nm->regions.end(), id)) return true;
    fail(handlerOf(nm), "Region " + std::to_string(id) + " is not an independent region of this numerical mesh");
    return false;
}
}  // namespace

API RegionIterator* ACMONumericalMesh_IndependentRegions(NumMesh* nm) {
    return regionIterator(nm->c, nm->c->regions.found(nm->regions));
}

API Catalog* ACMONumericalMesh_RegionCatalog(NumMesh* nm) {
    nm->c->catalogs.push_back(std::make_unique<Catalog>(Catalog{nm->c, nm->regions}));
    return nm->c->catalogs.back().get();
}

API Region* ACMONumericalMesh_CreateIndependentMeshRegion(NumMesh* nm, int32_t type, int32_t n, const int32_t* entities, uint64_t newId) {
    if (!idFree(nm, newId)) return nullptr;
    return entityRegion(nm->c, handlerOf(nm), type, std::vector<uint64_t>(entities, entities + n), newId, kIndependent, nm);
}

// FullRegion (1): a copy of the region (its nodes and elements); PointRegion (2): its nodes.
API Region* ACMONumericalMesh_CreateOverlayMeshRegion(NumMesh* nm, uint64_t id, int32_t regionType, uint64_t newId) {
    Region* r = source(nm, id);
    if (!r) return nullptr;
    auto nodes = regionNodes(nm->c, *r);
    return regionType == 1 ? independent(nm, newId, r->nodes, r->elems) : independent(nm, newId, {nodes.begin(), nodes.end()}, {});
}

API Region* ACMONumericalMesh_CreateAugmentedOverlayMeshRegion(NumMesh* nm, uint64_t underneathId, uint64_t pointId, uint64_t newId) {
    Region *under = source(nm, underneathId), *point = under ? source(nm, pointId) : nullptr;
    if (!point) return nullptr;
    auto nodes = regionNodes(nm->c, *point);
    return independent(nm, newId, {nodes.begin(), nodes.end()}, under->elems);
}

// The underneath region's elements with each listed node replaced by the node of the matching point region;
// with newElements a changed element is a new element, else it is changed in place.
API Region* ACMONumericalMesh_CreateBeamOverlayMeshRegion(NumMesh* nm, uint64_t underneathId, int32_t n, const uint64_t* nodeIds,
                                                          const uint64_t* pointRegionIds, int32_t newElements, uint64_t newId) {
    Region* under = source(nm, underneathId);
    std::vector<Region*> points = sources(nm, n, pointRegionIds);
    if (!under || (int32_t)points.size() != n || !idFree(nm, newId)) return nullptr;
    std::map<uint64_t, uint64_t> replace;
    for (int32_t i = 0; i < n; ++i) replace[nodeIds[i]] = pointNode(points[i]);
    std::vector<uint64_t> elems;
    for (uint64_t id : under->elems) {
        Element* e = nm->c->elems.find(id);
        if (!e) continue;
        std::vector<uint64_t> nodes = e->nodes;
        for (auto& node : nodes)
            if (replace.count(node)) node = replace[node];
        if (nodes != e->nodes && newElements) id = newElement(nm, e->type, nodes);
        else e->nodes = nodes;
        elems.push_back(id);
    }
    return independent(nm, newId, {}, elems);
}

// The point region's node plus the entities: nodes for NoOverlay (0) and OverlaySpider (2), 2-D elements for
// OverlayFaces (1).
API Region* ACMONumericalMesh_CreateConnectorPointMeshRegion(NumMesh* nm, int32_t type, uint64_t pointId, int32_t n,
                                                             const int32_t* entities, uint64_t newId) {
    Region* point = source(nm, pointId);
    if (!point || !idFree(nm, newId)) return nullptr;
    Region* r = entityRegion(nm->c, handlerOf(nm), type == 1 ? 2 : 0, std::vector<uint64_t>(entities, entities + n), newId,
                             kIndependent, nm);
    if (r) r->nodes.insert(r->nodes.begin(), pointNode(point));
    return r;
}

API Region* ACMONumericalMesh_SetConnectorPointPinBall(NumMesh* nm, uint64_t regionId, double x, double y, double z, double radius) {
    Region* r = source(nm, regionId);
    if (!r) return nullptr;
    r->nodes.clear(), r->elems.clear();
    for (Node* n : nm->c->nodes.where([&](Node& n) { return std::hypot(n.x - x, n.y - y, n.z - z) <= radius; }))
        r->nodes.push_back(n->id);
    return r;
}

API Region* ACMONumericalMesh_CreateInterfaceMeshRegions(NumMesh* nm, int32_t nSource, const uint64_t* sourceIds, int32_t nTarget,
                                                         const uint64_t* targetIds, double trimTolerance, int32_t isSymmetric,
                                                         int32_t nRegionCount, const uint64_t* newRegionIds) {
    auto from = sources(nm, nSource, sourceIds), to = sources(nm, nTarget, targetIds);
    uint64_t newId = nRegionCount > 0 ? newRegionIds[0] : 0;
    if ((int32_t)from.size() != nSource || (int32_t)to.size() != nTarget || !idFree(nm, newId)) return nullptr;
    auto sourceSide = nearElements(nm->c, from, to, trimTolerance), targetSide = nearElements(nm->c, to, from, trimTolerance);
    std::vector<uint64_t> both = sourceSide;
    both.insert(both.end(), targetSide.begin(), targetSide.end());
    Region* r = independent(nm, newId, {}, isSymmetric ? both : sourceSide);
    r->isInterface = true, r->sourceSide = sourceSide, r->targetSide = targetSide;
    r->sourceRegions.assign(sourceIds, sourceIds + nSource);
    return r;
}

// Both (0), Source (1) or Target (2) side; SourceSymmetry (3) and TargetSymmetry (4) as Source and Target;
// AllSourceElements (5), every element of the source regions.
API void ACMONumericalMesh_ChangeInterfaceMeshRegionsActiveElements(NumMesh* nm, uint64_t id, int32_t returnType) {
    Region* r = source(nm, id);
    if (r && !r->isInterface) fail(handlerOf(nm), "Region " + std::to_string(id) + " is not an interface region");
    if (!r || !r->isInterface) return;
    std::vector<uint64_t> elems = returnType == 5 ? std::vector<uint64_t>() : returnType % 2 == 1 ? r->sourceSide : r->targetSide;
    if (returnType == 0) elems.insert(elems.begin(), r->sourceSide.begin(), r->sourceSide.end());
    if (returnType == 5)
        for (Region* s : nm->c->regions.found(r->sourceRegions)) elems.insert(elems.end(), s->elems.begin(), s->elems.end());
    std::sort(elems.begin(), elems.end());
    r->elems.assign(elems.begin(), std::unique(elems.begin(), elems.end()));
}

API Region* ACMONumericalMesh_CreateFSIMeshRegion(NumMesh* nm, int32_t n, const uint64_t* sourceIds, uint64_t newId) {
    auto from = sources(nm, n, sourceIds);
    if ((int32_t)from.size() != n) return nullptr;
    std::vector<uint64_t> faces;
    for (Region* s : from)
        for (uint64_t id : s->elems)
            if (Element* e = nm->c->elems.find(id))
                if (dimensionOf(e->type) == 2) faces.push_back(id);
    return independent(nm, newId, {}, faces);
}

API Region* ACMONumericalMesh_CreateSectionExpansionMeshRegion(NumMesh* nm, uint64_t sourceId, uint64_t newId) {
    Region* s = source(nm, sourceId);
    return s ? independent(nm, newId, s->nodes, s->elems) : nullptr;
}

API Region* ACMONumericalMesh_CreateConnectorMeshRegion(NumMesh* nm, uint64_t id1, uint64_t id2, uint64_t newId) {
    Region *a = source(nm, id1), *b = a ? source(nm, id2) : nullptr;
    if (!b) return nullptr;
    auto nodes = regionNodes(nm->c, *a), more = regionNodes(nm->c, *b);
    nodes.insert(more.begin(), more.end());
    return independent(nm, newId, {nodes.begin(), nodes.end()}, {});
}

API Region* ACMONumericalMesh_CreatePointMeshRegionOnExistingNode(NumMesh* nm, uint64_t nodeId, int32_t createElement, uint64_t newId) {
    if (!nm->c->nodes.find(nodeId)) fail(handlerOf(nm), "No node " + std::to_string(nodeId));
    if (!nm->c->nodes.find(nodeId) || !idFree(nm, newId)) return nullptr;
    if (createElement) return independent(nm, newId, {}, {newElement(nm, 0, {nodeId})});
    return independent(nm, newId, {nodeId}, {});
}

API Region* ACMONumericalMesh_CreatePointMeshRegion(NumMesh* nm, double x, double y, double z, int32_t createElement, uint64_t newId) {
    if (!idFree(nm, newId)) return nullptr;
    Node* node = newNode(nm->c, x, y, z);
    nm->nodes.push_back(node->id);
    return ACMONumericalMesh_CreatePointMeshRegionOnExistingNode(nm, node->id, createElement, newId);
}

API void ACMONumericalMesh_AddIndependentMeshRegion(NumMesh* nm, uint64_t id) {
    Region* r = source(nm, id);
    if (!r || r->nm == nm) return;
    if (r->nm) r->nm->regions.erase(std::remove(r->nm->regions.begin(), r->nm->regions.end(), id), r->nm->regions.end());
    r->nm = nm;
    nm->regions.push_back(id);
}

API void ACMONumericalMesh_RemoveIndependentMeshRegion(NumMesh* nm, uint64_t id) {
    if (!isIndependentOf(nm, id)) return;
    nm->regions.erase(std::remove(nm->regions.begin(), nm->regions.end(), id), nm->regions.end());
    nm->c->regions.find(id)->nm = nullptr;
}

API void ACMONumericalMesh_DeleteIndependentMeshRegion(NumMesh* nm, uint64_t id) {
    if (isIndependentOf(nm, id)) eraseRegion(nm->c, id);
}

API Node* MDC_CreateIndependentNode(NumHandle* h, double x, double y, double z) {
    Node* node = newNode(h->c, x, y, z);
    h->c->independentNodes.insert(node->id);
    return node;
}

API int32_t MDC_DeleteIndependentNode(NumHandle* h, int32_t id) {
    if (!h->c->independentNodes.erase(id)) return 0;
    h->c->nodes.byId.erase(id);
    return 1;
}

API Region* MDC_GetIndependentMeshRegion(NumHandle* h, uint64_t id) {
    Region* r = h->c->regions.find(id);
    return r && r->nm ? r : nullptr;
}
