/*
 * Read-only view of a mesh region: its dimension, ids, name, mesh and bounding regions.
 */
using System;

namespace Melmedex.DataInterfaces
{
    public interface IMeshRegion
    {
        IntPtr              Component { get; }
        MeshRegionIterator  GetBounds();
        ushort              Dimension { get; }
        IAuxMesh            Mesh { get; }
        ulong               Id { get; }
        ulong ACMOId        { get; }
        string              RegionName { get; }
        /// <summary>
        /// Takes both native pointers by ref, so the call may replace them.
        /// </summary>
        void GetOrientedBounds(ref IntPtr regionIds, ref IntPtr regionSenses);
    };

}
