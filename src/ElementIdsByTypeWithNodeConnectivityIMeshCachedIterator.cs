/*
 * Walks a native element iterator and yields, for each element, its id together with a node
 * iterator over that element's nodes. The object serves as both enumerable and enumerator over one
 * native cursor, rewound at construction. It may also hold a native mesh cache pointer handed in
 * by the caller, which it releases after the iterator when disposed. Current creates a new
 * connectivity object on each read, while GetCurrentElementId reads only the id for callers that
 * do not need the nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// Element Id iterator with node-element connectivity
    /// </summary>
    public class ElementIdsByTypeWithNodeConnectivityIMeshCachedIterator : IElementIdsByTypeWithNodeConnectivityIterator, IEnumerator<IElementNodeConnectivity>
    {
        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr IMesh_ElementUseNode(System.IntPtr pThis, System.UInt64 id);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr IMesh_ElementUseElem(System.IntPtr pThis, System.IntPtr ielement);
        
        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr IMesh_Elements(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.UInt64 IElementIterator_Count(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool IElementIterator_Next(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr IElementIterator_Current(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.UInt64 IElement_Id(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern eElementType IElement_Type(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IElementIterator_Reset(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IElementIterator_Free(System.IntPtr pThis);
        
        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr IElement_Nodes(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Free_IMeshCache(System.IntPtr pThis);

        /// <summary>
        /// Set by the first Dispose, so the native iterator and the mesh cache are each freed only
        /// once.
        /// </summary>
        private bool _disposed = false;
        private System.IntPtr _elementIterator;
        /// <summary>
        /// Zero when no mesh cache was supplied; otherwise owned by this iterator and freed in
        /// Dispose.
        /// </summary>
        private System.IntPtr _meshCachedPtr;

        public ElementIdsByTypeWithNodeConnectivityIMeshCachedIterator(System.IntPtr elementIterator)
        {
            _elementIterator = elementIterator;
            // Zero here tells Dispose there is no mesh cache to free.
            _meshCachedPtr = System.IntPtr.Zero;
            Reset();
        }

        /// <summary>
        /// Extends this iterator by adding mesh source ptr as "storage" of this iterator
        /// </summary>
        /// <param name="elementIterator"></param>
        /// <param name="iPtrMeshCached"></param>
        public ElementIdsByTypeWithNodeConnectivityIMeshCachedIterator(System.IntPtr elementIterator, System.IntPtr iPtrMeshCached)
        {
            _elementIterator = elementIterator;
            // Ownership passes to this object: Dispose frees this pointer with Free_IMeshCache.
            _meshCachedPtr = iPtrMeshCached;
            Reset();
        }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public bool MoveNext()
        {
            return IElementIterator_Next(_elementIterator);
        }

        public void Reset()
        {
            IElementIterator_Reset(_elementIterator);
        }

        public ulong Count()
        {
            return IElementIterator_Count(_elementIterator);
        }

        /// <summary>
        /// Next is MoveNext under another name for callers using the iterator-style methods; both
        /// advance the same native cursor.
        /// </summary>
        public bool Next()
        {
            return MoveNext();
        }

        public IElementNodeConnectivity Current
        {
            get
            {
                // The native element pointer is fetched on each read and not stored, so nothing
                // here outlives the current cursor position.
                IntPtr iPtrElement = IElementIterator_Current(_elementIterator);
                IntPtr iPtrNodes = IElement_Nodes(iPtrElement);

                NodeIdsWithCoordinatesIMeshCachedIterator newNodeIterator = null;
                // A zero nodes handle yields a null node iterator, which
                // ElementNodeConnectivityNonBulk turns into an empty node id list.
                if (iPtrNodes != IntPtr.Zero)
                {
                    newNodeIterator = new NodeIdsWithCoordinatesIMeshCachedIterator(iPtrNodes);
                }
                // The returned object owns the new node iterator, so each connectivity read
                // through Current has to be disposed to release its native nodes handle.
                return new ElementNodeConnectivityNonBulk(IElement_Id(iPtrElement), newNodeIterator);
            }
        }

        ~ElementIdsByTypeWithNodeConnectivityIMeshCachedIterator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // The iterator is freed before the mesh cache, and each handle is zeroed after its
                // free.
                IElementIterator_Free(_elementIterator);
                _elementIterator = IntPtr.Zero;

                if (_meshCachedPtr != IntPtr.Zero)
                {
                    Free_IMeshCache(_meshCachedPtr);
                    _meshCachedPtr = IntPtr.Zero;
                }
                _disposed = true;
            }
        }

        public IEnumerator<IElementNodeConnectivity> GetEnumerator()
        {
            // Returning this means a foreach loop's closing Dispose frees both native handles this
            // object holds.
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ulong GetCurrentElementId()
        {
            // Reads only the id, skipping the native nodes handle and the wrapper objects that
            // Current would create.
            IntPtr iPtrElement = IElementIterator_Current(_elementIterator);
            return IElement_Id(iPtrElement);
        }
    }
}
