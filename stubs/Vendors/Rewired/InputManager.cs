// Stand-in for Rewired's InputManager component (namespace Rewired): the object in the boot scene
// that holds the input configuration, initializes ReInput when it awakes, updates input once a
// frame before the game's scripts and shuts Rewired down when it is destroyed.
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
    [DefaultExecutionOrder(-10000)]
    public class InputManager : MonoBehaviour
    {
        [SerializeField] private UserData _userData = new UserData();
        [SerializeField] private bool _dontDestroyOnLoad = true;

        private bool _owner;

        private void Awake()
        {
            // Only the first InputManager runs Rewired; a second one stays idle.
            if (ReInput.isReady)
            {
                Debug.LogWarning("Rewired: an InputManager is already running, " + name + " stays idle.");
                return;
            }
            _owner = true;
            ReInput.Initialize(_userData);
            if (_dontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        private void Update()
        {
            if (_owner)
            {
                ReInput.Update();
            }
        }

        private void OnDestroy()
        {
            if (_owner)
            {
                _owner = false;
                ReInput.ShutDown();
            }
        }
    }
}
