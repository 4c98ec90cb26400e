/*
 * Wraps a native meshing library, reached through cdecl exports of
 * Melmedex.Meshing.InterfaceWrapper.dll, in managed classes that each hold an IntPtr handle and
 * forward calls to it. Lookups by id go through MeshCached, IElement, INode and IIndexMap, which
 * read values straight from native code on every call. The iterator classes come in two kinds:
 * some move a native cursor (Next, Current, Reset), while others keep a managed 1-based index and
 * fetch the item at that index. Every iterator returns itself from GetEnumerator, so all
 * enumerations of one instance share and move the same position. The classes that own native
 * handles release them in Dispose or in their finalizer, and a _disposed flag stops the free calls
 * from running twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{     
    #region IMesh

    /// <summary>
    /// Reports node and element counts from the assembly-level container handle, not from the mesh
    /// handle it passes to the base class.
    /// </summary>
    public class MeshContainerMesh : Mesh
    { 
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 IMesh_GetAssemblyMeshNodeIdsCount(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 IMesh_GetAssemblyMeshElementIdsCount(IntPtr pThis);

        /// <summary>
        /// Handle that both count overrides query; it is not freed here.
        /// </summary>
        private IntPtr _meshContainer;

        private IntPtr _mesh;
        
        /// <summary>
        /// The two handles are independent: the base class gets the mesh handle, and the counts
        /// read the container handle.
        /// </summary>
        public MeshContainerMesh(IntPtr mesh, IntPtr meshContainer) : base(mesh)
        {
            _meshContainer = meshContainer;
            _mesh = mesh;
        }

        /// <summary>
        /// Nothing is cached, so each read makes a new native call.
        /// </summary>
        public override UInt64 NbNodes
        {
            get { return IMesh_GetAssemblyMeshNodeIdsCount(_meshContainer); }
        }

        public override UInt64 NbElements
        {
            get { return IMesh_GetAssemblyMeshElementIdsCount(_meshContainer); }
        }
    }
    #endregion IMesh
    #region IMeshCached

    /// <summary>
    /// Owns one native cached-mesh handle. It answers node and element lookups by id and frees the
    /// handle on Dispose or in the finalizer.
    /// </summary>
    public class MeshCached : ICachedMeshNodesElementsInfo,IDisposable
    {
        /// <summary>
        /// The same handle is passed to both the IMesh_* and the IMeshRegion_* exports.
        /// </summary>
        private IntPtr _meshCached;
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]  //IElement from IMeshRegion Interface
        private static extern IntPtr IMeshRegion_IElement(IntPtr pThis, UInt64 id);  
 
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]  //INode from IMesh Interface
        private static extern IntPtr IMesh_INode(IntPtr pThis, UInt64 id);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void Free_IMeshCache(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr IMesh_ElementTypes(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr IMesh_ElementsByType(eElementType elementType, IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr IMesh_Elements(IntPtr pThis);
             
        public MeshCached(IntPtr meshCached)
        {
            _meshCached = meshCached;
        }

        public void GetNodeCoordinates(UInt64 NodeId, out double xVal, out double yVal, out double zVal)
        {
            //Uses IMesh.INode
            INode inode = new INode(IMesh_INode(_meshCached, NodeId));
            // The INode wrapper does not own the returned node pointer, and it is used only for
            // this single coordinate read.
            inode.xyz(out xVal, out yVal, out zVal);
        }

        /// <summary>
        /// Returns node ids in the order the element's native node iterator yields them. An element
        /// with no nodes gives an empty list.
        /// </summary>
        public List<UInt64> GetElementNodeConnectivity(UInt64 elementId)
        {
            List<UInt64> NodeIds = new List<UInt64>();
            IElement element = new IElement(IMeshRegion_IElement(_meshCached, elementId), elementId);
            // Nodes() builds a NodeIterator whose constructor resets it. Each foreach step builds
            // a full Node, id and coordinates, of which only ID is kept.
            foreach (Node node in element.Nodes())
            {
                NodeIds.Add(node.ID);
            }          
            return NodeIds;
        }

        public eElementType GetElementType(UInt64 elementId)
        {
            // A new IElement wrapper is built for each call, so repeated type queries each cross
            // into native code twice.
            IElement element = new IElement(IMeshRegion_IElement(_meshCached, elementId), elementId);
            return element.Type();
        }

        #region IDisposable
        /// <summary>
        /// Dispose(bool) does not branch on its argument, so the finalizer frees the native cache
        /// exactly as an explicit Dispose would.
        /// </summary>
        ~MeshCached()
        {
            Dispose(false);
        }
        /// <summary>
        /// Release resource
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is skipped; the _disposed flag would block a
            // second free anyway.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release the managed or unmanaged resource
        /// </summary>
        /// <param name="disposing">Indicate where it is called from
        /// True: release managed or unmanaged resource
        /// False: release only unmanaged resource
        /// So when overriding it, never release managed resources, 
        /// since this object may be brought into the finalization queue from unmanaged code.
        /// See: CA2215 http://msdn.microsoft.com/ko-kr/library/ms244528.aspx </param>
        private void Dispose(Boolean disposing)
        {
            // Swallows exceptions from the native free so that neither Dispose nor the finalizer
            // throws.
            try
            {
                // _meshCached is never set back to zero, so the _disposed flag is what prevents a
                // second Free_IMeshCache.
                if (_disposed == false && _meshCached != IntPtr.Zero)
                {
                    Free_IMeshCache(_meshCached);
                }
            }
            catch (Exception)
            {
                //Also should not raise an exception.
            }
            // Set even when the free threw, so a failed release is not tried again.
            _disposed = true;
        }

        private Boolean _disposed = false;
        #endregion
    }
    #endregion IMeshCached

    #region IMeshCoupling

    /// <summary>
    /// Converts between positional indices and ids for nodes and elements through the native index
    /// map of the given handle. NodeID and ElementID go from index to id; NodeIndex and
    /// ElementIndex go from id to index.
    /// </summary>
    public class IIndexMap : IIndexMapInterface
    {           
        /// <summary>
        /// Borrowed handle: the class has no Dispose, so whoever created it keeps ownership.
        /// </summary>
        private IntPtr imesh;

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 IMesh_IndexMapNodeID(IntPtr pThis, UInt64 idx);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 IMesh_IndexMapElementID(IntPtr pThis, UInt64 idx);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 IMesh_IndexMapNodeIndex(IntPtr pThis, UInt64 id);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 IMesh_IndexMapElementIndex(IntPtr pThis, UInt64 id);

        public IIndexMap(IntPtr iPtr)
        {
            imesh = iPtr;
        }

        /// <summary>
        /// Maps a position to a node id in native code; nothing is cached.
        /// </summary>
        public UInt64 NodeID(UInt64 idx)
        {
            return IMesh_IndexMapNodeID(imesh, idx);
        }

        public UInt64 ElementID(UInt64 idx)
        {
            return IMesh_IndexMapElementID(imesh, idx);
        }

        /// <summary>
        /// The reverse of NodeID: maps a node id to its position.
        /// </summary>
        public UInt64 NodeIndex(UInt64 id)
        {
            return IMesh_IndexMapNodeIndex(imesh, id);
        }

        public UInt64 ElementIndex(UInt64 id)
        {
            return IMesh_IndexMapElementIndex(imesh, id);
        }              
    }

    /// <summary>
    /// The INode interface exposes the const methods
    /// in the node class in the Mesh package
    /// </summary>  
    /// 

    public class INode : INodeInterface
    {
        /// <summary>
        /// Borrowed node pointer: the class has no Dispose and never frees it.
        /// </summary>
        private IntPtr inode;

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 INode_Id(IntPtr pThis);
       
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void INode_xyz(IntPtr pThis, out double x, out double y, out double z);
    
        public INode(IntPtr iPtr)
        {
            inode = iPtr;
        }

        /// <summary>
        /// The native call writes all three coordinates through the out parameters.
        /// </summary>
        public void xyz(out double x, out double y, out double z)
        {
            INode_xyz(inode, out x, out y, out z);
        }

        /// <summary>
        /// Each read makes a fresh native call.
        /// </summary>
        public UInt64 Id
        {
            get { return INode_Id(inode); }
        }
    };
     
    /// <summary>
    /// Moves a native node cursor and acts as both the collection and its enumerator. A second
    /// foreach on the same instance continues from the current native position unless Reset is
    /// called first.
    /// </summary>
    public class NodeIterator : IEnumerable<Node>, IEnumerator<Node>, IIteratorCore, IDisposable
    {
        private Boolean _disposed = false;
        /// <summary>
        /// Set to IntPtr.Zero once the native iterator has been freed.
        /// </summary>
        private IntPtr _nodeIterator;

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 INodeIterator_Count(IntPtr pThis);

        /// <summary>
        /// The native bool is marshalled as one byte.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool INodeIterator_Next(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr INodeIterator_Current(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void INodeIterator_Reset(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void INodeIterator_Free(IntPtr pThis);

        /// <summary>
        /// Same node exports as INode, declared here so Current can read a node without building an
        /// INode wrapper.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 INode_Id(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void INode_xyz(IntPtr pThis, out double x, out double y, out double z);

        public NodeIterator(IntPtr nodeIterator)
        {
            _nodeIterator = nodeIterator;
            // Resetting in the constructor makes enumeration begin from the native iterator's
            // reset state.
            Reset();
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
        /// Returns the native result directly; no managed position is kept.
        /// </summary>
        public bool MoveNext()
        {
            return INodeIterator_Next(_nodeIterator);
        }

        public void Reset()
        {
            INodeIterator_Reset(_nodeIterator);
        }

        public UInt64 Count()
        {
            return INodeIterator_Count(_nodeIterator);
        }

        /// <summary>
        /// Each access asks native code for the current node again and copies its id and
        /// coordinates into a new Node value.
        /// </summary>
        public Node Current
        {
            get
            {
                IntPtr nodeIterator = INodeIterator_Current(_nodeIterator);
                UInt64 id = INode_Id(nodeIterator);
                double x, y, z;
                INode_xyz(nodeIterator, out x, out y, out z);
                return new Node(id, x, y, z);
            }
        }

        ~NodeIterator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the native iterator only once and clears the handle. The disposing argument does
        /// not change what is released.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                INodeIterator_Free(_nodeIterator);
                _nodeIterator = IntPtr.Zero;
                _disposed = true;
            }            
        }

        /// <summary>
        /// Returns the same instance, so enumerations share one cursor.
        /// </summary>
        public IEnumerator<Node> GetEnumerator()
        {
            return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Alias of MoveNext for the IIteratorCore interface.
        /// </summary>
        public Boolean Next()
        {
            return MoveNext();
        }
    }

    /// <summary>
    /// Plain value copy of a node's id and coordinates. Once built, it no longer depends on any
    /// native handle.
    /// </summary>
    public struct Node
    {
        public Double X;
        public Double Y;
        public Double Z;
        public UInt64 ID;

        public Node(UInt64 id, double x, double y, double z)
        {
            this.ID = id;
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

    }
    /// <summary>
    /// The IElement interface exposes the const methods
    /// in the element class in the Mesh package
    /// </summary>
    /// 
    public class IElement : IElementInterface
    {                
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr IElement_Nodes(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern eElementType IElement_Type(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr IElement_Bounds(IntPtr pThis);


        /// <summary>
        /// Borrowed element pointer. Nodes() and Bounds() each ask native code for a new iterator
        /// from it on every call.
        /// </summary>
        private IntPtr _ielement = IntPtr.Zero;
        /// <summary>
        /// Supplied by the caller and never read from native code; Id returns it unchanged.
        /// </summary>
        private UInt64 _id;
        public IElement(IntPtr iPtr, UInt64 elemId)
        {
            _ielement = iPtr;
            _id = elemId;
        }

        public eElementType Type()
        {
            return IElement_Type(_ielement);
        }
        
        /// <summary>
        /// The NodeIterator is an internal class used for iterating
        /// node iterator (don't mix it up with Node).
        /// </summary>
        /// <returns> </returns>
        public NodeIterator Nodes()
        {
            // Each call creates a new native iterator, which the returned NodeIterator frees on
            // Dispose or in its finalizer.
            return new NodeIterator(IElement_Nodes(_ielement));
        }

        public UInt64 Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Like Nodes(), each call asks native code for a new bounds iterator.
        /// </summary>
        public BoundsIterator Bounds()
        {
            return new BoundsIterator(IElement_Bounds(_ielement));
        }
    }

    /// <summary>
    /// The NodeIdsIterator is an internal class used for iterating
    /// node coordinates (don't mix it up with Node).
    /// </summary> 
    public class NodeIdsIterator : IMeshNodeIds, IDisposable
    {
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 INodeIdsCoordinates_Count(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 INodeIdsCoordinates_Current(IntPtr pThis, Int32 iCurrentIndex);  //returns Internal id 
    
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void FREE_NodeIdsCoordinatesIterator(IntPtr pThis);

        /// <summary>
        /// Protected so that NodeIdsWithCoordinatesIterator can pass the same handle to its
        /// coordinate export.
        /// </summary>
        protected IntPtr nodeIdsCoordinatesIterator;

        /// <summary>
        /// Read once in the constructor, so later changes on the native side are not seen. A
        /// negative native count makes Convert.ToUInt64 throw OverflowException, and construction
        /// fails.
        /// </summary>
        protected UInt64 nodesCount;
       
        private bool _disposed = false;
     
        public NodeIdsIterator(IntPtr iPtr)
        {
            nodeIdsCoordinatesIterator = iPtr;
            nodesCount = Convert.ToUInt64(INodeIdsCoordinates_Count(nodeIdsCoordinatesIterator));
        }

        /// <summary>
        /// Queries positions 1 to nodesCount, so the native side is indexed from 1. The set drops
        /// duplicates, and negative ids become 0. Example: a count of 3 with native ids 5, 5 and -1
        /// gives {5, 0}; a count of 0 gives an empty set.
        /// </summary>
        public HashSet<UInt64> NodeIds()
        {
            HashSet<UInt64> NodeIds = new HashSet<UInt64>();
         
            for (UInt64 ix = 1; ix <= nodesCount; ix++)
            {
                NodeIds.Add(NodeIdAtCurrentIndex(ix));
            }
            return NodeIds;
        }

        /// <summary>
        /// Convert.ToInt32 throws OverflowException for an index above Int32.MaxValue.
        /// </summary>
        protected UInt64 NodeIdAtCurrentIndex(UInt64 iCurrentIndex)
        {
            Int32 nNodeID = INodeIdsCoordinates_Current(nodeIdsCoordinatesIterator, Convert.ToInt32(iCurrentIndex));
            // Negative native ids are clamped to 0 before the unsigned conversion, which would
            // otherwise throw.
            if (nNodeID < 0)
                nNodeID = 0;
            return Convert.ToUInt64(nNodeID);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~NodeIdsIterator()
        {
            Dispose(false);
        }

        /// <summary>
        /// Frees the native iterator handle and swallows any exception, so disposal and
        /// finalization do not throw.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            try
            {
                //release the unmanaged resource
                if (_disposed == false)
                {
                    if (nodeIdsCoordinatesIterator != null )
                    {
                        FREE_NodeIdsCoordinatesIterator(nodeIdsCoordinatesIterator);
                        // Cleared after the free so the handle is not passed to native code again.
                        nodeIdsCoordinatesIterator = IntPtr.Zero;
                    }

                }
            }
            catch (Exception)
            {
                //Also should not raise an exception.
            }
            // Set even when the free threw, so a failed release is not tried again.
            _disposed = true;
        }
    }

    /// <summary>
    /// Steps through positions with a managed index. 0 means before the first node; MoveNext moves
    /// through 1 to nodesCount and Current fetches the id and coordinates at the current position.
    /// </summary>
    public class NodeIdsWithCoordinatesIterator : NodeIdsIterator, IMeshNodeIdsWithCoordinatesIterator 
    {
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Boolean INodeIdsCoordinates_NodeXYZ(IntPtr pThis, Int32 iCurrentIndex, IntPtr nodeXYZ);
      
        /// <summary>
        /// Current position, 0 before the first MoveNext and again after the end is passed.
        /// </summary>
        private UInt64 iCurrentIndex;
              
        public NodeIdsWithCoordinatesIterator(IntPtr iPtr): base(iPtr) 
        {
            iCurrentIndex = 0;
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            // Example with nodesCount 2: calls return true (index 1), true (index 2), then false,
            // which resets the index to 0. A further call starts over at index 1.
            iCurrentIndex++;
            if (iCurrentIndex > nodesCount)
            {
                iCurrentIndex = 0;
                return false;
            }            
            return true;
        }

        public void Reset() 
        {
            iCurrentIndex = 0;
        }

        /// <summary>
        /// Returns the count cached by the base constructor, with no native call.
        /// </summary>
        public UInt64 Count()  
        {
            return nodesCount;
        }

        /// <summary>
        /// Alias of MoveNext for the iterator interface.
        /// </summary>
        public Boolean Next() 
        {
            return MoveNext();
        }

        public NodeIdWithCoordinates Current
        {
            get
            {
                // Uses the same index as the coordinate call below, so the id and coordinates come
                // from the same position.
                UInt64 id = NodeIdAtCurrentIndex(iCurrentIndex);
               
                // Native code writes three doubles of 8 bytes each into this 24-byte buffer. They
                // are copied into a managed array and the buffer is freed before returning, so
                // nothing native is held between reads.
                IntPtr nodexyz = Marshal.AllocCoTaskMem(3 * 8); 
                INodeIdsCoordinates_NodeXYZ(nodeIdsCoordinatesIterator, Convert.ToInt32(iCurrentIndex), nodexyz);
                double[] x = new double[3];
                Marshal.Copy(nodexyz, x, 0, 3);
                Marshal.FreeCoTaskMem(nodexyz);
                
                return new NodeIdWithCoordinates(id, x[0], x[1],x[2]);
            }
        }

        /// <summary>
        /// Returns the same instance, so enumerations share one index.
        /// </summary>
        public IEnumerator<NodeIdWithCoordinates> GetEnumerator()
        {
            return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A C# finalizer always ends by calling the base finalizer, so NodeIdsIterator's
        /// Dispose(false) still runs after this empty body.
        /// </summary>
        ~NodeIdsWithCoordinatesIterator()
        {
           
        }
    }

    /// <summary>
    /// The NodeIdsWithCoordinatesIMeshCachedIterator is an internal class used for iterating
    /// node iterator (don't mix it up with Node).
    /// </summary>
    /// <returns> </returns>
    /// 
    public class NodeIdsWithCoordinatesIMeshCachedIterator : IMeshNodeIdsWithCoordinatesIterator
    {
        private Boolean _disposed = false;
        /// <summary>
        /// Owned native node cursor; Dispose frees it and sets it to IntPtr.Zero.
        /// </summary>
        private IntPtr _nodeIterator;
        /// <summary>
        /// Optional second owned handle. It is IntPtr.Zero when the one-argument constructor is
        /// used and is freed together with the iterator.
        /// </summary>
        private IntPtr _meshCachedPtr;

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 INodeIterator_Count(IntPtr pThis);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean INodeIterator_Next(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr INodeIterator_Current(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void INodeIterator_Reset(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void INodeIterator_Free(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 INode_Id(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void INode_xyz(IntPtr pThis, out Double x, out Double y, out Double z);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void Free_IMeshCache(IntPtr pThis);

        public NodeIdsWithCoordinatesIMeshCachedIterator(IntPtr nodeIterator)
        {
            _nodeIterator = nodeIterator;
            // Reset touches only _nodeIterator, so it can run before _meshCachedPtr is set.
            Reset();
            _meshCachedPtr = IntPtr.Zero;
        }

        /// <summary>
        ///  Retains the mesh cached pointer so that it is released together with the iterator.
        /// </summary>
        /// <param name="iPtr"></param>
        /// <param name="iPtrMeshCached"></param>
        public NodeIdsWithCoordinatesIMeshCachedIterator(IntPtr iPtr, IntPtr iPtrMeshCached)
        {
            _nodeIterator = iPtr;
            Reset();
            // From here on, this iterator owns the cached mesh handle; it is freed in Dispose or
            // in the finalizer.
            _meshCachedPtr = iPtrMeshCached;
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            // Dispose frees the native iterator, so a disposed iterator has no next node.
            return _nodeIterator != IntPtr.Zero && INodeIterator_Next(_nodeIterator);
        }

        /// <summary>
        /// Moves the native cursor back to its start.
        /// </summary>
        public void Reset()
        {
            INodeIterator_Reset(_nodeIterator);
        }

        /// <summary>
        /// Count is asked of native code on each call and is not cached.
        /// </summary>
        public UInt64 Count()
        {
            return INodeIterator_Count(_nodeIterator);
        }

        public NodeIdWithCoordinates Current
        {
            get
            {
                // Reads the node under the native cursor on each access and copies its id and
                // coordinates into a new value.
                IntPtr nodeIterator = INodeIterator_Current(_nodeIterator);
                UInt64 id = INode_Id(nodeIterator);
                double x, y, z;
                INode_xyz(nodeIterator, out x, out y, out z);
                return new NodeIdWithCoordinates(id, x, y, z);
            }
        }

        ~NodeIdsWithCoordinatesIMeshCachedIterator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the cached mesh first and the node iterator second, swallowing exceptions so
        /// disposal and finalization do not throw.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            try
            {
                //release the unmanaged resource
                if (_disposed == false)
                {
                    // Skipped when the one-argument constructor was used, since no mesh cache was
                    // handed over.
                    if (_meshCachedPtr != IntPtr.Zero)
                        Free_IMeshCache(_meshCachedPtr);
                    _meshCachedPtr = IntPtr.Zero;

                    INodeIterator_Free(_nodeIterator);
                    _nodeIterator = IntPtr.Zero;
                }
            }
            catch (Exception)
            {
                //Also should not raise an exception.
            }
            // Set even when a free threw, so the release is not tried again.
            _disposed = true;
        }

        /// <summary>
        /// Returns the same instance, so enumerations share one native cursor.
        /// </summary>
        public IEnumerator<NodeIdWithCoordinates> GetEnumerator()
        {
            return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Alias of MoveNext for the iterator interface.
        /// </summary>
        public Boolean Next()
        {
            return MoveNext();
        }
    }
    #endregion IMeshCoupling

    #region IMeshdataCoupling

    /// <summary>
    /// The ElementIdsByTypeIterator is an internal class used for iterating
    /// element ids by type using an iterator (don't mix it up with Element).
    /// </summary> 
    public class ElementIdsByTypeIterator : IMeshElementIdsByType, IDisposable
    {
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 IElementNodesConnectivityByTypeIterator_Count(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void FREE_ElementsNodesConnectivityByTypeIterator(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 IElementNodesConnectivityByTypeIterator_CurrentElementId(IntPtr pThis, Int32 iCurrentIndex);
        
        /// <summary>
        /// Protected so that the node-connectivity subclass can pass the same handle to its own
        /// exports.
        /// </summary>
        protected IntPtr elementNodeConnectivityIterator;

        /// <summary>
        /// Read once in the constructor; a negative native count makes Convert.ToUInt64 throw
        /// OverflowException.
        /// </summary>
        protected UInt64 elementsCount;

        private bool _disposed = false;

        public ElementIdsByTypeIterator(IntPtr iPtr)
        {
            elementNodeConnectivityIterator = iPtr;
            elementsCount = Convert.ToUInt64(IElementNodesConnectivityByTypeIterator_Count(elementNodeConnectivityIterator));
        }

        /// <summary>
        /// Queries positions 1 to elementsCount and drops duplicates. Unlike node ids, a negative
        /// element id is not clamped: Convert.ToUInt64 throws OverflowException for it.
        /// </summary>
        public HashSet<UInt64> GetElementIds()
        {
            HashSet<UInt64> ElementIds = new HashSet<UInt64>();

            for (UInt64 ix = 1; ix <= elementsCount; ix++)
            {
                ElementIds.Add(GetCurrentIndexElementId(ix));
            }
            return ElementIds;
        }

        /// <summary>
        /// Convert.ToInt32 throws OverflowException for an index above Int32.MaxValue.
        /// </summary>
        protected UInt64 GetCurrentIndexElementId(UInt64 iCurrIndex)
        {
            return Convert.ToUInt64(IElementNodesConnectivityByTypeIterator_CurrentElementId(elementNodeConnectivityIterator, Convert.ToInt32(iCurrIndex)));
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~ElementIdsByTypeIterator()
        {
            Dispose(false);
        }

        /// <summary>
        /// Frees the native iterator at most once, skips a zero handle and swallows exceptions so
        /// finalization does not throw.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            try
            {
                //release the unmanaged resource
                if (_disposed == false && elementNodeConnectivityIterator != IntPtr.Zero)
                {
                    FREE_ElementsNodesConnectivityByTypeIterator(elementNodeConnectivityIterator);
                    elementNodeConnectivityIterator = IntPtr.Zero;
                 }
            }
            catch (Exception)
            {
                //Also should not raise an exception.
            }
            // Set even when the free threw, so the release is not tried again.
            _disposed = true;
        }
    }

    /// <summary>
    /// Steps through the elements of one type with a managed 1-based index. Each Current pairs an
    /// element id with a pointer to its node connectivity.
    /// </summary>
    public class ElementIdsByTypeWithNodeConnectivityIterator : ElementIdsByTypeIterator, IElementIdsByTypeWithNodeConnectivityIterator
    {
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr IElementNodesConnectivityByTypeIterator_CurrentNodeConnectivity(IntPtr pThis, Int32 iCurrentIndex);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 IElementNodesConnectivityByTypeIterator_NodesPerElement(IntPtr pThis);
       
        /// <summary>
        /// 0 means before the first element. MoveNext moves through 1 to elementsCount and goes
        /// back to 0 after the end is passed.
        /// </summary>
        private UInt64 iCurrentIndex;

        /// <summary>
        /// One count serves every element, read once after the base constructor has stored the
        /// handle.
        /// </summary>
        private Int32 numNodesPerElement;

        public ElementIdsByTypeWithNodeConnectivityIterator(IntPtr iPtr): base (iPtr) 
        {
            iCurrentIndex = 0;
            numNodesPerElement = IElementNodesConnectivityByTypeIterator_NodesPerElement(elementNodeConnectivityIterator);
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            iCurrentIndex++;
            // Example with elementsCount 1: the first call returns true at index 1. The second
            // returns false and resets the index to 0, so a third call starts over.
            if ( iCurrentIndex > elementsCount)
            {
                iCurrentIndex = 0;
                return false;
            }
            return true;
          }

        public void Reset()
        {
            iCurrentIndex = 0;
        }

        /// <summary>
        /// Returns the count cached by the base constructor, with no native call.
        /// </summary>
        public UInt64 Count()
        {
            return elementsCount;
        }

        public Boolean Next()
        {
            return MoveNext();
        }

        public IElementNodeConnectivity Current
        {
            get
            {
                // The id and the connectivity pointer are both fetched at the current index, so
                // they belong to the same element.
                UInt64 elementId = GetCurrentIndexElementId(iCurrentIndex);
                IntPtr nodeConnectivityPtr = IElementNodesConnectivityByTypeIterator_CurrentNodeConnectivity(elementNodeConnectivityIterator, Convert.ToInt32(iCurrentIndex));

                // A new connectivity object is built on each access; it gets the native pointer
                // and the node count per element.
                return new ElementNodeConnectivityBulk(elementId, nodeConnectivityPtr, numNodesPerElement);
            }
        }

         /// <summary>
         /// Returns the same instance, so enumerations share one index.
         /// </summary>
         public IEnumerator<IElementNodeConnectivity> GetEnumerator()
        {
            return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    #endregion IMeshdataCoupling
}
