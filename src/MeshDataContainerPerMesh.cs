using System;
using Melmedex.Common.Interop;
using Melmedex.Common.Interop.AnsStdObjects;
using Melmedex.Common.Interop.HydraMesh;
using Melmedex.Common.Interop.WBConfigMgr;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// Holds one mesh data container together with its own configuration manager, mesh manager and
    /// assembly mesh, so that all of them are saved and restored as a unit.
    /// </summary>
    public class MeshDataContainerPerMesh
    {
        private MeshDataContainer _meshDataContainer;
        private IAssemblyMesh _assemblyMesh;
        private WBConfigurationMgr _cfgMgr = new WBConfigurationMgr();
        private WBMeshManager _meshManager = new WBMeshManager();

        public MeshDataContainerPerMesh(IAssemblyMesh assemblyMesh)
        {
            // The container is built on this instance's configuration manager, and every later
            // call passes that same manager back in.
            _meshDataContainer = new MeshDataContainer(_cfgMgr);
            _assemblyMesh = assemblyMesh;
            _meshDataContainer.AddAssemblyMesh(assemblyMesh, _cfgMgr, _meshManager, MDC_MeshType.MDC_GeneratedMesh);
        }

        public MeshDataContainerPerMesh()
        {
            _meshDataContainer = new MeshDataContainer(_cfgMgr);
            // The legacy assembly mesh is chosen only when the variable is exactly "1"; if it is
            // unset or holds any other value, the region mesh is used.
            if (Environment.GetEnvironmentVariable("MELMEDEX_LEGACY_ACMO")?.Equals("1") ?? false)
            {
                _assemblyMesh = new AssemblyMesh();
            }
            else
            {
                _assemblyMesh = new ACMOAssemblyRegionMesh();
            }
        }

        //Using to save all mesh related data in one file  to be used later for meshing
        public void Save(String fileRoot)
        {
            // The container saves and then the mesh manager writes its own file, whose name is
            // fileRoot with "MeshManager" appended.
            _meshDataContainer.Save(fileRoot, _meshManager);
            _meshManager.SaveToFile(fileRoot + "MeshManager");
        }

        public void Resume(String fileRoot)
        {
            // Resume works in the reverse order: the mesh manager file is loaded first, because
            // the container load receives that manager.
            _meshManager.LoadFromFile(fileRoot + "MeshManager");
            _meshDataContainer.Load(fileRoot, _meshManager);
        }

        //To be used by mesher.exe to load the mesh for given asysm file
        //The idea is that in the case of a typical assembly, the assembly manager should have a root assembly object that handles all these
        //registration steps internally. The only that needs to be done is to call a load routine at assembly model level
        public void LoadFromAssemblyMesh(String fileRoot)
        {
            // The assembly mesh is resumed from the files before it is registered, so the
            // container receives a populated mesh marked as a legacy mesh.
            _assemblyMesh.Resume(fileRoot);
            _meshDataContainer.AddAssemblyMesh(_assemblyMesh, _cfgMgr, _meshManager, MDC_MeshType.MDC_LegacyMesh_AIM);
        }

        //Get meshDataContainer object 
        public MeshDataContainer GetMeshDataContainer()
        {
            return _meshDataContainer;
        }

    }
}
