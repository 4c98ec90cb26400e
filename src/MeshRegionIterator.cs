/*
 * Enumerates a native list of mesh regions. The same object serves as both the sequence and its
 * enumerator, so GetEnumerator returns this, and a second foreach continues from the shared native
 * position unless Reset is called. The constructor registers the exception wrapper and then resets
 * the native iterator. Each read of Current wraps the native current region in a new MeshRegion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Melmedex.Common.Interop;
using System.Diagnostics.CodeAnalysis;

namespace Melmedex.DataInterfaces
{

    /// <summary>
    /// IMeshRegionIterator interface wrapper
    /// </summary>
    public class MeshRegionIterator: IEnumerable<IMeshRegion>, IEnumerator<IMeshRegion>, IIteratorCore
    {
        /// <summary>
        /// Native iterator handle. The position of the enumeration is kept on the native side, not
        /// in this class.
        /// </summary>
        private nint iterator;
        private IExceptionWrapper _exceptionWrapper;

        private bool _disposed;
        private bool _needsDisposed;

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MRI_SetExceptionHandlerPtr(nint iterator, nint unmanagedExceptionWrapper);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint MRI_GetExceptionHandlerPtr(nint iterator);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 IMeshRegionIterator_Count(nint pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool IMeshRegionIterator_Next(nint pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint IMeshRegionIterator_Current(nint pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IMeshRegionIterator_Reset(nint pThis);

        private void CreateAndSetExceptionWrapper()
        {
            _exceptionWrapper = new ExceptionWrapper();           
            MRI_SetExceptionHandlerPtr(iterator, _exceptionWrapper.GetExceptionHandler());
        }

        /// <summary>
        /// The wrapper is registered before Reset because Reset itself runs through the exception
        /// wrapper.
        /// </summary>
        public MeshRegionIterator(nint iPtr)
        {
            iterator = iPtr;
            CreateAndSetExceptionWrapper();
            Reset();
        }
      
        protected IntPtr MRI_GetExceptionHandler()
        {
            return MRI_GetExceptionHandlerPtr(iterator);
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }        

        /// <summary>
        /// Advances the native iterator and returns false once no region remains. Foreach calls
        /// this before the first read of Current.
        /// </summary>
        public bool MoveNext()
        {
          return  ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                        () => IMeshRegionIterator_Next(iterator));
        }
       

        /// <summary>
        /// The constructor calls this, so a new instance starts at the beginning. Call it again
        /// before enumerating the same instance a second time.
        /// </summary>
        public void Reset()
        {
               ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionIfVoid(_exceptionWrapper,
                () => IMeshRegionIterator_Reset(iterator));
        }
      

        /// <summary>
        /// Being an instance method, this wins over the LINQ Count extension in calls on this type.
        /// It returns the native count as UInt64.
        /// </summary>
        public UInt64 Count()
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                       () => IMeshRegionIterator_Count(iterator));
        }

        public IMeshRegion Current
        {

            get
            {
                // Each read creates a separate MeshRegion wrapper with its own exception wrapper,
                // even when the native current region has not changed.
                return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                       () => IMeshRegionIterator_Current(iterator)));
            }
        }

        /// <summary>
        /// Implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }       

        /// <summary>
        /// Returns immediately unless _needsDisposed is set. On the explicit path, it releases only
        /// the exception wrapper and swallows any exception.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_needsDisposed)
                return;

            try
            {
                // Prevent this from being called multiple times.
                if (disposing && !_disposed)
                {
                    _disposed = true;

                    // Free any unmanaged objects here.
                    _exceptionWrapper.Dispose();
                    _exceptionWrapper = null;
                }
            }
            catch (System.Exception)
            {
                // Swallow any exceptions in dispose flow.
            }
            _disposed = true;
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~MeshRegionIterator()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns the same object rather than a fresh enumerator, so every enumeration shares the
        /// one native position.
        /// </summary>
        public  IEnumerator<IMeshRegion>  GetEnumerator()
        {
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Alias that forwards to MoveNext and returns its result.
        /// </summary>
        public bool Next()
        {
            return MoveNext();
        }

    }
}
