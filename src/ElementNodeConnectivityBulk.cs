/*
 * Presents one element's node connectivity held in a native array, reading each node id from it by
 * index through the interop library only when NodeIds is called.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// Element node connectivity read in bulk: Id of the Element and a native node connectivity array
    /// </summary>
    public struct ElementNodeConnectivityBulk : IElementNodeConnectivity
    {
        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 IElement_NodeId(System.IntPtr pThis, System.Int32 iCurrentIndex);

        private ulong ID;
        private IntPtr nodesConnectivity;
        /// <summary>
        /// Number of entries NodeIds reads, indices 0 through numNodes - 1; zero or a negative
        /// count gives an empty list.
        /// </summary>
        private int numNodes;

        public ElementNodeConnectivityBulk(ulong id, IntPtr nodes, int numNodesPerElement)
        {
            ID = id;
            nodesConnectivity = nodes;
            numNodes = numNodesPerElement;
        }

        public ulong Id { get { return ID; } }

        public List<ulong> NodeIds()
        {
            List<ulong> nodeIds = new List<ulong>();
            for (int iIndex = 0; iIndex < numNodes; iIndex++)
            {
                int id = IElement_NodeId(nodesConnectivity, iIndex);
                // Negative ids become 0 because Convert.ToUInt64 throws OverflowException for
                // negative values; for example a native -1 is returned as node 0.
                if (id < 0)
                    id = 0;
                nodeIds.Add(Convert.ToUInt64(id));
            }
            return nodeIds;
        }
    }
}
