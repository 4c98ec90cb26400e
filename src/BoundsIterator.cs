/*
 * Wraps a native element iterator handle so its elements can be walked with foreach, each step and
 * read going through cdecl exports of the interop wrapper library. The object is both the
 * enumerable and its enumerator, so every enumeration shares one native cursor, which the
 * constructor rewinds with Reset. Current builds a fresh IElement from the native current element
 * and its id. Dispose or the finalizer releases the native iterator once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// vertex bounds Element iterator. This iterator iterates over all the vertex elements. Each element has its ID and ID's of Edges/Faces to which
    /// this vertex belongs
    /// </summary>
    public class BoundsIterator : IEnumerable<IElement>, IEnumerator<IElement>
    {
        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.UInt64 IElementIterator_Count(System.IntPtr pThis);

        /// <summary>
        /// Next's result is marshaled as a single byte, so the native side returns a one-byte
        /// boolean, true while an element is available.
        /// </summary>
        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool IElementIterator_Next(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr IElementIterator_Current(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.UInt64 IElement_Id(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IElementIterator_Reset(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IElementIterator_Free(System.IntPtr pThis);

        /// <summary>
        /// Guards Dispose so the native free runs only once, whether it is reached from Dispose or
        /// from the finalizer.
        /// </summary>
        private bool _disposed = false;
        private System.IntPtr _elementIterator;

        public BoundsIterator(System.IntPtr elementIterator)
        {
            _elementIterator = elementIterator;
            // Rewinds the native cursor so enumeration starts from the native iterator's reset
            // position.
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

        public IElement Current
        {
            get
            {
                // Each read asks the native iterator again and returns a new IElement, so reading
                // Current twice gives two wrapper objects for the same native element.
                IntPtr iPtr = IElementIterator_Current(_elementIterator);
                ulong id = IElement_Id(iPtr);

                return new IElement(iPtr, id);
            }
        }

        ~BoundsIterator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the native iterator whether called from Dispose or the finalizer, then zeroes the
        /// handle so no stale pointer is kept.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                IElementIterator_Free(_elementIterator);
                _elementIterator = IntPtr.Zero;
                _disposed = true;
            }
        }

        public IEnumerator<IElement> GetEnumerator()
        {
            // Returns this object rather than a new enumerator, so a foreach loop's closing
            // Dispose call frees the native iterator this instance wraps.
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
