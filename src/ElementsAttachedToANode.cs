/*
 * Answers which elements touch a given node by querying a native lookup object, caching the answer
 * for the most recently asked node. Each query for a different node clears and refills one shared
 * HashSet, allocating a small buffer for the native element count and freeing both that buffer and
 * the native id array before returning. Dispose or the finalizer releases the native lookup
 * object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
    public class ElementsAttachedToANode : IMeshElementAttachedToANode, IDisposable
    {
        protected IntPtr cElementsAttachedToANode;

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ElementsAttachedToANode_GetAttachedElementIds(IntPtr pThis, UInt64 nodeId, IntPtr elemCount);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FREE_ElementsAttachedToANode(IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FREE_ElementIdPtr(IntPtr pThis);

        [DllImport(@"Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 ElementsAttachedToANode_Current(IntPtr pThis, int index);
        
        private UInt64 _currentNodeId;
        /// <summary>
        /// The same set instance is returned for every node, so a set held from an earlier call
        /// changes when another node is queried.
        /// </summary>
        private readonly HashSet<UInt64> _attachedElementIds;
        private bool _disposed;

        public ElementsAttachedToANode(IntPtr iPtr)
        {
            cElementsAttachedToANode = iPtr;
            _currentNodeId = 0;
            _attachedElementIds = new HashSet<UInt64>();
        }

        public HashSet<UInt64> GetElementIds(UInt64 nodeId)
        {
            // A repeated query for the same node returns the cached set without any native call.
            if (_currentNodeId == nodeId)
                return _attachedElementIds;

            _attachedElementIds.Clear();
            _currentNodeId = nodeId;
            // Four bytes hold the 32-bit element count that the native call writes, read back with
            // ReadInt32.
            IntPtr ptrElementCount = Marshal.AllocCoTaskMem(4);
            IntPtr ptrAttachedElementIds = ElementsAttachedToANode_GetAttachedElementIds(cElementsAttachedToANode, nodeId, ptrElementCount);
            int numElements = Marshal.ReadInt32(ptrElementCount);
            for (int index = 0; index < numElements; index++)
            {
                UInt64 elementId = ElementsAttachedToANode_Current(ptrAttachedElementIds, index);
                _attachedElementIds.Add(elementId);
            }
            // Freed only after every id has been copied into the set, since
            // ElementsAttachedToANode_Current reads from this array.
            FREE_ElementIdPtr(ptrAttachedElementIds);
            Marshal.FreeCoTaskMem(ptrElementCount);
            return _attachedElementIds;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Any exception from the native free is swallowed and the object is still marked
            // disposed.
            try
            {
                if (!_disposed)
                {
                    if(cElementsAttachedToANode!= IntPtr.Zero)
                    {
                        FREE_ElementsAttachedToANode(cElementsAttachedToANode);
                        cElementsAttachedToANode = IntPtr.Zero;
                    }
                }
            }
            catch (Exception)
            {
            }

            _disposed = true;
        }

        ~ElementsAttachedToANode()
        {
            Dispose(false);
        }
    }
}
