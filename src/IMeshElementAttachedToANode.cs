/*
 * Disposable lookup returning a HashSet of element ids for one node id.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.DataInterfaces
{
    public interface IMeshElementAttachedToANode: System.IDisposable
    {
        System.Collections.Generic.HashSet<ulong> GetElementIds(ulong nodeId);
    }

}
