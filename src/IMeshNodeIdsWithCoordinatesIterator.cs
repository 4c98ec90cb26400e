using System;
using System.Collections.Generic;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// Walks the node ids of a mesh together with their coordinates.
    /// </summary>
    public interface IMeshNodeIdsWithCoordinatesIterator : IEnumerable<NodeIdWithCoordinates>, IEnumerator<NodeIdWithCoordinates>, IIteratorCore, IDisposable
    {
    }
}
