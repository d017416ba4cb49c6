/*
 * Base for initialization behaviours that keep one instance per type T, held in a static field of
 * each closed generic type. Awake stores the instance directly, and the instance property
 * otherwise looks it up lazily through UnitySingleton. OnDestroyEx runs the base teardown before
 * UnitySingleton drops its reference.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public class SingletonInitializationBehaviour<T> : InitializationBehaviour, ISingletonMonoBehaviour where T : InitializationBehaviour
    {
        private static T _instance;

        public static T instance
        {
            get
            {
                if (_instance == null)
                {
                    // Following DoesSingletonInstanceExist's parameter order, this lookup throws
                    // on failure, loads no resources and searches the hierarchy.
                    _instance = UnitySingleton<T>.GetSingleton(true, false, true);
                }

                return _instance;
            }
        }

        protected sealed override bool isSingleton => true;

        public bool IsSingletonObject
        {
            get { return isSingleton; }
        }
        protected override void Awake()
        {
            base.Awake();

            _instance = this as T;
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx(); // order is important. Release all references to singleton first
            
            UnitySingleton<T>._Destroy();
        }

        public static bool DoesSingletonInstanceExist(bool searchInHierarchy = false, bool throwException = false, bool loadResources = false)
        {
            if (_instance != null) { return true; }

            // Unlike the instance property, the caller's flags decide whether the lookup throws,
            // loads resources or searches the hierarchy.
            _instance = UnitySingleton<T>.GetSingleton(throwException, loadResources, searchInHierarchy);

            return _instance != null;
        }
    }
}
