using System;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// This class provides static object creation methods to create implementations
    /// of the data interfaces. Most components should use these methods to hide
    /// the particular implementation from the end user.
    /// </summary>
    public static class MeshFactory
    {
        /// <summary>
        /// Creates an IMeshRegion from a unmanaged pointer.
        /// </summary>
        /// <param name="iPtr">Pointer to the unmanaged interface.</param>
        /// <returns>IMeshRegion managed object from a unmanaged pointer.</returns>
        public static IMeshRegion GetMeshRegionWrapper(IntPtr iPtr)
        {
            // The wrapper takes the pointer as given; a zero pointer is passed on unchanged and no
            // native call is made here.
            return new MeshRegion(iPtr);
        }

        /// <summary>
        /// Creates an IMeshDataContainer from a unmanaged pointer.
        /// </summary>
        /// <param name="iPtr">Pointer to the unmanaged object.</param>
        /// <returns>IMeshDataContainer managed object.</returns>
        public static IMeshDataContainer GetMeshDataContainerWrapper(IntPtr iPtr)
        {
            // The wrapper takes the pointer as given; a zero pointer is passed on unchanged and no
            // native call is made here.
            return new MeshDataContainer(iPtr);
        }
    }
}
