using System;

namespace Melmedex.DataInterfaces
{
    public interface IMeshRegionTopology: System.IDisposable
    {
        MeshRegionIterator PrincipalRegions();
        IMeshRegion        Region(ulong id);
        IntPtr             Component { get; }
        /// <summary>
        /// childIds and childSenses are parallel lists, with the sense at each position belonging
        /// to the id at the same position.
        /// </summary>
        void GetRegionChildren(ulong regionId, ref Ans.ComponentSystem.IListCpp childIds, ref Ans.ComponentSystem.IListCpp childSenses);
        /// <summary>
        /// parentIds and parentSenses are parallel lists of the parent region ids and their senses.
        /// </summary>
        void GetRegionParents(ulong regionId, ref Ans.ComponentSystem.IListCpp parentIds, ref Ans.ComponentSystem.IListCpp parentSenses);
    }
}
