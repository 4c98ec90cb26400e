/*
 * Holds a ulong node id and converts implicitly both ways, so NodeId n = 7UL; ulong u = n; yields
 * 7.
 */
namespace Melmedex.DataInterfaces
{
    internal struct NodeId
    {
        private ulong _id;

        public NodeId(ulong id)
        {
            _id = id;
        }

        public static implicit operator ulong(NodeId nodeId)
        {
            return nodeId._id;
        }

        public static implicit operator NodeId(ulong id)
        {
            return new NodeId(id);
        }
    }
}
