// Stands in for Unity's UnityEngine.Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                Engine.RefreshBehaviour(this);
            }
        }

        internal bool _engineEnabled;

        /// <summary>The stand-in's hook for Unity's own behaviours: called when the component becomes active and enabled.</summary>
        internal virtual void OnEngineEnable()
        {
        }

        public bool isActiveAndEnabled => this is MonoBehaviour behaviour
            ? behaviour._enabledState
            : _enabled && _gameObject != null && _gameObject.activeInHierarchy;
    }
}
