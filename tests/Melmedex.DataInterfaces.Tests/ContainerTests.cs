/*
 * Exercises MeshDataContainer through its public calls: construction from an assembly mesh, a
 * configuration manager or a part manager, adding and removing assembly meshes, unit system and
 * element order, error reporting, save and load, the per-mesh container, the numerical mesh and
 * MeshFactory wrapping. Most tests start from Sample.Container(), which the first test shows holds
 * one assembly mesh with id 1, 12 nodes, 14 elements and unit system NMM, and each container is
 * disposed by its using block.
 */
using System;
using System.IO;
using System.Linq;
using Melmedex.Common.Interop.AnsStdObjects;
using Melmedex.Common.Interop.DSPartMgr;
using Melmedex.Common.Interop.WBConfigMgr;
using Xunit;

namespace Melmedex.DataInterfaces.Tests
{
    public class ContainerTests
    {
        [Fact]
        public void CreatedWithAnAssemblyMeshHoldsItsNodesAndElements()
        {
            using (var mdc = Sample.Container())
            {
                Assert.Equal(1, mdc.GetNumberOfAssemblyMeshes());
                Assert.Equal(1u, mdc.GetAssemblyMeshIdAtIndex(0));
                Assert.Equal(12ul, mdc.Mesh().NbNodes);
                Assert.Equal(14ul, mdc.Mesh().NbElements);
                Assert.Equal("NMM", mdc.GetUnitSystem());
            }
        }

        [Fact]
        public void CreatedFromAConfigurationOrPartManagerIsEmpty()
        {
            // Both constructors give an empty container whose unit system is MKS, unlike the NMM
            // of the sample mesh.
            using (var fromConfig = new MeshDataContainer(new WBConfigurationMgr()))
            using (var fromParts = new MeshDataContainer(new PmPartMgr()))
            {
                foreach (var mdc in new[] { fromConfig, fromParts })
                {
                    Assert.Equal(0, mdc.GetNumberOfAssemblyMeshes());
                    Assert.Equal(0ul, mdc.Mesh().NbNodes);
                    Assert.Equal("MKS", mdc.GetUnitSystem());
                }
            }
        }

        [Fact]
        public void AssemblyMeshesAreAddedListedAndRemoved()
        {
            using (var mdc = new MeshDataContainer(new WBConfigurationMgr()))
            {
                var cfg = new WBConfigurationMgr();
                var manager = new WBMeshManager();
                // Ids are given in order of addition, 1 then 2, and a second copy of the sample
                // doubles the totals to 24 nodes and 28 elements, so its nodes and elements are
                // not shared with the first copy.
                Assert.Equal(1u, mdc.AddAssemblyMesh(Sample.Mesh(), cfg, manager, MDC_MeshType.MDC_GeneratedMesh));
                Assert.Equal(2u, mdc.AddAssemblyMesh(Sample.Mesh(), cfg, manager, MDC_MeshType.MDC_GeneratedMesh));
                Assert.Equal(2, mdc.GetNumberOfAssemblyMeshes());
                Assert.Equal(24ul, mdc.Mesh().NbNodes);
                Assert.Equal(28ul, mdc.Mesh().NbElements);

                // The call with 1 removes the mesh with id 1, since the mesh left at index 0 has
                // id 2, and a repeat call with 1 returns false.
                Assert.True(mdc.RemoveAssemblyMeshAtIndex(manager, 1));
                Assert.False(mdc.RemoveAssemblyMeshAtIndex(manager, 1));
                Assert.Equal(1, mdc.GetNumberOfAssemblyMeshes());
                Assert.Equal(2u, mdc.GetAssemblyMeshIdAtIndex(0));
                Assert.Equal(12ul, mdc.Mesh().NbNodes);
                // The quads left are the sample's quads 3 to 12 shifted by the 14 elements of the
                // first copy: ten ids starting at 17.
                var quads = mdc.Mesh().GetElementIdsByType(eElementType.kQuad4);
                Assert.Equal(10, quads.Count);
                Assert.Equal(17ul, quads.Min());
            }
        }

        [Fact]
        public void UnitSystemAndElementOrderAreSetAndReadBack()
        {
            using (var mdc = Sample.Container())
            {
                // BFT is read back both as the container's string and as the mesh's eUnit
                // kUnitBFT.
                mdc.SetUnitSystem("BFT");
                Assert.Equal("BFT", mdc.GetUnitSystem());
                Assert.Equal(eUnit.kUnitBFT, mdc.Mesh().Units());
                mdc.SetElementOrderToTransfer(eElementOrderToTransfer.kElementLowOrderToTransfer);
                Assert.Equal(eElementOrderToTransfer.kElementLowOrderToTransfer, mdc.GetElementOrderToTransfer());
            }
        }

        [Fact]
        public void ErrorsComeBackAsInvalidOperationException()
        {
            // Every failure below comes back as InvalidOperationException and leaves the container
            // unchanged: the unit stays NMM, and after both bad adds there is still one mesh with
            // 12 nodes.
            using (var mdc = Sample.Container())
            {
                var unit = Assert.Throws<InvalidOperationException>(() => mdc.SetUnitSystem("Furlongs"));
                Assert.Contains("Furlongs", unit.Message);
                Assert.Equal("NMM", mdc.GetUnitSystem());
                // Index 1 is past the end with a single assembly mesh.
                Assert.Throws<InvalidOperationException>(() => mdc.GetAssemblyMeshIdAtIndex(1));
                Assert.Throws<InvalidOperationException>(() => mdc.Load(Path.Combine(Path.GetTempPath(), "no-such-container"), new WBMeshManager()));

                var root = Sample.Root() + "Bad";
                // The error text locates the problem at the file's second line, the element line.
                File.WriteAllText(root + ".mesh", "node 1 0 0 0\nelement 1 kTet4 1 1 1\n");
                var bad = new AssemblyMesh();
                bad.Resume(root);
                var line = Assert.Throws<InvalidOperationException>(() => mdc.AddAssemblyMesh(bad, Sample.Config, Sample.Manager, MDC_MeshType.MDC_GeneratedMesh));
                Assert.Contains(".mesh:2", line.Message);
                // An AssemblyMesh that was never resumed has no FileRoot set, and adding it fails
                // too.
                Assert.Throws<InvalidOperationException>(() => mdc.AddAssemblyMesh(new AssemblyMesh(), Sample.Config, Sample.Manager, MDC_MeshType.MDC_GeneratedMesh));
                Assert.Equal(1, mdc.GetNumberOfAssemblyMeshes());
                Assert.Equal(12ul, mdc.Mesh().NbNodes);
            }
        }

        [Fact]
        public void SaveThenLoadGivesBackTheSameContainer()
        {
            // Save and Load share this root; everything asserted after Load, from units to a
            // region name, a defeaturing flag and node 12's coordinates, must therefore be written
            // by Save.
            var root = Sample.Root();
            using (var mdc = Sample.Container())
            {
                // CGS differs from the sample's NMM and from the empty container's MKS, so reading
                // it back shows the unit system is stored.
                mdc.SetUnitSystem("CGS");
                mdc.Save(root, new WBMeshManager());
            }
            using (var loaded = new MeshDataContainer(new WBConfigurationMgr()))
            {
                loaded.Load(root, new WBMeshManager());
                Assert.Equal("CGS", loaded.GetUnitSystem());
                Assert.Equal(1u, loaded.GetAssemblyMeshIdAtIndex(0));
                Assert.Equal(12ul, loaded.Mesh().NbNodes);
                Assert.Equal(14ul, loaded.Mesh().NbElements);
                Assert.Equal("Part1", loaded.Region(3).RegionName);
                Assert.True(loaded.HasTopologyBeenDefeatured(9));
                loaded.Mesh().Node(12).xyz(out var x, out var y, out var z);
                Assert.Equal(new[] { 2.0, 1.0, 1.0 }, new[] { x, y, z });
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("1")]
        public void PerMeshContainerSavesResumesAndLoadsFromAnAssemblyMesh(string legacy)
        {
            // The test runs once with MELMEDEX_LEGACY_ACMO unset and once set to 1, and the same
            // assertions must hold for both; the finally block clears it again for later tests.
            Environment.SetEnvironmentVariable("MELMEDEX_LEGACY_ACMO", legacy);
            try
            {
                var root = Sample.Root();
                var perMesh = new MeshDataContainerPerMesh();
                perMesh.LoadFromAssemblyMesh(root);
                Assert.Equal(14ul, perMesh.GetMeshDataContainer().Mesh().NbElements);
                perMesh.Save(root + "Saved");

                var resumed = new MeshDataContainerPerMesh();
                // Resume reads back what Save wrote under root plus Saved and gives one assembly
                // mesh; a missing root throws FileNotFoundException rather than
                // InvalidOperationException.
                resumed.Resume(root + "Saved");
                Assert.Equal(14ul, resumed.GetMeshDataContainer().Mesh().NbElements);
                Assert.Equal(1, resumed.GetMeshDataContainer().GetNumberOfAssemblyMeshes());

                var withMesh = new MeshDataContainerPerMesh(Sample.Mesh());
                Assert.Equal(12ul, withMesh.GetMeshDataContainer().Mesh().NbNodes);
                Assert.Throws<FileNotFoundException>(() => new MeshDataContainerPerMesh().Resume(root + "Missing"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MELMEDEX_LEGACY_ACMO", null);
            }
        }

        [Fact]
        public void GetOrCreateNumericalMeshGivesTheSameMeshTwice()
        {
            using (var mdc = Sample.Container())
            {
                // The numerical mesh is made on the first call; later calls return the same object
                // with the same non-zero native pointer.
                var first = mdc.GetOrCreateNumericalMesh();
                Assert.NotEqual(IntPtr.Zero, first.NumericalMeshIntPtr);
                Assert.Same(first, mdc.GetOrCreateNumericalMesh());
                Assert.Equal(first.NumericalMeshIntPtr, mdc.GetOrCreateNumericalMesh().NumericalMeshIntPtr);
            }
        }

        [Fact]
        public void FactoryWrapsAnExistingContainer()
        {
            using (var mdc = Sample.Container())
            {
                // The wrapper made from the container's Component does not own the container yet
                // shares its state, so a unit change through it shows in the original.
                var wrapper = MeshFactory.GetMeshDataContainerWrapper(mdc.Component);
                Assert.False(wrapper.OwnsMeshDataContainer);
                Assert.Equal(14ul, wrapper.Mesh().NbElements);
                wrapper.SetUnitSystem("BIN");
                Assert.Equal("BIN", mdc.GetUnitSystem());
            }
        }
    }
}
