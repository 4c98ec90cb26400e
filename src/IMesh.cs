/*
 * Declares the contracts the mesh wrappers are built around: element, iterator, connectivity,
 * index map and whole-mesh query interfaces, plus an enum of connector point region overlay kinds.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.DataInterfaces
{
    public enum ConnectorPointRegionType
    {
        NoOverlay = 0,
        OverlayFaces = 1,
        OverlaySpider = 2
    }

    /// <summary>
    /// Implemented by Element, whose Nodes returns an iterator that the element owns.
    /// </summary>
    public interface IElementInterface
    {
        ulong Id { get; }
        eElementType Type();
        NodeIterator Nodes();
    }

    /// <summary>
    /// Implemented by ElementTypeIterator, where Next does the same as MoveNext and Count comes
    /// from the native iterator.
    /// </summary>
    public interface IIteratorCore
    {
        bool Next();
        void Reset();
        ulong Count();
    }

    public interface IIndexMapInterface
    {
        ulong NodeID(ulong idx);
        ulong ElementID(ulong idx);
        ulong NodeIndex(ulong id);
        ulong ElementIndex(ulong id);
    }

    /// <summary>
    /// Implemented by ElementNodeConnectivityBulk, which reads ids from a native array, and by
    /// ElementNodeConnectivityNonBulk, which walks a node iterator.
    /// </summary>
    public interface IElementNodeConnectivity
    {
        ulong Id { get; }
        List<ulong> NodeIds();
    }

    /// <summary>
    /// Extends IDisposable, so an implementation can release whatever it holds through Dispose.
    /// </summary>
    public interface IAuxMesh : IDisposable
    {
        IEnumerable<eElementType> ElementTypes();
        IEnumerable<Element> ElementsByType(eElementType elementType);
        IMeshNodeIdsWithCoordinatesIterator NodeIdsWithCoordinates();
        HashSet<ulong> GetNodeIds();
        IElementIdsByTypeWithNodeConnectivityIterator ElementIdsByTypeWithNodeConnectivity(eElementType elementType);
        HashSet<ulong> GetElementIdsByType(eElementType elementType);
        HashSet<ulong> GetElementIds();
        INode Node(ulong id);
        IElement Element(ulong id);
        ulong NbNodes { get; }
        ulong NbElements { get; }
        IntPtr Component { get; }
        eUnit Units();
        IIndexMap IndexMap();
        ulong GetFirstElementId();
        /// <summary>
        /// Returns the node-to-attached-elements lookup, which ElementsAttachedToANode implements.
        /// </summary>
        IMeshElementAttachedToANode GetAttachedElementsInterface();
    }

    public interface ICachedMeshNodesElementsInfo : IDisposable
    {
        // Gets the coordinates of the provided node
        void GetNodeCoordinates(ulong NodeId, out double X, out double Y, out double Z);

        // Gets the Node Ids of the mesh element
        List<ulong> GetElementNodeConnectivity(ulong elementId);

        eElementType GetElementType(ulong elementId);
    };

    public interface IElementUse
    {
        // Returns bounding elements
        IEnumerable<Element> Bounds();
        // Return using elements
        IEnumerable<Element> Use();
    }
}
