using System;
using System.IO;
using Melmedex.Common.Interop.AnsStdObjects;
using Melmedex.Common.Interop.WBConfigMgr;
using Melmedex.DataInterfaces;

// Resumes a host assembly mesh from sample.mesh, adds it to a mesh data container, then saves the
// container and loads it back into another one.
class Program
{
    static void Print(string title, MeshDataContainer mdc)
    {
        Console.WriteLine($"{title}: {mdc.GetNumberOfAssemblyMeshes()} assembly mesh(es), {mdc.Mesh().NbNodes} nodes, " +
                          $"{mdc.Mesh().NbElements} elements, units {mdc.GetUnitSystem()}");
    }

    static void Main()
    {
        var assemblyMesh = new AssemblyMesh();
        assemblyMesh.Resume(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample"));
        var cfgMgr = new WBConfigurationMgr();
        var meshManager = new WBMeshManager();
        var saved = Path.Combine(Path.GetTempPath(), "melmedex-example");

        using (var mdc = new MeshDataContainer(cfgMgr))
        {
            mdc.AddAssemblyMesh(assemblyMesh, cfgMgr, meshManager, MDC_MeshType.MDC_GeneratedMesh);
            Print("Added", mdc);
            mdc.Save(saved, meshManager);
        }
        using (var loaded = new MeshDataContainer(cfgMgr))
        {
            loaded.Load(saved, meshManager);
            Print("Loaded", loaded);
        }
    }
}
