namespace ZALVETIA.MRBPhysics
{
    /// <summary>
    /// How a cluster's rigidbody moves: held by a static anchor, moved by a moving anchor, joined
    /// to another rigidbody, or free.
    /// </summary>
    public enum ClusterType
    {
        StaticAnchor,
        KinematicallyMoved,
        ConnectedToOtherRigidbody,
        FreeFalling,

        // Other names callers use for the same types.
        Static = StaticAnchor,
        Dynamic = FreeFalling
    }
}
