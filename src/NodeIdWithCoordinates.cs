namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// NodeIdWithCoordinates represents a Node ID along with its coordinates.
    /// </summary>
    public struct NodeIdWithCoordinates
    {
        public double X;
        public double Y;
        public double Z;
        public ulong ID;

        public NodeIdWithCoordinates(ulong id, double x, double y, double z)
        {
            ID = id;
            X = x;
            Y = y;
            Z = z;
        }
    };
}
