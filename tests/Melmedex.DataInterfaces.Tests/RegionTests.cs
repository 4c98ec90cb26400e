/*
 * xUnit facts that each build a mesh data container from the sample mesh and dispose it in a using
 * block. They check how regions are found by id and kind, and what names, dimensions, bounds and
 * parent/child links the regions report. They also check how region ids shift as further assembly
 * meshes, region catalogs and component regions are added. Within a test, later assertions often
 * depend on additions made earlier in the same test, so their order matters.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Ans.ComponentSystem;
using Melmedex.Common.Interop.AnsCoreObjects;
using Melmedex.Common.Interop.DSPartMgr;
using Melmedex.Common.Interop.MelmedexBRep;
using Melmedex.Common.Interop.WBConfigMgr;
using Xunit;

namespace Melmedex.DataInterfaces.Tests
{
    /// <summary>
    /// The sample's regions: principal 1 (hexahedron 1) and 2 (hexahedron 2), part 3 (both), components
    /// 4 (the bottom quadrilaterals 5 and 10), 5 (the lines 13 and 14) and 6 (node 1); children 3: 1 +1,
    /// 2 -1, and 1: 4 +1; ACMO ids 101 to 106.
    /// </summary>
    public class RegionTests
    {
        [Fact]
        public void RegionsByIdAndKind()
        {
            using (var mdc = Sample.Container())
            {
                // Each kind query returns only its own regions, so the three lists split ids 1 to
                // 6 without overlap.
                Assert.Equal(new ulong[] { 1, 2 }, mdc.PrincipalRegions().Ids());
                Assert.Equal(new ulong[] { 3 }, mdc.PartRegions().Ids());
                // Counting the iterator and listing its ids are asserted separately, and both must
                // agree on three components.
                Assert.Equal(3ul, mdc.ComponentRegions().Count());
                Assert.Equal(new ulong[] { 4, 5, 6 }, mdc.ComponentRegions().Ids());
                // Component 4 holds faces of both hexahedra, so it is associated with both
                // principal regions; node component 6 lies only in region 1.
                Assert.Equal(new ulong[] { 1, 2 }, mdc.AssociatedPrincipalRegions(4).Ids());
                Assert.Equal(new ulong[] { 1 }, mdc.AssociatedPrincipalRegions(6).Ids());
                // An unknown id yields null here, unlike the topology view below, which throws for
                // the same id.
                Assert.Null(mdc.Region(99));
                // Wrapping the region's raw component through MeshFactory must give back the same
                // name, Bottom.
                Assert.Equal("Bottom", MeshFactory.GetMeshRegionWrapper(mdc.Region(4).Component).RegionName);
            }
        }

        [Fact]
        public void RegionProperties()
        {
            using (var mdc = Sample.Container())
            {
                var part = mdc.Region(3);
                Assert.Equal(3ul, part.Id);
                Assert.Equal(103ul, part.ACMOId);
                Assert.Equal("Part1", part.RegionName);
                // Dimension drops by one per id: the part is 3, face component 4 is 2, line
                // component 5 is 1 and node component 6 is 0.
                Assert.Equal(new ushort[] { 3, 2, 1, 0 }, new ulong[] { 3, 4, 5, 6 }.Select(id => mdc.Region(id).Dimension));
                // The node component's mesh holds exactly node 1.
                Assert.Equal(new ulong[] { 1 }, mdc.Region(6).Mesh.GetNodeIds());
            }
        }

        [Fact]
        public void BoundsAndOrientedBounds()
        {
            using (var mdc = Sample.Container())
            {
                var part = mdc.Region(3);
                // A part's bounds are its principal regions.
                Assert.Equal(new ulong[] { 1, 2 }, part.GetBounds().Ids());
                // GetOrientedBounds fills two unmanaged pointers, one of ids and one of senses;
                // two entries are read from each because the part has two bounds, ids as long and
                // senses as int.
                IntPtr ids = IntPtr.Zero, senses = IntPtr.Zero;
                part.GetOrientedBounds(ref ids, ref senses);
                var boundIds = new long[2];
                var boundSenses = new int[2];
                Marshal.Copy(ids, boundIds, 0, 2);
                Marshal.Copy(senses, boundSenses, 0, 2);
                Assert.Equal(new long[] { 1, 2 }, boundIds);
                // Senses +1 for body 1 and -1 for body 2 match the part's child links.
                Assert.Equal(new[] { 1, -1 }, boundSenses);
            }
        }

        [Fact]
        public void TopologyRegionsChildrenAndParents()
        {
            using (var mdc = Sample.Container())
            {
                // The topology view answers the same queries as the container, but it throws for
                // unknown ids instead of returning null.
                var topology = mdc.MeshRegionTopology();
                Assert.Equal(new ulong[] { 1, 2 }, topology.PrincipalRegions().Ids());
                Assert.Equal("Body2", topology.Region(2).RegionName);

                // The lists are passed by ref and filled by the call, then read afterwards.
                IListCpp ids = new ListCpp(), senses = new ListCpp();
                topology.GetRegionChildren(3, ref ids, ref senses);
                Assert.Equal(new long[] { 1, 2 }, ids.Items());
                Assert.Equal(new long[] { 1, -1 }, senses.Items());

                IListCpp parentIds = new ListCpp(), parentSenses = new ListCpp();
                // Parents run the link the other way: region 4 has the single parent 1 with sense
                // +1.
                topology.GetRegionParents(4, ref parentIds, ref parentSenses);
                Assert.Equal(new long[] { 1 }, parentIds.Items());
                Assert.Equal(new long[] { 1 }, parentSenses.Items());

                Assert.Throws<InvalidOperationException>(() => topology.Region(99));
                Assert.Throws<InvalidOperationException>(() => topology.GetRegionChildren(99, ref ids, ref senses));
                Assert.Throws<InvalidOperationException>(() => topology.GetRegionParents(99, ref ids, ref senses));
                // Region 2 still resolves after the three failed calls, so a failed lookup leaves
                // the topology usable.
                Assert.Equal("Body2", topology.Region(2).RegionName);
            }
        }

        [Fact]
        public void OffsetRegionIdsAndAcmoRelations()
        {
            // Built from configuration alone, the container starts with no assembly mesh.
            using (var mdc = new MeshDataContainer(Sample.Config))
            {
                // With no mesh loaded, asking for an offset region id throws.
                Assert.Throws<InvalidOperationException>(() => mdc.GetOffsetRegionId(4));
                mdc.AddAssemblyMesh(Sample.Mesh(), Sample.Config, Sample.Manager, MDC_MeshType.MDC_GeneratedMesh);
                // For the first mesh, the offset maps id 4 to itself.
                Assert.Equal(4ul, mdc.GetOffsetRegionId(4));

                // Both out maps are keyed by ACMO id: 101 to 106 map to region ids 1 to 6, with
                // dimensions 3, 3, 3, 2, 1, 0 in that order.
                mdc.GetAcmoToMdcRegionData(out var acmoToMdc, out var dimensions);
                Assert.Equal(Enumerable.Range(1, 6).Select(i => (uint)i), Enumerable.Range(101, 6).Select(i => acmoToMdc[(uint)i]));
                Assert.Equal(new[] { 3, 3, 3, 2, 1, 0 }, Enumerable.Range(101, 6).Select(i => dimensions[(uint)i]));

                mdc.AddAssemblyMesh(Sample.Mesh(), Sample.Config, Sample.Manager, MDC_MeshType.MDC_GeneratedMesh);
                // A second copy of the mesh shifts region ids by six, the first mesh's region
                // count, so id 4 becomes 10, which is named Bottom like region 4.
                Assert.Equal(10ul, mdc.GetOffsetRegionId(4));
                Assert.Equal("Bottom", mdc.Region(10).RegionName);
            }
        }

        [Fact]
        public void AssemblyMeshesAddedWithChangedIdsThePmWaysAndTheLegacyWay()
        {
            using (var mdc = Sample.Container())
            {
                // Each pair maps an old ACMO id to a new one; ids not listed keep their values.
                var changed = new AnsUINTUINTPairColl();
                changed.Add(101, 201);
                changed.Add(104, 204);
                // The returned value rises by one with each added mesh, 2 through 5 in this test.
                // Here the new regions take ids 7 onward, and only the listed ACMO ids change.
                Assert.Equal(2u, mdc.AddAssemblyMeshWithChangedIds(Sample.Mesh(), Sample.Config, Sample.Manager, MDC_MeshType.MDC_GeneratedMesh, changed));
                Assert.Equal(new ulong[] { 201, 102, 103, 204 }, new ulong[] { 7, 8, 9, 10 }.Select(id => mdc.Region(id).ACMOId));

                // Passing true here, as Sample.Container(true) does, adds two generated
                // components, so this third mesh uses ids 13 to 20 and its components are 16 to
                // 20.
                Assert.Equal(3u, mdc.AddAssemblyMeshPm(Sample.Mesh(), Sample.Manager, MDC_MeshType.MDC_GeneratedMesh, true, IntPtr.Zero));
                Assert.Equal(new long[] { 16, 17, 18, 19, 20 }, mdc.GetMeshComponents(3).Items());
                Assert.Equal("Body2", mdc.Region(20).RegionName);

                Assert.Equal(4u, mdc.AddAssemblyMeshPmWithChangedIds(Sample.Mesh(), Sample.Manager, MDC_MeshType.MDC_GeneratedMesh, false, IntPtr.Zero, changed));
                // The changed ids apply on this path too: region 21, the first of the fourth mesh,
                // takes ACMO id 201.
                Assert.Equal(201ul, mdc.Region(21).ACMOId);

                Assert.Equal(5u, mdc.ProcessLegacyGeneratedMesh(Sample.Mesh(), Sample.Config, Sample.Manager, 1));
                Assert.Equal(5, mdc.GetNumberOfAssemblyMeshes());
                // Five copies of the sample give 60 nodes, 12 per copy, so each added mesh keeps
                // its own nodes.
                Assert.Equal(60ul, mdc.Mesh().NbNodes);
            }
        }

        [Fact]
        public void ComponentRegionsFromEntities()
        {
            using (var mdc = Sample.Container())
            {
                // WithIds pins the int array and passes its address, and the count argument
                // matches the number of ids. The new region takes id 7, the next after the
                // sample's six.
                var nodes = Sample.WithIds(new[] { 1, 2 }, p => mdc.CreateComponentMeshRegion(MeshRegionType.node, 2, p));
                Assert.Equal(7ul, nodes.Id);
                // Node order in a region mesh is not fixed, so ids are sorted before comparing.
                Assert.Equal(new ulong[] { 1, 2 }, nodes.Mesh.GetNodeIds().OrderBy(i => i));
                Assert.Equal(0, nodes.Dimension);
                var elements = Sample.WithIds(new[] { 1 }, p => mdc.CreateComponentMeshRegion(MeshRegionType.element, 1, p));
                // An element region takes the dimension of its element, 3 for a hexahedron.
                Assert.Equal(3, elements.Dimension);
                var faces = Sample.WithIds(new[] { 5, 9 }, p => mdc.CreateComponentMeshRegion(MeshRegionType.elementFace, 2, p));
                Assert.Equal(new ulong[] { 5, 9 }, faces.Mesh.GetElementIds().OrderBy(i => i));
                // Each created region joins the component list, which now runs 4 to 9.
                Assert.Equal(new ulong[] { 4, 5, 6, 7, 8, 9 }, mdc.ComponentRegions().Ids());

                // A node id absent from the mesh, and a hexahedron id passed as a face, each make
                // creation throw.
                Assert.Throws<InvalidOperationException>(() => Sample.WithIds(new[] { 99 }, p => mdc.CreateComponentMeshRegion(MeshRegionType.node, 1, p)));
                Assert.Throws<InvalidOperationException>(() => Sample.WithIds(new[] { 1 }, p => mdc.CreateComponentMeshRegion(MeshRegionType.elementFace, 1, p)));
            }
        }

        [Fact]
        public void ComponentRegionsFromNodes()
        {
            using (var mdc = Sample.Container())
            {
                var hex1 = new ListCpp();
                foreach (var n in new[] { 1, 2, 4, 5, 7, 8, 10, 11 }) hex1.Add(n);
                // Each call builds a region from the same node list and returns its element ids
                // sorted. The first argument limits the search to a component, and IntPtr.Zero
                // searches the whole mesh.
                Func<IntPtr, MDC_NodeIdsToElements, ulong[]> elements = (context, mode) =>
                    mdc.CreateComponentMeshRegionFromNodes(context, hex1, mode).Mesh.GetElementIds().OrderBy(i => i).ToArray();

                // Any attached node picks both hexahedra because they share nodes; requiring all
                // nodes picks only element 1.
                Assert.Equal(new ulong[] { 1, 2 }, elements(IntPtr.Zero, MDC_NodeIdsToElements.kGetElementsWithAnyNodeAttached));
                Assert.Equal(new ulong[] { 1 }, elements(IntPtr.Zero, MDC_NodeIdsToElements.kGetElementsWithAllNodesAttached));
                // The face modes return faces instead: one attached node reaches faces of both
                // bodies, while all attached nodes keeps faces 3 to 7.
                Assert.Equal(new ulong[] { 3, 4, 5, 6, 7, 9, 10, 11, 12 }, elements(IntPtr.Zero, MDC_NodeIdsToElements.kGetElementFacesWithOneNodeAttached));
                Assert.Equal(new ulong[] { 3, 4, 5, 6, 7 }, elements(IntPtr.Zero, MDC_NodeIdsToElements.kGetElementFacesWithAllNodesAttached));
                // Limited to component 4, only face 5 has all its nodes in the list.
                Assert.Equal(new ulong[] { 5 }, elements(mdc.Region(4).Mesh.Component, MDC_NodeIdsToElements.kGetElementsWithAllNodesAttached));

                var corner = new ListCpp();
                corner.Add(1);
                // When no element qualifies, creation returns null rather than an empty region.
                Assert.Null(mdc.CreateComponentMeshRegionFromNodes(IntPtr.Zero, corner, MDC_NodeIdsToElements.kGetElementsWithAllNodesAttached));
            }
        }

        [Fact]
        public void MeshComponentsIncludeGeneratedOnes()
        {
            using (var plain = Sample.Container())
            using (var generated = Sample.Container(true))
            {
                Assert.Equal(new long[] { 4, 5, 6 }, plain.GetMeshComponents(1).Items());
                // Generation adds components 7 and 8 after the sample's 4 to 6, and component 7
                // holds element 1.
                Assert.Equal(new long[] { 4, 5, 6, 7, 8 }, generated.GetMeshComponents(1).Items());
                Assert.Equal(new ulong[] { 1 }, generated.Region(7).Mesh.GetElementIds());
                // The plain container has a single mesh, so asking for mesh 2 throws.
                Assert.Throws<InvalidOperationException>(() => plain.GetMeshComponents(2));
            }
        }

        [Fact]
        public void RegionCatalogAddedToAnotherContainerBothWays()
        {
            using (var source = Sample.Container())
            using (var target = new MeshDataContainer(Sample.Config))
            {
                // Copying the catalog into an empty container keeps the source's ids, names and
                // bounds, and brings a mesh of 6 elements.
                Assert.True(target.AddRegionCatalog(source.RegionCatalog, Sample.Config, Sample.Manager));
                Assert.Equal("Bottom", target.Region(4).RegionName);
                Assert.Equal(new ulong[] { 1, 2 }, target.Region(3).GetBounds().Ids());
                Assert.Equal(6ul, target.Mesh().NbElements);

                // The Pm path adds the catalog again after the first six regions, so ids shift by
                // six, for example part 9 bounded by 7 and 8. Neither path registers an assembly
                // mesh.
                Assert.Equal(6u, target.AddRegionCatalogPm(source.RegionCatalog, Sample.Manager));
                Assert.Equal(new ulong[] { 19, 24 }, target.Region(10).Mesh.GetElementIds().OrderBy(i => i));
                Assert.Equal(new ulong[] { 7, 8 }, target.Region(9).GetBounds().Ids());
                Assert.Equal(0, target.GetNumberOfAssemblyMeshes());
            }
        }

        [Fact]
        public void AcmoMeshAddedAsRegionTopologyBothWays()
        {
            using (var owner = Sample.Container())
            using (var target = new MeshDataContainer(Sample.Config))
            {
                IListCpp parts = new ListCpp(), components = new ListCpp();
                // Both calls append to the same lists: the first adds part 3 and components 4 to
                // 6, the second adds part 9 and components 10 to 12.
                target.AddACMOMeshAsRegionTopology(Sample.Config, Sample.Manager, owner.Component, 1, parts, components);
                Assert.Equal(new long[] { 3 }, parts.Items());
                Assert.Equal(new long[] { 4, 5, 6 }, components.Items());

                Assert.Equal(2u, target.AddAcmoMeshAsRegionTopologyPm(Sample.Manager, owner.Component, 1, parts, components));
                Assert.Equal(new long[] { 3, 9 }, parts.Items());
                Assert.Equal(new long[] { 4, 5, 6, 10, 11, 12 }, components.Items());
                Assert.Equal(28ul, target.Mesh().NbElements);
                Assert.True(target.HasTopologyBeenDefeatured(7));
            }
        }

        [Fact]
        public void DefeaturedTopology()
        {
            using (var mdc = Sample.Container())
            {
                // Both overloads return the same defeatured list, 7 and 9, for the sample.
                Assert.Equal(new long[] { 7, 9 }, mdc.GetDefeaturedTopology(new ABrBRep()).Items());
                Assert.Equal(new long[] { 7, 9 }, mdc.GetDefeaturedTopology(new PmPartMgr()).Items());
                Assert.True(mdc.HasTopologyBeenDefeatured(9));
                Assert.False(mdc.HasTopologyBeenDefeatured(8));
            }
        }
    }
}
