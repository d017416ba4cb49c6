/*
 * Keeps the app's store and review addresses and opens them through static calls, which use the
 * instance whose Awake ran last; an empty address opens nothing.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Holds the store addresses of the app; OpenStore and ReviewApp open them.
    /// </summary>
    public class AppStoreLink : InitializationBehaviour
    {
        [SerializeField]
        private string storeUrl;

        [SerializeField]
        private string reviewUrl;

        private static AppStoreLink _current;

        protected override void Awake()
        {
            base.Awake();
            _current = this;
        }

        public static void OpenStore()
        {
            if (_current != null && !string.IsNullOrEmpty(_current.storeUrl))
            {
                Application.OpenURL(_current.storeUrl);
            }
        }

        public static void ReviewApp()
        {
            if (_current != null && !string.IsNullOrEmpty(_current.reviewUrl))
            {
                Application.OpenURL(_current.reviewUrl);
            }
            else
            {
                // Without a review address, or without an instance, the store address is tried
                // instead.
                OpenStore();
            }
        }
    }
}
