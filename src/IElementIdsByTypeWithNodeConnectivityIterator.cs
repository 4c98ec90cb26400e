using System;
using System.Collections.Generic;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// Walks the elements of one type together with their node connectivity.
    /// </summary>
    public interface IElementIdsByTypeWithNodeConnectivityIterator : IEnumerable<IElementNodeConnectivity>, IEnumerator<IElementNodeConnectivity>, IIteratorCore, IDisposable
    {
    }
}
