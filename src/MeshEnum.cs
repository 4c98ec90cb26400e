namespace Melmedex.DataInterfaces
{
    public enum MeshReturnType
    {
        Both = 0,
        Source = 1,
        Target = 2,
        SourceSymmetry = 3,
        TargetSymmetry = 4,
        AllSourceElements = 5
    }

    /// <summary>
    /// The values start at 1, so a zeroed value is not a valid member.
    /// </summary>
    public enum OverlayRegionType           // region types for variable enumeration
    {
        FullRegion                      = 1,
        PointRegion                     = 2
    }

    /// <summary>
    /// The values select what the entities passed to CreateComponentMeshRegion are.
    /// </summary>
    public enum MeshRegionType
    {
        node            = 0,
        element         = 1,
        elementFace     = 2
    }

    public enum eMeshUtilDirection
    {
        eXDirMeshUtil       = 0,
        eYDirMeshUtil       = 1,
        eZDirMeshUtil       = 2
    }

    public enum eElementOrderToTransfer
    {
        kDefaultElementOrderToTransfer = 0,
        kElementLowOrderToTransfer     = 1
    };

    /// <summary>
    /// The numbering has gaps, with nothing between 4 and 9, so these values cannot be treated as a
    /// dense index.
    /// </summary>
    public enum eUnit
    {
        kUnitUnknown = -1,
        kUnitMKS = 0,
        kUnitCGS = 1,
        kUnitNMM = 2,
        kUnitBFT = 3,
        kUnitBIN = 4,
        kUnitUKS = 9,
        kUnitNKS = 10,
    };

    /// <summary>
    /// Only MDC_GeneratedMesh is a generated mesh; all the other values are kinds of legacy mesh.
    /// </summary>
    public enum MDC_MeshType
    {
        MDC_GeneratedMesh               = 0,
        MDC_LegacyMesh_Foreign          = 1,
        MDC_LegacyMesh_ACMO             = 2,
        MDC_LegacyMesh_Zones            = 3,
        MDC_LegacyMesh_RegionCatalog    = 4,
        MDC_LegacyMesh_AIM              = 5,
    };

    /// <summary>
    /// The values are exchanged as numbers, so existing numbers must not change.
    /// </summary>
    public enum eElementType
    {
        kPoint0       = 0,  // Invalid
        kLine2        = 1,  // Line with 2 vertices
        kLine3        = 2,  // Line with 3 vertices, including the midside one
        kBeam3        = 3,  // Line with 3 vertices, including the midside one and the center normal one
        kBeam4        = 4,  // Line with 4 vertices, including the midside two and the center normal one
        kTri3         = 5,  // Triangle with 3 vertices
        kTri6         = 6,  // Triangle with 6 vertices, including the midside three
        kQuad4        = 7,  // Quadrilateral with 4 vertices
        kQuad8        = 8,  // Quadrilateral with all mid-side nodes
        kTet4         = 9,  // Tetrahedron with 4 vertices
        kTet10        = 10, // Tetrahedron with 10 vertices, including the midside ones
        kHex8         = 11, // Hexahedron with 8 vertices
        kHex20        = 12, // Hexahedron with 20 vertices, including the midside ones
        kWedge6       = 13, // Wedge with 6 vertices
        kWedge15      = 14, // Wedge with 15 vertices, including the midside ones
        kPyramid5     = 15, // Pyramid with 5 vertices
        kPyramid13    = 16, // Pyramid with 13 vertices, including the midside ones
        kGroupTopology= 17, // Statistic in ECML, should not contain element
        kPolygon      = 18, // Polygon
        kPolyhedron   = 19, // Polyhedron
        /// <summary>
        /// With no explicit value this member takes 20, the value after kPolyhedron = 19, which
        /// keeps it counting the 20 types from 0 to 19. Adding a type before it shifts that number
        /// and clashes with the explicit 21 and 22 below.
        /// </summary>
        kNumElementTypes,   // Number of element types
        kMixedNoPolyhedra = 21,   // Note: This is an invalid type, only used by ECML Summary
        kMixedNoPolygon   = 22    // Note: This is an invalid type, only used by ECML Summary
    };

    /// <summary>
    /// The values start at 1, so 0 selects no mode.
    /// </summary>
    public enum MDC_NodeIdsToElements
    {
        kGetElementsWithAnyNodeAttached    = 1, // Given a nodelist, get the element ids which have any node from the list attached to it
        kGetElementsWithAllNodesAttached   = 2, // Given a nodelist, get the element ids which have all the nodes from the list attached to it
        kGetElementFacesWithOneNodeAttached = 3,// Given a nodelist, get the face ids from the elements that have at least one node from the list attached to it
        kGetElementFacesWithAllNodesAttached= 4 // Given a nodelist, get the face ids from the elements that have all the nodes from the list attached to it
    }
}
