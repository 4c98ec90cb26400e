/*
 * Holds a native volume fill region catalog pointer and passes it to interop calls, such as saving
 * it to a file, while static methods create a new catalog from an existing handle and add an
 * assembly mesh through the native library.
 */
using System;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// VolumeFillRegionCatalog wraps a native volume fill region catalog.
    /// </summary>
    public class VolumeFillRegionCatalog
    {
        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VFRC_SaveToFile(IntPtr rc, [MarshalAs(UnmanagedType.BStr)]string fileName);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VFRC_CreateVolumeFillCatalog(IntPtr rc, out IntPtr newVfRc);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VFRC_AddVolumeFillAssemblyMesh(IntPtr pMdc, IntPtr pAssembly, IntPtr pAssemblyMesh, IntPtr pMeshManager);

        /// <summary>
        /// Zero when built with the parameterless constructor; this class has no Dispose and does
        /// not free the pointer.
        /// </summary>
        private readonly IntPtr _vfRegionCatalog;

        public VolumeFillRegionCatalog()
        {
            _vfRegionCatalog = IntPtr.Zero;
        }

        public VolumeFillRegionCatalog(IntPtr iPtr)
        {
            _vfRegionCatalog = iPtr;
        }

        /// <summary>
        /// Exposes the raw pointer so it can be passed on to other native calls.
        /// </summary>
        public IntPtr AsIntPtr()
        {
            return _vfRegionCatalog;
        }

        public void SaveToFile(string fileName)
        {
            // The file name is marshaled as a BSTR, as declared on VFRC_SaveToFile.
            VFRC_SaveToFile(_vfRegionCatalog, fileName);
        }
        public static void CreateVolumeFillCatalog(IntPtr rc, out VolumeFillRegionCatalog newCatalog)
        {
            IntPtr newVfRc;
            // The native call writes the new catalog handle into newVfRc, which is then wrapped in
            // a new instance.
            VFRC_CreateVolumeFillCatalog(rc, out newVfRc);
            newCatalog = new VolumeFillRegionCatalog(newVfRc);
        }
        public static void AddVolumeFillAssemblyMesh(IntPtr pMdc, IntPtr pAssembly, IntPtr pAssemblyMesh, IntPtr pMeshMgr)
        {
            VFRC_AddVolumeFillAssemblyMesh(pMdc, pAssembly, pAssemblyMesh, pMeshMgr);
        }
    }
}
