/*
 * Builds the test fixtures. Each call to Root copies sample.mesh from the test output folder into
 * a new temporary folder named by a fresh GUID, so every mesh loaded through Mesh works on its own
 * copy. Container wraps such a mesh with a new configuration and manager, optionally generating
 * components. The static Config and Manager serve tests that pass them explicitly, and the helpers
 * turn pinned arrays, region iterators and native lists into values the tests can assert on.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Ans.ComponentSystem;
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
            // The returned path drops the extension, and Resume is given this base name.
            return Path.Combine(dir, "sample");
        }

        public static AssemblyMesh Mesh()
        {
            var mesh = new AssemblyMesh();
            mesh.Resume(Root());
            return mesh;
        }

        public static readonly WBConfigurationMgr Config = new WBConfigurationMgr();
        public static readonly WBMeshManager Manager = new WBMeshManager();

        /// <summary>Runs the action with a pointer to the ids.</summary>
        public static T WithIds<T>(Array ids, Func<IntPtr, T> action)
        {
            // Pinning stops the garbage collector from moving the array while native code reads
            // the pointer. The finally frees the handle even when the action throws, which the
            // failure tests rely on.
            var handle = GCHandle.Alloc(ids, GCHandleType.Pinned);
            try { return action(handle.AddrOfPinnedObject()); }
            finally { handle.Free(); }
        }

        public static ulong[] Ids(this MeshRegionIterator regions)
        {
            return regions.Select(r => r.Id).ToArray();
        }

        public static long[] Items(this IListCpp list)
        {
            // Reads each item by index from 0 to Count - 1 into a managed array.
            return Enumerable.Range(0, list.Count).Select(list.Item).ToArray();
        }

        public static MeshDataContainer Container(bool generateComponents = false)
        {
            return new MeshDataContainer(Mesh(), new WBConfigurationMgr(), new WBMeshManager(), MDC_MeshType.MDC_GeneratedMesh, generateComponents);
        }
    }
}
