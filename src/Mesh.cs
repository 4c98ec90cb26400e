/*
 * Wraps a native mesh handle, which comes either from an assembly mesh plus an id or from a raw
 * pointer, and answers element, node, element-type and unit queries against it. Construction
 * registers a per-instance exception wrapper with the native mesh, and most native calls then run
 * through ExceptionWrapperHelper with that wrapper so that errors raised natively come back as
 * managed exceptions. The id and iterator queries first ask native code whether bulk queries are
 * supported. If they are, the query iterates the mesh directly; if not, it usually caches the mesh
 * first and iterates the cached copy. Dispose always releases the exception wrapper, but it frees
 * the native mesh only for instances built from an assembly mesh.
 */
using System;
using Melmedex.Common.Interop;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// IMesh interface wrapper
    /// </summary>
    public class Mesh: IAuxMesh, IDisposable
    {
        /// <summary>
        /// Native mesh handle passed to every import. When it is zero, the id-set queries return an
        /// empty set and GetFirstElementId throws.
        /// </summary>
        private nint _mesh;
        /// <summary>
        /// Set only by the assembly-mesh constructor, and it gates FREE_IMesh in Dispose. A wrapper
        /// built on a borrowed pointer therefore never frees that pointer.
        /// </summary>
        private bool _needsDisposed;
        /// <summary>
        /// Registered with the native mesh at construction, and handed to ExceptionWrapperHelper so
        /// errors captured during a native call are rethrown here. Dispose sets it to null.
        /// </summary>
        private IExceptionWrapper _exceptionWrapper;

        /// <summary>
        /// Set after the first dispose pass, so a later Dispose call or the finalizer does not call
        /// FREE_IMesh a second time.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Every import targets the same native wrapper library with the cdecl convention. Most
        /// take the mesh pointer first, but the by-type functions take the element type first and
        /// the pointer after it.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IMesh_SetExceptionHandlerPtr(nint mesh, nint unmanagedExceptionWrapper);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint IMesh_GetExceptionHandlerPtr(nint mesh);
        
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMeshRegion_IElement(IntPtr pThis, UInt64 id);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_INode(IntPtr pThis, UInt64 id);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_Nodes(IntPtr pThis);
        
        /// <summary>
        /// Returns a cached form of the mesh. The non-bulk paths iterate this cached form, and some
        /// of them also pass its pointer into the iterator.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_CacheIMesh(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_Elements(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_ElementTypes(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_ElementsByType(eElementType  elementType,IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_ElementsByTypeBuffer(eElementType elementType, UInt64 buffersize, IntPtr pThis);

        /// <summary>
        /// The flag controls whether node connectivity is computed with the ids.
        /// ElementIdsByTypeWithNodeConnectivity passes true, and GetElementIdsByType passes false
        /// to get ids alone.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_ElementsNodeConnectivityByTypeIterator(eElementType elementType, IntPtr pThis, bool bComputeNodeConnectivity);

        /// <summary>
        /// The flag controls whether coordinates are extracted. NodeIdsWithCoordinates passes true,
        /// and GetNodeIds passes false to get ids alone.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_NodeIdsAndCoordinatesIterator(IntPtr pThis, bool bExtractCoordinates);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_ElementUseNode(IntPtr pThis, UInt64 id);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern eUnit IMesh_Unit(IntPtr pThis);

        /// <summary>
        /// Returns the mesh for asmId from the assembly mesh. The constructor marks this instance
        /// as its owner, so Dispose later passes it to FREE_IMesh.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint GET_IMesh(nint assemblyMesh, UInt32 asmId);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FREE_IMesh(nint pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IMesh_BulkMeshQueriesSupported(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IMesh_IsAnAssemblyMesh(IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 IMesh_GetFirstElementId(eElementType elemType, IntPtr pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_GetElementsAttachedToNode(IntPtr pThis);

        /// <summary>
        /// Must run after _mesh is assigned, because it registers the handler on that pointer. Both
        /// constructors call it immediately after setting _mesh.
        /// </summary>
        private void CreateAndSetExceptionWrapper()
        {
            _exceptionWrapper = new ExceptionWrapper();
            IMesh_SetExceptionHandlerPtr(_mesh, _exceptionWrapper.GetExceptionHandler());
        }

        /// <summary>
        /// Fetches the mesh with asmId from the native assembly mesh and takes ownership of it, so
        /// Dispose frees it if the pointer is nonzero.
        /// </summary>
        public Mesh(nint assemblyMesh, UInt32 asmId)
        {
            _mesh = GET_IMesh(assemblyMesh, asmId);
            CreateAndSetExceptionWrapper();
            _needsDisposed = true;
        }

        /// <summary>
        /// Wraps a pointer this class does not own. _needsDisposed stays false, so Dispose frees
        /// only the exception wrapper, never the mesh.
        /// </summary>
        public Mesh(nint iPtr)
        {
            _mesh = iPtr;
            CreateAndSetExceptionWrapper();
        }
       
        private bool IsAnAssemblyMesh()
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                       () => IMesh_IsAnAssemblyMesh(_mesh));
        }

        /// <summary>
        /// Reads back the handler pointer held by the native mesh, which is the one registered by
        /// CreateAndSetExceptionWrapper. This call is made directly rather than through the
        /// exception wrapper.
        /// </summary>
        protected IntPtr IMesh_GetExceptionHandler()
        {
            return IMesh_GetExceptionHandlerPtr(_mesh);
        }

        /// <summary>
        /// In bulk mode, native code builds an iterator over _mesh with connectivity computed.
        /// Otherwise the mesh is cached, an element-by-type iterator is opened on the cached copy,
        /// and the cached pointer is handed to the iterator as well. In both cases the iterator is
        /// returned without being disposed here.
        /// </summary>
        public virtual IElementIdsByTypeWithNodeConnectivityIterator ElementIdsByTypeWithNodeConnectivity(eElementType elementType)
        {
            // Not cached between calls, so each call to this method crosses into native code once
            // more to ask.
            if (IsBulkMeshQueriesSupported())
            {
                return new ElementIdsByTypeWithNodeConnectivityIterator(
                                        ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                        () => IMesh_ElementsNodeConnectivityByTypeIterator(elementType, _mesh, true)));
            }
            else
            {
                // This branch caches the mesh again on every call; nothing here reuses an earlier
                // cache.
                IntPtr meshCached =  ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                  () => IMesh_CacheIMesh(_mesh));
                return new ElementIdsByTypeWithNodeConnectivityIMeshCachedIterator(
                                     ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                     () => IMesh_ElementsByType(elementType,meshCached)), meshCached);
            }

        }

        /// <summary>
        /// Gathers the ids of one element type into a set. In bulk mode the native ids-only
        /// iterator builds the whole set itself. Otherwise each id is read and added one at a time.
        /// A using block disposes the iterator in both branches.
        /// </summary>
        public virtual HashSet<UInt64> GetElementIdsByType(eElementType elementType)
        {
            HashSet<UInt64> elementIDSet = new HashSet<ulong>();
            if (_mesh == IntPtr.Zero) return elementIDSet;
            if (IsBulkMeshQueriesSupported())
            {               
                using (var elementIdIterator = new ElementIdsByTypeIterator(
                                     ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                     () => IMesh_ElementsNodeConnectivityByTypeIterator(elementType, _mesh, false))))
                {
                    // Replaces the empty set created above with the set built by the iterator.
                    elementIDSet = elementIdIterator.GetElementIds();
                }
            }
            else
            {
                using (var elementIdIterator = new ElementIdsByTypeWithNodeConnectivityIMeshCachedIterator(
                                    ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                    () => IMesh_ElementsByType(elementType, _mesh))))
                {
                    while (elementIdIterator.MoveNext())
                    {
                        var id = elementIdIterator.GetCurrentElementId();
                        elementIDSet.Add(id);
                    }
                }
            }
            return elementIDSet;
        }
        /// <summary>
        /// In bulk mode, the method enumerates the element types and unions the id set of each
        /// type; each of those calls checks bulk support again and opens its own iterator.
        /// Otherwise a single iterator walks every element. For example, Tet ids {1,2} and Hex ids
        /// {3} give {1,2,3}, and the set drops any repeated id.
        /// </summary>
        public virtual HashSet<UInt64> GetElementIds()
        {
            HashSet<UInt64> elementIDSet = new HashSet<ulong>();
            if (_mesh == System.IntPtr.Zero) return elementIDSet; // empty set
            if (IsBulkMeshQueriesSupported())
            {
                using (var elementTypes = new ElementTypeIterator(
                                                 ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                                 () => IMesh_ElementTypes(_mesh))))
                {
                    foreach (var elmType in elementTypes)
                    {
                        elementIDSet.UnionWith(GetElementIdsByType(elmType));
                    }
                }
            }
            else
            {
                using (var elementIdIterator = new ElementIdsByTypeWithNodeConnectivityIMeshCachedIterator(
                    ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                    () => IMesh_Elements(_mesh))))
                {
                    while (elementIdIterator.MoveNext())
                    {
                        var id = elementIdIterator.GetCurrentElementId();
                        elementIDSet.Add(id);
                    }
                }
            }
            return elementIDSet;
        }

        /// <summary>
        /// Follows the same two paths as ElementIdsByTypeWithNodeConnectivity, with coordinates
        /// extracted. The returned iterator is left for the caller to dispose.
        /// </summary>
        public virtual IMeshNodeIdsWithCoordinatesIterator NodeIdsWithCoordinates()
        {
            if (IsBulkMeshQueriesSupported())
            {
                return new NodeIdsWithCoordinatesIterator(
                                      ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                      () => IMesh_NodeIdsAndCoordinatesIterator(_mesh, true)));
            }
            else
            {
                IntPtr meshCached = ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                  () => IMesh_CacheIMesh(_mesh));
                return new NodeIdsWithCoordinatesIMeshCachedIterator(
                                      ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                      () => IMesh_Nodes(meshCached)), meshCached);
            }
        }

        /// <summary>
        /// In bulk mode, the native ids-only iterator builds the set. Otherwise the mesh is cached,
        /// its nodes are enumerated, and the ID of each node is added. An empty or zero mesh yields
        /// an empty set.
        /// </summary>
        public virtual HashSet<UInt64> GetNodeIds()
        {
            HashSet<UInt64> nodeIDSet = new HashSet<ulong>();
            if (_mesh == System.IntPtr.Zero) return nodeIDSet; // empty set
            if (IsBulkMeshQueriesSupported())
            {
                using (var nodeIdIterator = new NodeIdsIterator(
                                     ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                     () => IMesh_NodeIdsAndCoordinatesIterator(_mesh, false))))
                {
                    nodeIDSet = nodeIdIterator.NodeIds();
                }
            }
            else
            {
                var meshCached = ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                  () => IMesh_CacheIMesh(_mesh));
                using (var nodeIdIterator = new NodeIdsWithCoordinatesIMeshCachedIterator(
                    ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                    () => IMesh_Nodes(meshCached)), meshCached))
                {
                    foreach (var n in nodeIdIterator)
                    {
                        nodeIDSet.Add(n.ID);
                    }
                }
            }
            return nodeIDSet;
        }

        /// <summary>
        /// Builds the full node id set on every read and returns its size, so each access costs a
        /// full pass over the nodes.
        /// </summary>
        public virtual UInt64 NbNodes
        {
            get
            {
                return Convert.ToUInt64(GetNodeIds().Count);
            }
        }

        /// <summary>
        /// Builds the full element id set on every read, including the per-type unions in bulk
        /// mode, and returns the number of distinct ids.
        /// </summary>
        public virtual UInt64 NbElements
        {
            get
            {
                return Convert.ToUInt64(GetElementIds().Count);
            }
        }

        /// <summary>
        /// Because this is an iterator method, the native type list is fetched only when
        /// enumeration starts. The native iterator is disposed when enumeration ends or the
        /// enumerator is disposed.
        /// </summary>
        public virtual IEnumerable<eElementType> ElementTypes()
        {
            using (var elements = new ElementTypeIterator(
                ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                () => IMesh_ElementTypes(_mesh))))
            {
                foreach (eElementType elmType in elements)
                {
                    yield return elmType;
                }
            }
        }

        private  bool IsBulkMeshQueriesSupported()
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                       () => IMesh_BulkMeshQueriesSupported(_mesh));
        }

        /// <summary>
        /// The requested id is stored in the element wrapper alongside the native element pointer.
        /// </summary>
        public IElement Element(UInt64 id)
        {
            return new IElement(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                () => IMeshRegion_IElement(_mesh, id)), id);
        }

        public INode Node(UInt64 id)
        {
            return new INode(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                             () => IMesh_INode(_mesh, id)));
        }

        public eUnit Units()
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                   () => IMesh_Unit(_mesh));            
        }

        /// <summary>
        /// The index map is built straight from the raw mesh handle, not through the exception
        /// wrapper.
        /// </summary>
        public IIndexMap IndexMap()
        {
            return new IIndexMap(_mesh);
        }

        /// <summary>
        /// Gives out the raw handle without passing ownership. For an owning instance, Dispose
        /// passes this pointer to FREE_IMesh, so holders must not use it after that.
        /// </summary>
        public IntPtr Component
        {
            get
            {
                return _mesh;
            }
        }

        /// <summary>
        /// Unlike the id-set queries, this throws when the handle is zero. The method returns 0
        /// when no element is found.
        /// </summary>
        public virtual UInt64 GetFirstElementId()
        {
             UInt64 eId = 0;
            if (_mesh == System.IntPtr.Zero)
            {
                throw new InvalidOperationException("Mesh object does not exist");
            }

            if (IsBulkMeshQueriesSupported())
            {
                // ToList enumerates the types completely, so the native type iterator is disposed
                // before the first-id call. The first type in native order is the one queried.
                var elemTypes = ElementTypes().ToList();  
                if (elemTypes.Count > 0)
                {
                    eId = ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                          () => IMesh_GetFirstElementId(elemTypes.First(), _mesh));
                }
            }
            else
            {
                using (var elementIdIterator = new ElementIdsByTypeWithNodeConnectivityIMeshCachedIterator(
                     ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                     () => IMesh_Elements(_mesh))))
                {
                    // Only the first MoveNext is needed; the iterator is then disposed without
                    // reading the remaining ids.
                    if (elementIdIterator.MoveNext())
                    {
                        eId = elementIdIterator.GetCurrentElementId();
                    }
                }
            }
            return eId;
        }

        /// <summary>
        /// The native attached-elements query is called directly here, not through the exception
        /// wrapper.
        /// </summary>
        public IMeshElementAttachedToANode GetAttachedElementsInterface()
        {
            return new ElementsAttachedToANode(IMesh_GetElementsAttachedToNode(_mesh));
        }
      
        /// <summary>
        /// Returns null instead of an empty sequence when native code returns a zero pointer, so
        /// callers have to check for null.
        /// </summary>
        public IEnumerable<Element> ElementsByType(eElementType elementType)
        {
            IntPtr eltsIter = IMesh_ElementsByType(elementType, _mesh);
            return eltsIter != IntPtr.Zero ? new ElementIterator(eltsIter) : null;
        }

        /// <summary>
        /// Implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already done the cleanup, so the finalizer is suppressed and does
            // not run a second pass.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit path (disposing true) touches the managed exception wrapper. The
        /// native mesh is freed on both the explicit and the finalizer paths, provided it is owned
        /// and nonzero. Exceptions are swallowed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            try
            {
                // Prevent this from being called multiple times.
                if (!_disposed & disposing)
                {
                    // Free any unmanaged objects here.
                    _exceptionWrapper.Dispose();
                    _exceptionWrapper = null;
                }
                if (!_disposed && _needsDisposed && _mesh != IntPtr.Zero)
                {
                    FREE_IMesh(_mesh);
                }
            }
            catch (System.Exception)
            {
                // Swallow any exceptions in dispose flow.
            }
            // Set even when a step above threw, so a failed free is not attempted again.
            _disposed = true;
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~Mesh()
        {
            // The finalizer passes false, so it frees at most the owned native mesh and leaves the
            // managed exception wrapper alone.
            Dispose(false);
        }
    }

}
