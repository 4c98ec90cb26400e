/*
 * Disposable source of node ids, returned as a HashSet of ulong.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.DataInterfaces
{
    public interface IMeshNodeIds : System.IDisposable
    {
        System.Collections.Generic.HashSet<ulong> NodeIds();
    }
}
