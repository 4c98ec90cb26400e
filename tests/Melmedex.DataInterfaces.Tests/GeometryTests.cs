/*
 * Checks geometric queries and native helpers on the sample container: region lengths, areas and
 * volumes, entity lists kept for each host object, exterior faces grown from a seed face, and a
 * volume-fill catalog saved and added back as an assembly mesh. Buffers handed out by
 * MeshInterfaceHelper are turned into arrays by Entities, which also frees them.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Ans.ComponentSystem;
using Melmedex.Common.Interop.AnsStdObjects;
using Xunit;

namespace Melmedex.DataInterfaces.Tests
{
    public class GeometryTests
    {
        /// <summary>A tetrahedron, a wedge and a pyramid over the unit square, a triangle and a line.</summary>
        private const string Solids = @"
node 1 0 0 0
node 2 1 0 0
node 3 0 1 0
node 4 0 0 1
node 5 1 0 1
node 6 0 1 1
node 7 1 1 0
node 8 0 0 3
element 1 kTet4 1 2 3 4
element 2 kWedge6 1 2 3 4 5 6
element 3 kPyramid5 1 2 7 3 8
element 4 kTri6 1 2 3 5 6 7
element 5 kLine3 1 8 4
region 1 0 component Tet element 1
region 2 0 component Wedge element 2
region 3 0 component Pyramid element 3
region 4 0 component Mixed element 1 4 5
";

        /// <summary>
        /// Copies count ints out of a native buffer and then frees it through
        /// FREE_AnsComponentsEntities; with a count of zero it skips the copy but still passes the
        /// buffer to the free call.
        /// </summary>
        private static int[] Entities(int count, IntPtr buffer)
        {
            var ids = new int[count];
            if (count > 0) Marshal.Copy(buffer, ids, 0, count);
            MeshInterfaceHelper.FREE_AnsComponentsEntities(buffer);
            return ids;
        }

        [Fact]
        public void LengthsAreasAndVolumesOfRegions()
        {
            using (var mdc = Sample.Container())
            {
                var quantities = mdc.GetIProvideMeshDimensionalQuantities();
                // On the sample, region 5 has length 2, region 4 area 2 and region 3 volume 2,
                // while the area region 4 reports volume 0.
                Assert.Equal(2.0, quantities.GetLength(5), 12);
                Assert.Equal(2.0, quantities.GetArea(4), 12);
                Assert.Equal(2.0, quantities.GetVolume(3), 12);
                Assert.Equal(0.0, quantities.GetVolume(4));

                var root = Sample.Root() + "Solids";
                File.WriteAllText(root + ".mesh", Solids);
                var solids = new AssemblyMesh();
                solids.Resume(root);
                // The Solids regions 1 to 4 become 7 to 10 after the sample's regions 1 to 6.
                // Worked values: tet on the unit corner 1/6; wedge, a triangle of area 0.5 times
                // height 1, gives 0.5; pyramid on the unit square with apex node 8 at z 3 gives 1
                // × 3 / 3 = 1.
                mdc.AddAssemblyMesh(solids, Sample.Config, Sample.Manager, MDC_MeshType.MDC_GeneratedMesh);
                Assert.Equal(1.0 / 6, quantities.GetVolume(7), 12);
                Assert.Equal(0.5, quantities.GetVolume(8), 12);
                Assert.Equal(1.0, quantities.GetVolume(9), 12);
                // Mixed region 10 holds a tet, a six-node triangle and a three-node line, and each
                // measure counts only its own kind: volume 1/6, area 0.5 of triangle 1-2-3, length
                // 3 from node 1 to node 8.
                Assert.Equal(1.0 / 6, quantities.GetVolume(10), 12);
                Assert.Equal(0.5, quantities.GetArea(10), 12);
                Assert.Equal(3.0, quantities.GetLength(10), 12);

                Assert.Throws<InvalidOperationException>(() => quantities.GetArea(99));
            }
        }

        [Fact]
        public void ComponentEntitiesAreKeptPerHostObject()
        {
            var component = new Common.Interop.MelmedexBRep.ABrBRep();
            // A new ABrBRep has no entities: count 0 and a zero pointer.
            MeshInterfaceHelper.GET_AnsComponentsEntities(component, out var none, out var nothing);
            Assert.Equal(0, none);
            Assert.Equal(IntPtr.Zero, nothing);

            Sample.WithIds(new[] { 4, 8, 15 }, p => { MeshInterfaceHelper.SET_AnsComponentEntities(component, 1, 3, p); return 0; });
            MeshInterfaceHelper.GET_AnsComponentsEntities(component, out var count, out var buffer);
            Assert.Equal(new[] { 4, 8, 15 }, Entities(count, buffer));

            var skin = new Common.Interop.DSPartMgr.PmPartMgr();
            // ReplaceSkinComponents on a PmPartMgr stores ids 3 to 12, the sample's kQuad4
            // elements.
            MeshInterfaceHelper.ReplaceSkinComponents(skin, Sample.Mesh());
            MeshInterfaceHelper.GET_AnsComponentsEntities(skin, out count, out buffer);
            Assert.Equal(Enumerable.Range(3, 10), Entities(count, buffer));
        }

        [Fact]
        public void ExteriorFacesAreGrownAcrossEdgesWithinTheAngle()
        {
            using (var mdc = Sample.Container())
            {
                var topology = mdc.MeshRegionTopology();
                // From seed face 5 at angle 10 the selection stops at faces 5 and 10; with the
                // flag true and angle 100 it covers all ten quads, 3 to 12; seed 1 yields nothing.
                MeshInterfaceHelper.RunExteriorFacesSelector(topology.Component, 1, new[] { 5 }, false, 10, out var count, out var buffer);
                Assert.Equal(new[] { 5, 10 }, Entities(count, buffer));
                MeshInterfaceHelper.RunExteriorFacesSelector(topology.Component, 1, new[] { 5 }, true, 100, out count, out buffer);
                Assert.Equal(Enumerable.Range(3, 10), Entities(count, buffer));

                MeshInterfaceHelper.RunExteriorFacesSelector(topology.Component, 1, new[] { 1 }, false, 10, out count, out buffer);
                Assert.Empty(Entities(count, buffer));
                var error = Assert.Throws<InvalidOperationException>(() => topology.PrincipalRegions());
                Assert.Contains("1", error.Message);
            }
        }

        [Fact]
        public void VolumeFillCatalogIsSavedAndAddedAsAnAssemblyMesh()
        {
            var root = Sample.Root() + "VolumeFill";
            using (var mdc = Sample.Container())
            {
                // The catalog is built from the sample container's native region catalog pointer
                // and written as a .mesh file, so the second container can resume it like any
                // assembly mesh.
                VolumeFillRegionCatalog.CreateVolumeFillCatalog(mdc.RegionCatalog.AsIntPtr(), out var catalog);
                catalog.SaveToFile(root + ".mesh");
            }
            using (var target = new MeshDataContainer(Sample.Config))
            {
                var volumes = new AssemblyMesh();
                volumes.Resume(root);
                // The volume-fill add reads the resumed mesh through its IUnknown pointer; the
                // target then holds regions 1 to 3, elements 1 and 2 and all 12 nodes.
                VolumeFillRegionCatalog.AddVolumeFillAssemblyMesh(target.Component, IntPtr.Zero, Marshal.GetIUnknownForObject(volumes), IntPtr.Zero);
                Assert.Equal(1, target.GetNumberOfAssemblyMeshes());
                Assert.Equal(new ulong[] { 1, 2, 3 }, target.ComponentRegions().Ids().Concat(target.PrincipalRegions().Ids()).Concat(target.PartRegions().Ids()).OrderBy(i => i));
                Assert.Equal(new ulong[] { 1, 2 }, target.Mesh().GetElementIds().OrderBy(i => i));
                Assert.Equal(12ul, target.Mesh().NbNodes);
                // Region 1's child 4 (2-D) is not in the catalog; the coordinates stay in NMM.
                IListCpp ids = new ListCpp(), senses = new ListCpp();
                target.MeshRegionTopology().GetRegionChildren(1, ref ids, ref senses);
                Assert.Empty(ids.Items());
                Assert.Equal("NMM", target.GetUnitSystem());
            }
        }
    }
}
