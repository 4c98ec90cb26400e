// Stand-in for the native library Melmedex.Meshing.InterfaceWrapper.dll, which can't be had here: a small
// in-memory mesh data container that does the real work on what it is given (DESIGN.md, "The native
// stand-in's model"). g++ builds it into libMelmedex.Meshing.InterfaceWrapper.so.
#pragma once
#include <atomic>
#include <cstdint>
#include <map>
#include <memory>
#include <set>
#include <string>
#include <vector>

#define API extern "C" __attribute__((visibility("default")))

typedef int32_t HRESULT;
const HRESULT E_INVALIDARG = (HRESULT)0x80070057;
struct GUID { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; };

// COM interfaces as native code sees them: the three IUnknown slots, then the methods in declaration order.
struct IUnknown {
    virtual HRESULT QueryInterface(const GUID* iid, void** out) = 0;
    virtual uint32_t AddRef() = 0;
    virtual uint32_t Release() = 0;
};
struct IAssemblyMesh : IUnknown {
    virtual HRESULT Resume(char16_t* fileRoot) = 0;
    virtual HRESULT get_FileRoot(char16_t** out) = 0;
};
struct IAnsUINTUINTPairColl : IUnknown {
    virtual HRESULT get_Count(uint32_t* out) = 0;
    virtual HRESULT Item(uint32_t index, uint32_t* first, uint32_t* second) = 0;
};
template <class T> struct IAnsColl : IUnknown {
    virtual HRESULT get_Count(uint32_t* out) = 0;
    virtual HRESULT get_Item(uint32_t index, T* out) = 0;
};
struct IListCpp : IUnknown {
    virtual HRESULT get_Count(int32_t* out) = 0;
    virtual HRESULT Item(int32_t index, int64_t* out) = 0;
    virtual HRESULT Add(int64_t value) = 0;
};
struct IRegionCatalog : IUnknown {
    virtual HRESULT AsIntPtr(void** out) = 0;
};

// A native COM object: its QueryInterface answers with itself; the last Release deletes it.
template <class Iface> struct ComObject : Iface {
    std::atomic<uint32_t> refs{1};
    virtual ~ComObject() {}
    HRESULT QueryInterface(const GUID*, void** out) override { *out = this; this->AddRef(); return 0; }
    uint32_t AddRef() override { return ++refs; }
    uint32_t Release() override { uint32_t n = --refs; if (!n) delete this; return n; }
};
// IAnsUINTColl and IAnsIntColl: items from 1.
template <class T> struct AnsColl final : ComObject<IAnsColl<T>> {
    std::vector<T> items;
    HRESULT get_Count(uint32_t* out) override { *out = (uint32_t)items.size(); return 0; }
    HRESULT get_Item(uint32_t index, T* out) override {
        if (index < 1 || index > items.size()) return E_INVALIDARG;
        *out = items[index - 1];
        return 0;
    }
};
struct NativeList final : ComObject<IListCpp> {
    std::vector<int64_t> items;
    HRESULT get_Count(int32_t* out) override { *out = (int32_t)items.size(); return 0; }
    HRESULT Item(int32_t index, int64_t* out) override {
        if (index < 0 || index >= (int32_t)items.size()) return E_INVALIDARG;
        *out = items[index];
        return 0;
    }
    HRESULT Add(int64_t value) override { items.push_back(value); return 0; }
};

struct Handler { std::string message; };
void fail(Handler* h, const std::string& message);

struct Container;
struct NumMesh;
struct Node { uint64_t id = 0; double x = 0, y = 0, z = 0; uint32_t asmId = 0; bool numerical = false; };
struct Element {
    uint64_t id = 0; int type = 0; std::vector<uint64_t> nodes;
    uint32_t asmId = 0; bool numerical = false; Container* c = nullptr;
};
enum Kind { kPrincipal, kPart, kComponent, kIndependent };
struct RegionData {
    uint64_t id = 0, acmo = 0; int kind = kComponent; std::string name;
    std::vector<uint64_t> nodes, elems;                  // entities: node ids and element ids
    std::vector<std::pair<uint64_t, int>> children;      // child region id, sense
    bool isInterface = false; std::vector<uint64_t> sourceRegions, sourceSide, targetSide;   // an interface region's
};
// A view on a set of a container's nodes and elements: all of them, a region's, or a snapshot of ids.
struct Mesh {
    Container* c = nullptr; struct Region* region = nullptr; bool bulk = true; bool all = false;
    std::vector<uint64_t> nodes, elems; Handler* eh = nullptr;
};
struct Region : RegionData {
    Container* c = nullptr; Handler* eh = nullptr; uint32_t asmId = 0; NumMesh* nm = nullptr;
    std::unique_ptr<Mesh> mesh;
    std::vector<uint64_t> boundIds; std::vector<int32_t> boundSenses;
};
// Items by id; an erased item lives on until the container is freed, so pointers handed out stay valid.
template <class T> struct Table {
    std::map<uint64_t, T*> byId; std::vector<std::unique_ptr<T>> store;
    T* find(uint64_t id) const { auto it = byId.find(id); return it == byId.end() ? nullptr : it->second; }
    T* add(T&& v) { store.push_back(std::make_unique<T>(std::move(v))); return byId[store.back()->id] = store.back().get(); }
    uint64_t maxId() const { return byId.empty() ? 0 : byId.rbegin()->first; }
    std::vector<uint64_t> ids() const { std::vector<uint64_t> r; for (auto& p : byId) r.push_back(p.first); return r; }
    template <class Keep> std::vector<T*> where(Keep keep) const {
        std::vector<T*> r;
        for (auto& p : byId)
            if (keep(*p.second)) r.push_back(p.second);
        return r;
    }
    template <class Ids> std::vector<T*> found(const Ids& ids) const {
        std::vector<T*> r;
        for (uint64_t id : ids)
            if (T* p = find(id)) r.push_back(p);
        return r;
    }
};
template <class T> struct Cursor {
    std::vector<T> items; long pos = -1;
    bool next() { if (pos < (long)items.size()) ++pos; return pos < (long)items.size(); }
    T* current() { return pos >= 0 && pos < (long)items.size() ? &items[pos] : nullptr; }
};
struct RegionIterator : Cursor<Region*> { Container* c = nullptr; Handler* eh = nullptr; };
struct Topology { Container* c = nullptr; Handler* eh = nullptr; };
struct Catalog { Container* c = nullptr; std::vector<uint64_t> regions; };
struct NumMesh { Container* c = nullptr; Handler* eh = nullptr; std::vector<uint64_t> regions, nodes, elems; };
struct NumHandle { Container* c; };   // what GET_NumericalMeshSource and GET_NumericalMeshContainer hand out
struct AsmMesh { uint32_t id = 0; uint64_t regionOffset = 0; std::vector<uint64_t> defeatured; };

struct Container {
    Handler* eh = nullptr; int unit = 0; int elementOrder = 0;
    Table<Node> nodes; Table<Element> elems; Table<Region> regions;
    std::vector<AsmMesh> asmMeshes; uint32_t nextAsmId = 1;
    Mesh mesh; Topology topology;
    std::vector<std::unique_ptr<RegionIterator>> iterators;
    std::vector<std::unique_ptr<Catalog>> catalogs;
    std::vector<std::unique_ptr<NumMesh>> numMeshes;
    std::set<uint64_t> independentNodes;
};

// What a mesh text file holds (DESIGN.md, "Mesh text file"); a file is one or more groups.
struct MeshData {
    std::vector<Node> nodes; std::vector<Element> elems; std::vector<RegionData> regions;
    std::vector<uint64_t> defeatured;
};
struct Group { enum { kPlain, kMesh, kNumerical } kind = kPlain; uint32_t asmId = 0; uint64_t regionOffset = 0; MeshData data; };

template <class T> Handler* handlerOf(T* p) { return p->eh ? p->eh : p->c->eh; }
inline Handler* handlerOf(Container* c) { return c->eh; }

// Element types, units and text
int nodeCount(int type);      // 0: any number
int cornerCount(int type);
int dimensionOf(int type);
std::string fromBstr(const char16_t* b);
char16_t* toBstr(const std::string& s);
void freeBstr(char16_t* b);

// The model
uint32_t readAssemblyMeshFile(void* assemblyMesh, Handler* h, MeshData& data, int& unit);
bool readFile(const std::string& path, Handler* h, int& unit, std::vector<Group>& groups);
std::map<uint64_t, uint64_t> readRenames(void* pairColl);
AsmMesh* asmMesh(Container* c, uint32_t id);   // nullptr when the container has no assembly mesh of that id
uint32_t addAssemblyMesh(Container* c, void* assemblyMesh, const std::map<uint64_t, uint64_t>* renames, bool generateComponents);
uint32_t addAsAssemblyMesh(Container* c, MeshData& d, const std::map<uint64_t, uint64_t>* renames, bool generateComponents, std::vector<Region*>* added);
uint64_t insert(Container* c, MeshData& d, uint32_t asmId, bool offset, const std::map<uint64_t, uint64_t>* renames,
                NumMesh* nm, std::vector<Region*>* added);
MeshData extract(Container* c, const std::vector<Region*>& regions);
void writeItems(std::ostream& o, const std::vector<Node*>& nodes, const std::vector<Element*>& elems,
                const std::vector<Region*>& regions);
Region* newRegion(Container* c, uint64_t id, int kind, std::vector<uint64_t> nodes, std::vector<uint64_t> elems, NumMesh* nm);
Region* regionOrFail(Container* c, Handler* h, uint64_t id);
// A region of the nodes (type 0), elements (1) or 2-D elements (2) given; an unknown one is an error.
Region* entityRegion(Container* c, Handler* h, int32_t type, const std::vector<uint64_t>& ids, uint64_t id, int kind, NumMesh* nm);
void eraseRegion(Container* c, uint64_t id);
void deleteAllIndependent(Container* c);
int regionDimension(Region* r);   // 0 for a node region, else the highest dimension among its elements
std::set<uint64_t> regionNodes(Container* c, const RegionData& r);
std::vector<uint64_t> meshNodes(Mesh* m);
std::vector<uint64_t> meshElems(Mesh* m);
API void* MDC_SaveToFile(Container* c, const char16_t* fileName, void*);
RegionIterator* regionIterator(Container* c, const std::vector<Region*>& regions);
std::vector<int64_t> readList(IListCpp* list);
