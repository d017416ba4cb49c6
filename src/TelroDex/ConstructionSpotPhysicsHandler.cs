/*
 * Runs the construction spot in a separate physics scene driven by a stepper. When the stepper
 * asks to prepare, a new local-physics scene is created and the build environment's root is moved
 * into it. New instances are then created there: simulated brick copies spawned from the spot's
 * active bricks, plus copies of two marked branches. Finally the brick graph and clusters are
 * rebuilt. Each step advances only that scene. When the stepper stops, when the brick ribbon
 * changes, or when the component is disabled, clusters are destroyed, the environment is moved
 * back, the scene is unloaded and the hidden originals are shown again. A lock binding freezes the
 * scene by making its rigidbodies kinematic, and unlocking restores only those that were not
 * kinematic beforehand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.ConsistentPhysics;
using ZALVETIA.MRBPhysics;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace TelroDex
{
    public class ConstructionSpotPhysicsHandler : SingletonInitializationBehaviour<ConstructionSpotPhysicsHandler>
    {
        #region Private fields

        /// <summary>
        /// Both lists are cleared and refilled by the spawner on each prepare; the second one is
        /// what the cluster manager receives.
        /// </summary>
        private readonly List<SimulatedBrick> simulatedBricks = new List<SimulatedBrick>();
        private readonly List<SimulatedBrick> clusterableSimulatedBricks = new List<SimulatedBrick>();
        [InjectedAttribute]
        private SimulatedBrickSpawner simulatedBrickSpawner;
        [InjectedAttribute]
        private BrickClusterManager brickClusterManager;
        [InjectedAttribute]
        private IBinding<ConstructionSpot> constructionSpotBinding;
        [SerializeField]
        private string constructionSpotBindingName;
        [InjectedAttribute]
        private Binding<Transform> buildEnvironmentPivotBinding;
        [SerializeField]
        private string buildEnvironmentPivotBindingName;
        [InjectedAttribute]
        private ConsistentServicesStepper consistentServicesStepper;
        [InjectedAttribute]
        private ChecksumWatcher checksumWatcher;
        [SerializeField]
        private string consistentPlayableDirectorLockBindingName = "PlayableSimulationLock";
        /// <summary>
        /// Incremented for each created scene so scene names stay distinct across runs.
        /// </summary>
        private int sceneId = 1;
        [InjectedAttribute]
        private IBinding<bool> consistentPlayableDirectorLockBinding;
        private Scene physicsScene;
        private Transform copyOnSimulateTransform;
        private Transform copyOnSimulateOnlyTransform;
        /// <summary>
        /// Instance ids of rigidbodies that were already kinematic when the lock was applied;
        /// unlocking leaves these untouched.
        /// </summary>
        private readonly HashSet<int> kinematicRigidbodiesOnEnteringSimulationMode = new HashSet<int>();
        /// <summary>
        /// Reused buffer for GetComponentsInChildren, cleared before each root.
        /// </summary>
        private readonly List<Rigidbody> rigidbodies = new List<Rigidbody>();
        /// <summary>
        /// Set only after a store, and unlocking is skipped while it is false. It is reset when new
        /// simulated instances are made, since old ids no longer apply.
        /// </summary>
        private bool hasStoredKinematicRigidbodies;
        private SimulatedGraph simulatedGraph;
        private BrickGraph<SimulatedBrick> brickGraph;
        /// <summary>
        /// Reads through the singleton instance; the scene is valid only between prepare and
        /// teardown.
        /// </summary>
        public static PhysicsScene PhysicsScene => instance.physicsScene.GetPhysicsScene(); 

        #endregion
            
        #region Initialization

        /// <summary>
        /// Waits for every injected service before building the brick graph; the node and edge
        /// pools are shared by the graph, its node factory and its stud connector.
        /// </summary>
        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(base.AwakeEx()
                ,GetService(out constructionSpotBinding, constructionSpotBindingName)
                ,GetService(out simulatedBrickSpawner)
                ,GetService(out brickClusterManager)
                ,GetService(out consistentServicesStepper)
                ,GetService(out checksumWatcher)
                ,GetService(out consistentPlayableDirectorLockBinding, consistentPlayableDirectorLockBindingName, startAtParent: false)
                ,GetService(out buildEnvironmentPivotBinding, buildEnvironmentPivotBindingName)
            );
            Pool<BrickGraphNode<SimulatedBrick>> brickGraphNodesPool = new Pool<BrickGraphNode<SimulatedBrick>>();
            Pool<BrickGraphStudEdge<SimulatedBrick>> brickGraphStudEdgesPool = 
                new Pool<BrickGraphStudEdge<SimulatedBrick>>();
            brickGraph = new BrickGraph<SimulatedBrick>(new BrickGraphNodeFactory<SimulatedBrick>(brickGraphNodesPool),
                new SimulatedBrickNodesAtStudConnector(brickGraphStudEdgesPool), brickGraphNodesPool, brickGraphStudEdgesPool);
            simulatedGraph = new SimulatedGraph(brickGraph);

        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            
            // Locking stores the kinematic state first so that unlocking can restore it; both
            // calls return early while no physics scene is valid.
            if (HasChanged(consistentPlayableDirectorLockBinding))
            {
                if (consistentPlayableDirectorLockBinding.Data)
                {
                    StoreKinematicRigidbodies();
                    LockSimulation(true);
                }
                else
                {
                    LockSimulation(false);
                }
            }

        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // These subscriptions mirror those removed in OnDisableEx, which also tears the scene
            // down.
            consistentServicesStepper.PreparePhysicsScene += ConsistentServicesStepper_PreparePhysicsScene;
            consistentServicesStepper.StepPhysics += ConsistentServicesStepper_StepPhysics;
            consistentServicesStepper.SimulationStateChanged += ConsistentServicesStepper_SimulationStateChanged;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            consistentServicesStepper.PreparePhysicsScene -= ConsistentServicesStepper_PreparePhysicsScene;
            consistentServicesStepper.StepPhysics -= ConsistentServicesStepper_StepPhysics;
            consistentServicesStepper.SimulationStateChanged -= ConsistentServicesStepper_SimulationStateChanged;
            brickClusterManager.DestroyAllClusters();
            DestroyPhysicsScene();

        }

        private void ConsistentServicesStepper_SimulationStateChanged(ConsistentServicesStepper.SimulationState state)
        {
            // Any other state keeps the scene and clusters alive.
            if (state == ConsistentServicesStepper.SimulationState.Stopped || state == ConsistentServicesStepper.SimulationState.BrickRibbonChange)
            {
                brickClusterManager.DestroyAllClusters();
                DestroyPhysicsScene();
            }
         
        }

        #endregion

        #region Private methods

        private Task ConsistentServicesStepper_PreparePhysicsScene()
        {
            // Order matters: the scene must exist and be the instantiation target before instances
            // are spawned into it.
            CreatePhysicsScene();
            CreateSimulatedInstances();
            return Task.CompletedTask;
        }

        private void CreatePhysicsScene()
        {
            // LocalPhysicsMode.Physics3D gives the scene its own physics world, which advances
            // only through explicit Simulate calls.
            physicsScene = SceneManager.CreateScene($"PhysicsScene{sceneId}", new CreateSceneParameters(LocalPhysicsMode.Physics3D));
            sceneId++;
            // Objects created through the global instantiator now land in the physics scene.
            GlobalEntityInstantiator.InstantiationScene = physicsScene; 
            // The whole root moves, not just the pivot, because MoveGameObjectToScene only accepts
            // root objects.
            SceneManager.MoveGameObjectToScene(buildEnvironmentPivotBinding.transform.root.gameObject, physicsScene);
        }
        
        public void DestroyPhysicsScene()
        {
            // Does nothing if no scene was created or it was already unloaded.
            if (physicsScene.IsValid())
            {
                if (!buildEnvironmentPivotBinding.IsNull())
                {
                    // Moved back to this component's scene before unloading, so it is not unloaded
                    // together with the physics scene.
                    SceneManager.MoveGameObjectToScene(buildEnvironmentPivotBinding.transform.root.gameObject, gameObject.scene);
                }
                SceneManager.UnloadSceneAsync(physicsScene);
                // The instantiation target is reset to the active scene after the created objects
                // are destroyed.
                GlobalEntityInstantiator.DestroyObjectsImmediate();
                GlobalEntityInstantiator.InstantiationScene = SceneManager.GetActiveScene();  
                // Re-shows the originals that CloneSimulateBranch hid.
                if(copyOnSimulateTransform != null) copyOnSimulateTransform.gameObject.SetActive(true);
                
                if(copyOnSimulateOnlyTransform != null) copyOnSimulateOnlyTransform.gameObject.SetActive(true);
            }
        }

        private void ConsistentServicesStepper_StepPhysics(float deltaTime)
        {
            // Steps only the local physics scene, by the stepper's deltaTime.
            physicsScene.GetPhysicsScene().Simulate(deltaTime);
        }

        private void CreateSimulatedInstances()
        {
            ConstructionSpot constructionSpot = constructionSpotBinding.Data;
            IEnumerable<Brick> bricks = constructionSpot.ActiveBricks;
            // Initializer stays locked while spawning and cloning; disposing the handle at the end
            // of the block releases it.
            using (UnlockOnDispose unlockOnDispose = Initializer.Lock())
            {
                simulatedBricks.Clear();
                clusterableSimulatedBricks.Clear();
                simulatedBrickSpawner.CreateSimulatedBricks(bricks, simulatedBricks, clusterableSimulatedBricks);
                CloneSimulateBranch(constructionSpot);
            }
            // The graph and clusters are built after the lock is released, from the freshly filled
            // lists.
            simulatedGraph.CreateGraph(simulatedBricks);
            brickClusterManager.RebuildAllClusters(clusterableSimulatedBricks, brickGraph);
            // New instances make any stored kinematic ids stale.
            hasStoredKinematicRigidbodies = false;
        }

        private void CloneSimulateBranch(ConstructionSpot constructionSpot)
        {
            using (UnlockOnDispose unlockOnDispose = Initializer.Lock())
            {
                // The originals are deactivated, then copied, and the copies are activated;
                // DestroyPhysicsScene reactivates the originals.
                copyOnSimulateTransform = constructionSpot.CopyOnSimulate;
                copyOnSimulateOnlyTransform = constructionSpot.CopyOnSimulate_SimulateOnly;
                copyOnSimulateTransform.gameObject.SetActive(false);
                copyOnSimulateOnlyTransform.gameObject.SetActive(false);
      
                GameObject newObject = GlobalEntityInstantiator.InstantiateObject(copyOnSimulateTransform.gameObject, "HierarchyCopy",
                    active: ActivationType.Immediately);
                GameObject newSimulateOnlyObject = GlobalEntityInstantiator.InstantiateObject(copyOnSimulateOnlyTransform.gameObject, "HierarchyCopy",
                    active: ActivationType.Immediately);
                // The copies are placed at the originals' world pose.
                newObject.transform.SetPositionAndRotation(copyOnSimulateTransform.position, copyOnSimulateTransform.rotation);
                newSimulateOnlyObject.transform.SetPositionAndRotation(copyOnSimulateOnlyTransform.position, copyOnSimulateOnlyTransform.rotation);

                newObject.SetActive(true);
                newSimulateOnlyObject.SetActive(true);
            }
        }

        #endregion

        #region Public methods

        public void CreateChecksum()
        {
            // The checksum is built against the current physics scene.
            constructionSpotBinding.Data.ConstructionSpotChecksum.CreateChecksum(checksumWatcher, physicsScene);
        }

        private void StoreKinematicRigidbodies()
        {
            // Without a valid scene nothing is stored, and the flag keeps its previous value.
            if(!physicsScene.IsValid()) return;
            kinematicRigidbodiesOnEnteringSimulationMode.Clear();
            GameObject[] roots = physicsScene.GetRootGameObjects();
            foreach (GameObject root in roots)
            {
                rigidbodies.Clear();
                root.GetComponentsInChildren(rigidbodies);
                foreach (Rigidbody rigidbody in rigidbodies)
                {
                    // Instance ids serve as keys, so the set only describes objects of the current
                    // scene.
                    if(rigidbody.isKinematic) kinematicRigidbodiesOnEnteringSimulationMode.Add(rigidbody.GetInstanceID());
                }
            }

            hasStoredKinematicRigidbodies = true;
        }

        private void LockSimulation(bool isLocked)
        {
            if(!physicsScene.IsValid()) return;
            // if you set kinematic for the scene without first storing the previous state you might overwrite
            // other kinematic rigidbody values (for example in the elevator)
            if (!isLocked && !hasStoredKinematicRigidbodies) return;
            GameObject[] roots = physicsScene.GetRootGameObjects();
            foreach (GameObject root in roots)
            {
                rigidbodies.Clear();
                root.GetComponentsInChildren(rigidbodies);
                foreach (Rigidbody rigidbody in rigidbodies)
                {
                    // if you unlock the scene, only reset rigidbodies that were not kinematic on entering the
                    // simulation
                    if(isLocked || !kinematicRigidbodiesOnEnteringSimulationMode.Contains(rigidbody.GetInstanceID()))
                    {
                        // Example: if one body was kinematic before locking, locking sets every
                        // body to kinematic, and unlocking sets only the others back to false, so
                        // that body stays kinematic.
                        rigidbody.isKinematic = isLocked;
                    }
                }
            }
        }

        #endregion
        
    }
}
