/*
 * Drives the numerical mesh returned by GetOrCreateNumericalMesh: creating independent regions
 * from element lists, section expansion, overlays, points, beams, connectors, FSI and interfaces,
 * then adding, removing and deleting them, creating independent nodes, and checking that this
 * state survives save and load and is cleared with its assembly mesh. Id arrays go in through
 * Sample.WithIds, whose lambda receives them and whose result the test uses. A new region without
 * a requested id is 7 on the sample, one past region 6.
 */
using System;
using System.Linq;
using Xunit;

namespace Melmedex.DataInterfaces.Tests
{
    /// <summary>
    /// Independent regions and nodes of the sample (regions 1 to 6, nodes 1 to 12, elements 1 to 14).
    /// </summary>
    public class NumericalMeshTests
    {
        /// <summary>
        /// Sorts a region's element ids so comparisons do not depend on enumeration order.
        /// </summary>
        private static ulong[] Elements(IMeshRegion region)
        {
            return region.Mesh.GetElementIds().OrderBy(i => i).ToArray();
        }

        private static ulong[] Nodes(IMeshRegion region)
        {
            return region.Mesh.GetNodeIds().OrderBy(i => i).ToArray();
        }

        [Fact]
        public void IndependentRegionsTakeTheirIdsFromTheContainer()
        {
            using (var mdc = Sample.Container())
            {
                var nm = mdc.GetOrCreateNumericalMesh();
                // Two element ids give region 7 holding elements 1 and 2.
                var made = Sample.WithIds(new[] { 1, 2 }, p => nm.CreateIndependentMeshRegion(MeshRegionType.element, 2, p));
                Assert.Equal(7ul, made.Id);
                Assert.Equal(new ulong[] { 1, 2 }, Elements(made));
                // The section expansion of region 3 takes the requested id 20 and holds elements 1
                // and 2.
                Assert.Equal(20ul, nm.CreateSectionExpansionMeshRegion(3, 20).Id);
                Assert.Equal(new ulong[] { 1, 2 }, Elements(mdc.Region(20)));
                // IndependentRegions is compared unsorted, so its order 7, 20 is part of the
                // check.
                Assert.Equal(new ulong[] { 7, 20 }, nm.IndependentRegions().Ids());

                // Each of these fails: id 20 is already taken, and the message names it; region 99
                // and node 99 do not exist. None of the failures adds a region, as the repeated
                // list shows.
                var inUse = Assert.Throws<InvalidOperationException>(() => nm.CreateOverlayMeshRegion(4, OverlayRegionType.FullRegion, 20));
                Assert.Contains("20", inUse.Message);
                Assert.Throws<InvalidOperationException>(() => nm.CreateOverlayMeshRegion(99, OverlayRegionType.FullRegion));
                Assert.Throws<InvalidOperationException>(() => Sample.WithIds(new[] { 99 }, p => nm.CreateIndependentMeshRegion(MeshRegionType.node, 1, p)));
                Assert.Equal(new ulong[] { 7, 20 }, nm.IndependentRegions().Ids());
            }
        }

        [Fact]
        public void OverlayAugmentedConnectorAndFsiRegions()
        {
            using (var mdc = Sample.Container())
            {
                var nm = mdc.GetOrCreateNumericalMesh();
                // A full overlay of region 4 copies its elements 5 and 10; a point overlay keeps
                // only its nodes 1 to 6.
                Assert.Equal(new ulong[] { 5, 10 }, Elements(nm.CreateOverlayMeshRegion(4, OverlayRegionType.FullRegion)));
                var points = nm.CreateOverlayMeshRegion(4, OverlayRegionType.PointRegion);
                Assert.Empty(Elements(points));
                Assert.Equal(new ulong[] { 1, 2, 3, 4, 5, 6 }, Nodes(points));

                // A point at (5, 5, 5) without an element adds node 13, the next after the
                // sample's 12.
                var point = nm.CreatePointMeshRegion(5.0, 5.0, 5.0, false);
                Assert.Equal(new ulong[] { 13 }, Nodes(point));
                // The augmented overlay has region 4's elements and nodes plus the point region's
                // node 13; the connector region on region 6 and the augmented region gives those
                // same seven nodes.
                var augmented = nm.CreateAugmentedOverlayMeshRegion(4, point.Id);
                Assert.Equal(new ulong[] { 5, 10 }, Elements(augmented));
                Assert.Equal(new ulong[] { 1, 2, 3, 4, 5, 6, 13 }, Nodes(augmented));

                Assert.Equal(new ulong[] { 1, 2, 3, 4, 5, 6, 13 }, Nodes(nm.CreateConnectorMeshRegion(6, augmented.Id)));
                // The FSI region from region 2 with ids 1 and 4 holds elements 5 and 10, and a
                // full overlay of region 6 holds only node 1.
                Assert.Equal(new ulong[] { 5, 10 }, Sample.WithIds(new ulong[] { 1, 4 }, p => Elements(nm.CreateFSIMeshRegion(2, p))));
                Assert.Equal(new ulong[] { 1 }, Nodes(nm.CreateOverlayMeshRegion(6, OverlayRegionType.FullRegion)));
            }
        }

        [Fact]
        public void PointRegionsOnNewAndExistingNodes()
        {
            using (var mdc = Sample.Container())
            {
                var nm = mdc.GetOrCreateNumericalMesh();
                // With an element, the new node 13 at (1, 2, 3) gets a kPoint0 element 15, one
                // past the sample's 14 elements.
                var withElement = nm.CreatePointMeshRegion(1.0, 2.0, 3.0, true);
                Assert.Equal(new ulong[] { 15 }, Elements(withElement));
                Assert.Equal(eElementType.kPoint0, mdc.Mesh().Element(15).Type());
                mdc.Mesh().Node(13).xyz(out var x, out var y, out var z);
                Assert.Equal(new[] { 1.0, 2.0, 3.0 }, new[] { x, y, z });

                // On existing node 5 no element is made and the region holds just that node; node
                // 99 fails.
                var onNode = nm.CreatePointMeshRegion(5ul, false);
                Assert.Empty(Elements(onNode));
                Assert.Equal(new ulong[] { 5 }, Nodes(onNode));
                Assert.Throws<InvalidOperationException>(() => nm.CreatePointMeshRegion(99ul, false));
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void BeamOverlayReplacesNodesByThoseOfPointRegions(bool newElements)
        {
            using (var mdc = Sample.Container())
            {
                var nm = mdc.GetOrCreateNumericalMesh();
                // The point region adds node 13 at (1, 0.5, 0) and element 15.
                var point = nm.CreatePointMeshRegion(1.0, 0.5, 0.0, true);
                var beam = Sample.WithIds(new ulong[] { 2 }, nodes => Sample.WithIds(new[] { point.Id },
                    points => nm.CreateBeamOverlayMeshRegion(5, 1, nodes, points, newElements)));
                // Node 2 is swapped for the point's node 13 in the two line elements of region 5,
                // which then run 1 to 13 and 13 to 3. With newElements the lines are new elements
                // 16 and 17 and element 13 keeps its last node 2; without it elements 13 and 14
                // are changed in place.
                var lines = newElements ? new ulong[] { 16, 17 } : new ulong[] { 13, 14 };
                Assert.Equal(lines, Elements(beam));
                Assert.Equal(new ulong[] { 1, 13 }, mdc.Mesh().Element(lines[0]).Nodes().Select(n => n.ID));
                Assert.Equal(new ulong[] { 13, 3 }, mdc.Mesh().Element(lines[1]).Nodes().Select(n => n.ID));
                Assert.Equal(newElements ? 2ul : 13ul, mdc.Mesh().Element(13).Nodes().Last().ID);
                // Called with only the region id, the overlay holds elements 13 and 14.
                Assert.Equal(new ulong[] { 13, 14 }, Elements(nm.CreateBeamOverlayMeshRegion(5)));
            }
        }

        [Fact]
        public void ConnectorPointRegionsAndPinBall()
        {
            using (var mdc = Sample.Container())
            {
                var nm = mdc.GetOrCreateNumericalMesh();
                var point = nm.CreatePointMeshRegion(3.0, 0.0, 0.0, false);
                // The spider joins point node 13 to nodes 4 and 5; the face variant on element 5
                // adds that element's nodes 1, 2, 4, 5 and node 13.
                var spider = Sample.WithIds(new[] { 4, 5 }, p => nm.CreateConnectorPointMeshRegion(ConnectorPointRegionType.OverlaySpider, point.Id, 2, p));
                Assert.Equal(new ulong[] { 4, 5, 13 }, Nodes(spider));
                var faces = Sample.WithIds(new[] { 5 }, p => nm.CreateConnectorPointMeshRegion(ConnectorPointRegionType.OverlayFaces, point.Id, 1, p));
                Assert.Equal(new ulong[] { 5 }, Elements(faces));
                Assert.Equal(new ulong[] { 1, 2, 4, 5, 13 }, Nodes(faces));

                // The pin ball at the origin with radius 1.01 keeps the region's id and changes
                // its nodes to 1, 2, 4 and 7.
                var pinned = nm.SetConnectorPointPinBall(spider.Id, 0, 0, 0, 1.01);
                Assert.Equal(spider.Id, pinned.Id);
                Assert.Equal(new ulong[] { 1, 2, 4, 7 }, Nodes(mdc.Region(spider.Id)));
            }
        }

        [Fact]
        public void InterfaceRegionSwitchesItsActiveSide()
        {
            using (var mdc = Sample.Container())
            {
                var nm = mdc.GetOrCreateNumericalMesh();
                // An elementFace component region on region 1 built from id 3 serves as the
                // interface's target.
                var left = Sample.WithIds(new[] { 3 }, p => mdc.CreateComponentMeshRegion(MeshRegionType.elementFace, 1, p));
                var region = Sample.WithIds(new ulong[] { 4 }, source => Sample.WithIds(new[] { left.Id }, target => Sample.WithIds(new ulong[] { 30 },
                    ids => nm.CreateInterfaceMeshRegions(1, source, 1, target, 0.1, true, 1, ids))));
                // The requested id 30 is used, and the region starts out holding elements 3 and 5.
                Assert.Equal(30ul, region.Id);
                Assert.Equal(new ulong[] { 3, 5 }, Elements(region));

                var expected = new[] { new ulong[] { 3, 5 }, new ulong[] { 5 }, new ulong[] { 3 }, new ulong[] { 5 }, new ulong[] { 3 }, new ulong[] { 5, 10 } };
                // expected is indexed by the enum's int value, so MeshReturnType must have six
                // members numbered 0 to 5 in this order; each switch rewrites which elements
                // region 30 holds.
                foreach (MeshReturnType side in Enum.GetValues(typeof(MeshReturnType)))
                {
                    nm.ChangeInterfaceMeshRegionsActiveElements(30, side);
                    Assert.Equal(expected[(int)side], Elements(mdc.Region(30)));
                }
                // Region 4 is not an interface region, so switching it fails.
                Assert.Throws<InvalidOperationException>(() => nm.ChangeInterfaceMeshRegionsActiveElements(4, MeshReturnType.Both));

                var oneSided = Sample.WithIds(new ulong[] { 4 }, source => Sample.WithIds(new[] { left.Id },
                    target => nm.CreateInterfaceMeshRegions(1, source, 1, target, 0.1, false)));
                // Created with false and no ids, the interface takes a new id and holds only
                // element 5.
                Assert.Equal(new ulong[] { 5 }, Elements(oneSided));
            }
        }

        [Fact]
        public void IndependentRegionsAddedRemovedDeletedAndCatalogued()
        {
            using (var mdc = Sample.Container())
            using (var other = new MeshDataContainer(Sample.Config))
            {
                var nm = mdc.GetOrCreateNumericalMesh();
                var overlay = nm.CreateOverlayMeshRegion(3, OverlayRegionType.FullRegion);
                // Adding marks existing region 4 as independent, next to overlay 7, and it keeps
                // its name Bottom.
                nm.AddIndependentMeshRegion(4);
                Assert.Equal(new ulong[] { 4, 7 }, nm.IndependentRegions().Ids());
                Assert.Equal("Bottom", mdc.GetIndependentMeshRegion(mdc.NumericalMeshContainer, 4).RegionName);

                // Adding the numerical mesh's region catalog to another container returns 2 and
                // copies region 4 with elements 5 and 10.
                Assert.Equal(2u, other.AddRegionCatalogPm(nm.RegionCatalog, Sample.Manager));
                Assert.Equal(new ulong[] { 5, 10 }, Elements(other.Region(4)));

                // Removing only drops region 4 from the independent list; the region itself stays,
                // and a second removal fails. Deleting overlay 7 destroys the region and empties
                // the list.
                nm.RemoveIndependentMeshRegion(4);
                Assert.Null(mdc.GetIndependentMeshRegion(mdc.NumericalMeshContainer, 4));
                Assert.NotNull(mdc.Region(4));
                Assert.Throws<InvalidOperationException>(() => nm.RemoveIndependentMeshRegion(4));

                nm.DeleteIndependentMeshRegion(overlay.Id);
                Assert.Null(mdc.Region(overlay.Id));
                Assert.Empty(nm.IndependentRegions().Ids());
            }
        }

        [Fact]
        public void IndependentNodesAreCreatedAndDeleted()
        {
            using (var mdc = Sample.Container())
            {
                var node = mdc.CreateIndependentNode(mdc.NumericalMeshContainer, 3, 0, 0);
                // The independent node takes id 13. Delete returns true once, then false, and
                // false for sample node 1, which is not independent; the count ends back at 12.
                Assert.Equal(13ul, node.Id);
                Assert.Equal(13ul, mdc.Mesh().NbNodes);
                Assert.True(mdc.DeleteIndependentNode(mdc.NumericalMeshContainer, 13));
                Assert.False(mdc.DeleteIndependentNode(mdc.NumericalMeshContainer, 13));
                Assert.False(mdc.DeleteIndependentNode(mdc.NumericalMeshContainer, 1));
                Assert.Equal(12ul, mdc.Mesh().NbNodes);
            }
        }

        [Fact]
        public void RemovingAnAssemblyMeshClearsTheIndependentRegions()
        {
            using (var mdc = Sample.Container())
            {
                var nm = mdc.GetOrCreateNumericalMesh();
                var point = nm.CreatePointMeshRegion(9.0, 9.0, 9.0, true);
                // Removing the only assembly mesh also drops the point region and its element,
                // leaving no elements.
                Assert.True(mdc.RemoveAssemblyMeshAtIndex(Sample.Manager, 1));
                Assert.Empty(nm.IndependentRegions().Ids());
                Assert.Null(mdc.Region(point.Id));
                Assert.Equal(0ul, mdc.Mesh().NbElements);
            }
        }

        [Fact]
        public void SaveAndLoadKeepNumericalMeshes()
        {
            var root = Sample.Root();
            using (var mdc = Sample.Container())
            {
                var nm = mdc.GetOrCreateNumericalMesh();
                // Saved state: point region 7 with node 13 and element 15, point overlay 40, a
                // component region and interface 42, and independent node 14.
                nm.CreatePointMeshRegion(7.0, 8.0, 9.0, true);
                nm.CreateOverlayMeshRegion(4, OverlayRegionType.PointRegion, 40);
                var left = Sample.WithIds(new[] { 3 }, p => mdc.CreateComponentMeshRegion(MeshRegionType.elementFace, 1, p));
                Assert.Equal(42ul, Sample.WithIds(new ulong[] { 4 }, source => Sample.WithIds(new[] { left.Id },
                    target => nm.CreateInterfaceMeshRegions(1, source, 1, target, 0.1, false))).Id);
                mdc.CreateIndependentNode(mdc.NumericalMeshContainer, 1, 1, 1);
                mdc.Save(root, Sample.Manager);
            }
            using (var loaded = new MeshDataContainer(Sample.Config))
            {
                loaded.Load(root, Sample.Manager);
                var nm = loaded.GetOrCreateNumericalMesh();
                // After Load the independent regions, the interface's side switching, the node
                // coordinates and the independent node 14 all come back; 15 elements are the
                // sample's 14 plus the point element.
                Assert.Equal(new ulong[] { 7, 40, 42 }, nm.IndependentRegions().Ids());
                nm.ChangeInterfaceMeshRegionsActiveElements(42, MeshReturnType.Target);
                Assert.Equal(new ulong[] { 3 }, Elements(loaded.Region(42)));
                nm.ChangeInterfaceMeshRegionsActiveElements(42, MeshReturnType.AllSourceElements);
                Assert.Equal(new ulong[] { 5, 10 }, Elements(loaded.Region(42)));
                Assert.Equal(new ulong[] { 15 }, Elements(loaded.Region(7)));
                Assert.Equal(new ulong[] { 1, 2, 3, 4, 5, 6 }, Nodes(loaded.Region(40)));
                loaded.Mesh().Node(13).xyz(out var x, out var y, out var z);
                Assert.Equal(new[] { 7.0, 8.0, 9.0 }, new[] { x, y, z });
                Assert.Equal(14ul, loaded.Mesh().NbNodes);
                Assert.True(loaded.DeleteIndependentNode(loaded.NumericalMeshContainer, 14));
                Assert.Equal(15ul, loaded.Mesh().NbElements);
            }
        }
    }
}
