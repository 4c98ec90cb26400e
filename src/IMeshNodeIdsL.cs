/*
 * Disposable source of node ids, same shape as IMeshNodeIds: a HashSet of ulong.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.DataInterfaces
{
    public interface IMeshNodeIdsL : System.IDisposable
    {
        System.Collections.Generic.HashSet<ulong> NodeIds();
    }
}
