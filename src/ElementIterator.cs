/*
 * Walks a native element iterator and yields each element as an Element carrying its id, its type
 * and a NodeIterator over its nodes. The same object is enumerable and enumerator, sharing one
 * native cursor that the constructor rewinds. Each read of Current makes three native queries on
 * the current element and hands the resulting NodeIterator to the new Element, which owns it.
 * Dispose or the finalizer frees the native iterator once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// Element iterator, yielding <see cref="Element"/> items with their <see cref="NodeIterator"/> and 
    /// Element's type
    /// </summary>
    public class ElementIterator : IEnumerable<Element>, IEnumerator<Element>
    {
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

        /// <summary>
        /// Set after the native iterator is freed, so Dispose and the finalizer never free it
        /// twice.
        /// </summary>
        private bool _disposed = false;
        private System.IntPtr _elementIterator;

        public ElementIterator(System.IntPtr elementIterator)
        {
            _elementIterator = elementIterator;
            // Starts enumeration from the native iterator's reset position.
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
            // Advances the native cursor; false means the iterator has no further element.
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

        public Element Current
        {
            get
            {
                // Every read creates a new Element with its own NodeIterator, so disposing each
                // returned Element is what releases that native node handle; reading Current twice
                // yields two separate NodeIterators for the same element.
                IntPtr iPtr = IElementIterator_Current(_elementIterator);
                NodeIterator nIter = new NodeIterator(IElement_Nodes(iPtr));
                ulong id = IElement_Id(iPtr);
                eElementType eT = IElement_Type(iPtr);
                return new Element(id, nIter, eT);
            }
        }

        ~ElementIterator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);            
        }

        /// <summary>
        /// Frees the native handle on both the Dispose and the finalizer paths, then zeroes it.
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

        public IEnumerator<Element> GetEnumerator()
        {
            // Returns this object, so foreach's closing Dispose frees the wrapped native iterator.
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ulong GetCurrentElementId()
        {
            // Reads just the current id without creating a NodeIterator or an Element.
            IntPtr iPtr = IElementIterator_Current(_elementIterator);
            return IElement_Id(iPtr);
        }             
    }
}
