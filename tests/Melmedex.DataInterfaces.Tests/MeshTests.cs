/*
 * Each theory runs twice, with MeshOf picking either the whole mesh or region 4's mesh, and the
 * two paths must agree wherever region 4 holds the queried items: element types and ids, node ids
 * and coordinates, connectivity, lookup by id, index maps, attached elements and a native cached
 * mesh. The last test builds a Mesh for one assembly mesh id of a two-mesh container.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace Melmedex.DataInterfaces.Tests
{
    /// <summary>
    /// Each query runs on the container's mesh (bulk queries) and on the mesh of region 4, which holds
    /// the quadrilaterals 5 and 10 (listed out of order in the file) and their nodes 1 to 6 (queries through
    /// a cached mesh).
    /// </summary>
    public class MeshTests
    {
        /// <summary>
        /// Native call that returns a cached mesh for a mesh's Component pointer; the result is
        /// wrapped in MeshCached and disposed with it.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IMesh_CacheIMesh(IntPtr mesh);

        private static IAuxMesh MeshOf(MeshDataContainer mdc, bool onRegion)
        {
            return onRegion ? mdc.Region(4).Mesh : mdc.Mesh();
        }

        /// <summary>
        /// Inclusive ulong range: Range(3, 12) gives the ten values 3 to 12; the int casts limit it
        /// to ids that fit in an int.
        /// </summary>
        private static ulong[] Range(ulong from, ulong to)
        {
            return Enumerable.Range((int)from, (int)(to - from + 1)).Select(i => (ulong)i).ToArray();
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ElementTypesAndElementIds(bool onRegion)
        {
            using (var mdc = Sample.Container())
            {
                var mesh = MeshOf(mdc, onRegion);
                var types = onRegion ? new[] { eElementType.kQuad4 } : new[] { eElementType.kLine2, eElementType.kQuad4, eElementType.kHex8 };
                // ElementTypes is compared without sorting, so its order, kLine2 then kQuad4 then
                // kHex8 on the whole mesh, is part of what is checked; id lists are sorted first
                // because their order is not.
                Assert.Equal(types, mesh.ElementTypes().ToArray());
                Assert.Equal(onRegion ? new ulong[] { 5, 10 } : Range(1, 14), mesh.GetElementIds().OrderBy(i => i));
                Assert.Equal(onRegion ? new ulong[] { 5, 10 } : Range(3, 12), mesh.GetElementIdsByType(eElementType.kQuad4).OrderBy(i => i));
                Assert.Equal(onRegion ? 2ul : 14ul, mesh.NbElements);
            }
        }

        [Theory, InlineData(false), InlineData(true)]
        public void NodeIdsAndCoordinates(bool onRegion)
        {
            using (var mdc = Sample.Container())
            {
                var mesh = MeshOf(mdc, onRegion);
                Assert.Equal(Range(1, onRegion ? 6ul : 12ul), mesh.GetNodeIds().OrderBy(i => i));
                Assert.Equal(onRegion ? 6ul : 12ul, mesh.NbNodes);
                // NodeIdsWithCoordinates yields one entry per node, and node 6 lies at (2, 1, 0)
                // on both paths.
                var nodes = mesh.NodeIdsWithCoordinates().ToList();
                Assert.Equal(mesh.NbNodes, (ulong)nodes.Count);
                var node6 = nodes.Single(n => n.ID == 6);
                Assert.Equal(new[] { 2.0, 1.0, 0.0 }, new[] { node6.X, node6.Y, node6.Z });
            }
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ConnectivityAndElementsByType(bool onRegion)
        {
            using (var mdc = Sample.Container())
            {
                var mesh = MeshOf(mdc, onRegion);
                var connectivity = mesh.ElementIdsByTypeWithNodeConnectivity(eElementType.kQuad4).ToDictionary(c => c.Id, c => c.NodeIds());
                Assert.Equal(onRegion ? 2 : 10, connectivity.Count);
                // Node order inside an element is checked as listed: element 10 runs 2, 5, 6, 3.
                Assert.Equal(new ulong[] { 2, 5, 6, 3 }, connectivity[10]);

                var elements = mesh.ElementsByType(eElementType.kQuad4).ToList();
                // ElementsByType is compared unsorted against the sorted keys, so it must yield
                // ascending ids.
                Assert.Equal(connectivity.Keys.OrderBy(i => i), elements.Select(e => e.Id));
                Assert.All(elements, e => Assert.Equal(eElementType.kQuad4, e.Type()));
                Assert.Equal(new ulong[] { 1, 4, 5, 2 }, elements.Single(e => e.Id == 5).Nodes().Select(n => n.ID));
            }
        }

        [Theory, InlineData(false), InlineData(true)]
        public void NodeAndElementById(bool onRegion)
        {
            using (var mdc = Sample.Container())
            {
                var mesh = MeshOf(mdc, onRegion);
                mesh.Node(5).xyz(out var x, out var y, out var z);
                Assert.Equal(new[] { 1.0, 1.0, 0.0 }, new[] { x, y, z });
                Assert.Equal(5ul, mesh.Node(5).Id);
                var element = mesh.Element(5);
                Assert.Equal(eElementType.kQuad4, element.Type());
                Assert.Equal(new ulong[] { 1, 4, 5, 2 }, element.Nodes().Select(n => n.ID));
                // The bounds of element 5 come back as the single id 13.
                Assert.Equal(new ulong[] { 13 }, element.Bounds().Select(b => b.Id));
                Assert.Equal(eUnit.kUnitNMM, mesh.Units());

                Assert.Throws<InvalidOperationException>(() => mesh.Node(99));
                // Element 1 exists in the whole mesh but not in region 4, which holds only 5 and
                // 10, so the region path probes 1 and the bulk path 99.
                Assert.Throws<InvalidOperationException>(() => mesh.Element(onRegion ? 1ul : 99ul));
            }
        }

        [Theory, InlineData(false), InlineData(true)]
        public void IndexMapFirstElementAndAttachedElements(bool onRegion)
        {
            using (var mdc = Sample.Container())
            {
                var mesh = MeshOf(mdc, onRegion);
                var map = mesh.IndexMap();
                // Node 5 sits at index 4 on both paths, and element 10 at index 9 in the whole
                // mesh but at 1 among region 4's elements 5 and 10; unknown ids give
                // ulong.MaxValue.
                Assert.Equal(4ul, map.NodeIndex(5));
                Assert.Equal(5ul, map.NodeID(4));
                Assert.Equal(onRegion ? 1ul : 9ul, map.ElementIndex(10));
                Assert.Equal(10ul, map.ElementID(onRegion ? 1ul : 9ul));
                Assert.Equal(ulong.MaxValue, map.NodeIndex(99));
                Assert.Equal(ulong.MaxValue, map.ElementID(99));

                // The bulk path takes the first element of the first element type (kLine2).
                Assert.Equal(onRegion ? 5ul : 13ul, mesh.GetFirstElementId());

                using (var attached = mesh.GetAttachedElementsInterface())
                {
                    // Elements attached to node 2: 5 and 10 in region 4, eight elements in the
                    // whole mesh; an unknown node 99 gives an empty list.
                    var expected = onRegion ? new ulong[] { 5, 10 } : new ulong[] { 1, 2, 4, 5, 9, 10, 13, 14 };
                    Assert.Equal(expected, attached.GetElementIds(2).OrderBy(i => i));
                    Assert.Empty(attached.GetElementIds(99));
                }
            }
        }

        [Theory, InlineData(false), InlineData(true)]
        public void CachedMeshAnswersCoordinatesConnectivityAndType(bool onRegion)
        {
            using (var mdc = Sample.Container())
            using (var cached = new MeshCached(IMesh_CacheIMesh(MeshOf(mdc, onRegion).Component)))
            {
                // The cached mesh gives the same coordinates for node 6 and the same connectivity
                // for element 10 as the direct queries.
                cached.GetNodeCoordinates(6, out var x, out var y, out var z);
                Assert.Equal(new[] { 2.0, 1.0, 0.0 }, new[] { x, y, z });
                Assert.Equal(new ulong[] { 2, 5, 6, 3 }, cached.GetElementNodeConnectivity(10));
                Assert.Equal(eElementType.kQuad4, cached.GetElementType(10));
            }
        }

        [Fact]
        public void MeshOfOneAssemblyMesh()
        {
            using (var mdc = Sample.Container())
            {
                mdc.AddAssemblyMesh(Sample.Mesh(), new Common.Interop.WBConfigMgr.WBConfigurationMgr(),
                                    new Common.Interop.WBConfigMgr.WBMeshManager(), MDC_MeshType.MDC_GeneratedMesh);
                using (var second = new Mesh(mdc.Component, 2))
                {
                    // Assembly mesh 2 is the second copy of the sample: nodes 13 to 24 and quads
                    // 17 to 26, the sample's ids shifted by 12 nodes and 14 elements.
                    Assert.Equal(Range(13, 24), second.GetNodeIds().OrderBy(i => i));
                    Assert.Equal(14ul, second.NbElements);
                    Assert.Equal(Range(17, 26), second.GetElementIdsByType(eElementType.kQuad4).OrderBy(i => i));
                }
                using (var unknown = new Mesh(mdc.Component, 7))
                {
                    // An assembly mesh id that does not exist gives an empty node list rather than
                    // an exception.
                    Assert.Empty(unknown.GetNodeIds());
                }
            }
        }
    }
}
