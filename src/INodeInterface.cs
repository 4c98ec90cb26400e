/*
 * Node contract exposing a ulong id and coordinates through three out doubles.
 */
namespace Melmedex.DataInterfaces
{
    public interface INodeInterface
    {
        void    xyz(out double x, out double y, out double z);
        ulong   Id { get; }
    }
}
