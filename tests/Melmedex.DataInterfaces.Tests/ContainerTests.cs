using System;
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
    }
}
