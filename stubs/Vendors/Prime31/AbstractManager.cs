// Stand-in for Prime31's AbstractManager (base of the Prime31 plugin managers): a MonoBehaviour base;
// the native plugin calls it would receive don't exist here.
using UnityEngine;

namespace Prime31
{
    public class AbstractManager : MonoBehaviour
    {
    }
}
