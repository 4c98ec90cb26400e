/*
 * Declares a disposable contract for a mesh data container. It covers lookup of mesh regions by
 * id, iteration over principal, part, component and associated principal regions, access to the
 * auxiliary mesh and region topology, and management of assembly meshes through an IWBMeshManager.
 * Adding an assembly mesh returns a uint id, and GetNumberOfAssemblyMeshes with
 * GetAssemblyMeshIdAtIndex enumerate those ids by Int32 position. Several members take or expose
 * raw IntPtr handles, such as Component, NumericalMeshContainer and the mesh context, alongside
 * managed interop objects, so callers must pass pointers of the matching native kind.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.DataInterfaces
{
    public interface IMeshDataContainer : System.IDisposable
    {
        IMeshRegion         Region(ulong id);
        MeshRegionIterator  PrincipalRegions();
        MeshRegionIterator  PartRegions();
        MeshRegionIterator  AssociatedPrincipalRegions(ulong componentId);
        IAuxMesh            Mesh();
        IMeshRegionTopology MeshRegionTopology();
        MeshRegionIterator  ComponentRegions();
        Ans.ComponentSystem.IListCpp GetMeshComponents(uint acmoId);
           
        /// <summary>
        /// entityData points to nEntities raw entries, and regionType picks node, element or
        /// elementFace (0, 1 or 2).
        /// </summary>
        IMeshRegion          CreateComponentMeshRegion(MeshRegionType regionType, Int32 nEntities, IntPtr entityData);
        /// <summary>
        /// The independent-node members take the native container pointer explicitly; the
        /// NumericalMeshContainer property exposes an IntPtr of this kind.
        /// </summary>
        INode                CreateIndependentNode(IntPtr numericalMeshContainer,  double x, double y, double z);
        bool                 DeleteIndependentNode(IntPtr numericalMeshContainer,  Int32 nodeId);
        IMeshRegion          GetIndependentMeshRegion(IntPtr numericalMeshContainer, ulong id);
        /// <summary>
        /// The four add variants differ in pairs: the Pm forms drop the configuration manager and
        /// add a generateComponents flag and a meshImport pointer, and the WithChangedIds forms add
        /// a uint-to-uint pair collection.
        /// </summary>
        uint                 AddAssemblyMesh(Melmedex.Common.Interop.AnsStdObjects.IAssemblyMesh assemblyMesh, Melmedex.Common.Interop.WBConfigMgr.IWBConfigurationMgr cfgMgr, Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager, MDC_MeshType  meshType);
        uint                 AddAssemblyMeshPm(Melmedex.Common.Interop.AnsStdObjects.IAssemblyMesh assemblyMesh, Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager, MDC_MeshType meshType, bool generateComponents, IntPtr meshImport);
        uint                 AddAssemblyMeshWithChangedIds(Melmedex.Common.Interop.AnsStdObjects.IAssemblyMesh assemblyMesh, Melmedex.Common.Interop.WBConfigMgr.IWBConfigurationMgr cfgMgr, Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager, MDC_MeshType meshType, Melmedex.Common.Interop.AnsCoreObjects.IAnsUINTUINTPairColl changedIdsMap);
        uint                 AddAssemblyMeshPmWithChangedIds(Melmedex.Common.Interop.AnsStdObjects.IAssemblyMesh assemblyMesh, Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager, MDC_MeshType meshType, bool generateComponents, IntPtr meshImport,
                                                                                                                    Melmedex.Common.Interop.AnsCoreObjects.IAnsUINTUINTPairColl changedIdsMap);
        bool                 RemoveAssemblyMeshAtIndex(Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager, uint asmMeshId);
        void                 AddACMOMeshAsRegionTopology(Melmedex.Common.Interop.WBConfigMgr.IWBConfigurationMgr cfgMgr, Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshMgr, IntPtr ownerMdc, uint acmoId, Ans.ComponentSystem.IListCpp partRegions, Ans.ComponentSystem.IListCpp componentRegions);
        uint                 ProcessLegacyGeneratedMesh(Melmedex.Common.Interop.AnsStdObjects.IAssemblyMesh assemblyMesh, Melmedex.Common.Interop.WBConfigMgr.IWBConfigurationMgr cfgMgr, Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager, uint wbCfgId);
        IMeshRegion          CreateComponentMeshRegionFromNodes(IntPtr meshContext, Ans.ComponentSystem.IListCpp nodeList, MDC_NodeIdsToElements eType);
        Int32                GetNumberOfAssemblyMeshes();
        uint                 GetAssemblyMeshIdAtIndex(Int32 index);

        IntPtr Component { get; }
        void Save(string fileRoot, Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager);
        void Load(string fileRoot, Melmedex.Common.Interop.WBConfigMgr.IWBMeshManager meshManager);

        ulong GetOffsetRegionId(ulong sourceId);

        string GetUnitSystem();
        void SetUnitSystem(string newUnits);

        void SetElementOrderToTransfer(eElementOrderToTransfer eElementOrderToTransferVal);
        eElementOrderToTransfer GetElementOrderToTransfer();

        IntPtr NumericalMeshContainer { get; }
        /// <summary>
        /// Overloaded to accept either a BRep or a part manager as the source of topology.
        /// </summary>
        Ans.ComponentSystem.IListCpp GetDefeaturedTopology(Melmedex.Common.Interop.MelmedexBRep.IABrBRep brep);
        Ans.ComponentSystem.IListCpp GetDefeaturedTopology(Melmedex.Common.Interop.DSPartMgr.IPmPartMgr pmPartMgr);
        bool HasTopologyBeenDefeatured(uint refId);
        bool OwnsMeshDataContainer { get; set; }
        IRegionCatalog RegionCatalog { get; }
        /// <summary>
        /// Both results are dictionaries keyed by uint ACMO ids: the first maps to uint MDC region
        /// ids, the second to an Int32 region type code.
        /// </summary>
        void GetAcmoToMdcRegionData(out Dictionary<uint, uint> acmoToMdcIds, out Dictionary<uint, Int32> acmoRegionTypes);
        IProvideMeshDimensionalQuantities GetIProvideMeshDimensionalQuantities();
        NumericalMesh GetOrCreateNumericalMesh();
    } ;
}
