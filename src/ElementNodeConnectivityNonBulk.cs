/*
 * Pairs an element id with an optional node iterator and turns that iterator's nodes into a list
 * of ids on request; it owns the iterator and disposes it along with itself.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// IElement struct includes Id of the Element and Node iterator. the node iterator will have node-element connectivity
    /// </summary>
    public class ElementNodeConnectivityNonBulk : IElementNodeConnectivity, IDisposable
    {
        private bool _disposed = false;
        private ulong _id;
        private NodeIdsWithCoordinatesIMeshCachedIterator _nodeIterator;

        public ElementNodeConnectivityNonBulk(ulong id, NodeIdsWithCoordinatesIMeshCachedIterator nodeIterator)
        {
            _id = id;
            _nodeIterator = nodeIterator;
        }

        public ulong Id { get { return _id; } }

        public List<ulong> NodeIds()
        {
            List<ulong> nodeIds = new List<ulong>();
            // A null iterator, which the connectivity iterator passes when the native element has
            // no nodes handle, yields an empty list.
            if (_nodeIterator == null)
                return nodeIds;
            // Only the ID of each node is kept; its coordinates are dropped.
            foreach (NodeIdWithCoordinates idWithCoordinates in _nodeIterator)
            {
                nodeIds.Add(idWithCoordinates.ID);
            }
            return nodeIds;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // The null check is needed because the node iterator is optional; a second Dispose
                // call does nothing.
                if (disposing && _nodeIterator != null)
                {
                    _nodeIterator.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
