/*
 * Holds one mesh element's id, type and node iterator as read from the native side, and owns that
 * node iterator: disposing the element disposes it.
 */
using System;

namespace Melmedex.DataInterfaces
{    
    /// <summary>
    /// Element struct contains Element Id, <see cref="NodeIterator"/> for MeshElement node connectivity and 
    /// Element's type
    /// </summary>
    public class Element : IElementInterface, IDisposable
    {
        private bool _disposed = false;
        private ulong _id;
        private NodeIterator _nodeIterator;
        private eElementType _eType;

        public Element(ulong id, NodeIterator nodeiterator, eElementType etype)
        {
            _id = id;
            _nodeIterator = nodeiterator;
            _eType = etype;
        }

        public NodeIterator Nodes()
        {
            // Returns the same iterator on every call, so callers share its cursor and its
            // lifetime is tied to this element.
            return _nodeIterator;
        }

        public ulong Id { get { return _id; } }

        public eElementType Type()
        {
            return _eType;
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
                // The node iterator is disposed only on the explicit Dispose path, and the
                // _disposed flag makes repeated calls do nothing.
                if (disposing)
                {
                    _nodeIterator.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
