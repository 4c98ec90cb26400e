/*
 * Wraps a native mesh data container behind IMeshDataContainer, passing most calls through
 * P/Invoke into a native interface library with the Cdecl convention. Each constructor first
 * obtains or accepts the native container pointer, then registers a managed exception wrapper's
 * handler on it, and then builds the mesh, region-topology and numerical-mesh wrappers from
 * pointers the container returns; later calls depend on that order. Most public methods run their
 * native call through ExceptionWrapperHelper together with that wrapper. COM arguments become
 * IUnknown pointers through Marshal.GetIUnknownForObject and, in many methods, are released again
 * in finally blocks. Save and Load persist the container and its numerical mesh container as two
 * sibling files, and Dispose frees the native objects only when this instance owns them.
 */
using System.Runtime.InteropServices;
using System;
using System.Dynamic;
using System.Collections.Generic;
using Ans.ComponentSystem;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// Wrapper class for DataInterfaces::MeshDataContainer.
    /// </summary>
    public class MeshDataContainer : IMeshDataContainer, IDisposable, IProvideMeshDimensionalQuantities
    {
        #region DllImport
        /// <summary>
        /// Gives the native container the handler pointer taken from the managed exception wrapper;
        /// CreateAndSetExceptionWrapper calls it as soon as the container pointer is known.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MDC_SetExceptionHandlerPtr(IntPtr meshDataContainer, IntPtr unmanagedExceptionWrapper);
        /// <summary>
        /// Builds a new native container from an assembly mesh, a configuration manager and a mesh
        /// manager, all passed as IUnknown pointers; the owning constructor stores the returned
        /// pointer in _meshDataContainer.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_CreateWithAssemblyMesh(IntPtr assemblyMesh, IntPtr cfgMgr, IntPtr meshManager,
                                                            MDC_MeshType meshType, bool bGenerateComponents);
        /// <summary>
        /// Creates a container with no meshes; the configuration-manager constructor uses it.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_CreateEmpty(IntPtr cfgMgr);
        /// <summary>
        /// Adds the assembly mesh with the given id as region topology, using the part and
        /// component region lists and an owner container pointer; AddACMOMeshAsRegionTopology wraps
        /// it.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MDC_AddACMOMeshAsRegionTopology(IntPtr mdc, IntPtr pCfgMgr, IntPtr pMeshManager, 
                                                                  IntPtr pOwnerContainer, uint asmMeshId, IListCpp partRegions,
                                                                  IListCpp componentRegions);
        /// <summary>
        /// The uint result is handed back unchanged by ProcessLegacyGeneratedMesh.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MDC_ProcessLegacyGeneratedMesh(IntPtr mdc, IntPtr pAssemblyMesh, IntPtr pConfigMgr, IntPtr pMeshManager,
                                                          uint wbCfgId);

        /// <summary>
        /// Adds another assembly mesh to an existing container; AddAssemblyMesh returns the uint
        /// result unchanged.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MDC_AddAssemblyMesh(IntPtr meshDataContainer, IntPtr assemblyMesh, IntPtr cfgMgr, IntPtr meshManager, MDC_MeshType meshType);

        
        /// <summary>
        /// Same as MDC_AddAssemblyMesh, plus a component-generation flag and a pointer to a
        /// collection of uint pairs; the managed wrapper passes false for the flag.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MDC_AddAssemblyMesh_WithChangedIds(IntPtr meshDataContainer, 
            IntPtr assemblyMesh, IntPtr cfgMgr, IntPtr meshManager, MDC_MeshType meshType, bool generateComponents, IntPtr changedIdMap);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool MDC_AddRegionCatalog(IntPtr meshDataContainer, IRegionCatalog pRegionCatalog, IntPtr pConfigMgr, IntPtr pMeshManager);

		

        /// <summary>
        /// Creates an empty container from a part manager. The MDCPM_ entries below are the
        /// matching part-manager forms of the add operations, and the Pm-suffixed methods call
        /// them.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDCPM_CreateEmpty(IntPtr prtMgr);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MDCPM_AddACMOMeshAsRegionTopology(IntPtr mdc, IntPtr pMeshManager, IntPtr ownerContainer,
            uint asmMeshId, IListCpp partRegions, IListCpp componentRegions);
        /// <summary>
        /// Takes an optional import pointer, a persistence flag and a modified-entities pointer.
        /// The wrappers pass false for persistence and either IntPtr.Zero or the changed-id map for
        /// the last argument.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MDCPM_AddACMOMeshToRegionTopology(IntPtr pMdc, IntPtr pAssemblyMesh, IntPtr pMeshManager,
            MDC_MeshType meshType, bool bGenerateComponents, IntPtr pMeshImport, bool bUsePersistence, IntPtr pModifiedEntities);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MDCPM_AddRegionCatalogToRegionTopology(IntPtr pMdc, IRegionCatalog regionCatalog,
            IntPtr pMeshManager, IntPtr pMeshImport, bool bUsePersistence);

		
        /// <summary>
        /// Returns three parallel COM collections through out pointers: acmo ids, the matching
        /// container ids and integer region types. GetAcmoToMdcRegionData reads them.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MDC_GetAcmoToMdcRegionRelations(IntPtr mdc, out IntPtr acmoIds, 
                                                                   out IntPtr mdcIds, out IntPtr regionTypes);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_CreateComponentMeshRegionFromNodes(IntPtr mdc, IntPtr meshContext, IListCpp nodeList, MDC_NodeIdsToElements eType);

        /// <summary>
        /// InitializeMeshInterfaces wraps the returned topology pointer once per call.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_MeshRegionTopology(IntPtr meshDataContainer);
		
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_Mesh(IntPtr meshdataContainer);

        /// <summary>
        /// Region turns a zero pointer from this call into null.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_Region(IntPtr meshDataContainer, ulong id);

		/// <summary>
		/// These region-list entries return iterator pointers, which PrincipalRegions,
		/// AssociatedPrincipalRegions and PartRegions wrap in new MeshRegionIterator objects.
		/// </summary>
		[DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_PrincipalRegions(IntPtr meshDataContainer);
		[DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MDC_AssociatedPrincipalRegions(IntPtr meshDataContainer, ulong componentId);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_PartRegions(IntPtr meshDataContainer);

        /// <summary>
        /// The string is marshaled as a BSTR that exists for the duration of the call.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MDC_SetUnitSystem(IntPtr meshDataContainer, [MarshalAs(UnmanagedType.BStr)]string newUnits);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MDC_SetElementOrderToTransfer(IntPtr meshDataContainer, eElementOrderToTransfer eElementOrderToTransferVal);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern eElementOrderToTransfer MDC_GetElementOrderToTransfer(IntPtr meshDataContainer);


        /// <summary>
        /// The marshaler converts the returned BSTR into a managed string and frees the native
        /// copy.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string MDC_GetUnitSystem(IntPtr meshDataContainer);
        /// <summary>
        /// The three FREE_ entries are called only from Dispose, and only when this instance owns
        /// the container.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FREE_IMeshDataContainer(IntPtr pThis);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FREE_NumericalMeshSource(IntPtr pThis);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FREE_NumericalMeshContainer(IntPtr pThis);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_ComponentRegions(IntPtr meshDataContainer);
        /// <summary>
        /// entityList is a raw pointer passed through unchanged, together with nEntities, from
        /// CreateComponentMeshRegion.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_CreateComponentMeshRegion(IntPtr meshDataContainer, MeshRegionType type, int nEntities, IntPtr entityList);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool MDC_RemoveAssemblyMeshAtIndex(IntPtr meshDataContainer, IntPtr meshManager, uint asmMeshId);
        /// <summary>
        /// Save and Load discard the IntPtr returned by the save and load entries.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_SaveToFile(IntPtr meshDataContainer, [MarshalAs(UnmanagedType.BStr)]string fileName, IntPtr meshManager);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_LoadFromFile(IntPtr meshDataContainer, [MarshalAs(UnmanagedType.BStr)]string fileName, IntPtr meshManager);

        /// <summary>
        /// The numerical mesh container is saved and loaded through its own file, apart from the
        /// container file.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMeshContainer_SaveToFile(IntPtr meshDataContainer, [MarshalAs(UnmanagedType.BStr)]string fileName);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ACMONumericalMeshContainer_LoadFromFile(IntPtr meshDataContainer, [MarshalAs(UnmanagedType.BStr)]string fileName);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong MDC_GetOffsetRegionId(IntPtr meshDataContainer, ulong sourceId);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_RegionCatalog(IntPtr meshDataContainer);
        /// <summary>
        /// GetNumberOfAssemblyMeshes and GetAssemblyMeshIdAtIndex pair these two entries so callers
        /// can walk the assembly meshes by index.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MDC_GetNumberOfAssemblyMeshes(IntPtr meshDataContainer);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MDC_GetAssemblyMeshIdAtIndex(IntPtr meshDataContainer, int index);

        /// <summary>
        /// InitializeMeshInterfaces obtains the source and the container in this order, because the
        /// container call takes the source pointer.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GET_NumericalMeshSource(IntPtr numericalMeshContainer);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GET_NumericalMeshContainer(IntPtr meshDataContainer, IntPtr numericalMeshContainer);
        /// <summary>
        /// The independent node and region entries work on a numerical mesh container pointer
        /// supplied by the caller, not necessarily this object's own.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_CreateIndependentNode(IntPtr numericalMeshContainer, double x, double y, double z);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool MDC_DeleteIndependentNode(IntPtr numericalMeshContainer, int nodeId);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_GetIndependentMeshRegion(IntPtr numericalMeshContainer, ulong id);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IListCpp MDC_GetMeshComponents(IntPtr meshDataContainer, uint acmoId);

        /// <summary>
        /// RemoveAssemblyMeshAtIndex calls it on this object's own numerical mesh container.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MDC_DeleteAllIndependentMeshRegions(IntPtr numericalMeshContainer);

        /// <summary>
        /// The area, length and volume queries back GetArea, GetLength and GetVolume of
        /// IProvideMeshDimensionalQuantities.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern double MDC_GetMeshRegionArea(IntPtr meshDataContainer, ulong regionId);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern double MDC_GetMeshRegionLength(IntPtr meshDataContainer, ulong regionId);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern double MDC_GetMeshRegionVolume(IntPtr meshDataContainer, ulong regionId);
        /// <summary>
        /// MDC_GetExceptionHandler reads it directly, without the exception helper.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MDC_GetExceptionHandlerPtr(IntPtr meshDataContainer);
        /// <summary>
        /// GetOrCreateNumericalMesh tries Get_TheFirstNumericalMesh first and falls back to
        /// Create_NumericalMesh when that returns IntPtr.Zero.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Create_NumericalMesh(IntPtr numericalMeshContainer);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Get_TheFirstNumericalMesh(IntPtr numericalMeshContainer);

        /// <summary>
        /// The two defeatured-topology entries differ only in whether a BRep or a part manager is
        /// passed as the IUnknown pointer.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IListCpp MDC_GetDefeaturedTopologyOnBRep(IntPtr meshDataContainer, IntPtr bRep);
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IListCpp MDC_GetDefeaturedTopologyOnPmPartMgr(IntPtr meshDataContainer, IntPtr pmPartMgr);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool MDC_HasTopologyBeenDefeatured(IntPtr meshDataContainer, uint refId);
        #endregion

        #region Class variables

        /// <summary>
        /// Native container pointer. Each constructor sets it once, and only Dispose clears it,
        /// when the container is owned.
        /// </summary>
        private IntPtr _meshDataContainer = IntPtr.Zero;
        /// <summary>
        /// Numerical mesh source taken from the container in InitializeMeshInterfaces; Dispose
        /// frees it after the numerical mesh container.
        /// </summary>
        private IntPtr _numericalMeshSource = IntPtr.Zero;
        /// <summary>
        /// Numerical mesh container built from the container and the source. Save, Load,
        /// GetOrCreateNumericalMesh and RemoveAssemblyMeshAtIndex act on it.
        /// </summary>
        private IntPtr _numericalMeshContainer = IntPtr.Zero;
        private IMeshRegionTopology _meshRegionTopology;
        private IAuxMesh _mesh;
        /// <summary>
        /// Managed exception wrapper whose handler is registered with the native container; each
        /// call routed through ExceptionWrapperHelper passes it along.
        /// </summary>
        private IExceptionWrapper _exceptionWrapper;
        /// <summary>
        /// Holds the current numerical mesh pointer. Each InitializeMeshInterfaces call recreates
        /// it, and GetOrCreateNumericalMesh or Load fills in the pointer.
        /// </summary>
        private NumericalMesh _numericalMesh;
        /// <summary>
        /// True when Dispose must free the native objects. It is false for the IntPtr constructor
        /// unless a caller sets OwnsMeshDataContainer.
        /// </summary>
        private bool _ownsMeshDataContainer = false;
        /// <summary>
        /// Guards Dispose so the managed wrappers and the native objects are released at most once.
        /// </summary>
        private bool _disposed;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a native container populated from an assembly mesh and takes ownership of it.
        /// </summary>
        public MeshDataContainer(Melmedex.Common.Interop.AnsStdObjects.IAssemblyMesh assemblyMesh,
                                 Melmedex.Common.Interop.WBConfigMgr.IWBConfigurationMgr cfgMgr,
                                 Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager, 
                                 MDC_MeshType meshType, bool bGenerateComponents)
        {
            _ownsMeshDataContainer = true;
            // GetIUnknownForObject adds a reference to each COM object; the Release calls at the
            // end balance these once the native container exists.
            IntPtr assemblyMeshPtr = Marshal.GetIUnknownForObject(assemblyMesh);
            IntPtr configMgrPtr = Marshal.GetIUnknownForObject(cfgMgr);
            IntPtr meshMgrPtr = Marshal.GetIUnknownForObject(meshManager);
            _meshDataContainer = MDC_CreateWithAssemblyMesh(assemblyMeshPtr,
                                                            configMgrPtr,
                                                            meshMgrPtr, 
                                                            meshType, bGenerateComponents);
            // Order matters here: the handler is attached to the newly created pointer before the
            // mesh wrappers are built from that pointer.
            CreateAndSetExceptionWrapper();
            InitializeMeshInterfaces();
            Marshal.Release(assemblyMeshPtr);
            Marshal.Release(configMgrPtr);
            Marshal.Release(meshMgrPtr);
        }

        /// <summary>
        /// Creates an empty container tied to a configuration manager and takes ownership of it.
        /// </summary>
        public MeshDataContainer(Melmedex.Common.Interop.WBConfigMgr.IWBConfigurationMgr cfgMgr)
        {
            _ownsMeshDataContainer = true;
            _meshDataContainer = MDC_CreateEmpty(Marshal.GetIUnknownForObject(cfgMgr));
            CreateAndSetExceptionWrapper();
            InitializeMeshInterfaces();
        }

        /// <summary>
        /// Creates an empty container through the part-manager entry point and takes ownership of
        /// it; the prtMgr reference is released once creation is done.
        /// </summary>
        public MeshDataContainer(Melmedex.Common.Interop.DSPartMgr.IPmPartMgr prtMgr)
        {
            _ownsMeshDataContainer = true;
            IntPtr prtMgrPtr = Marshal.GetIUnknownForObject(prtMgr);
            _meshDataContainer = MDCPM_CreateEmpty(prtMgrPtr);
            CreateAndSetExceptionWrapper();
            InitializeMeshInterfaces();
            Marshal.Release(prtMgrPtr);
        }

        /// <summary>
        /// Wraps an existing native container without taking ownership. Dispose leaves the native
        /// objects alone unless OwnsMeshDataContainer is later set to true, although the mesh and
        /// numerical pointers are still fetched here.
        /// </summary>
        public MeshDataContainer(IntPtr iPtr)
        {
            _ownsMeshDataContainer = false;
            _meshDataContainer = iPtr;
            CreateAndSetExceptionWrapper();
            InitializeMeshInterfaces();
        }
        #endregion

        #region Class methods
        /// <summary>
        /// Reads the unit system name from the native container as a managed string.
        /// </summary>
        public string GetUnitSystem()
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<string>(_exceptionWrapper, ()=>
            {
                return MDC_GetUnitSystem(_meshDataContainer);
            });
        }

        public void SetUnitSystem(string unitSystem)
        {
            ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionIfVoid(_exceptionWrapper, () => 
            {
            MDC_SetUnitSystem(_meshDataContainer, unitSystem);	
            });
        }

        /// <summary>
        /// Passes the enum value straight to the native container; GetElementOrderToTransfer reads
        /// it back the same way.
        /// </summary>
        public void SetElementOrderToTransfer(eElementOrderToTransfer eElementOrderToTransferVal)
        {
            ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionIfVoid(_exceptionWrapper, () => 
            {

                MDC_SetElementOrderToTransfer(_meshDataContainer, eElementOrderToTransferVal);	
            });
        }

        public eElementOrderToTransfer GetElementOrderToTransfer()
        {

            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<eElementOrderToTransfer>(_exceptionWrapper, ()=>
            {
                return MDC_GetElementOrderToTransfer(_meshDataContainer);
            });

            }





        /// <summary>
        /// Adds the assembly mesh with id acmoId as region topology of this container, with mdc
        /// passed as the owner container pointer. The two manager references are held only for the
        /// duration of the call.
        /// </summary>
        public void AddACMOMeshAsRegionTopology(Melmedex.Common.Interop.WBConfigMgr.IWBConfigurationMgr cfgMgr,
                                                Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshMgr, 
                                                IntPtr mdc,
                                                uint acmoId, IListCpp partRegions, 
                                            IListCpp componentRegions)
        {
            IntPtr configMgrPtr = Marshal.GetIUnknownForObject(cfgMgr);
            IntPtr meshMgrPtr = Marshal.GetIUnknownForObject(meshMgr);
            try
            {
                ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionIfVoid(_exceptionWrapper, () => 
                {
                    MDC_AddACMOMeshAsRegionTopology(_meshDataContainer, configMgrPtr, 
                                                    meshMgrPtr, mdc,
                                                    acmoId, partRegions, componentRegions);
                });
            }
            finally
            {
                // This runs on both the success path and the exception path, so the references
                // added above are returned either way.
                Marshal.Release(configMgrPtr);
                Marshal.Release(meshMgrPtr);
            }
        }

        /// <summary>
        /// Passes IUnknown pointers created inline for the three COM arguments and returns the
        /// native uint result unchanged.
        /// </summary>
        public uint ProcessLegacyGeneratedMesh(Melmedex.Common.Interop.AnsStdObjects.IAssemblyMesh assemblyMesh,
                                               Melmedex.Common.Interop.WBConfigMgr.IWBConfigurationMgr cfgMgr, 
                                               Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager,
                                               uint wbCfgId)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<uint>
                (_exceptionWrapper, () =>
            {
                return MDC_ProcessLegacyGeneratedMesh(_meshDataContainer, Marshal.GetIUnknownForObject(assemblyMesh), 
                                                      Marshal.GetIUnknownForObject(cfgMgr),
                                                Marshal.GetIUnknownForObject(meshManager), wbCfgId);
            });
        }

        /// <summary>
        /// Adds an assembly mesh to an existing container and returns the native uint result. All
        /// three interface references are released after the call.
        /// </summary>
        public uint AddAssemblyMesh(Melmedex.Common.Interop.AnsStdObjects.IAssemblyMesh assemblyMesh,
                                    Melmedex.Common.Interop.WBConfigMgr.IWBConfigurationMgr cfgMgr,
                                    Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager,
                                    MDC_MeshType meshType)
        {
            IntPtr assemblyMeshPtr = Marshal.GetIUnknownForObject(assemblyMesh);
            IntPtr configMgrPtr = Marshal.GetIUnknownForObject(cfgMgr);
            IntPtr meshMgrPtr = Marshal.GetIUnknownForObject(meshManager);
            try
            {
                return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<uint>
                    (_exceptionWrapper, () =>
                {
                    return MDC_AddAssemblyMesh(_meshDataContainer, assemblyMeshPtr,
                                                          configMgrPtr,
                                                    meshMgrPtr, meshType);
                });
            }
            finally
            {
                Marshal.Release(assemblyMeshPtr);
                Marshal.Release(configMgrPtr);
                Marshal.Release(meshMgrPtr);
            }
        }


        /// <summary>
        /// Like AddAssemblyMesh, but it also sends a collection of uint pairs and always passes
        /// false for component generation.
        /// </summary>
        public uint AddAssemblyMeshWithChangedIds(Melmedex.Common.Interop.AnsStdObjects.IAssemblyMesh assemblyMesh,
                                    Melmedex.Common.Interop.WBConfigMgr.IWBConfigurationMgr cfgMgr,
                                    Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager,
                                    MDC_MeshType meshType, Melmedex.Common.Interop.AnsCoreObjects.IAnsUINTUINTPairColl changedIdsMap)
        {
            IntPtr assemblyMeshPtr = Marshal.GetIUnknownForObject(assemblyMesh);
            IntPtr configMgrPtr = Marshal.GetIUnknownForObject(cfgMgr);
            IntPtr meshMgrPtr = Marshal.GetIUnknownForObject(meshManager);
            IntPtr changedIdsMapPtr = Marshal.GetIUnknownForObject(changedIdsMap);
            try
            {
                return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<uint>
                    (_exceptionWrapper, () =>
                {
                    // The false here is the generateComponents argument of the native call.
                    return MDC_AddAssemblyMesh_WithChangedIds(_meshDataContainer, assemblyMeshPtr,
                                                          configMgrPtr, meshMgrPtr, meshType, false, changedIdsMapPtr);
                });
            }
            finally
            {
                Marshal.Release(assemblyMeshPtr);
                Marshal.Release(configMgrPtr);
                Marshal.Release(meshMgrPtr);
                Marshal.Release(changedIdsMapPtr);
            }
        }

        /// <summary>
        /// Adds a region catalog and returns the native bool result; the manager pointers are
        /// created inline for the call.
        /// </summary>
        public bool AddRegionCatalog(IRegionCatalog pCatalog, Melmedex.Common.Interop.WBConfigMgr.IWBConfigurationMgr cfgMgr,
                                     Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<bool>
                    (_exceptionWrapper, () =>
            {
                return MDC_AddRegionCatalog(_meshDataContainer, pCatalog, 
                                            Marshal.GetIUnknownForObject(cfgMgr),
                                            Marshal.GetIUnknownForObject(meshManager));
            });
        }

        /// <summary>
        /// Part-manager form of AddACMOMeshAsRegionTopology. It takes no configuration manager and
        /// returns the native uint result.
        /// </summary>
        public uint AddAcmoMeshAsRegionTopologyPm(Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshMgr, IntPtr mdc,
            uint asmMeshId, IListCpp partRegions, IListCpp componentRegions)
        {
            IntPtr pMeshMgr = Marshal.GetIUnknownForObject(meshMgr);
            try
            {
                return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<uint>(_exceptionWrapper, () =>
                {
                    return MDCPM_AddACMOMeshAsRegionTopology(_meshDataContainer, pMeshMgr, mdc, asmMeshId,
                        partRegions, componentRegions);
                });
            }
            finally
            {
                Marshal.Release(pMeshMgr);
            }
        }

        /// <summary>
        /// Part-manager form of adding an assembly mesh. Persistence is off and no
        /// modified-entities pointer is sent.
        /// </summary>
        public uint AddAssemblyMeshPm(Melmedex.Common.Interop.AnsStdObjects.IAssemblyMesh assemblyMesh,
            Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager, MDC_MeshType meshType, bool generateComponents,
            IntPtr meshImport)
        {
            IntPtr assemblyMeshPtr = Marshal.GetIUnknownForObject(assemblyMesh);
            IntPtr meshMgrPtr = Marshal.GetIUnknownForObject(meshManager);
            try
            {
                return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<uint>(_exceptionWrapper, () =>
                {
                    return MDCPM_AddACMOMeshToRegionTopology(_meshDataContainer, assemblyMeshPtr, meshMgrPtr, meshType,
                        generateComponents, meshImport, false, IntPtr.Zero);
                });
            }
            finally
            {
                Marshal.Release(assemblyMeshPtr);
                Marshal.Release(meshMgrPtr);
            }
        }

        /// <summary>
        /// Same as AddAssemblyMeshPm, but the changed-id map pointer goes in the modified-entities
        /// slot of the native call.
        /// </summary>
        public uint AddAssemblyMeshPmWithChangedIds(Melmedex.Common.Interop.AnsStdObjects.IAssemblyMesh assemblyMesh,
            Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager, MDC_MeshType meshType, bool generateComponents,
            IntPtr meshImport, Melmedex.Common.Interop.AnsCoreObjects.IAnsUINTUINTPairColl changedIdsMap)
        {
            IntPtr assemblyMeshPtr = Marshal.GetIUnknownForObject(assemblyMesh);
            IntPtr meshMgrPtr = Marshal.GetIUnknownForObject(meshManager);
            IntPtr changedIdsMapPtr = Marshal.GetIUnknownForObject(changedIdsMap);
            try
            {
                return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<uint>(_exceptionWrapper, () =>
                {
                    return MDCPM_AddACMOMeshToRegionTopology(_meshDataContainer, assemblyMeshPtr, meshMgrPtr, meshType,
                        generateComponents, meshImport, false,
                        changedIdsMapPtr);
                });
            }
            finally
            {
                Marshal.Release(assemblyMeshPtr);
                Marshal.Release(meshMgrPtr);
                Marshal.Release(changedIdsMapPtr);
            }
        }


        /// <summary>
        /// Adds a region catalog through the part-manager entry point, with no import pointer and
        /// persistence off.
        /// </summary>
        public uint AddRegionCatalogPm(IRegionCatalog pCatalog, Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager)
        {
            IntPtr pMeshMgr = Marshal.GetIUnknownForObject(meshManager);
            try
            {
                return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<uint>(_exceptionWrapper, () =>
                {
                    return MDCPM_AddRegionCatalogToRegionTopology(_meshDataContainer, pCatalog,
                        pMeshMgr, IntPtr.Zero, false);
                });
            }
            finally
            {
                Marshal.Release(pMeshMgr);
            }
        }

        /// <summary>
        /// Builds a component region from a node list. It returns null when the native call yields
        /// IntPtr.Zero, and otherwise a new MeshRegion over that pointer.
        /// </summary>
        public IMeshRegion CreateComponentMeshRegionFromNodes(IntPtr meshContext, IListCpp nodeList, 
            MDC_NodeIdsToElements eType)
        {
            IntPtr regionPtr = ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
            {
                return MDC_CreateComponentMeshRegionFromNodes(_meshDataContainer, meshContext, nodeList, eType);
            });
            return (regionPtr == IntPtr.Zero) ? null : new MeshRegion(regionPtr);
        }

        /// <summary>
        /// Each call asks the native side for a fresh iterator pointer and wraps it in a new
        /// MeshRegionIterator; the part, associated-principal and component region methods follow
        /// the same pattern.
        /// </summary>
        public MeshRegionIterator PrincipalRegions()
        {
            return new MeshRegionIterator(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
            {
                return MDC_PrincipalRegions(_meshDataContainer);
            }));
        }

        public MeshRegionIterator PartRegions()
        {
            return new MeshRegionIterator(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
            {
                return MDC_PartRegions(_meshDataContainer);
            }));
        }

        /// <summary>
        /// Narrows the principal regions to those the native side associates with componentId.
        /// </summary>
        public MeshRegionIterator AssociatedPrincipalRegions(UInt64 componentId)
        {
            return new MeshRegionIterator(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
            {
                return MDC_AssociatedPrincipalRegions(_meshDataContainer, componentId);
            }));
        }

        public MeshRegionIterator ComponentRegions()
        {
            return new MeshRegionIterator(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
            {
                return MDC_ComponentRegions(_meshDataContainer);
            }));
        }

        public IListCpp GetMeshComponents(uint acmoId)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IListCpp>(_exceptionWrapper, () =>
            {
                return MDC_GetMeshComponents(_meshDataContainer, acmoId);
            });
        }

        /// <summary>
        /// Returns the handler pointer registered with the native container; it calls the native
        /// entry directly rather than through the exception helper.
        /// </summary>
        protected IntPtr MDC_GetExceptionHandler()
        {
            return MDC_GetExceptionHandlerPtr(_meshDataContainer);
        }

        /// <summary>
        /// Dimensional quantity query by region id; GetLength and GetVolume below work the same
        /// way.
        /// </summary>
        public double GetArea(ulong regionId)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<double>(_exceptionWrapper, () =>
            {
                return MDC_GetMeshRegionArea(_meshDataContainer, regionId);
            });
        }

        public double GetLength(ulong regionId)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<double>(_exceptionWrapper, () =>
            {
                return MDC_GetMeshRegionLength(_meshDataContainer, regionId);
            });
        }

        public double GetVolume(ulong regionId)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<double>(_exceptionWrapper, () =>
            {
                return MDC_GetMeshRegionVolume(_meshDataContainer, regionId);
            });
        }
        #endregion

        #region Indirect class Properties
        /// <summary>
        /// Each read builds a new RegionCatalog around the pointer the native container returns, so
        /// two reads give two wrapper objects.
        /// </summary>
        public DataInterfaces.IRegionCatalog RegionCatalog
        {
            get {
                return new RegionCatalog(ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
                {
                    return MDC_RegionCatalog(_meshDataContainer);
                }));
            }
            }
        

        /// <summary>
        /// Looks up one region by id and gives null when the native lookup returns a zero pointer.
        /// </summary>
        public IMeshRegion Region(ulong id)
        {
            IntPtr rPtr = ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
            {
                return MDC_Region(_meshDataContainer, id);
            });
            return (rPtr == IntPtr.Zero) ? null : new MeshRegion(rPtr);

        }

		
		/// <summary>
		/// Returns the mesh wrapper cached by the latest InitializeMeshInterfaces call, so Load
		/// replaces it.
		/// </summary>
		public IAuxMesh Mesh()
        {
            return _mesh;
        }

        /// <summary>
        /// This object itself implements the dimensional quantity interface, so it returns this.
        /// </summary>
        public IProvideMeshDimensionalQuantities GetIProvideMeshDimensionalQuantities()
        {
            return this;
        }

        public IMeshRegionTopology MeshRegionTopology()
        {
            return _meshRegionTopology;
        }

		/// <summary>
		/// Wraps the returned pointer in a MeshRegion. type selects the region kind, and entityList
		/// is passed to the native side unchanged with nEntities.
		/// </summary>
		public IMeshRegion CreateComponentMeshRegion(MeshRegionType type, int nEntities, IntPtr entityList)
        {
            IntPtr regionPtr = ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
            {
                return MDC_CreateComponentMeshRegion(_meshDataContainer, type, nEntities, entityList);
            });
            return new MeshRegion(regionPtr);
        }

 
        /// <summary>
        /// Creates a node at x, y, z in the numerical mesh container the caller supplies and wraps
        /// the returned pointer in an INode.
        /// </summary>
        public INode CreateIndependentNode(IntPtr numericalMeshContainer, double x, double y, double z)
        {
            IntPtr nodePtr = ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
            {
                return MDC_CreateIndependentNode(numericalMeshContainer, x, y, z);
            });
            return new INode(nodePtr);
        }

        public bool DeleteIndependentNode(IntPtr numericalMeshContainer, int nodeId)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<bool>(_exceptionWrapper, () =>
            {
                return MDC_DeleteIndependentNode(numericalMeshContainer, nodeId);
            });
        }
        /// <summary>
        /// Returns null when the native lookup for id gives IntPtr.Zero, and otherwise a new
        /// MeshRegion.
        /// </summary>
        public IMeshRegion GetIndependentMeshRegion(IntPtr numericalMeshContainer, ulong id)
        {
            IntPtr meshRegionPtr = ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
            {
                return MDC_GetIndependentMeshRegion(numericalMeshContainer, id);
            });
            return (meshRegionPtr == IntPtr.Zero)?null : new MeshRegion(meshRegionPtr);
        }
        /// <summary>
        /// Clears all independent mesh regions of this object's own numerical mesh container, then
        /// removes the assembly mesh identified by asmMeshId. The clearing stays done even if the
        /// removal then returns false.
        /// </summary>
        public bool RemoveAssemblyMeshAtIndex(Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager, uint asmMeshId)
        {
            ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionIfVoid(_exceptionWrapper, () =>
            {
                MDC_DeleteAllIndependentMeshRegions(_numericalMeshContainer);
            });
            IntPtr pMeshMgr = Marshal.GetIUnknownForObject(meshManager);
            try
            {
                return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<bool>(_exceptionWrapper, () =>
                {
                    return MDC_RemoveAssemblyMeshAtIndex(_meshDataContainer, pMeshMgr, asmMeshId);
                });
            }
            finally
            {
                Marshal.Release(pMeshMgr);
            }
        }

        /// <summary>
        /// Together with GetAssemblyMeshIdAtIndex, this lets callers enumerate assembly mesh ids by
        /// index.
        /// </summary>
        public int GetNumberOfAssemblyMeshes()
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<int>(_exceptionWrapper, () =>
            {
                return MDC_GetNumberOfAssemblyMeshes(_meshDataContainer);
            });
        }

        public uint GetAssemblyMeshIdAtIndex(int index)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<uint>(_exceptionWrapper, () =>
            {
                return MDC_GetAssemblyMeshIdAtIndex(_meshDataContainer, index);
            });
        }

        #endregion

        #region Class Properties

        /// <summary>
        /// Exposes the raw native container pointer; it is only usable until the container is
        /// freed.
        /// </summary>
        public IntPtr Component
        {
            get { return _meshDataContainer; }
        }

        public IntPtr NumericalMeshContainer
        {
            get { return _numericalMeshContainer; }
        }
 
        /// <summary>
        /// Setting this changes whether Dispose and the finalizer free the native container, the
        /// numerical source and the numerical container. For example, a caller can hand ownership
        /// to a wrapper built with the IntPtr constructor.
        /// </summary>
        public bool OwnsMeshDataContainer
        {
            get { return _ownsMeshDataContainer; }
            set { _ownsMeshDataContainer = value; }
        }

        #endregion

        /// <summary>
        /// Writes two files from one root name: the container to fileRoot plus .mshdatacnt and the
        /// numerical mesh container to fileRoot plus .nummshdatacnt. A root of model gives
        /// model.mshdatacnt and model.nummshdatacnt.
        /// </summary>
        public void Save(string fileRoot, Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager)
        {
            IntPtr pMeshMgr = Marshal.GetIUnknownForObject(meshManager);
            try
            {
                ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
                {
                    return MDC_SaveToFile(_meshDataContainer, (fileRoot + ".mshdatacnt"), pMeshMgr);
                });
            }
            finally
            {
                Marshal.Release(pMeshMgr);
            }
            // Runs after the finally block, so the mesh manager reference is already released; the
            // numerical container save does not take it.
            ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
            {
                return ACMONumericalMeshContainer_SaveToFile(_numericalMeshContainer, fileRoot + ".nummshdatacnt");
            });
        }

        /// <summary>
        /// Reverses Save, reading the same two file names built from fileRoot.
        /// </summary>
        public void Load(string fileRoot, Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager)
        {
            IntPtr pMeshMgr = Marshal.GetIUnknownForObject(meshManager);
            try
            {
                ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
                {
                    return MDC_LoadFromFile(_meshDataContainer, (fileRoot + ".mshdatacnt"), pMeshMgr);
                });
            }
            finally
            {
                Marshal.Release(pMeshMgr);
            }

            // Must follow the container load, because it re-reads the mesh, topology and numerical
            // pointers from the loaded container and creates a new NumericalMesh before the
            // numerical file is read into the new container pointer.
            InitializeMeshInterfaces();
            ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IntPtr>(_exceptionWrapper, () =>
            {
                return ACMONumericalMeshContainer_LoadFromFile(_numericalMeshContainer, fileRoot + ".nummshdatacnt");
            });

            //MeshDataContainer needs to set up numerical mesh pointer so that it can be retrieved by calls to GetOrCreateNumericalMesh
            IntPtr first_nummesh = Get_TheFirstNumericalMesh(_numericalMeshContainer);
            // If the loaded numerical container holds no mesh, the pointer stays unset and
            // GetOrCreateNumericalMesh resolves or creates one on first use.
            if (first_nummesh != IntPtr.Zero)
            {
                _numericalMesh.NumericalMeshIntPtr = first_nummesh;
            }
        }

        /// <summary>
        /// Maps a source region id to the id the container uses for it, as returned natively.
        /// </summary>
        public ulong GetOffsetRegionId(ulong sourceId)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<ulong>(_exceptionWrapper, () =>
            {
                return MDC_GetOffsetRegionId(_meshDataContainer, sourceId);
            });
        }

        // If there is no NumericalMesh then create one
        public NumericalMesh GetOrCreateNumericalMesh()
        {
            // Resolves the pointer only once. For a numerical container with no meshes, the first
            // call creates one and later calls return the same NumericalMesh without any native
            // call.
            if (_numericalMesh.NumericalMeshIntPtr == IntPtr.Zero)
            {
                // An existing mesh, such as one restored by Load, is reused before a new one is
                // created.
                IntPtr ptr = Get_TheFirstNumericalMesh(_numericalMeshContainer);
                if (ptr == IntPtr.Zero)
                {
                    ptr = Create_NumericalMesh(_numericalMeshContainer);
                }

                _numericalMesh.NumericalMeshIntPtr = ptr;
            }
            return _numericalMesh;
        }

        /// <summary>
        /// Returns the defeatured topology for a BRep, passed to the native side as an IUnknown
        /// pointer created inline.
        /// </summary>
        public IListCpp GetDefeaturedTopology(Melmedex.Common.Interop.MelmedexBRep.IABrBRep bRep)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IListCpp>(_exceptionWrapper, () =>
            {
                return MDC_GetDefeaturedTopologyOnBRep(_meshDataContainer, Marshal.GetIUnknownForObject(bRep));
            });
        }

        /// <summary>
        /// Asks the native container whether the topology with refId has been defeatured and
        /// returns its bool answer.
        /// </summary>
        public bool HasTopologyBeenDefeatured(uint refId)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<bool>(_exceptionWrapper, () =>
            {
                return MDC_HasTopologyBeenDefeatured(_meshDataContainer, refId);
            });
        }

        public IListCpp GetDefeaturedTopology(Melmedex.Common.Interop.DSPartMgr.IPmPartMgr pmPartMgr)
        {
            return ExceptionWrapperHelper.ExecuteAndRethrowCaughtExceptionWithReturnType<IListCpp>(_exceptionWrapper, () =>
            {
                return MDC_GetDefeaturedTopologyOnPmPartMgr(_meshDataContainer, Marshal.GetIUnknownForObject(pmPartMgr));
            });
        }

        /// <summary>
        /// Fills two dictionaries keyed by acmo id from the three parallel collections returned
        /// natively. This native call is made directly, not through the exception helper.
        /// </summary>
        public void GetAcmoToMdcRegionData(out Dictionary<uint, uint> acmoToMdcIds, out Dictionary<uint, int> acmoRegionTypes)
        {
            acmoToMdcIds = new Dictionary<uint, uint>();
            acmoRegionTypes = new Dictionary<uint, int>();

            IntPtr acmoIds, mdcIds, regionTypes;
            MDC_GetAcmoToMdcRegionRelations(_meshDataContainer, out acmoIds, out mdcIds, out regionTypes);

            // Each out pointer is turned into a runtime callable wrapper and cast to its
            // collection interface; the cast throws InvalidCastException if the object lacks that
            // interface.
            Melmedex.Common.Interop.AnsCoreObjects.IAnsUINTColl acmoIdColl = (Melmedex.Common.Interop.AnsCoreObjects.IAnsUINTColl)Marshal.GetObjectForIUnknown(acmoIds);
            Melmedex.Common.Interop.AnsCoreObjects.IAnsUINTColl mdcIdsColl = (Melmedex.Common.Interop.AnsCoreObjects.IAnsUINTColl)Marshal.GetObjectForIUnknown(mdcIds);
            Melmedex.Common.Interop.AnsCoreObjects.IAnsIntColl regionTypesColl = (Melmedex.Common.Interop.AnsCoreObjects.IAnsIntColl)Marshal.GetObjectForIUnknown(regionTypes);

            // The collections are indexed from 1 to Count inclusive. With Count 3 the loop reads
            // items 1, 2 and 3, and with Count 0 both dictionaries stay empty.
            uint count = acmoIdColl.Count;
            for (uint i = 1; i <= count; i++)
            {
                uint acmoId = acmoIdColl[i];
                uint mdcId = mdcIdsColl[i];
                int regionType = regionTypesColl[i];

                // Dictionary.Add throws ArgumentException if the same acmo id appears twice,
                // leaving the dictionaries partly filled.
                acmoToMdcIds.Add(acmoId, mdcId);
                acmoRegionTypes.Add(acmoId, regionType);
            }
        }

        #region Disposable pattern
        /// <summary>
        /// Releases the managed wrappers and any owned native objects, then suppresses finalization
        /// because nothing is left for the finalizer to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is true from Dispose and false from the finalizer. Only the first path touches
        /// other managed objects, which may already be finalized when the finalizer runs.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                //dispose managed resources
                if (disposing)
                {
                    _meshRegionTopology.Dispose();
                    _meshRegionTopology = null;

                    _mesh.Dispose();
                    _mesh = null;

                    _numericalMesh.Dispose();
                    _numericalMesh = null;

                    _exceptionWrapper.Dispose();
                    _exceptionWrapper = null;
                }

                // Owned native objects are freed on both paths, in reverse of the order
                // InitializeMeshInterfaces obtained them: numerical container, then source, then
                // the container. Each pointer is zeroed after its free.
                if (_ownsMeshDataContainer)
                {
                    if (_numericalMeshContainer != IntPtr.Zero)
                    {
                        FREE_NumericalMeshContainer(_numericalMeshContainer);
                        _numericalMeshContainer = IntPtr.Zero;
                    }

                    if (_numericalMeshSource != IntPtr.Zero)
                    {
                        FREE_NumericalMeshSource(_numericalMeshSource);
                        _numericalMeshSource = IntPtr.Zero;
                    }

                    if (_meshDataContainer != IntPtr.Zero)
                    {
                        FREE_IMeshDataContainer(_meshDataContainer);
                        _meshDataContainer = IntPtr.Zero;
                    }
                }
                
            }
            // Set even when nothing was freed, so any later call returns at once.
            _disposed = true;
        }

        //destructor
        ~MeshDataContainer()
        {
            // Let Dispose know it is being called from the finalizer.
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Caches wrappers for the container's mesh and region topology, then fetches the numerical
        /// mesh source and the numerical container built from it. Each constructor calls it, and
        /// Load calls it again.
        /// </summary>
        private void InitializeMeshInterfaces()
        {
            _mesh = new MeshContainerMesh(MDC_Mesh(_meshDataContainer), _meshDataContainer);
            _meshRegionTopology = new MeshRegionTopology(MDC_MeshRegionTopology(_meshDataContainer));

            _numericalMeshSource = GET_NumericalMeshSource(_meshDataContainer);
            _numericalMeshContainer = GET_NumericalMeshContainer(_meshDataContainer, _numericalMeshSource);
            _numericalMesh = new NumericalMesh();
        }

        /// <summary>
        /// Creates the managed exception wrapper and registers its handler pointer with the native
        /// container, so _meshDataContainer must already be set.
        /// </summary>
        private void CreateAndSetExceptionWrapper()
        {
            _exceptionWrapper = new ExceptionWrapper();
            MDC_SetExceptionHandlerPtr(_meshDataContainer, _exceptionWrapper.GetExceptionHandler());
        }
    }
}
