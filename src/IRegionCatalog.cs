using System;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// A native region catalog. Native code reads the catalog through AsIntPtr.
    /// </summary>
    [Guid("787b828f-3412-4a78-8360-b4ecea8d1a0a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRegionCatalog
    {
        IntPtr AsIntPtr();
    }
}
