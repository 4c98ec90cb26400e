using System;
using System.IO;
using Melmedex.Common.Interop.AnsStdObjects;
using Melmedex.Common.Interop.WBConfigMgr;
using Melmedex.DataInterfaces;

namespace Melmedex.DataInterfaces.Tests
{
    /// <summary>
    /// The example's sample mesh (two unit hexahedra, the quadrilaterals of their skin, two edge lines),
    /// copied into a folder of its own for each test.
    /// </summary>
    internal static class Sample
    {
        public static string Root()
        {
            var dir = Path.Combine(Path.GetTempPath(), "mdc-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.mesh"), Path.Combine(dir, "sample.mesh"));
            return Path.Combine(dir, "sample");
        }

        public static AssemblyMesh Mesh()
        {
            var mesh = new AssemblyMesh();
            mesh.Resume(Root());
            return mesh;
        }

        public static MeshDataContainer Container(bool generateComponents = false)
        {
            return new MeshDataContainer(Mesh(), new WBConfigurationMgr(), new WBMeshManager(), MDC_MeshType.MDC_GeneratedMesh, generateComponents);
        }
    }
}
