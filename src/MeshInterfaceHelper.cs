/*
 * Exposes P/Invoke entry points into Melmedex.Meshing.InterfaceWrapper.dll, all using the Cdecl
 * convention. They read and write the entities of a component passed as a COM IUnknown, replace
 * skin components from an assembly mesh, and run an exterior faces selector over a native region
 * topology pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
    static public class MeshInterfaceHelper
    {
        /// <summary>
        /// PreserveSig = false makes the marshaller treat the native return as an HRESULT and throw
        /// an exception on failure; the entity count and raw pointer come back through the out
        /// parameters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, PreserveSig = false)]
        public static extern void GET_AnsComponentsEntities([MarshalAs(UnmanagedType.IUnknown)] object pIAnsComponentUnk, [Out] out Int32 iNumEntities, [Out] out IntPtr ppEntities);

        /// <summary>
        /// Unlike its neighbours it keeps the default PreserveSig, so no HRESULT is checked; it
        /// takes the kind of pointer returned by GET_AnsComponentsEntities.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FREE_AnsComponentsEntities(IntPtr pEntities);

        [System.Runtime.InteropServices.DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, PreserveSig = false)]
        public static extern void SET_AnsComponentEntities([MarshalAs(UnmanagedType.IUnknown)] object pIAnsComponentUnk, [In] Int32 eCompType, [In] Int32 iNumEntities, [In] IntPtr pEntities);

        [System.Runtime.InteropServices.DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, PreserveSig = false)]
        public static extern void ReplaceSkinComponents([MarshalAs(UnmanagedType.IUnknown)] object pIAnsCompColUnk, [MarshalAs(UnmanagedType.IUnknown)] object pIAssemblyMeshUnk);

        //----------------Mesh Utils---------------------------
        [System.Runtime.InteropServices.DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl, PreserveSig = false)]
        public static extern void RunExteriorFacesSelector([In] IntPtr pMeshRegionTopology, [In] Int32 iNumEntities0, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 1)] int[] entities0, [In, MarshalAs(UnmanagedType.U1)] bool useMidNodes,
                                                                                                [In, MarshalAs(UnmanagedType.R8)] double dAngleToleranceInDegree, [Out] out Int32 iNumEntities, [Out] out IntPtr ppEntities);
    }
}
