/*
 * Wraps a native mesh region topology handle and exposes lookups of a region by id, of the
 * principal regions, and of the oriented parents and children of a region. Each instance owns an
 * ExceptionWrapper whose native handler is registered with the topology as soon as the object is
 * constructed. After every native call that wrapper is checked, and a recorded message is cleared
 * and thrown as InvalidOperationException. Disposal releases only that wrapper and never the
 * topology handle.
 */
using System;
using Ans.ComponentSystem;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
    public class MeshRegionTopology : IMeshRegionTopology, IDisposable
    {
        private IntPtr _meshRegionTopology;
        private IExceptionWrapper _exceptionWrapper;
        /// <summary>
        /// Set at the end of every Dispose call, whether or not anything was released.
        /// </summary>
        private bool _disposed = false;

        #region dll imports
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MRT_SetExceptionHandlerPtr(IntPtr meshRegionTopology, IntPtr unmanagedExceptionWrapper);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MRT_GetExceptionHandlerPtr(IntPtr meshRegionTopology);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMeshRegionTopology_Region(IntPtr meshRegionTopology, UInt64 id);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMeshRegionTopology_PrincipalRegions(IntPtr meshRegionTopology);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IMeshRegionTopology_OrientedParents(IntPtr meshRegionTopology, ulong regionId, ref IListCpp regionIds, ref IListCpp regionSenses);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IMeshRegionTopology_OrientedChildren(IntPtr meshRegionTopology, ulong regionId, ref IListCpp regionIds, ref IListCpp regionSenses);
        #endregion

        #region Constructor
        /// <summary>
        /// Both constructors call this, so the handler is registered before any other member can
        /// run; the parameterless constructor registers it against IntPtr.Zero.
        /// </summary>
        private void CreateAndSetExceptionWrapper()
        {
            _exceptionWrapper = new ExceptionWrapper(); 
            MRT_SetExceptionHandlerPtr(_meshRegionTopology, _exceptionWrapper.GetExceptionHandler());
        }

        /// <summary>
        /// The component pointer is stored as given and is never freed by this class.
        /// </summary>
        public MeshRegionTopology(IntPtr component)
        {
            _meshRegionTopology = component;
            CreateAndSetExceptionWrapper();
        }

        public MeshRegionTopology()
        {
            _meshRegionTopology = IntPtr.Zero;
            CreateAndSetExceptionWrapper();
        }
        #endregion

        /// <summary>
        /// Reads back from native code the handler pointer registered with the topology.
        /// </summary>
        protected IntPtr MRT_GetExceptionHandler()
        {
            return MRT_GetExceptionHandlerPtr(_meshRegionTopology);
        }

        /// <summary>
        /// If the native call records an error, the returned pointer is dropped and the exception
        /// is thrown before any iterator is built.
        /// </summary>
        public MeshRegionIterator PrincipalRegions()
        {
            return new MeshRegionIterator(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper, 
                () => IMeshRegionTopology_PrincipalRegions(_meshRegionTopology)));
        }

        /// <summary>
        /// The id goes to native code unchanged; a recorded error throws before a MeshRegion is
        /// created.
        /// </summary>
        public IMeshRegion Region(ulong id)
        {
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                () => IMeshRegionTopology_Region(_meshRegionTopology, id)));
        }

        public IntPtr Component
        {
            get { return _meshRegionTopology; }
        }

        /// <summary>
        /// A lambda cannot capture ref parameters, so the native call is made directly and followed
        /// by an explicit CheckAndThrowException instead of going through the helper. The lists are
        /// passed by reference, so native code can change them.
        /// </summary>
        public void GetRegionChildren(ulong regionId, ref IListCpp childIds, ref IListCpp childSenses)
        {
            IMeshRegionTopology_OrientedChildren(_meshRegionTopology, regionId, ref childIds, ref childSenses);
            ExceptionWrapperHelper.CheckAndThrowException(_exceptionWrapper);
        }

        /// <summary>
        /// Same pattern as GetRegionChildren, for the parent direction.
        /// </summary>
        public void GetRegionParents(ulong regionId, ref IListCpp parentIds, ref IListCpp parentSenses)
        {
            IMeshRegionTopology_OrientedParents(_meshRegionTopology, regionId, ref parentIds, ref parentSenses);
            ExceptionWrapperHelper.CheckAndThrowException(_exceptionWrapper);
        }

        #region Disposal
        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(false) releases nothing and only sets _disposed.
        /// </summary>
        ~MeshRegionTopology()
        {
            Dispose(false);
        }

        /// <summary>
        /// The catch drops any exception from the wrapper's Dispose and _disposed is set either
        /// way, so a second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            try
            {
                if (!_disposed && disposing)
                {
                    if (_exceptionWrapper != null)
                    {
                        _exceptionWrapper.Dispose();
                        _exceptionWrapper = null;
                    }
                }
            }
            catch (Exception) { } //Catch alls are bad. Ignore this exception

            _disposed = true;
        }
        #endregion
    }
}
