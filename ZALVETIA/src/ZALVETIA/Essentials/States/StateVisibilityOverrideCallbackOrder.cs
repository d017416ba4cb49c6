using UnityEngine;

namespace ZALVETIA.Essentials.States
{
    /// <summary>
    /// Sets the layer state callback order of the state-driven components on the same
    /// GameObject.
    /// </summary>
    public class StateVisibilityOverrideCallbackOrder : MonoBehaviour
    {
        [SerializeField]
        private int order;

        public int Order => order;
    }
}
