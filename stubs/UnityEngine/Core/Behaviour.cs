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
                if (this is MonoBehaviour behaviour)
                {
                    Engine.RefreshBehaviour(behaviour);
                }
            }
        }

        public bool isActiveAndEnabled => this is MonoBehaviour behaviour
            ? behaviour._enabledState
            : _enabled && _gameObject != null && _gameObject.activeInHierarchy;
    }
}
