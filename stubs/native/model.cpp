// Stand-in for Melmedex.Meshing.InterfaceWrapper.dll: the model's shared helpers, the exception handlers,
// and the container's core (create, free, assembly meshes, units, save and load).
#include "model.h"
#include <algorithm>
#include <cctype>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <iomanip>
#include <mutex>
#include <sstream>

namespace {
const char* const kTypeNames[] = {"kPoint0", "kLine2", "kLine3", "kBeam3", "kBeam4", "kTri3", "kTri6", "kQuad4",
    "kQuad8", "kTet4", "kTet10", "kHex8", "kHex20", "kWedge6", "kWedge15", "kPyramid5", "kPyramid13",
    "kGroupTopology", "kPolygon", "kPolyhedron"};
const int kNodeCounts[] = {1, 2, 3, 3, 4, 3, 6, 4, 8, 4, 10, 8, 20, 6, 15, 5, 13, 0, 0, 0};
const int kCornerCounts[] = {1, 2, 2, 2, 2, 3, 3, 4, 4, 4, 4, 8, 8, 6, 6, 5, 5, 0, 0, 0};
const int kDimensions[] = {0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 3, 3, 3, 3, 0, 2, 3};
const std::pair<int, const char*> kUnits[] = {{0, "MKS"}, {1, "CGS"}, {2, "NMM"}, {3, "BFT"}, {4, "BIN"}, {9, "UKS"}, {10, "NKS"}};
const char* const kKinds[] = {"principal", "part", "component", "independent"};
const GUID IID_IAssemblyMesh = {0x38193437, 0x6561, 0x4de7, {0xac, 0xad, 0x23, 0x96, 0xac, 0xe9, 0xb0, 0xd0}};
const GUID IID_IAnsUINTUINTPairColl = {0xf4046133, 0xc8d5, 0x45de, {0xaa, 0x1b, 0x7d, 0x67, 0x3b, 0xf8, 0x58, 0x98}};

std::mutex handlersLock;
std::set<Handler*> liveHandlers;

template <class I> I* query(void* unknown, const GUID& iid) {
    void* p = nullptr;
    if (!unknown || static_cast<IUnknown*>(unknown)->QueryInterface(&iid, &p) != 0) return nullptr;
    return static_cast<I*>(p);
}

int lookup(const char* const* names, int n, const std::string& name) {
    for (int i = 0; i < n; ++i)
        if (name == names[i]) return i;
    return -1;
}

int unitByName(const std::string& name) {
    for (auto& u : kUnits)
        if (name == u.second) return u.first;
    return -2;
}

const char* unitName(int unit) {
    for (auto& u : kUnits)
        if (unit == u.first) return u.second;
    return "MKS";
}

void clear(Container* c) {
    c->nodes.byId.clear();
    c->elems.byId.clear();
    c->regions.byId.clear();
    c->asmMeshes.clear();
    c->independentNodes.clear();
    for (auto& nm : c->numMeshes) nm->regions.clear(), nm->nodes.clear(), nm->elems.clear();
}

// Reads lists of ids, each after its word, up to the end of the line.
bool readIds(std::istream& s, const std::map<std::string, std::vector<uint64_t>*>& lists) {
    std::vector<uint64_t>* into = nullptr;
    for (std::string word; s >> word;) {
        if (lists.count(word)) into = lists.at(word);
        else if (into && isdigit((unsigned char)word[0])) into->push_back(std::stoull(word));
        else return false;
    }
    return true;
}

void writeIds(std::ostream& o, const char* word, const std::vector<uint64_t>& ids) {
    o << ' ' << word;
    for (uint64_t id : ids) o << ' ' << id;
}

bool writeFile(Container* c, const std::string& path, const std::string& text) {
    std::ofstream o(path);
    if (o << text) return true;
    fail(c->eh, "Cannot write " + path);
    return false;
}
}  // namespace

void fail(Handler* h, const std::string& message) {
    std::lock_guard<std::mutex> g(handlersLock);
    if (liveHandlers.count(h)) h->message = message;
}

int nodeCount(int type) { return type >= 0 && type < 20 ? kNodeCounts[type] : -1; }
int cornerCount(int type) { return type >= 0 && type < 20 ? kCornerCounts[type] : 0; }
int dimensionOf(int type) { return type >= 0 && type < 20 ? kDimensions[type] : 0; }

std::string fromBstr(const char16_t* b) {
    std::string s;
    if (!b) return s;
    uint32_t n = reinterpret_cast<const uint32_t*>(b)[-1] / 2;
    for (uint32_t i = 0; i < n; ++i) {
        char16_t ch = b[i];
        if (ch < 0x80) s += (char)ch;
        else if (ch < 0x800) s += (char)(0xC0 | ch >> 6), s += (char)(0x80 | (ch & 0x3F));
        else s += (char)(0xE0 | ch >> 12), s += (char)(0x80 | (ch >> 6 & 0x3F)), s += (char)(0x80 | (ch & 0x3F));
    }
    return s;
}

char16_t* toBstr(const std::string& s) {
    std::u16string u;
    for (size_t i = 0; i < s.size(); ++i) {
        unsigned char ch = s[i];
        if (ch < 0x80) u += ch;
        else if (ch < 0xE0 && i + 1 < s.size()) u += (char16_t)((ch & 0x1F) << 6 | (s[i + 1] & 0x3F)), i += 1;
        else if (i + 2 < s.size()) u += (char16_t)((ch & 0x0F) << 12 | (s[i + 1] & 0x3F) << 6 | (s[i + 2] & 0x3F)), i += 2;
    }
    char* block = static_cast<char*>(malloc(4 + 2 * u.size() + 2));
    *reinterpret_cast<uint32_t*>(block) = (uint32_t)(2 * u.size());
    memcpy(block + 4, u.c_str(), 2 * u.size() + 2);
    return reinterpret_cast<char16_t*>(block + 4);
}

void freeBstr(char16_t* b) {
    if (b) free(reinterpret_cast<char*>(b) - 4);
}

std::vector<int64_t> readList(IListCpp* list) {
    std::vector<int64_t> r;
    int32_t n = 0;
    if (list) list->get_Count(&n);
    for (int32_t i = 0; i < n; ++i) {
        int64_t v = 0;
        list->Item(i, &v);
        r.push_back(v);
    }
    return r;
}

std::map<uint64_t, uint64_t> readRenames(void* pairColl) {
    std::map<uint64_t, uint64_t> r;
    auto* coll = query<IAnsUINTUINTPairColl>(pairColl, IID_IAnsUINTUINTPairColl);
    if (!coll) return r;
    uint32_t n = 0;
    coll->get_Count(&n);
    for (uint32_t i = 1; i <= n; ++i) {
        uint32_t first = 0, second = 0;
        coll->Item(i, &first, &second);
        r[first] = second;
    }
    coll->Release();
    return r;
}

bool readFile(const std::string& path, Handler* h, int& unit, std::vector<Group>& groups) {
    std::ifstream in(path);
    if (!in) {
        fail(h, "Cannot open " + path);
        return false;
    }
    groups.assign(1, Group());
    std::string line, word;
    for (int number = 1; std::getline(in, line); ++number) {
        std::istringstream s(line);
        if (!(s >> word) || word[0] == '#') continue;
        MeshData& d = groups.back().data;
        bool ok = true;
        if (word == "units") {
            s >> word;
            ok = (unit = unitByName(word)) != -2;
        } else if (word == "node") {
            Node n;
            ok = (bool)(s >> n.id >> n.x >> n.y >> n.z);
            d.nodes.push_back(n);
        } else if (word == "element") {
            Element e;
            ok = (bool)(s >> e.id >> word) && (e.type = lookup(kTypeNames, 20, word)) >= 0;
            for (uint64_t id; s >> id;) e.nodes.push_back(id);
            ok = ok && !e.nodes.empty() && (nodeCount(e.type) == 0 || (size_t)nodeCount(e.type) == e.nodes.size());
            d.elems.push_back(e);
        } else if (word == "region") {
            RegionData r;
            ok = (bool)(s >> r.id >> r.acmo >> word >> r.name) && (r.kind = lookup(kKinds, 4, word)) >= 0 &&
                 readIds(s, {{"node", &r.nodes}, {"element", &r.elems}});
            std::sort(r.nodes.begin(), r.nodes.end()), std::sort(r.elems.begin(), r.elems.end());
            d.regions.push_back(r);
        } else if (word == "interface") {
            RegionData* r = d.regions.empty() ? nullptr : &d.regions.back();
            ok = r && readIds(s, {{"regions", &r->sourceRegions}, {"source", &r->sourceSide}, {"target", &r->targetSide}});
            if (ok) r->isInterface = true;
        } else if (word == "child") {
            uint64_t parent, child;
            int sense;
            ok = (bool)(s >> parent >> child >> sense);
            for (auto& r : d.regions)
                if (ok && r.id == parent) r.children.emplace_back(child, sense), parent = 0;
            ok = ok && parent == 0;
        } else if (word == "defeatured") {
            for (uint64_t id; s >> id;) d.defeatured.push_back(id);
        } else if (word == "mesh") {
            groups.emplace_back();
            groups.back().kind = Group::kMesh;
            ok = (bool)(s >> groups.back().asmId >> groups.back().regionOffset);
        } else if (word == "numerical") {
            groups.emplace_back();
            groups.back().kind = Group::kNumerical;
        } else {
            ok = false;
        }
        if (!ok) {
            fail(h, path + ":" + std::to_string(number) + ": cannot read '" + line + "'");
            return false;
        }
    }
    return true;
}

uint32_t readAssemblyMeshFile(void* assemblyMesh, Handler* h, MeshData& data, int& unit) {
    auto* mesh = query<IAssemblyMesh>(assemblyMesh, IID_IAssemblyMesh);
    if (!mesh) {
        fail(h, "Not an assembly mesh");
        return 0;
    }
    char16_t* root = nullptr;
    mesh->get_FileRoot(&root);
    mesh->Release();
    std::string path = fromBstr(root) + ".mesh";
    freeBstr(root);
    std::vector<Group> groups;
    if (!root) fail(h, "The assembly mesh has not been resumed");
    if (!root || !readFile(path, h, unit, groups)) return 0;
    data = std::move(groups[0].data);
    return 1;
}

uint64_t insert(Container* c, MeshData& d, uint32_t asmId, bool offset, const std::map<uint64_t, uint64_t>* renames,
                NumMesh* nm, std::vector<Region*>* added) {
    uint64_t nOff = offset ? c->nodes.maxId() : 0, eOff = offset ? c->elems.maxId() : 0, rOff = offset ? c->regions.maxId() : 0;
    for (Node n : d.nodes) {
        n.id += nOff, n.asmId = asmId, n.numerical = nm != nullptr;
        if (nm) nm->nodes.push_back(n.id);
        c->nodes.add(std::move(n));
    }
    for (Element e : d.elems) {
        e.id += eOff, e.asmId = asmId, e.numerical = nm != nullptr, e.c = c;
        for (auto& n : e.nodes) n += nOff;
        if (nm) nm->elems.push_back(e.id);
        c->elems.add(std::move(e));
    }
    for (RegionData& data : d.regions) {
        Region r;
        static_cast<RegionData&>(r) = data;
        r.id += rOff, r.c = c, r.asmId = asmId, r.nm = nm, r.isInterface = r.isInterface && !offset;   // a copy is a plain region
        if (renames && renames->count(r.acmo)) r.acmo = renames->at(r.acmo);
        for (auto& n : r.nodes) n += nOff;
        for (auto& e : r.elems) e += eOff;
        for (auto& ch : r.children) ch.first += rOff;
        if (nm) nm->regions.push_back(r.id);
        Region* p = c->regions.add(std::move(r));
        if (added) added->push_back(p);
    }
    return rOff;
}

uint32_t addAsAssemblyMesh(Container* c, MeshData& d, const std::map<uint64_t, uint64_t>* renames, bool generateComponents,
                           std::vector<Region*>* added) {
    std::vector<Region*> regions;
    AsmMesh a{c->nextAsmId++, 0, d.defeatured};
    a.regionOffset = insert(c, d, a.id, true, renames, nullptr, &regions);
    c->asmMeshes.push_back(a);
    for (size_t i = 0, n = regions.size(); generateComponents && i < n; ++i) {
        if (regions[i]->kind != kPrincipal) continue;
        Region* r = newRegion(c, 0, kComponent, regions[i]->nodes, regions[i]->elems, nullptr);
        r->asmId = a.id, r->name = regions[i]->name;
        regions.push_back(r);
    }
    if (added) *added = regions;
    return a.id;
}

AsmMesh* asmMesh(Container* c, uint32_t id) {
    auto it = std::find_if(c->asmMeshes.begin(), c->asmMeshes.end(), [&](AsmMesh& a) { return a.id == id; });
    return it == c->asmMeshes.end() ? nullptr : &*it;
}

uint32_t addAssemblyMesh(Container* c, void* assemblyMesh, const std::map<uint64_t, uint64_t>* renames, bool generateComponents) {
    MeshData d;
    int unit = -2;
    if (!readAssemblyMeshFile(assemblyMesh, c->eh, d, unit)) return 0;
    if (unit != -2) c->unit = unit;
    return addAsAssemblyMesh(c, d, renames, generateComponents, nullptr);
}

std::set<uint64_t> regionNodes(Container* c, const RegionData& r) {
    std::set<uint64_t> s(r.nodes.begin(), r.nodes.end());
    for (uint64_t id : r.elems)
        if (Element* e = c->elems.find(id)) s.insert(e->nodes.begin(), e->nodes.end());
    return s;
}

int regionDimension(Region* r) {
    int d = 0;
    for (uint64_t id : r->elems)
        if (Element* e = r->c->elems.find(id)) d = std::max(d, dimensionOf(e->type));
    return d;
}

MeshData extract(Container* c, const std::vector<Region*>& regions) {
    MeshData d;
    std::set<uint64_t> nodes, elems, ids;
    for (Region* r : regions) {
        auto n = regionNodes(c, *r);
        nodes.insert(n.begin(), n.end());
        elems.insert(r->elems.begin(), r->elems.end());
        ids.insert(r->id);
    }
    for (uint64_t id : nodes)
        if (Node* n = c->nodes.find(id)) d.nodes.push_back(*n);
    for (uint64_t id : elems)
        if (Element* e = c->elems.find(id)) d.elems.push_back(*e);
    for (Region* r : regions) {
        d.regions.push_back(*r);
        auto& ch = d.regions.back().children;
        ch.erase(std::remove_if(ch.begin(), ch.end(), [&](auto& x) { return !ids.count(x.first); }), ch.end());
    }
    return d;
}

void writeItems(std::ostream& o, const std::vector<Node*>& nodes, const std::vector<Element*>& elems,
                const std::vector<Region*>& regions) {
    o << std::setprecision(17);
    for (Node* n : nodes) o << "node " << n->id << ' ' << n->x << ' ' << n->y << ' ' << n->z << '\n';
    for (Element* e : elems) {
        o << "element " << e->id << ' ' << kTypeNames[e->type];
        for (uint64_t n : e->nodes) o << ' ' << n;
        o << '\n';
    }
    for (Region* r : regions) {
        o << "region " << r->id << ' ' << r->acmo << ' ' << kKinds[r->kind] << ' ' << r->name;
        if (!r->nodes.empty()) writeIds(o, "node", r->nodes);
        if (!r->elems.empty() || r->nodes.empty()) writeIds(o, "element", r->elems);
        o << '\n';
        if (!r->isInterface) continue;
        o << "interface";
        writeIds(o, "regions", r->sourceRegions), writeIds(o, "source", r->sourceSide), writeIds(o, "target", r->targetSide);
        o << '\n';
    }
    for (Region* r : regions)
        for (auto& ch : r->children) o << "child " << r->id << ' ' << ch.first << ' ' << ch.second << '\n';
}

Region* newRegion(Container* c, uint64_t id, int kind, std::vector<uint64_t> nodes, std::vector<uint64_t> elems, NumMesh* nm) {
    Region r;
    r.id = id ? id : c->regions.maxId() + 1, r.kind = kind, r.c = c, r.nm = nm;
    r.name = std::string(kind == kIndependent ? "Independent" : "Component") + std::to_string(r.id);
    std::sort(nodes.begin(), nodes.end());
    std::sort(elems.begin(), elems.end());
    r.nodes.assign(nodes.begin(), std::unique(nodes.begin(), nodes.end()));
    r.elems.assign(elems.begin(), std::unique(elems.begin(), elems.end()));
    if (nm) nm->regions.push_back(r.id);
    return c->regions.add(std::move(r));
}

Region* regionOrFail(Container* c, Handler* h, uint64_t id) {
    Region* r = c->regions.find(id);
    if (!r) fail(h, "No region " + std::to_string(id));
    return r;
}

Region* entityRegion(Container* c, Handler* h, int32_t type, const std::vector<uint64_t>& ids, uint64_t id, int kind, NumMesh* nm) {
    for (uint64_t e : ids) {
        Element* elem = type == 0 ? nullptr : c->elems.find(e);
        if (type == 0 ? c->nodes.find(e) != nullptr : elem && (type == 1 || dimensionOf(elem->type) == 2)) continue;
        fail(h, std::string(type == 0 ? "No node " : type == 1 ? "No element " : "No 2-D element ") + std::to_string(e));
        return nullptr;
    }
    return type == 0 ? newRegion(c, id, kind, ids, {}, nm) : newRegion(c, id, kind, {}, ids, nm);
}

void eraseRegion(Container* c, uint64_t id) {
    c->regions.byId.erase(id);
    for (auto& p : c->regions.byId) {
        auto& ch = p.second->children;
        ch.erase(std::remove_if(ch.begin(), ch.end(), [&](auto& x) { return x.first == id; }), ch.end());
    }
    for (auto& nm : c->numMeshes) nm->regions.erase(std::remove(nm->regions.begin(), nm->regions.end(), id), nm->regions.end());
}

void deleteAllIndependent(Container* c) {
    for (auto& nm : c->numMeshes) {
        for (uint64_t id : std::vector<uint64_t>(nm->regions)) eraseRegion(c, id);
        for (uint64_t id : nm->elems) c->elems.byId.erase(id);
        for (uint64_t id : nm->nodes) c->nodes.byId.erase(id);
        nm->elems.clear(), nm->nodes.clear();
    }
}

RegionIterator* regionIterator(Container* c, const std::vector<Region*>& regions) {
    c->iterators.push_back(std::make_unique<RegionIterator>());
    RegionIterator* it = c->iterators.back().get();
    it->items = regions, it->c = c;
    std::sort(it->items.begin(), it->items.end(), [](Region* a, Region* b) { return a->id < b->id; });
    return it;
}

// ---- Exception handlers

API Handler* IExceptionWrapper_CreateUnmanagedHandler() {
    Handler* h = new Handler();
    std::lock_guard<std::mutex> g(handlersLock);
    liveHandlers.insert(h);
    return h;
}

API void IExceptionWrapper_FreeUnmanagedHandler(Handler* h) {
    std::lock_guard<std::mutex> g(handlersLock);
    if (liveHandlers.erase(h)) delete h;
}

API char16_t* IExceptionWrapper_GetExceptionMessage(Handler* h) {
    return h && !h->message.empty() ? toBstr(h->message) : nullptr;
}

API void IExceptionWrapper_CleanExceptionMessage(Handler* h) {
    if (h) h->message.clear();
}

#define HANDLER_ACCESSORS(prefix, T)                                                               \
    API void prefix##_SetExceptionHandlerPtr(T* p, Handler* h) { if (p) p->eh = h; }               \
    API Handler* prefix##_GetExceptionHandlerPtr(T* p) { return p ? p->eh : nullptr; }
HANDLER_ACCESSORS(MDC, Container)
HANDLER_ACCESSORS(IMesh, Mesh)
HANDLER_ACCESSORS(MR, Region)
HANDLER_ACCESSORS(MRI, RegionIterator)
HANDLER_ACCESSORS(MRT, Topology)
HANDLER_ACCESSORS(NM, NumMesh)

// ---- The container's core

API Container* MDC_CreateEmpty(void*) {
    Container* c = new Container();
    c->mesh.c = c, c->mesh.all = true, c->topology.c = c;
    return c;
}

API Container* MDCPM_CreateEmpty(void* partManager) { return MDC_CreateEmpty(partManager); }

API Container* MDC_CreateWithAssemblyMesh(void* assemblyMesh, void* cfgMgr, void*, int32_t, int32_t generateComponents) {
    Container* c = MDC_CreateEmpty(cfgMgr);
    addAssemblyMesh(c, assemblyMesh, nullptr, generateComponents != 0);
    return c;
}

API void FREE_IMeshDataContainer(Container* c) { delete c; }
API Mesh* MDC_Mesh(Container* c) { return c ? &c->mesh : nullptr; }
API Topology* MDC_MeshRegionTopology(Container* c) { return c ? &c->topology : nullptr; }
API NumHandle* GET_NumericalMeshSource(Container* c) { return new NumHandle{c}; }
API NumHandle* GET_NumericalMeshContainer(Container* c, NumHandle*) { return new NumHandle{c}; }
API void FREE_NumericalMeshSource(NumHandle* h) { delete h; }
API void FREE_NumericalMeshContainer(NumHandle* h) { delete h; }

API NumMesh* Create_NumericalMesh(NumHandle* h) {
    h->c->numMeshes.push_back(std::make_unique<NumMesh>());
    h->c->numMeshes.back()->c = h->c;
    return h->c->numMeshes.back().get();
}

API NumMesh* Get_TheFirstNumericalMesh(NumHandle* h) {
    return h && !h->c->numMeshes.empty() ? h->c->numMeshes[0].get() : nullptr;
}

API uint32_t MDC_AddAssemblyMesh(Container* c, void* assemblyMesh, void*, void*, int32_t) {
    return c ? addAssemblyMesh(c, assemblyMesh, nullptr, false) : 0;
}

API int32_t MDC_GetNumberOfAssemblyMeshes(Container* c) { return c ? (int32_t)c->asmMeshes.size() : 0; }

API uint32_t MDC_GetAssemblyMeshIdAtIndex(Container* c, int32_t index) {
    if (!c) return 0;
    if (index >= 0 && index < (int32_t)c->asmMeshes.size()) return c->asmMeshes[index].id;
    fail(c->eh, "No assembly mesh at index " + std::to_string(index));
    return 0;
}

API int32_t MDC_RemoveAssemblyMeshAtIndex(Container* c, void*, uint32_t asmMeshId) {
    AsmMesh* a = asmMesh(c, asmMeshId);
    if (!a) return 0;
    c->asmMeshes.erase(c->asmMeshes.begin() + (a - c->asmMeshes.data()));
    for (Region* r : c->regions.where([&](Region& r) { return r.asmId == asmMeshId; })) eraseRegion(c, r->id);
    for (Element* e : c->elems.where([&](Element& e) { return e.asmId == asmMeshId; })) c->elems.byId.erase(e->id);
    for (Node* n : c->nodes.where([&](Node& n) { return n.asmId == asmMeshId; })) c->nodes.byId.erase(n->id);
    return 1;
}

API void MDC_DeleteAllIndependentMeshRegions(NumHandle* h) {
    if (h) deleteAllIndependent(h->c);
}

API uint64_t IMesh_GetAssemblyMeshNodeIdsCount(Container* c) { return c ? c->nodes.byId.size() : 0; }
API uint64_t IMesh_GetAssemblyMeshElementIdsCount(Container* c) { return c ? c->elems.byId.size() : 0; }

API void MDC_SetUnitSystem(Container* c, const char16_t* units) {
    int unit = unitByName(fromBstr(units));
    if (unit == -2) fail(c->eh, "Unknown unit system '" + fromBstr(units) + "'");
    else c->unit = unit;
}

API char16_t* MDC_GetUnitSystem(Container* c) { return toBstr(unitName(c->unit)); }
API void MDC_SetElementOrderToTransfer(Container* c, int32_t order) { c->elementOrder = order; }
API int32_t MDC_GetElementOrderToTransfer(Container* c) { return c->elementOrder; }

API void* MDC_SaveToFile(Container* c, const char16_t* fileName, void*) {
    std::ostringstream o;
    o << "units " << unitName(c->unit) << '\n';
    auto group = [&](uint32_t asmId) {
        writeItems(o, c->nodes.where([&](Node& n) { return n.asmId == asmId && !n.numerical; }),
                   c->elems.where([&](Element& e) { return e.asmId == asmId && !e.numerical; }),
                   c->regions.where([&](Region& r) { return r.asmId == asmId && !r.nm; }));
    };
    group(0);
    for (AsmMesh& a : c->asmMeshes) {
        o << "mesh " << a.id << ' ' << a.regionOffset << '\n';
        if (!a.defeatured.empty()) o << "defeatured";
        for (uint64_t id : a.defeatured) o << ' ' << id;
        if (!a.defeatured.empty()) o << '\n';
        group(a.id);
    }
    writeFile(c, fromBstr(fileName), o.str());
    return nullptr;
}

API void* MDC_LoadFromFile(Container* c, const char16_t* fileName, void*) {
    std::vector<Group> groups;
    int unit = 0;
    if (!readFile(fromBstr(fileName), c->eh, unit, groups)) return nullptr;
    clear(c);
    c->unit = unit, c->nextAsmId = 1;
    for (Group& g : groups) {
        insert(c, g.data, g.asmId, false, nullptr, nullptr, nullptr);
        if (g.kind == Group::kMesh) c->asmMeshes.push_back({g.asmId, g.regionOffset, g.data.defeatured});
        c->nextAsmId = std::max(c->nextAsmId, g.asmId + 1);
    }
    return nullptr;
}

API void* ACMONumericalMeshContainer_SaveToFile(NumHandle* h, const char16_t* fileName) {
    Container* c = h->c;
    std::ostringstream o;
    writeItems(o, c->nodes.found(c->independentNodes), {}, {});
    for (auto& nm : c->numMeshes) {
        o << "numerical\n";
        writeItems(o, c->nodes.found(nm->nodes), c->elems.found(nm->elems), c->regions.found(nm->regions));
    }
    writeFile(c, fromBstr(fileName), o.str());
    return nullptr;
}

API void* ACMONumericalMeshContainer_LoadFromFile(NumHandle* h, const char16_t* fileName) {
    Container* c = h->c;
    std::vector<Group> groups;
    int unit = c->unit;
    if (!readFile(fromBstr(fileName), c->eh, unit, groups)) return nullptr;
    deleteAllIndependent(c);
    for (uint64_t id : c->independentNodes) c->nodes.byId.erase(id);
    c->independentNodes.clear();
    size_t k = 0;
    for (Group& g : groups) {
        NumMesh* nm = nullptr;
        if (g.kind == Group::kNumerical) {
            nm = k < c->numMeshes.size() ? c->numMeshes[k].get() : Create_NumericalMesh(h);
            ++k;
        }
        insert(c, g.data, 0, false, nullptr, nm, nullptr);
        if (!nm)
            for (Node& n : g.data.nodes) c->independentNodes.insert(n.id), c->nodes.find(n.id)->numerical = true;
    }
    return nullptr;
}
