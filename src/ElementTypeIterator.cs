/*
 * Walks a native iterator over element types, returning each type as the eElementType value the
 * native call produces. It is both the enumerable and its enumerator and also exposes the
 * iterator-style Next, Reset and Count, all driving one native cursor rewound at construction.
 * Dispose or the finalizer frees the native handle once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// Element Type iterator
    /// </summary>
    public class ElementTypeIterator : IEnumerable<eElementType>, IEnumerator<eElementType>, IIteratorCore
    {
        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.UInt64 IElementTypeIterator_Count(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool IElementTypeIterator_Next(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern eElementType IElementTypeIterator_Current(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IElementTypeIterator_Reset(System.IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IElementTypeIterator_Free(IntPtr pThis);

        /// <summary>
        /// Guards against freeing the native handle twice.
        /// </summary>
        private bool _disposed = false;
        private System.IntPtr _elementTypeIterator;

        public ElementTypeIterator(System.IntPtr elementTypeIterator)
        {
            _elementTypeIterator = elementTypeIterator;
            Reset();
        }

        /// <summary>
        /// Returns this object, so every foreach shares the one cursor and its closing Dispose
        /// frees the native iterator.
        /// </summary>
        public IEnumerator<eElementType> GetEnumerator()
        {
            return this;
        }

        /// <summary>
        /// The explicit generic implementation forwards to the public method, so both paths return
        /// the same object.
        /// </summary>
        IEnumerator<eElementType> IEnumerable<eElementType>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public eElementType Current
        {
            get
            {
                // The enum is taken straight from the native return value, so its numeric values
                // have to match the native side's.
                return IElementTypeIterator_Current(_elementTypeIterator);
            }
        }

        ~ElementTypeIterator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the free on both the Dispose and the finalizer paths and zeroes the handle
        /// afterward.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                IElementTypeIterator_Free(_elementTypeIterator);
                _elementTypeIterator = IntPtr.Zero;
                _disposed = true;
            }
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
            return IElementTypeIterator_Next(_elementTypeIterator);
        }

        public void Reset()
        {
            IElementTypeIterator_Reset(_elementTypeIterator);
        }

        public ulong Count()
        {
            return IElementTypeIterator_Count(_elementTypeIterator);
        }

        /// <summary>
        /// Next is the iterator-style alias of MoveNext and advances the same cursor.
        /// </summary>
        public bool Next()
        {
            return MoveNext();
        }
    }
}
