/*
 * Gives RootBinding a concrete, non-generic form for Vector3 values.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public class Vector3RootBinding : RootBinding<Vector3> { }
}
