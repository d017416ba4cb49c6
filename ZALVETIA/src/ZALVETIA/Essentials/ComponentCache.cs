/*
 * MonoBehaviour carrying a component array Unity does not serialize; also runs in edit mode.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    [ExecuteInEditMode]
    public class ComponentCache : MonoBehaviour
    {
        [System.NonSerialized]
        public Component[] components;
    }
}
