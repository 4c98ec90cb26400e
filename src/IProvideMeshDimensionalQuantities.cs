/*
 * Returns area, length or volume as a double for a region id.
 */
namespace Melmedex.DataInterfaces
{
    public interface IProvideMeshDimensionalQuantities
    {
        double GetArea(ulong regionId);
        double GetLength(ulong regionId);
        double GetVolume(ulong regionId);
    }
}
