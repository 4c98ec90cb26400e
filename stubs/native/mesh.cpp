// Stand-in for Melmedex.Meshing.InterfaceWrapper.dll: mesh queries (nodes, elements, their iterators,
// connectivity, index maps, cached meshes and assembly meshes).
#include "model.h"
#include <algorithm>
#include <cstdlib>

namespace {
typedef Cursor<Node> NodeIterator;
typedef Cursor<Element*> ElementIterator;
typedef Cursor<int> TypeIterator;
struct ConnectivityIterator { std::vector<uint64_t> ids; std::vector<std::vector<int32_t>> nodes; int32_t nodesPerElement = 0; };
struct NodeCoordinates { std::vector<Node> nodes; };
struct AttachedElements { std::map<uint64_t, std::vector<uint64_t>> byNode; };

std::vector<Element*> elements(Mesh* m, int type) {
    std::vector<Element*> r;
    for (uint64_t id : meshElems(m))
        if (Element* e = m->c->elems.find(id))
            if (type < 0 || e->type == type) r.push_back(e);
    return r;
}

NodeIterator* nodeIterator(Container* c, const std::vector<uint64_t>& ids) {
    NodeIterator* it = new NodeIterator();
    for (uint64_t id : ids)
        if (Node* n = c->nodes.find(id)) it->items.push_back(*n);
    return it;
}

uint64_t indexOf(const std::vector<uint64_t>& ids, uint64_t id) {
    auto it = std::lower_bound(ids.begin(), ids.end(), id);
    return it != ids.end() && *it == id ? it - ids.begin() : UINT64_MAX;
}

// The item with that id when the mesh holds it; the container's mesh holds every item without listing them.
template <class T> T* inMesh(Mesh* m, const Table<T>& table, std::vector<uint64_t> (*ids)(Mesh*), uint64_t id) {
    if (m->all) return table.find(id);
    auto held = ids(m);
    return std::binary_search(held.begin(), held.end(), id) ? table.find(id) : nullptr;
}

uint64_t idAt(const std::vector<uint64_t>& ids, uint64_t index) { return index < ids.size() ? ids[index] : UINT64_MAX; }
}  // namespace

std::vector<uint64_t> meshElems(Mesh* m) {
    if (m->all) return m->c->elems.ids();
    if (!m->region) return m->elems;
    std::vector<uint64_t> r;
    for (uint64_t id : m->region->elems)
        if (m->c->elems.find(id)) r.push_back(id);
    return r;
}

std::vector<uint64_t> meshNodes(Mesh* m) {
    if (m->all) return m->c->nodes.ids();
    if (!m->region) return m->nodes;
    std::vector<uint64_t> r;
    for (uint64_t id : regionNodes(m->c, *m->region))
        if (m->c->nodes.find(id)) r.push_back(id);
    return r;
}

API int32_t IMesh_BulkMeshQueriesSupported(Mesh* m) { return m && m->bulk; }

API TypeIterator* IMesh_ElementTypes(Mesh* m) {
    std::set<int> types;
    for (Element* e : elements(m, -1)) types.insert(e->type);
    TypeIterator* it = new TypeIterator();
    it->items.assign(types.begin(), types.end());
    return it;
}

API uint64_t IElementTypeIterator_Count(TypeIterator* it) { return it->items.size(); }
API bool IElementTypeIterator_Next(TypeIterator* it) { return it->next(); }
API int32_t IElementTypeIterator_Current(TypeIterator* it) { return it->current() ? *it->current() : -1; }
API void IElementTypeIterator_Reset(TypeIterator* it) { it->pos = -1; }
API void IElementTypeIterator_Free(TypeIterator* it) { delete it; }

API ConnectivityIterator* IMesh_ElementsNodeConnectivityByTypeIterator(int32_t type, Mesh* m, int32_t computeConnectivity) {
    ConnectivityIterator* it = new ConnectivityIterator();
    it->nodesPerElement = nodeCount(type);
    for (Element* e : elements(m, type)) {
        it->ids.push_back(e->id);
        if (computeConnectivity) it->nodes.emplace_back(e->nodes.begin(), e->nodes.end());
    }
    return it;
}

API int32_t IElementNodesConnectivityByTypeIterator_Count(ConnectivityIterator* it) { return (int32_t)it->ids.size(); }
API int32_t IElementNodesConnectivityByTypeIterator_CurrentElementId(ConnectivityIterator* it, int32_t i) {
    return i >= 1 && i <= (int32_t)it->ids.size() ? (int32_t)it->ids[i - 1] : -1;
}
API const int32_t* IElementNodesConnectivityByTypeIterator_CurrentNodeConnectivity(ConnectivityIterator* it, int32_t i) {
    return i >= 1 && i <= (int32_t)it->nodes.size() ? it->nodes[i - 1].data() : nullptr;
}
API int32_t IElementNodesConnectivityByTypeIterator_NodesPerElement(ConnectivityIterator* it) { return it->nodesPerElement; }
API int32_t IElement_NodeId(const int32_t* connectivity, int32_t k) { return connectivity ? connectivity[k] : -1; }
API void FREE_ElementsNodesConnectivityByTypeIterator(ConnectivityIterator* it) { delete it; }

API NodeCoordinates* IMesh_NodeIdsAndCoordinatesIterator(Mesh* m, int32_t) {
    NodeCoordinates* it = new NodeCoordinates();
    if (m)
        for (uint64_t id : meshNodes(m))
            if (Node* n = m->c->nodes.find(id)) it->nodes.push_back(*n);
    return it;
}

API int32_t INodeIdsCoordinates_Count(NodeCoordinates* it) { return (int32_t)it->nodes.size(); }
API int32_t INodeIdsCoordinates_Current(NodeCoordinates* it, int32_t i) {
    return i >= 1 && i <= (int32_t)it->nodes.size() ? (int32_t)it->nodes[i - 1].id : -1;
}
API int32_t INodeIdsCoordinates_NodeXYZ(NodeCoordinates* it, int32_t i, double* xyz) {
    if (i < 1 || i > (int32_t)it->nodes.size()) return 0;
    const Node& n = it->nodes[i - 1];
    xyz[0] = n.x, xyz[1] = n.y, xyz[2] = n.z;
    return 1;
}
API void FREE_NodeIdsCoordinatesIterator(NodeCoordinates* it) { delete it; }

API Mesh* IMesh_CacheIMesh(Mesh* m) {
    return new Mesh{m->c, nullptr, false, false, meshNodes(m), meshElems(m), nullptr};
}
API void Free_IMeshCache(Mesh* m) { delete m; }

API NodeIterator* IMesh_Nodes(Mesh* m) { return nodeIterator(m->c, meshNodes(m)); }
API uint64_t INodeIterator_Count(NodeIterator* it) { return it->items.size(); }
API bool INodeIterator_Next(NodeIterator* it) { return it->next(); }
API Node* INodeIterator_Current(NodeIterator* it) { return it->current(); }
API void INodeIterator_Reset(NodeIterator* it) { it->pos = -1; }
API void INodeIterator_Free(NodeIterator* it) { delete it; }
API uint64_t INode_Id(Node* n) { return n ? n->id : 0; }
API void INode_xyz(Node* n, double* x, double* y, double* z) {
    *x = n ? n->x : 0, *y = n ? n->y : 0, *z = n ? n->z : 0;
}

API ElementIterator* IMesh_Elements(Mesh* m) {
    ElementIterator* it = new ElementIterator();
    it->items = elements(m, -1);
    return it;
}

API ElementIterator* IMesh_ElementsByType(int32_t type, Mesh* m) {
    ElementIterator* it = new ElementIterator();
    it->items = elements(m, type);
    return it;
}

API uint64_t IElementIterator_Count(ElementIterator* it) { return it->items.size(); }
API bool IElementIterator_Next(ElementIterator* it) { return it->next(); }
API Element* IElementIterator_Current(ElementIterator* it) { return it->current() ? *it->current() : nullptr; }
API void IElementIterator_Reset(ElementIterator* it) { it->pos = -1; }
API void IElementIterator_Free(ElementIterator* it) { delete it; }
API uint64_t IElement_Id(Element* e) { return e ? e->id : 0; }
API int32_t IElement_Type(Element* e) { return e ? e->type : -1; }
API NodeIterator* IElement_Nodes(Element* e) { return e ? nodeIterator(e->c, e->nodes) : new NodeIterator(); }

// The container's elements of a lower dimension all of whose nodes belong to this element.
API ElementIterator* IElement_Bounds(Element* e) {
    ElementIterator* it = new ElementIterator();
    std::set<uint64_t> nodes(e->nodes.begin(), e->nodes.end());
    it->items = e->c->elems.where([&](Element& b) {
        return dimensionOf(b.type) < dimensionOf(e->type) &&
               std::all_of(b.nodes.begin(), b.nodes.end(), [&](uint64_t n) { return nodes.count(n) > 0; });
    });
    return it;
}

API Node* IMesh_INode(Mesh* m, uint64_t id) {
    if (Node* n = inMesh(m, m->c->nodes, meshNodes, id)) return n;
    fail(handlerOf(m), "No node " + std::to_string(id) + " in this mesh");
    return nullptr;
}

API Element* IMeshRegion_IElement(Mesh* m, uint64_t id) {
    if (Element* e = inMesh(m, m->c->elems, meshElems, id)) return e;
    fail(handlerOf(m), "No element " + std::to_string(id) + " in this mesh");
    return nullptr;
}

API int32_t IMesh_Unit(Mesh* m) { return m->c->unit; }
API uint64_t IMesh_IndexMapNodeID(Mesh* m, uint64_t index) { return idAt(meshNodes(m), index); }
API uint64_t IMesh_IndexMapElementID(Mesh* m, uint64_t index) { return idAt(meshElems(m), index); }
API uint64_t IMesh_IndexMapNodeIndex(Mesh* m, uint64_t id) { return indexOf(meshNodes(m), id); }
API uint64_t IMesh_IndexMapElementIndex(Mesh* m, uint64_t id) { return indexOf(meshElems(m), id); }

API uint64_t IMesh_GetFirstElementId(int32_t type, Mesh* m) {
    auto e = elements(m, type);
    return e.empty() ? 0 : e[0]->id;
}

API AttachedElements* IMesh_GetElementsAttachedToNode(Mesh* m) {
    AttachedElements* a = new AttachedElements();
    for (Element* e : elements(m, -1))
        for (uint64_t n : std::set<uint64_t>(e->nodes.begin(), e->nodes.end())) a->byNode[n].push_back(e->id);
    return a;
}

API uint64_t* ElementsAttachedToANode_GetAttachedElementIds(AttachedElements* a, uint64_t nodeId, int32_t* count) {
    auto it = a->byNode.find(nodeId);
    *count = it == a->byNode.end() ? 0 : (int32_t)it->second.size();
    if (!*count) return nullptr;
    uint64_t* ids = static_cast<uint64_t*>(malloc(*count * sizeof(uint64_t)));
    std::copy(it->second.begin(), it->second.end(), ids);
    return ids;
}

API uint64_t ElementsAttachedToANode_Current(const uint64_t* ids, int32_t index) { return ids[index]; }
API void FREE_ElementIdPtr(uint64_t* ids) { free(ids); }
API void FREE_ElementsAttachedToANode(AttachedElements* a) { delete a; }

API Mesh* GET_IMesh(Container* c, uint32_t asmId) {
    if (!c || !asmMesh(c, asmId)) return nullptr;
    Mesh* m = new Mesh{c, nullptr, true, false, {}, {}, nullptr};
    for (Node* n : c->nodes.where([&](Node& n) { return n.asmId == asmId; })) m->nodes.push_back(n->id);
    for (Element* e : c->elems.where([&](Element& e) { return e.asmId == asmId; })) m->elems.push_back(e->id);
    return m;
}

API void FREE_IMesh(Mesh* m) { delete m; }
