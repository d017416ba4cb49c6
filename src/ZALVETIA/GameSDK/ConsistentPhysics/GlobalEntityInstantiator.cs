/*
 * Creates copies of objects under named holder objects that sit beneath one lazily created
 * instantiator, and destroys them either at once or in a deferred batch. Each static entry point
 * calls CheckForInstance first, so the singleton exists before its transform is used, and the
 * holders are cached by name in a static dictionary. As a consistent service registered with the
 * stepper, the instance empties its pending-destroy list in each UpdateConsistent step. It wipes
 * every holder when the simulation reports Stopped or PreInitialize. Assigning InstantiationScene
 * moves the instance into that scene.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZALVETIA.GameSDK.ConsistentPhysics
{

    public class GlobalEntityInstantiator : SingletonMonoBehaviour<GlobalEntityInstantiator>, IConsistentService
    {
        /// <summary>
        /// Assigning a scene also moves the instantiator object there right away, creating the
        /// object first if needed; an invalid scene leaves it where it is.
        /// </summary>
        public static Scene InstantiationScene
        {
            get => _instantiationScene;
            set
            {
                _instantiationScene = value;
                MoveSelfToScene();
            }
        }
        
        private static Scene _instantiationScene = new Scene();

        /// <summary>
        /// Holder objects keyed by parent name. An entry can refer to a holder that was already
        /// destroyed; InstantiateObject detects this through Unity's null comparison and replaces
        /// it.
        /// </summary>
        private static Dictionary<string, GameObject> parents = new Dictionary<string, GameObject>();

        /// <summary>
        /// Objects queued by DestroyConsistent while the simulation runs. Each object is queued at
        /// most once, and all of them are destroyed in the next UpdateConsistent step.
        /// </summary>
        private static List<GameObject> toDestroyOnEndOfFrame = new List<GameObject>();

        /// <summary>
        /// 999 sits between EntitySpawner (5) and PhysicsChecksum (1000) in
        /// IConsistentServiceOrder.
        /// </summary>
        public int Order => (int) IConsistentServiceOrder.GlobalEntityInstantiatorDestroy;
        
        /// <summary>
        /// Only the UpdateConsistent hook does work here; the other two hooks return null.
        /// </summary>
        public System.Action InitializeSimulation => null;
        public System.Action BeforePhysics2D => null;
        public System.Action UpdateConsistent => _UpdateConsistent;

        private void OnEnable()
        {
            ConsistentServicesStepper.RegisterConsistentService(this);

            ConsistentServicesStepper.instance.SimulationStateChanged += Instance_OnSimulationStopped;
        }

        private void OnDisable()
        {
            ConsistentServicesStepper.UnRegisterConsistentService(this);
            // The unsubscribe runs only while the stepper's singleton still exists, because this
            // OnDisable can run after the stepper is gone.
            if (ConsistentServicesStepper.DoesSingletonInstanceExist(false))
            {
                ConsistentServicesStepper.instance.SimulationStateChanged -= Instance_OnSimulationStopped;
            }
        }
        
        private void Instance_OnSimulationStopped(ConsistentServicesStepper.SimulationState state)
        {
            // Whatever the handler's name says, both Stopped and PreInitialize destroy every
            // holder and clear the deferred list.
            if (state == ConsistentServicesStepper.SimulationState.Stopped
                || state == ConsistentServicesStepper.SimulationState.PreInitialize)
            {
                DestroyObjectsImmediate();
            }
        }

        /// <summary>
        /// Fetches or creates the holder named parentName under the instantiator, then instantiates
        /// the copy into it. Example: two calls with "Bullets" share one holder; after
        /// DestroyObjectsImmediate("Bullets") without keepParent, the next call creates a new
        /// holder.
        /// </summary>
        public static GameObject InstantiateObject(GameObject original, string parentName, Vector3? localPosition = null, Quaternion? localRotation = null, Vector3? localScale = null, string name = null, ActivationType active = ActivationType.ActivateAfterSetup)
        {
            CheckForInstance();
            if (!parents.TryGetValue(parentName, out var parent) || parent == null)
            {
                parent = new GameObject(parentName);
                parent.transform.parent = Instance.transform;
                parents[parentName] = parent;
            }
            return InstantiateObject(original, parent.transform, localPosition, localRotation, localScale, name, active);
        }

        /// <summary>
        /// An active original is switched off while it is copied and switched back on afterwards.
        /// The copy is activated right after setup for ActivateAfterSetup. For ActivateBeforeSetup
        /// it is activated only when the original was active, right after the original is restored.
        /// </summary>
        private static GameObject InstantiateObject(GameObject original, Transform parent, Vector3? localPosition = null, Quaternion? localRotation = null, Vector3? localScale = null, string name = null, ActivationType active = ActivationType.ActivateAfterSetup)
        {
            CheckForInstance();
            var wasAlreadyActive = original.activeSelf;

            if (wasAlreadyActive)
            {
                original.SetActive(false);
            }

            GameObject go = null;

            // A missing rotation becomes Quaternion.identity and a missing position becomes
            // Vector3.zero; when both are missing, the overload taking only the parent is used.
            if (localPosition != null)
            {
                if (localRotation != null)
                {
                    go = GameObjectHelper.Instantiate(original, parent, localPosition.Value, localRotation.Value, active: active);
                }
                else
                {
                    go = GameObjectHelper.Instantiate(original, parent, localPosition.Value,
                        Quaternion.identity, active: active);
                }
            }
            else if (localRotation != null)
            {
                go = GameObjectHelper.Instantiate(original, parent, Vector3.zero, localRotation.Value, active: active);
            }
            else
            {
                go = GameObjectHelper.Instantiate(original, parent, active: active);
            }

            // A null or empty name keeps the name the copy received on creation.
            if (!string.IsNullOrEmpty(name))
            {
                go.name = name;
            }

            if (localScale != null)
            {
                go.transform.localScale = localScale.Value;
            }

            if (wasAlreadyActive)
            {
                original.SetActive(true);

                // This branch is reached only when the original was active, so an inactive
                // original with ActivateBeforeSetup leaves the copy unactivated here.
                if (active == ActivationType.ActivateBeforeSetup)
                {
                    go.SetActive(true);
                }
            }

            // ActivateAfterSetup activates the copy whether or not the original was active.
            if (active == ActivationType.ActivateAfterSetup)
            {
                go.SetActive(true);
            }

            return go;
        }


        /// <summary>
        /// With no parentName, every child of the instantiator is destroyed and both caches are
        /// cleared. With a known name, that holder's children are destroyed and taken off the
        /// deferred list, and the holder itself is destroyed and forgotten unless keepParent is
        /// true. An unknown name does nothing.
        /// </summary>
        public static void DestroyObjectsImmediate(string parentName = null, bool keepParent = false)
        {
            CheckForInstance();

            if (string.IsNullOrEmpty(parentName))
            {
                // Each pass takes child 0, so the loop ends once the destroy calls have removed
                // every child.
                while (Instance.transform.childCount > 0)
                {
                    ObjectPoolController.DestroyImmediate(Instance.transform.GetChild(0).gameObject);
                }
                parents.Clear();
                toDestroyOnEndOfFrame.Clear();
            }
            else if(parents.ContainsKey(parentName))
            {
                GameObject parent = parents[parentName];
                if (parent != null)
                {
                    while (parent.transform.childCount > 0)
                    {
                        GameObject go = parent.transform.GetChild(0).gameObject;
                        // Removed from the deferred list so the next UpdateConsistent step does
                        // not try to destroy it a second time.
                        toDestroyOnEndOfFrame.Remove(go);
                        GameObjectHelper.DestroyImmediate(go);
                    }
                }
                // Without keepParent the dictionary entry is removed even when its holder was
                // already gone.
                if (!keepParent)
                {
                    ObjectPoolController.DestroyImmediate(parent);
                    parents.Remove(parentName);
                }
            }
        }

        private static void CheckForInstance()
        {
            if (!DoesInstanceExist())
            {
                var go = new GameObject("GlobalEntityInstantiator");
                go.AddComponent<GlobalEntityInstantiator>();
            }
        }

        /// <summary>
        /// Before the simulation starts, the object is destroyed at once. While the simulation
        /// runs, destruction is deferred to this service's UpdateConsistent step. Repeated calls
        /// for the same object queue it only once.
        /// </summary>
        public static void DestroyConsistent(GameObject go)
        {
            if (!ConsistentServicesStepper.SimulationStarted)
            {
                ObjectPoolController.DestroyImmediate(go);
            }
            else
            {
                if(!toDestroyOnEndOfFrame.Contains(go))
                    toDestroyOnEndOfFrame.Add(go);
            }
        }

        private void _UpdateConsistent()
        {
            // Objects are destroyed in the order they were queued.
            while (toDestroyOnEndOfFrame.Count > 0)
            {
                ObjectPoolController.DestroyImmediate(toDestroyOnEndOfFrame[0]);
                toDestroyOnEndOfFrame.RemoveAt(0);
            }
        }
        
        private static void MoveSelfToScene()
        {
            CheckForInstance();
            if (!InstantiationScene.IsValid()) return;
            SceneManager.MoveGameObjectToScene(Instance.gameObject, InstantiationScene);
        }

        /// <summary>
        /// Has no work to do.
        /// </summary>
        public void BeforeSnapshot()
        {
        }
    }
}
