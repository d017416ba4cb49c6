/*
 * A DefaultValueRootBinding for Vector3 values, adding no members of its own.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public class Vector3DefaultValueRootBinding : DefaultValueRootBinding<Vector3>
    {
    }
}
