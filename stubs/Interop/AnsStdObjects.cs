// Stand-in for the host application's assembly mesh interop types (AnsStdObjects, HydraMesh).
// An assembly mesh resumed from root R is the mesh text file R.mesh, which the native stand-in reads.
using System.IO;
using System.Runtime.InteropServices;

namespace Melmedex.Common.Interop.AnsStdObjects
{
    /// <summary>
    /// The native stand-in QueryInterfaces a host assembly mesh for this interface and reads FileRoot.
    /// </summary>
    [Guid("38193437-6561-4de7-acad-2396ace9b0d0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssemblyMesh
    {
        void Resume(string fileRoot);
        string FileRoot { get; }
    }

    public class AssemblyMesh : IAssemblyMesh
    {
        public string FileRoot { get; private set; }

        public void Resume(string fileRoot)
        {
            if (!File.Exists(fileRoot + ".mesh"))
                throw new FileNotFoundException("No assembly mesh file", fileRoot + ".mesh");
            FileRoot = fileRoot;
        }
    }
}

namespace Melmedex.Common.Interop.HydraMesh
{
    public class ACMOAssemblyRegionMesh : AnsStdObjects.AssemblyMesh
    {
    }
}
