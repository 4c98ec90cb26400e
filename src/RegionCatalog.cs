using System;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// RegionCatalog wraps a native region catalog.
    /// </summary>
    public class RegionCatalog : IRegionCatalog
    {
        private readonly IntPtr _regionCatalog;

        public RegionCatalog(IntPtr iPtr)
        {
            _regionCatalog = iPtr;
        }

        public IntPtr AsIntPtr()
        {
            return _regionCatalog;
        }
    }
}
