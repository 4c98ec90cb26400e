/*
 * Wraps a native mesh region pointer and exposes its dimension, ids, name, bounding regions and
 * mesh. Construction registers a per-instance exception wrapper with the native region. Most
 * queries then run through ExceptionWrapperHelper, so native errors come back as managed
 * exceptions. The region pointer is never freed by this class. Mesh returns a non-owning Mesh over
 * the region's mesh, and GetBounds returns a MeshRegionIterator whose Current builds more
 * MeshRegion wrappers.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Melmedex.Common.Interop;
using System.Diagnostics.CodeAnalysis;

namespace Melmedex.DataInterfaces
{

    /// <summary>
    /// IMeshRegion interface wrapper
    /// </summary>
    internal class MeshRegion: IMeshRegion, IDisposable
    {
        /// <summary>
        /// Native region handle passed to every import. No code in this class frees it.
        /// </summary>
        private nint meshRegion;

        /// <summary>
        /// Registered with the native region at construction and used for the wrapped calls.
        /// Dispose releases it on the explicit path.
        /// </summary>
        private IExceptionWrapper _exceptionWrapper;
        
        private bool _disposed; 
        /// <summary>
        /// Dispose does nothing unless this is true.
        /// </summary>
        private bool _needsDisposed;

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint MR_GetExceptionHandlerPtr(nint meshRegion);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MR_SetExceptionHandlerPtr(nint meshRegion, nint unmanagedExceptionWrapper);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt16 IMeshRegion_Dimension(nint pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint IMeshRegion_Mesh(nint pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 IMeshRegion_Id(nint pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint IMeshRegion_GetBounds(nint pThis);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 IMeshRegion_ACMOId(nint pThis);

        /// <summary>
        /// With BStr marshaling, the returned BSTR is converted to a managed string and then freed
        /// by the marshaler.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string IMeshRegion_Name(nint pThis);

        /// <summary>
        /// Both pointers are passed by reference, so the native call can overwrite the values that
        /// were passed in.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IMeshRegion_GetOrientedBounds(nint pThis, ref nint bounds, ref nint senses);

        /// <summary>
        /// Must follow the assignment of meshRegion, because the handler is registered on that
        /// pointer.
        /// </summary>
        private void CreateAndSetExceptionWrapper()
        {
            _exceptionWrapper = new ExceptionWrapper();
            MR_SetExceptionHandlerPtr(meshRegion,_exceptionWrapper.GetExceptionHandler());
        }

        public MeshRegion(nint iPtr)
        {
            meshRegion = iPtr;
            CreateAndSetExceptionWrapper();
        }        

        public IntPtr Component
        {
            get { return meshRegion; }
        }
       
        protected IntPtr MR_GetExceptionHandler()
        {
            return MR_GetExceptionHandlerPtr(meshRegion);
        }
   
        /// <summary>
        /// Returns the raw native bounds iterator pointer without wrapping it in a
        /// MeshRegionIterator, so the caller handles the pointer directly.
        /// </summary>
        internal IntPtr MR_GetMeshRegionIteratorPtr()
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                   () => IMeshRegion_GetBounds(meshRegion));
        }       

        /// <summary>
        /// Each call fetches a fresh native bounds iterator, and the MeshRegionIterator constructor
        /// resets it before returning.
        /// </summary>
        public MeshRegionIterator GetBounds()
        {
            return new MeshRegionIterator(
                                    ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                                    () => IMeshRegion_GetBounds(meshRegion)
                                    ));
        }  
        
        public UInt16 Dimension
        {
            get
            {
                return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                    () => IMeshRegion_Dimension(meshRegion));
            }
        }

        /// <summary>
        /// Each read builds a new non-owning Mesh over the native pointer, with its own exception
        /// wrapper. Disposing that Mesh releases only its exception wrapper.
        /// </summary>
        public IAuxMesh Mesh
        {
            get
            {
                return new Mesh(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                       () => IMeshRegion_Mesh(meshRegion)));
            }
        }


        public UInt64 Id
        {
            get
            {
                return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                       () => IMeshRegion_Id(meshRegion));            
            }
        }

        public UInt64 ACMOId
        {
            get
            {
                return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                       () => IMeshRegion_ACMOId(meshRegion));            
            }
        }

        public string RegionName
        {
            get
            {
                return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                       () => IMeshRegion_Name(meshRegion));
            }
        }

        /// <summary>
        /// Fills both pointers with the native region's parallel buffers of bound region ids and their
        /// senses, which the region keeps.
        /// </summary>
        public void GetOrientedBounds(ref nint bounds, ref nint senses)
        {
            // Copied to locals because a C# lambda cannot capture ref parameters; the locals carry
            // the values into the native call and back out.
            nint ids = bounds, signs = senses;
            ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionIfVoid(_exceptionWrapper,
                () => IMeshRegion_GetOrientedBounds(meshRegion, ref ids, ref signs));
            // Copies back whatever the native call wrote, so the caller's variables receive the
            // buffers.
            bounds = ids;
            senses = signs;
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
        /// On the explicit path, only the exception wrapper is released; the native region pointer
        /// is left untouched. Any exception is swallowed.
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
        ~MeshRegion()
        {
            Dispose(false);
        }
    }

}
