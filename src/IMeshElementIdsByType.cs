/*
 * Disposable source of element ids, returned as a HashSet of ulong.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.DataInterfaces
{
    public interface IMeshElementIdsByType: System.IDisposable
    {
        System.Collections.Generic.HashSet<ulong> GetElementIds();
    }
}
