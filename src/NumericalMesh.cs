/*
 * Wraps a native numerical mesh handle so managed code can create, list, add, remove and delete
 * mesh regions through exported functions of the interop library. The constructor creates a
 * private ExceptionWrapper, but it is registered with the native mesh only when
 * NumericalMeshIntPtr is set, so the pointer must be assigned before any other member is called.
 * Each region operation runs its native call through ExceptionWrapperHelper, which checks the
 * shared wrapper after the call returns and throws InvalidOperationException if a message was
 * recorded. Otherwise the returned pointer is wrapped in a new MeshRegion, MeshRegionIterator or
 * RegionCatalog. Disposal releases the exception wrapper only; the mesh pointer is not freed here.
 */
using System;
using System.Runtime.InteropServices;
using Ans.ComponentSystem;

namespace Melmedex.DataInterfaces
{
    public class NumericalMesh : IDisposable
    {
        /// <summary>
        /// Set by the first Dispose(true), so a repeated Dispose does not release the wrapper
        /// twice; Dispose(false) never sets it.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Shared by every call on this instance: its handler is registered with the native mesh
        /// and read after each call. It becomes null once the instance is disposed.
        /// </summary>
        private IExceptionWrapper _exceptionWrapper;

        /// <summary>
        /// Registers the handler of _exceptionWrapper with a native mesh pointer; called by the
        /// NumericalMeshIntPtr setter each time a pointer is assigned.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void NM_SetExceptionHandlerPtr(IntPtr numericalMesh, IntPtr unmanagedExceptionWrapper);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FREE_NumericalMesh(IntPtr numericalMesh);

        #region ACMO overlay functions
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_MeshDataContainer(IntPtr numericalMesh);

        /// <summary>
        /// Returns a native pointer that IndependentRegions wraps in a MeshRegionIterator.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_IndependentRegions(IntPtr numericalMesh);

        /// <summary>
        /// Like the other Create imports, this returns a raw region pointer that the managed method
        /// passes to MeshRegion only after the error check succeeds.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_CreateOverlayMeshRegion(IntPtr numericalMesh,
                                                                ulong meshRegionId,
                                                                OverlayRegionType regionType,
                                                                ulong newMeshRegionId);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_CreateAugmentedOverlayMeshRegion(IntPtr numericalMesh,
                                                                                        ulong underneathMeshRegionId,
                                                                                        ulong pointMeshRegionId,
                                                                                        ulong newMeshRegionId);

        /// <summary>
        /// Both IntPtr arguments are passed as raw addresses; nothing here allocates, copies or
        /// frees them, so the caller must keep that memory valid at least until the call returns.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_CreateBeamOverlayMeshRegion(IntPtr numericalMesh,
                                                                                   ulong underneathMeshRegionId,
                                                                                   Int32 nCountReplacements,
                                                                                   IntPtr nodeIdsToReplace,
                                                                                   IntPtr pointRegionIds,
                                                                                   bool bNewElements,
                                                                                   ulong newMeshRegionId);

        /// <summary>
        /// entityData goes to native code as a raw address next to its count nEntities; this class
        /// neither reads nor frees it.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_CreateIndependentMeshRegion(IntPtr numericalMesh,
                                                                                   MeshRegionType regionType,
                                                                                   Int32 nEntities,
                                                                                   IntPtr entityData,
                                                                                   ulong newMeshRegionId);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_CreateConnectorPointMeshRegion(IntPtr numericalMesh,
                                                                                      ConnectorPointRegionType regionType,
                                                                                      ulong iPointMeshRegionId,
                                                                                      Int32 nEntities,
                                                                                      IntPtr entityData,
                                                                                      ulong newMeshRegionId);

        /// <summary>
        /// Returns a region pointer even though it sets values, and SetConnectorPointPinBall wraps
        /// it in a MeshRegion.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_SetConnectorPointPinBall(IntPtr numericalMesh,
                                                                               ulong regionId,
                                                                               double x, double y, double z, 
                                                                               double dPinball);

        /// <summary>
        /// Source and target ids are each passed as a count and raw address pair, and newRegionIds
        /// is passed the same way with nRegionCount.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_CreateInterfaceMeshRegions(IntPtr numericalMesh,
                                                                                  Int32 nSourceCount,
                                                                                  IntPtr sourceRegionIds,
                                                                                  Int32 nTargetCount,
                                                                                  IntPtr targetRegionIds,
                                                                                  double dTrimTol,
                                                                                  bool isSymmetric,
                                                                                  Int32 nRegionCount,
                                                                                  IntPtr newRegionIds
                                                                                  );

        /// <summary>
        /// Returns nothing, so a failure is seen only through the handler that is checked after the
        /// call.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ACMONumericalMesh_ChangeInterfaceMeshRegionsActiveElements(IntPtr numericalMesh,
                                                                                     ulong meshRegionId, MeshReturnType returnType);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_CreateFSIMeshRegion(IntPtr numericalMesh,
                                                                           Int32 nSourceCount,
                                                                           IntPtr sourceRegionIds,
                                                                           ulong newMeshRegionId);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_CreateSectionExpansionMeshRegion(IntPtr numericalMesh,
                                                                           ulong sourceMeshRegionId,
                                                                           ulong newMeshRegionId);

        /// <summary>
        /// Add, Remove and Delete return nothing; their errors surface only through the handler
        /// check made by the managed wrappers.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ACMONumericalMesh_AddIndependentMeshRegion(IntPtr numericalMesh, ulong meshRegionId);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ACMONumericalMesh_RemoveIndependentMeshRegion(IntPtr numericalMesh, ulong meshRegionId);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ACMONumericalMesh_DeleteIndependentMeshRegion(IntPtr numericalMesh, ulong meshRegionId);
        #endregion

        /// <summary>
        /// Each call returns a pointer that the RegionCatalog property wraps in a new
        /// RegionCatalog.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_RegionCatalog(IntPtr numericalMesh);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_CreateConnectorMeshRegion(IntPtr numericalMesh,
                                                                                 ulong meshRegionId1,
                                                                                 ulong meshRegionId2,
                                                                                 ulong newMeshRegionId);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_CreatePointMeshRegion(IntPtr numericalMesh,
                                                                             double x, double y, double z, 
                                                                             bool createElement, 
                                                                             ulong newMeshRegionId);

        /// <summary>
        /// Variant of CreatePointMeshRegion that takes an existing node id instead of coordinates.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMesh_CreatePointMeshRegionOnExistingNode(IntPtr numericalMesh,
                                                                                                          ulong nodeId, 
                                                                                                          bool createElement, 
                                                                                                          ulong newMeshRegionId);

        /// <summary>
        /// Reads back from native code the handler pointer registered with the mesh.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr NM_GetExceptionHandlerPtr(IntPtr numericalMesh);

        /// <summary>
        /// Native mesh handle: IntPtr.Zero until the NumericalMeshIntPtr setter runs, and never
        /// freed by this class.
        /// </summary>
        private IntPtr _numericalMesh = IntPtr.Zero;

        /// <summary>
        /// Creates only the exception wrapper; no mesh pointer exists yet, so the handler stays
        /// unregistered until NumericalMeshIntPtr is set.
        /// </summary>
        public NumericalMesh()
        {
            _numericalMesh = IntPtr.Zero;
            CreateExceptionWrapper();
        }

        private void CreateExceptionWrapper()
        {
            _exceptionWrapper = new ExceptionWrapper();
        }

        /// <summary>
        /// Assigning a pointer also registers this instance's handler with it, so every later call
        /// on that pointer reports into the same wrapper. After Dispose, _exceptionWrapper is null,
        /// so assigning a pointer then throws NullReferenceException.
        /// </summary>
        public IntPtr NumericalMeshIntPtr
        {
            set
            {
                _numericalMesh = value;
                // This registration call is made directly, without an error check afterwards.
                NM_SetExceptionHandlerPtr(_numericalMesh, _exceptionWrapper.GetExceptionHandler());
            }
            get
            {
                return _numericalMesh;
            }
        }

        /// <summary>
        /// Finalizer path: Dispose(false) releases nothing, because the wrapper is disposed only
        /// when disposing is true.
        /// </summary>
        ~NumericalMesh()
        {
            Dispose(false);
        }

        /// <summary>
        /// Each read makes a new native call and returns a new RegionCatalog, so a caller needing
        /// one catalog should keep the result.
        /// </summary>
        public IRegionCatalog RegionCatalog
        {
            get
            {
                return new RegionCatalog(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                    () => ACMONumericalMesh_RegionCatalog(_numericalMesh)));
            }
        }

        #region Exception Wrapper Helpers
        /// <summary>
        /// Internal so that code elsewhere in the assembly can compare the registered handler with
        /// _exceptionWrapper.GetExceptionHandler().
        /// </summary>
        internal IntPtr NM_GetExceptionHandler()
        {
            return NM_GetExceptionHandlerPtr(_numericalMesh);
        }
        #endregion

        /// <summary>
        /// If the native call records an error, the returned pointer is dropped and
        /// InvalidOperationException is thrown before any iterator is built.
        /// </summary>
        public MeshRegionIterator IndependentRegions()
        {
            return new MeshRegionIterator(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                () => ACMONumericalMesh_IndependentRegions(_numericalMesh)));
        }

        /// <summary>
        /// newMeshRegionId defaults to 0 and, as in every other Create method here, goes to native
        /// code unchanged.
        /// </summary>
        public IMeshRegion CreateOverlayMeshRegion(ulong meshRegionId, OverlayRegionType regionType, ulong newMeshRegionId = 0)
        {
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                () => ACMONumericalMesh_CreateOverlayMeshRegion(_numericalMesh, meshRegionId, regionType, newMeshRegionId)));
        }

        /// <summary>
        /// Both region ids go to native code as given; a recorded error throws before the
        /// MeshRegion is built.
        /// </summary>
        public IMeshRegion CreateAugmentedOverlayMeshRegion(ulong underneathMeshRegionId, ulong pointMeshRegionId, ulong newMeshRegionId = 0)
        {
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper, 
                () => ACMONumericalMesh_CreateAugmentedOverlayMeshRegion(_numericalMesh, underneathMeshRegionId, pointMeshRegionId, newMeshRegionId)));
        }

        /// <summary>
        /// The defaults pass zero replacements and IntPtr.Zero for both addresses, since new
        /// IntPtr() equals IntPtr.Zero. With nCountReplacements = 2, the count and the two
        /// addresses reach native code as given, without being checked against each other here.
        /// </summary>
        public IMeshRegion CreateBeamOverlayMeshRegion(ulong underneathMeshRegionId, Int32 nCountReplacements = 0, IntPtr nodeIdsToReplace = new IntPtr(), 
                                                       IntPtr pointRegionIds = new IntPtr(), bool bNewElements = false, ulong newMeshRegionId = 0)
        {
            // An anonymous delegate is used in place of a lambda, with the same effect: it runs
            // once inside the helper, before the error check.
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                delegate
                {
                    return ACMONumericalMesh_CreateBeamOverlayMeshRegion(_numericalMesh, underneathMeshRegionId, nCountReplacements, nodeIdsToReplace, pointRegionIds, bNewElements, newMeshRegionId);
                }));
        }

        /// <summary>
        /// entityData is passed as a raw address with nEntities; the memory stays owned by the
        /// caller.
        /// </summary>
        public IMeshRegion CreateIndependentMeshRegion(MeshRegionType regionType, Int32 nEntities, IntPtr entityData, ulong newMeshRegionId = 0)
        {
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                () => ACMONumericalMesh_CreateIndependentMeshRegion(_numericalMesh, regionType, nEntities, entityData, newMeshRegionId)));
        }

        /// <summary>
        /// nCount is passed to native code as the nEntities argument, together with the raw
        /// entityData address.
        /// </summary>
        public IMeshRegion CreateConnectorPointMeshRegion(ConnectorPointRegionType regionType, ulong iPointMeshRegionId, Int32 nCount, IntPtr entityData, ulong newMeshRegionId = 0)
        {
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                () => ACMONumericalMesh_CreateConnectorPointMeshRegion(_numericalMesh, regionType, iPointMeshRegionId, nCount, entityData, newMeshRegionId)));
        }

        /// <summary>
        /// Although it sets values, this returns a region: the native pointer is checked and
        /// wrapped in a new MeshRegion like the Create methods, and x, y, z and dPinball pass
        /// through unchanged.
        /// </summary>
        public IMeshRegion SetConnectorPointPinBall(ulong regionId, double x, double y, double z, double dPinball)
        {
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                () => ACMONumericalMesh_SetConnectorPointPinBall(_numericalMesh, regionId, x, y, z, dPinball)));
        }

        /// <summary>
        /// Returns one MeshRegion built from the single pointer the native call returns;
        /// nRegionCount and newRegionIds default to 0 and IntPtr.Zero.
        /// </summary>
        public IMeshRegion CreateInterfaceMeshRegions(Int32 nSourceCount, IntPtr sourceRegionIds, Int32 nTargetCount, IntPtr targetRegionIds, 
                                                      double dTrimTol, bool isSymmetric, Int32 nRegionCount = 0, IntPtr newRegionIds = new IntPtr())
        {
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                    () => ACMONumericalMesh_CreateInterfaceMeshRegions(_numericalMesh, nSourceCount, sourceRegionIds, 
                                                                       nTargetCount, targetRegionIds, dTrimTol, isSymmetric, 
                                                                       nRegionCount, newRegionIds)));
        }

        /// <summary>
        /// The helper runs the void native call and then checks the handler, so a recorded error
        /// surfaces as InvalidOperationException once the call has returned.
        /// </summary>
        public void ChangeInterfaceMeshRegionsActiveElements(ulong meshRegionId, MeshReturnType returnType)
        {
            ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionIfVoid(_exceptionWrapper,
                    () => ACMONumericalMesh_ChangeInterfaceMeshRegionsActiveElements(_numericalMesh, meshRegionId, returnType));
        }

        /// <summary>
        /// sourceRegionIds is passed as a raw address with nSourceCount as its count; the caller
        /// keeps ownership of that memory.
        /// </summary>
        public IMeshRegion CreateFSIMeshRegion(Int32 nSourceCount, IntPtr sourceRegionIds, ulong newMeshRegionId = 0)
        {
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                    () => ACMONumericalMesh_CreateFSIMeshRegion(_numericalMesh, nSourceCount, sourceRegionIds, newMeshRegionId)));
        }

        /// <summary>
        /// The source region id and newMeshRegionId go to native code unchanged.
        /// </summary>
        public IMeshRegion CreateSectionExpansionMeshRegion(ulong sourceMeshRegionId, ulong newMeshRegionId = 0)
        {
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                    () => ACMONumericalMesh_CreateSectionExpansionMeshRegion(_numericalMesh, sourceMeshRegionId, newMeshRegionId)));
        }

        /// <summary>
        /// Adds the region by id; any recorded error is thrown only after the native call has
        /// returned.
        /// </summary>
        public void AddIndependentMeshRegion(ulong meshRegionId)
        {
            ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionIfVoid(_exceptionWrapper,
                () => ACMONumericalMesh_AddIndependentMeshRegion(_numericalMesh, meshRegionId));
        }

        /// <summary>
        /// Same pattern as AddIndependentMeshRegion, calling the native remove function.
        /// </summary>
        public void RemoveIndependentMeshRegion(ulong meshRegionId)
        {
            ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionIfVoid(_exceptionWrapper,
                () => ACMONumericalMesh_RemoveIndependentMeshRegion(_numericalMesh, meshRegionId));
        }

        /// <summary>
        /// Same pattern again with the native delete function; this class keeps no list of regions
        /// that would need updating here.
        /// </summary>
        public void DeleteIndependentMeshRegion(ulong meshRegionId)
        {
            ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionIfVoid(_exceptionWrapper,
                () => ACMONumericalMesh_DeleteIndependentMeshRegion(_numericalMesh, meshRegionId));
        }

        /// <summary>
        /// Both region ids go to native code in the order given.
        /// </summary>
        public IMeshRegion CreateConnectorMeshRegion(ulong meshRegionId1, ulong meshRegionId2, ulong newMeshRegionId = 0)
        {
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                () => ACMONumericalMesh_CreateConnectorMeshRegion(_numericalMesh, meshRegionId1, meshRegionId2, newMeshRegionId)));
        }

        /// <summary>
        /// Delegates to CreatePointMeshRegionPtr so the native call and its error check exist in
        /// one place.
        /// </summary>
        public IMeshRegion CreatePointMeshRegion(double x, double y, double z, bool createElement, ulong newMeshRegionId = 0)
        {
            return new MeshRegion(CreatePointMeshRegionPtr(x, y, z, createElement, newMeshRegionId));
        }

        /// <summary>
        /// Overload chosen by argument count: (1.0, 2.0, 3.0, true) selects the coordinate version,
        /// while (42, true) or (42, true, 5) selects this one, since the coordinate version needs
        /// at least four arguments.
        /// </summary>
        public IMeshRegion CreatePointMeshRegion(ulong nodeId, bool createElement, ulong newMeshRegionId = 0)
        {
            return new MeshRegion(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                () => ACMONumericalMesh_CreatePointMeshRegionOnExistingNode(_numericalMesh, nodeId, createElement, newMeshRegionId)));
        }

        /// <summary>
        /// Internal so that code in this assembly can get the checked raw region pointer without
        /// creating a MeshRegion.
        /// </summary>
        internal IntPtr CreatePointMeshRegionPtr(double x, double y, double z, bool createElement, ulong newMeshRegionId = 0)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType(_exceptionWrapper,
                () => ACMONumericalMesh_CreatePointMeshRegion(_numericalMesh, x, y, z, createElement, newMeshRegionId));
        }

        #region Disposal
        /// <summary>
        /// Does not call GC.SuppressFinalize, so the finalizer still runs later; it then calls
        /// Dispose(false), which does nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// _disposed is set before the wrapper is released, so the instance is marked disposed even
        /// if that release throws; ExceptionWrapper.Dispose itself catches exceptions from the
        /// native free.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;

                if (_exceptionWrapper != null)
                {
                    _exceptionWrapper.Dispose();
                    _exceptionWrapper = null;
                }
            }
        }
        #endregion
    }
}
