/*
 * Runs registered services in fixed-size steps, driven by layer-state transitions from a
 * StateManager and by Unity's FixedUpdate. A simulating transition arms stepping after a delay.
 * The first FixedUpdate after that calls InitializeSimulation, which stores or restores scene
 * snapshot 0, awaits PreparePhysicsScene and moves every service to the waiting list. FixedUpdate
 * then gives each waiting service its InitializeSimulation callback and moves it into the
 * Order-sorted active list. Each tick adds speed to an accumulator and runs one step per whole
 * unit: BeforePhysics2D on every service, the optional StepPhysics event, UpdateConsistent, then
 * the step counter goes up. Pause transitions freeze stepping and Alpha, and reset transitions
 * invalidate everything.
 */
using TordeRel;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace ZALVETIA.GameSDK
{
    public class ConsistentServicesStepper : SingletonInitializationBehaviour<ConsistentServicesStepper>, ILayerStateCallbackOrder
    {
        /// <summary>
        /// Services ready to step, kept sorted by ascending Order; every step walks this list front
        /// to back, so lower Order runs first.
        /// </summary>
        private readonly LinkedList<IConsistentService> consistentServices = new LinkedList<IConsistentService>();
        /// <summary>
        /// Services waiting for their InitializeSimulation callback; FixedUpdate drains this list
        /// into consistentServices, and InitializeSimulation moves every stepped service back here
        /// so each is re-initialized after a reset.
        /// </summary>
        private readonly LinkedList<IConsistentService> consistentServices_uninitialized = new LinkedList<IConsistentService>();

        [SerializeField]
        private bool simulatePhysics = true;

        [SerializeField]
        [Range( 0.02f, 15f )]
        private float speed = 1;

        private SimulationState _currentSimulationState = SimulationState.Stopped;
        /// <summary>
        /// States that make SimulationStarted true; Invalid, Stopped and BrickRibbonChange are not
        /// among them.
        /// </summary>
        private static readonly List<SimulationState> startedSimulationStates = new List<SimulationState>()
        {
            SimulationState.Started,
            SimulationState.Paused,
            SimulationState.Resumed,
            SimulationState.RestartRequest,
            SimulationState.Restarted,
            SimulationState.PreInitialize
        };

        /// <summary>
        /// Seconds of real time added to realtimeSinceStartup to set startTime, before stepping
        /// begins after a fresh start, a resume from pause or a restart respectively.
        /// </summary>
        [SerializeField]
        private float startDelay;
        [SerializeField]
        private float resumeDelay;
        [SerializeField]
        private float resetDelay;

        private int _step;
        private bool stepping;
        /// <summary>
        /// -1 makes Alpha follow real time; any other value is returned by Alpha as it is, which is
        /// how a pause freezes it.
        /// </summary>
        private static float alphaOverride = 0;
        public event System.Func<Task> PreparePhysicsScene;
        public event StepPhysicsDelegate StepPhysics;
        public static event StoreSceneStateDelegate StoreSceneState;
        public static event RestoreSceneStateDelegate RestoreSceneState;
        public static event System.Action ClearSceneState;

        public delegate void StepPhysicsDelegate(float deltaTime);
        public delegate void StoreSceneStateDelegate(int step);
        public delegate void RestoreSceneStateDelegate(int step, bool logWarningIfMissing);

        public enum SimulationState
        {
            Invalid = 0,
            Stopped = 1,
            Started = 2,
            Paused = 3,
            Resumed = 4,
            RestartRequest = 5,
            Restarted = 6,
            PreInitialize = 7,
            BrickRibbonChange = 8
        }

        public event System.Action<SimulationState> SimulationStateChanged;

        [Injected]
        private StateManager stateManager;
        [SerializeField]
        private string stateManagerName;
        [SerializeField]
        private List<LayerState> simulatingLayerStates;

        [SerializeField]
        private List<LayerState> pauseLayerStates;

        [SerializeField]
        private List<LayerStateTransition> resetLayerStateTransitions;

        private bool simulationInitialized;
        private bool snapshotInitialized;
        private static double lastFixedStepTime;
        /// <summary>
        /// Pending fractional steps; FixedUpdate adds speed each tick and spends 1 per step, so
        /// speed 2.5 runs 2 steps, keeps 0.5, then runs 3 steps on the next tick.
        /// </summary>
        private float timeAccumulated = 0;
        /// <summary>
        /// Real time before which FixedUpdate does nothing.
        /// </summary>
        private float startTime;
        /// <summary>
        /// State to enter on the next FixedUpdate that gets past initialization; Invalid means none
        /// is pending.
        /// </summary>
        private SimulationState startSimulationState = SimulationState.Invalid;

        private CancellationTokenSource initializeCancellationTokenSource;

        public int LayerStateCallbackOrder => 9999;

        public bool SimulatePhysics => simulatePhysics;

        public float Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
            }
        }

        public static int Step
        {
            get
            {
                return instance._step;
            }
        }

        public static float DeltaTime
        {
            get
            {
                return UnityEngine.Time.fixedDeltaTime;
            }
        }

        public static float Time
        {
            // Inside service callbacks this is the current step's time, otherwise (Step - 1) *
            // DeltaTime: with Step 3 and DeltaTime 0.02 it is 0.06 in BeforePhysics2D and
            // UpdateConsistent and 0.04 during StepPhysics; after the step Step becomes 4 and Time
            // stays 0.06.
            get
            {
                return instance.steppingServices
                    ? Step * DeltaTime
                    : (Step - 1) * DeltaTime;
            }
        }

        public static float Alpha
        {
            // Fraction of the way from the last step to the next, measured in real time against
            // one step's real duration DeltaTime / speed: with DeltaTime 0.02 and speed 2 a step
            // lasts 0.01 s, so 0.005 s after the last step Alpha is 0.5. The result is not
            // clamped.
            get
            {
                return alphaOverride == -1
                    ? (float)((UnityEngine.Time.realtimeSinceStartupAsDouble - lastFixedStepTime) / (DeltaTime / instance.speed))
                    : alphaOverride;
            }
        }

        public static bool SimulationStarted
        {
            get
            {
                return startedSimulationStates.Contains(instance.CurrentSimulationState);
            }
        }

        public SimulationState CurrentSimulationState
        {
            get
            {
                return _currentSimulationState;
            }
            // Assigning the current value does nothing, so SimulationStateChanged and SetChanged
            // fire only on a real change.
            private set
            {
                if (_currentSimulationState == value)
                    return;

                _currentSimulationState = value;

                SimulationStateChanged?.Invoke(value);

                SetChanged();
            }
        }

        /// <summary>
        /// Layers of every configured state and transition; passed to AddListener so the stepper
        /// only hears about those layers.
        /// </summary>
        private IEnumerable<string> ObservedLayers => simulatingLayerStates.Select(x => x.Layer)
            .Concat(pauseLayerStates.Select(x => x.Layer))
            .Concat(resetLayerStateTransitions.Select(x => x.Layer));

        protected override IEnumerable AwakeEx()
        {
            // stateManager is resolved by stateManagerName here, before OnEnableEx registers the
            // listener with it.
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out stateManager, stateManagerName));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            StateManager.AddListener(StateManagerListener_LayerStateChanged, ObservedLayers, stateManager);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            StateManager.RemoveListener(StateManagerListener_LayerStateChanged);
            ClearSceneState?.Invoke();
        }

        private void FixedUpdate()
        {
            if (!stepping)
                return;


            using (TordeRelProfiling.Profile("[ConsistentServicesStepper] FixedUpdate"))
            {
                // Waits out the start, resume or reset delay set by the layer listener.
                if (startTime > UnityEngine.Time.realtimeSinceStartup)
                    return;

                if (!simulationInitialized)
                {
                    // stepping is cleared before the async initialization starts and is set again
                    // only if that run is not cancelled. When PreparePhysicsScene is absent or
                    // finishes synchronously, simulationInitialized is already true on return and
                    // this tick goes on to step; otherwise the tick ends and a later FixedUpdate
                    // continues.
                    stepping = false;

                    initializeCancellationTokenSource = new CancellationTokenSource();

                    CurrentSimulationState = SimulationState.PreInitialize;

                    InitializeSimulation(initializeCancellationTokenSource.Token);

                    if (!simulationInitialized)
                        return;
                }


                using (TordeRelProfiling.Profile("[PhysicsStepper] InitializeSimulation"))
                {
                    // Each waiting service gets its InitializeSimulation callback and is inserted
                    // into consistentServices by Order; next is read before Remove because removal
                    // detaches the node. Services registered during a run join here on the next
                    // tick.
                    for (var node = consistentServices_uninitialized.First; node != null; )
                    {
                        node.Value.InitializeSimulation?.Invoke();
                        AddToSortedLinkedList(consistentServices, node.Value, (x, y) => x.Order.CompareTo(y.Order));
                        var next = node.Next;
                        consistentServices_uninitialized.Remove(node);
                        node = next;
                    }
                }

                // The pending state from the listener is applied once, on the first tick that gets
                // past the delay and initialization.
                if (startSimulationState != SimulationState.Invalid)
                {
                    CurrentSimulationState = startSimulationState;
                    startSimulationState = SimulationState.Invalid;
                }



                // debugStep adds exactly one step and sets debugPause; while debugPause stays set
                // nothing accrues, so each further debugStep advances a single step.
                if (debugStep || debugPause)
                {
                    debugPause = true;
                    if (debugStep)
                    {
                        debugStep = false;
                        timeAccumulated++;
                    }
                }
                else
                    timeAccumulated += speed;


                // stepping is checked again before every step, so if it is cleared during a step
                // the remaining accumulated steps of this tick are not run.
                while (timeAccumulated >= 1f && stepping)
                {
                    FrameRateController.RequestHighFPSForSeconds(0.5f / speed);

                    // Recorded so Alpha counts from the start of this step; setting alphaOverride
                    // to -1 makes Alpha live again after a pause or resume.
                    lastFixedStepTime = UnityEngine.Time.realtimeSinceStartupAsDouble;
                    alphaOverride = -1;
                    steppingServices = true;
                    using (TordeRelProfiling.Profile("[ConsistentServicesStepper] BeforePhysics"))
                    {
                        for (var x = consistentServices.First; x != null; x = x.Next)
                        {
                            using (TordeRelProfiling.Profile(x.Value.GetType().Name))
                            {
                                x.Value.BeforePhysics2D?.Invoke();
                            }
                        }
                    }


                    // steppingServices is false during StepPhysics, so Time gives physics
                    // subscribers the previous step's time.
                    steppingServices = false;
                    if (simulatePhysics)
                    {
                        StepPhysics?.Invoke(DeltaTime);
                    }
                    steppingServices = true;


                    using (TordeRelProfiling.Profile("[ConsistentServicesStepper] UpdateConsistent"))
                    {
                        for (var x = consistentServices.First; x != null; x = x.Next)
                        {
                            using (TordeRelProfiling.Profile(x.Value.GetType().Name))
                            {
                                x.Value.UpdateConsistent?.Invoke();
                            }
                        }
                    }

                    steppingServices = false;

                    // The step counter and the accumulator move only after all three phases have
                    // run.
                    _step++;
                    timeAccumulated--;
                }
            }
        }

        private void StateManagerListener_LayerStateChanged(StateManager v, LayerStateTransition transition)
        {
            // Captured before InvalidateSimulation clears stepping, so a reset arriving while
            // running can be told apart from one while stopped.
            var wasStepping = stepping;
            var wasResetTransition = resetLayerStateTransitions.Contains(transition);
            if (wasResetTransition)
            {
                // A reset always invalidates first, so simulationInitialized is false afterwards
                // and the resume branch below is never taken for a reset.
                InvalidateSimulation();
            }

            if (simulatingLayerStates.Exists(x => transition == LayerStateTransition.FromAnyToSpecific(x)))
            {
                stepping = true;
                // Restart: RestartRequest is announced now, and Restarted becomes the state once
                // resetDelay has passed and reinitialization completes.
                if (wasStepping && wasResetTransition)
                {
                    startTime = UnityEngine.Time.realtimeSinceStartup + resetDelay;
                    CurrentSimulationState = SimulationState.RestartRequest;
                    startSimulationState = SimulationState.Restarted;
                    alphaOverride = -1;
                }
                else if (simulationInitialized)
                {
                    // Resume after a pause: simulationInitialized is still true, so initialization
                    // is skipped; Alpha stays frozen at its paused value until the next step sets
                    // alphaOverride to -1.
                    startTime = UnityEngine.Time.realtimeSinceStartup + resumeDelay;
                    startSimulationState = SimulationState.Resumed;
                    lastFixedStepTime = UnityEngine.Time.realtimeSinceStartupAsDouble;
                }
                else
                {
                    // First start, or a reset transition that arrived while not stepping.
                    startTime = UnityEngine.Time.realtimeSinceStartup + startDelay;
                    startSimulationState = SimulationState.Started;
                    alphaOverride = -1;
                }
            }
            else if (pauseLayerStates.Exists(x => transition == LayerStateTransition.FromAnyToSpecific(x)))
            {
                stepping = false;

                // Cancelling stops a pending InitializeSimulation from setting stepping back to
                // true after the pause.
                initializeCancellationTokenSource?.Cancel();

                // Freezes Alpha at its current live value for the length of the pause.
                alphaOverride = Alpha;

                if (CurrentSimulationState != SimulationState.Stopped)
                    CurrentSimulationState = SimulationState.Paused;
            }
            else if (wasResetTransition && !stepping)
            {
                // Reached for reset transitions that do not start stepping; with no stored
                // snapshot there is nothing to restore. Clearing snapshotInitialized makes the
                // next initialization store a fresh snapshot 0.
                if (!snapshotInitialized)
                    return;

                snapshotInitialized = false;

                CurrentSimulationState = SimulationState.Stopped;

                if (RestoreSceneState != null)
                {
                    Debug.Log($"[PhysicsStepper] StopSimulation (Restoring Scene-State to step 0)");
                    using (TordeRelProfiling.Profile("[PhysicsStepper] StopSimulation (Restoring Scene-State to step 0)"))
                    {
                        RestoreSceneState.Invoke(0, false); //Reset scene object properties to initial values (from snapshot 0)                       
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot 0 is stored only once, until a stopped reset clears snapshotInitialized. Every
        /// call then restores it, warning if it is missing, and awaits PreparePhysicsScene when
        /// physics is simulated, so the method may finish on a later frame.
        /// </summary>
        private async void InitializeSimulation(CancellationToken cancellationToken)
        {
            if (!snapshotInitialized)
            {
                if (ConsistentServicesStepper.StoreSceneState != null)
                {
                    Debug.Log($"[PhysicsStepper] Creating Snapshot 0");
                    using (TordeRelProfiling.Profile($"[PhysicsStepper] Creating Snapshot 0"))
                    {
                        ConsistentServicesStepper.StoreSceneState(0); //Create snapshot 0
                    }
                }

                snapshotInitialized = true;
            }

            if (ConsistentServicesStepper.RestoreSceneState != null)
            {
                Debug.Log($"[PhysicsStepper] ResetSimulation (Restoring Snapshot 0)");
                using (TordeRelProfiling.Profile($"[PhysicsStepper] ResetSimulation (Restoring Snapshot 0)"))
                {
                    ConsistentServicesStepper.RestoreSceneState(0, true); //Reset scene into initial state (Snapshot 0)
                }
            }

            //Prepare Physics
            if (simulatePhysics && PreparePhysicsScene != null)
                await PreparePhysicsScene();


            Debug.Log($"[PhysicsStepper] InitializeSimulation");
            using (TordeRelProfiling.Profile($"[PhysicsStepper] InitializeSimulation"))
            {
                // Moves every active service back to the waiting list in Order, so FixedUpdate
                // calls InitializeSimulation on each one again; this happens even if the run was
                // cancelled.
                consistentServices.ForEach(v => AddToSortedLinkedList(consistentServices_uninitialized, v, (x, y) => x.Order.CompareTo(y.Order)));
                consistentServices.Clear();
            }

            // Only a run that was not cancelled turns stepping back on; a pause or invalidation in
            // the meantime leaves it off.
            if (!cancellationToken.IsCancellationRequested)
            {
                stepping = true;
                simulationInitialized = true;
            }
        }

        /// <summary>
        /// Inserts before the first element that compares strictly greater, so equal keys keep
        /// arrival order: with Orders 1, 2, 2, 5 a new 2 goes after both 2s and before 5. Returns
        /// the new node.
        /// </summary>
        public static LinkedListNode<T> AddToSortedLinkedList<T>(LinkedList<T> list, T itemToAdd, Comparison<T> comparison)
        {
            for (var x = list.First; x != null; x = x.Next)
            {
                if (comparison(itemToAdd, x.Value) < 0)
                    return list.AddBefore(x, itemToAdd);
            }

            return list.AddLast(itemToAdd);
        }

        /// <summary>
        /// Duplicates in either list are ignored; new services wait in the uninitialized list until
        /// a stepping FixedUpdate initializes them.
        /// </summary>
        public static void RegisterConsistentService(IConsistentService consistentService)
        {
            if (!instance.consistentServices.Contains(consistentService) &&
                !instance.consistentServices_uninitialized.Contains(consistentService))
            {
                AddToSortedLinkedList(instance.consistentServices_uninitialized, consistentService, (x, y) => x.Order.CompareTo(y.Order));
            }
        }

        /// <summary>
        /// Does nothing when no singleton instance exists; otherwise removes the service from
        /// whichever list holds it.
        /// </summary>
        public static void UnRegisterConsistentService(IConsistentService consistentService)
        {
            if (DoesSingletonInstanceExist(false))
            {
                instance.consistentServices.Remove(consistentService);
                instance.consistentServices_uninitialized.Remove(consistentService);
            }
        }

        /// <summary>
        /// Resets the step count, accumulator and states and cancels any pending initialization,
        /// but keeps snapshotInitialized, so the next initialization restores the existing snapshot
        /// 0 instead of storing a new one.
        /// </summary>
        public void InvalidateSimulation()
        {
            simulationInitialized = false;

            stepping = false;

            initializeCancellationTokenSource?.Cancel();

            _step = 0;

            CurrentSimulationState = SimulationState.Invalid;

            startSimulationState = SimulationState.Invalid;

            timeAccumulated = 0;

            alphaOverride = -1;
        }

        /// <summary>
        /// Setting debugStep runs one step on the next tick and sets debugPause; clearing
        /// debugPause returns to speed-based accumulation.
        /// </summary>
        public bool debugPause = false;
        public bool debugStep = false;
        /// <summary>
        /// True only while service callbacks run; read by Time.
        /// </summary>
        private bool steppingServices = false;
    }
}
