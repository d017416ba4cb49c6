using UnityEngine;
using ZALVETIA.Essentials;

namespace ZALVETIA.MRBPhysics
{
    //-------------------------------------------------------------------------
    public class ClusterRootBinding : RootBinding<Cluster>
    {
    }
}
