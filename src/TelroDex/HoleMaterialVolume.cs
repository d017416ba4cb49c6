/*
 * Component with no fields or methods of its own, attached as a plain MonoBehaviour.
 */
using UnityEngine;

namespace TelroDex
{
    public class HoleMaterialVolume : MonoBehaviour
    {

    }
}
