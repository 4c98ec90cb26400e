// Stand-in for the host application's configuration and mesh managers (WBConfigMgr). The library only
// hands them to native code, and saves and loads the mesh manager beside a container.
using System.IO;

namespace Melmedex.Common.Interop.WBConfigMgr
{
    public interface IWBConfigurationMgr
    {
    }

    public class WBConfigurationMgr : IWBConfigurationMgr
    {
    }

    public interface IWBMeshManager
    {
        void SaveToFile(string path);
        void LoadFromFile(string path);
    }

    public class WBMeshManager : IWBMeshManager
    {
        private const string Header = "WBMeshManager";

        public void SaveToFile(string path)
        {
            File.WriteAllText(path, Header);
        }

        public void LoadFromFile(string path)
        {
            if (File.ReadAllText(path) != Header)
                throw new InvalidDataException("Not a mesh manager file: " + path);
        }
    }
}
