// Stand-in for the host application's collection, B-Rep, part manager and list interop types
// (AnsCoreObjects, MelmedexBRep, DSPartMgr, Ans.ComponentSystem). Native code returns the [ComImport]
// collections and lists, and calls the list and pair collection that callers hand in.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Melmedex.Common.Interop.AnsCoreObjects
{
    /// <summary>Items run from 1 to Count.</summary>
    [ComImport, Guid("ce165971-5376-4e46-98fa-55e5ed07b5ec"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAnsUINTColl
    {
        uint Count { get; }
        uint this[uint index] { get; }
    }

    /// <summary>Items run from 1 to Count.</summary>
    [ComImport, Guid("cb8e1108-2996-4abe-a555-01bbd12cf18c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAnsIntColl
    {
        uint Count { get; }
        int this[uint index] { get; }
    }

    /// <summary>Pairs of (old, new) ids; items run from 1 to Count.</summary>
    [Guid("f4046133-c8d5-45de-aa1b-7d673bf85898"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAnsUINTUINTPairColl
    {
        uint Count { get; }
        void Item(uint index, out uint first, out uint second);
    }

    public class AnsUINTUINTPairColl : IAnsUINTUINTPairColl
    {
        private readonly List<KeyValuePair<uint, uint>> _pairs = new List<KeyValuePair<uint, uint>>();

        public uint Count { get { return (uint)_pairs.Count; } }

        public void Add(uint first, uint second)
        {
            _pairs.Add(new KeyValuePair<uint, uint>(first, second));
        }

        public void Item(uint index, out uint first, out uint second)
        {
            first = _pairs[(int)index - 1].Key;
            second = _pairs[(int)index - 1].Value;
        }
    }
}

namespace Melmedex.Common.Interop.MelmedexBRep
{
    public interface IABrBRep
    {
    }

    public class ABrBRep : IABrBRep
    {
    }
}

namespace Melmedex.Common.Interop.DSPartMgr
{
    public interface IPmPartMgr
    {
    }

    public class PmPartMgr : IPmPartMgr
    {
    }
}

namespace Ans.ComponentSystem
{
    /// <summary>A list of 64-bit values; items run from 0 to Count - 1.</summary>
    [ComImport, Guid("20e8a873-0e12-4cbb-a1f2-f7d949f7d627"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IListCpp
    {
        int Count { get; }
        long Item(int index);
        void Add(long value);
    }

    public class ListCpp : IListCpp
    {
        private readonly List<long> _items = new List<long>();

        public int Count { get { return _items.Count; } }

        public long Item(int index)
        {
            return _items[index];
        }

        public void Add(long value)
        {
            _items.Add(value);
        }
    }
}
