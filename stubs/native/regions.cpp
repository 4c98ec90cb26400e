// Stand-in for Melmedex.Meshing.InterfaceWrapper.dll: regions, their iterators and topology, component
// regions, region catalogs, assembly meshes added with changed ids or as region topology, defeatured ids.
#include "model.h"
#include <algorithm>

namespace {
std::vector<Region*> ofKind(Container* c, int kind) {
    return c->regions.where([&](Region& r) { return r.kind == kind; });
}

NativeList* listOf(const std::vector<uint64_t>& ids) {
    NativeList* list = new NativeList();
    list->items.assign(ids.begin(), ids.end());
    return list;
}

Catalog* catalogOf(IRegionCatalog* rc) {
    void* p = nullptr;
    if (rc) rc->AsIntPtr(&p);
    return static_cast<Catalog*>(p);
}

// Copies a catalog's regions, with their elements and nodes, into c; returns how many it added.
uint32_t addCatalog(Container* c, IRegionCatalog* rc) {
    Catalog* cat = catalogOf(rc);
    if (!cat) {
        fail(c->eh, "No region catalog");
        return 0;
    }
    std::vector<Region*> regions = cat->c->regions.found(cat->regions);
    MeshData d = extract(cat->c, regions);
    insert(c, d, 0, true, nullptr, nullptr, nullptr);
    return (uint32_t)regions.size();
}

// Copies what the owner's assembly mesh brought into c as a new assembly mesh, and appends the new ids of
// its part and component regions to the two lists.
uint32_t addOwnersMesh(Container* c, Container* owner, uint32_t asmId, IListCpp* parts, IListCpp* components) {
    AsmMesh* a = asmMesh(owner, asmId);
    if (!a) {
        fail(c->eh, "No assembly mesh " + std::to_string(asmId));
        return 0;
    }
    MeshData d = extract(owner, owner->regions.where([&](Region& r) { return r.asmId == asmId; }));
    d.nodes.clear(), d.elems.clear();
    for (Node* n : owner->nodes.where([&](Node& n) { return n.asmId == asmId; })) d.nodes.push_back(*n);
    for (Element* e : owner->elems.where([&](Element& e) { return e.asmId == asmId; })) d.elems.push_back(*e);
    d.defeatured = a->defeatured;
    std::vector<Region*> added;
    uint32_t id = addAsAssemblyMesh(c, d, nullptr, false, &added);
    for (Region* r : added)
        if (r->kind == kPart || r->kind == kComponent) (r->kind == kPart ? parts : components)->Add((int64_t)r->id);
    return id;
}

NativeList* defeatured(Container* c) {
    NativeList* list = new NativeList();
    for (AsmMesh& a : c->asmMeshes) list->items.insert(list->items.end(), a.defeatured.begin(), a.defeatured.end());
    return list;
}
}  // namespace

API Region* MDC_Region(Container* c, uint64_t id) { return c->regions.find(id); }
API RegionIterator* MDC_PrincipalRegions(Container* c) { return regionIterator(c, ofKind(c, kPrincipal)); }
API RegionIterator* MDC_PartRegions(Container* c) { return regionIterator(c, ofKind(c, kPart)); }
API RegionIterator* MDC_ComponentRegions(Container* c) { return regionIterator(c, ofKind(c, kComponent)); }

// The principal regions that share an element or a node with the component region.
API RegionIterator* MDC_AssociatedPrincipalRegions(Container* c, uint64_t componentId) {
    Region* component = regionOrFail(c, c->eh, componentId);
    if (!component) return nullptr;
    std::set<uint64_t> nodes = regionNodes(c, *component), elems(component->elems.begin(), component->elems.end());
    std::vector<Region*> r;
    for (Region* p : ofKind(c, kPrincipal)) {
        auto n = regionNodes(c, *p);
        if (std::any_of(p->elems.begin(), p->elems.end(), [&](uint64_t e) { return elems.count(e) > 0; }) ||
            std::any_of(n.begin(), n.end(), [&](uint64_t id) { return nodes.count(id) > 0; }))
            r.push_back(p);
    }
    return regionIterator(c, r);
}

API uint64_t IMeshRegionIterator_Count(RegionIterator* it) { return it->items.size(); }
API bool IMeshRegionIterator_Next(RegionIterator* it) { return it->next(); }
API Region* IMeshRegionIterator_Current(RegionIterator* it) { return it->current() ? *it->current() : nullptr; }
API void IMeshRegionIterator_Reset(RegionIterator* it) { it->pos = -1; }

API uint64_t IMeshRegion_Id(Region* r) { return r->id; }
API uint64_t IMeshRegion_ACMOId(Region* r) { return r->acmo; }
API char16_t* IMeshRegion_Name(Region* r) { return toBstr(r->name); }

API uint16_t IMeshRegion_Dimension(Region* r) { return (uint16_t)regionDimension(r); }

API RegionIterator* IMeshRegion_GetBounds(Region* r) {
    std::vector<uint64_t> children;
    for (auto& ch : r->children) children.push_back(ch.first);
    return regionIterator(r->c, r->c->regions.found(children));
}

API void IMeshRegion_GetOrientedBounds(Region* r, uint64_t** ids, int32_t** senses) {
    r->boundIds.clear(), r->boundSenses.clear();
    auto sorted = r->children;
    std::sort(sorted.begin(), sorted.end());
    for (auto& ch : sorted)
        if (r->c->regions.find(ch.first)) r->boundIds.push_back(ch.first), r->boundSenses.push_back(ch.second);
    *ids = r->boundIds.data(), *senses = r->boundSenses.data();
}

API Mesh* IMeshRegion_Mesh(Region* r) {
    if (!r->mesh) r->mesh.reset(new Mesh{r->c, r, false, false, {}, {}, nullptr});
    return r->mesh.get();
}

API RegionIterator* IMeshRegionTopology_PrincipalRegions(Topology* t) { return regionIterator(t->c, ofKind(t->c, kPrincipal)); }
API Region* IMeshRegionTopology_Region(Topology* t, uint64_t id) { return regionOrFail(t->c, handlerOf(t), id); }

API void IMeshRegionTopology_OrientedChildren(Topology* t, uint64_t id, IListCpp** ids, IListCpp** senses) {
    if (Region* r = regionOrFail(t->c, handlerOf(t), id))
        for (auto& ch : r->children) (*ids)->Add((int64_t)ch.first), (*senses)->Add(ch.second);
}

API void IMeshRegionTopology_OrientedParents(Topology* t, uint64_t id, IListCpp** ids, IListCpp** senses) {
    if (!regionOrFail(t->c, handlerOf(t), id)) return;
    for (auto& p : t->c->regions.byId)
        for (auto& ch : p.second->children)
            if (ch.first == id) (*ids)->Add((int64_t)p.first), (*senses)->Add(ch.second);
}

API uint64_t MDC_GetOffsetRegionId(Container* c, uint64_t sourceId) {
    if (!c->asmMeshes.empty()) return sourceId + c->asmMeshes.back().regionOffset;
    fail(c->eh, "No assembly mesh has been added");
    return 0;
}

API void MDC_GetAcmoToMdcRegionRelations(Container* c, void** acmoIds, void** mdcIds, void** dimensions) {
    auto* acmo = new AnsColl<uint32_t>();
    auto* mdc = new AnsColl<uint32_t>();
    auto* dims = new AnsColl<int32_t>();
    for (Region* r : c->regions.where([](Region& r) { return r.asmId && r.acmo; })) {
        acmo->items.push_back((uint32_t)r->acmo);
        mdc->items.push_back((uint32_t)r->id);
        dims->items.push_back(regionDimension(r));
    }
    *acmoIds = acmo, *mdcIds = mdc, *dimensions = dims;
}

API uint32_t MDC_AddAssemblyMesh_WithChangedIds(Container* c, void* assemblyMesh, void*, void*, int32_t,
                                                int32_t generateComponents, void* changedIds) {
    auto renames = readRenames(changedIds);
    return addAssemblyMesh(c, assemblyMesh, &renames, generateComponents != 0);
}

API uint32_t MDCPM_AddACMOMeshToRegionTopology(Container* c, void* assemblyMesh, void*, int32_t, int32_t generateComponents,
                                               void*, int32_t, void* modifiedEntities) {
    auto renames = readRenames(modifiedEntities);
    return addAssemblyMesh(c, assemblyMesh, &renames, generateComponents != 0);
}

API uint32_t MDC_ProcessLegacyGeneratedMesh(Container* c, void* assemblyMesh, void*, void*, uint32_t) {
    return addAssemblyMesh(c, assemblyMesh, nullptr, false);
}

API Region* MDC_CreateComponentMeshRegion(Container* c, int32_t type, int32_t n, const int32_t* entities) {
    return entityRegion(c, c->eh, type, std::vector<uint64_t>(entities, entities + n), 0, kComponent, nullptr);
}

// Modes 1 and 2: the elements of the highest dimension with any, resp. all, of their nodes in the list;
// modes 3 and 4: the 2-D elements likewise.
API Region* MDC_CreateComponentMeshRegionFromNodes(Container* c, Mesh* context, IListCpp* nodeList, int32_t mode) {
    Mesh* m = context ? context : &c->mesh;
    auto list = readList(nodeList);
    std::set<uint64_t> nodes(list.begin(), list.end());
    std::vector<Element*> elems;
    int top = 0;
    for (uint64_t id : meshElems(m))
        if (Element* e = c->elems.find(id)) elems.push_back(e), top = std::max(top, dimensionOf(e->type));
    int dimension = mode <= 2 ? top : 2;
    bool all = mode == 2 || mode == 4;
    std::vector<uint64_t> picked;
    for (Element* e : elems) {
        auto in = [&](uint64_t n) { return nodes.count(n) > 0; };
        if (dimensionOf(e->type) == dimension &&
            (all ? std::all_of(e->nodes.begin(), e->nodes.end(), in) : std::any_of(e->nodes.begin(), e->nodes.end(), in)))
            picked.push_back(e->id);
    }
    return picked.empty() ? nullptr : newRegion(c, 0, kComponent, {}, picked, nullptr);
}

API IListCpp* MDC_GetMeshComponents(Container* c, uint32_t asmId) {
    if (!asmMesh(c, asmId)) {
        fail(c->eh, "No assembly mesh " + std::to_string(asmId));
        return nullptr;
    }
    std::vector<uint64_t> ids;
    for (Region* r : ofKind(c, kComponent))
        if (r->asmId == asmId) ids.push_back(r->id);
    return listOf(ids);
}

API Catalog* MDC_RegionCatalog(Container* c) {
    c->catalogs.push_back(std::make_unique<Catalog>(Catalog{c, c->regions.ids()}));
    return c->catalogs.back().get();
}

API int32_t MDC_AddRegionCatalog(Container* c, IRegionCatalog* rc, void*, void*) { return addCatalog(c, rc) > 0; }
API uint32_t MDCPM_AddRegionCatalogToRegionTopology(Container* c, IRegionCatalog* rc, void*, void*, int32_t) { return addCatalog(c, rc); }

API void MDC_AddACMOMeshAsRegionTopology(Container* c, void*, void*, Container* owner, uint32_t asmId, IListCpp* parts,
                                         IListCpp* components) {
    addOwnersMesh(c, owner, asmId, parts, components);
}

API uint32_t MDCPM_AddACMOMeshAsRegionTopology(Container* c, void*, Container* owner, uint32_t asmId, IListCpp* parts,
                                               IListCpp* components) {
    return addOwnersMesh(c, owner, asmId, parts, components);
}

API IListCpp* MDC_GetDefeaturedTopologyOnBRep(Container* c, void*) { return defeatured(c); }
API IListCpp* MDC_GetDefeaturedTopologyOnPmPartMgr(Container* c, void*) { return defeatured(c); }

API int32_t MDC_HasTopologyBeenDefeatured(Container* c, uint32_t id) {
    for (AsmMesh& a : c->asmMeshes)
        if (std::count(a.defeatured.begin(), a.defeatured.end(), id)) return 1;
    return 0;
}
