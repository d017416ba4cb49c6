/*
 * Drives the services in a hosted Unity loop. The scene fader fades out, changes scene and fades
 * in, blocking raycasts while the overlay covers the screen. The loading manager stays in Loading
 * until a sync service yields its last step. The tracker forwards events only outside a lock and
 * drops them after consent is refused. The consistent stepper runs registered services by order
 * only while the state manager is in the simulating state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK;
using ZALVETIA.Tracker;

namespace Tests
{
    public class ServicesTests : TestBase
    {
        /// <summary>
        /// Records only the name-only and name-with-value TrackEvent overloads, the latter as
        /// "name=value", so 3f is stored as "Score=3". Every other tracking call is ignored.
        /// </summary>
        public class RecordingTracker : ATrackerImplementation
        {
            public readonly List<string> events = new List<string>();
            public override bool Initialized { get; protected set; }
            public override void Initialize(string buildVersion = null) => Initialized = true;
            public override void DeInitialize() => Initialized = false;
            public override void TrackLog(string logMessage, LogType type) { }
            public override void TrackEvent(string eventName) => events.Add(eventName);
            public override void TrackEvent(string eventName, float eventValue) => events.Add(eventName + "=" + eventValue);
            public override void TrackEvent(string eventName, Dictionary<string, string> parameters) { }
            public override void TrackProgress(ProgressionStatus status, string progressionContext1, string progressionContext2) { }
            public override void TrackPurchase(string currencyCode, int amountInCents, string itemType, string itemId, string cartType, Dictionary<string, string> additionalInfo = null) { }
            public override void TrackPurchase_GooglePlay(string currencyCode, int amountInCents, string itemType, string itemId, string cartType, string receipt, string signature, Dictionary<string, string> additionalInfo = null) { }
            public override void TrackPurchase_iOS(string currencyCode, int amountInCents, string itemType, string itemId, string cartType, string receipt, Dictionary<string, string> additionalInfo = null) { }
            public override void TrackResourceReceived(string resourceType, float amount, string sourceItemID) { }
            public override void TrackResourceSpent(string resourceType, float amount, string purchasedItemID) { }
            public override void TrackScore(int score, string progressionContext1, string progressionContext2) { }
        }

        /// <summary>
        /// Each phase callback appends "name.phase" to a shared list, so the order across services
        /// and phases can be compared.
        /// </summary>
        public class Service : IConsistentService
        {
            public readonly string name;
            public readonly List<string> calls;
            public Service(string name, int order, List<string> calls) { this.name = name; Order = order; this.calls = calls; }
            public int Order { get; }
            public System.Action InitializeSimulation => () => calls.Add(name + ".init");
            public System.Action BeforePhysics2D => () => calls.Add(name + ".before");
            public System.Action UpdateConsistent => () => calls.Add(name + ".update");
        }

        [Fact] // J21
        public void TheFaderFadesOutLoadsTheSceneAndFadesIn()
        {
            UnityHost.RegisterScene("Boot", scene => { });
            UnityHost.RegisterScene("Castle", scene => new GameObject("Gate"));
            UnityHost.LoadFirstScene();
            var go = Root("SceneFader");
            // A fade-out of 0.1 s lets the fade finish well inside the 60-frame waits below.
            var fader = Add<SceneFader>(go, "fadeOutDuration", 0.1f);
            var overlay = Child(go, "Overlay").AddComponent<CanvasGroup>();
            overlay.gameObject.AddComponent<SceneFaderAlphaSetter>();
            // The fader must survive the scene change to fade back in afterwards.
            Object.DontDestroyOnLoad(go);
            go.SetActive(true);
            Frames();

            fader.LoadScene("Castle", true);
            Assert.Equal(SceneFader.FadeState.FadingOut, fader.State);
            // The overlay blocks clicks while it covers the screen, and lets them through once it has faded in.
            Assert.True(UnityHost.RunUntil(() => overlay.alpha == 1f, 60));
            Assert.True(overlay.blocksRaycasts);
            Assert.True(UnityHost.RunUntil(() => fader.State == SceneFader.FadeState.FadedIn && overlay.alpha == 0f, 60));
            Assert.False(overlay.blocksRaycasts);
            Assert.Equal("Castle", SceneManager.GetActiveScene().name);
            Assert.NotNull(GameObject.Find("Gate"));
        }

        public class SlowService : LoadingManagerSyncIniBehaviour
        {
            public bool finished;
            /// <summary>
            /// Yields once per frame until finished is set, which keeps the loading manager in its
            /// loading state.
            /// </summary>
            protected override System.Collections.IEnumerable Sync(SyncMode mode)
            {
                while (!finished)
                    yield return null;
            }
        }

        [Fact] // J21
        public void TheLoadingManagerHoldsUntilItsSyncServicesFinish()
        {
            SlowService service = null;
            WaitForLoadingManager wait = null;
            LoadingManager manager = null;
            UnityHost.RegisterScene("Boot", scene =>
            {
                var root = new GameObject("Services");
                root.AddComponent<HierarchyServicesProvider>();
                manager = Child(root, "LoadingManager").AddComponent<LoadingManager>();
                // With no delay after the scene change, the manager's state depends only on the
                // sync services.
                manager.delayAfterSceneChange = 0;
                service = Child(root, "Slow").AddComponent<SlowService>();
                wait = Child(root, "WaitForLoading").AddComponent<WaitForLoadingManager>();
            });
            UnityHost.LoadFirstScene();
            wait.StartSyncronization();
            // After five frames the slow service still blocks, so both the manager and the waiter
            // must still report in progress.
            Frames(5);

            Assert.Equal(LoadingManager.LoadingState.Loading, manager.State);
            Assert.Equal(SyncState.Sync, wait.SyncState);
            service.finished = true;
            Assert.True(UnityHost.RunUntil(() => wait.SyncState == SyncState.Done, 10));
            Assert.Equal(LoadingManager.LoadingState.Loaded, manager.State);
        }

        [Fact] // J23
        public void ATrackedEventReachesItsImplementationUnlessLockedOrRefused()
        {
            UnityHost.RegisterScene("TrackerUserConsent", scene =>
            {
                foreach (bool approve in new[] { true, false })
                {
                    var button = new GameObject(approve ? "Yes" : "No");
                    Set(button.AddComponent<TrackerUserConsentButton>(), "approve", approve);
                    button.AddComponent<Button>();
                }
            });
            var implementation = ScriptableObject.CreateInstance<RecordingTracker>();
            var go = Root("Tracker");
            Add<Tracker>(go, "availableTracker", new List<ATrackerImplementation> { implementation });
            go.SetActive(true);
            Frames(2);
            // The consent scene registered above has not been answered yet, so the response stays
            // Pending while events still go through.
            Assert.Equal(CallResult.Pending, Tracker.ConsentResponse.Result);

            Tracker.TrackEvent("LevelStarted");
            // An unlock without a lock is refused and leaves tracking on.
            Assert.Throws<System.InvalidOperationException>(() => Tracker.Unlock());
            using (Tracker.Lock())
            {
                // Events tracked inside the lock scope are dropped, and disposing the lock
                // re-enables tracking.
                Tracker.TrackEvent("Hidden");
            }
            Tracker.TrackEvent("Score", 3f);

            // Refused in the consent scene; a later click cannot change it, and nothing more is tracked.
            GameObject.Find("No").GetComponent<Button>().onClick.Invoke();
            GameObject.Find("Yes").GetComponent<Button>().onClick.Invoke();
            Frames(2);
            Tracker.TrackEvent("AfterRefusal");

            Assert.Equal(CallResult.Error, Tracker.ConsentResponse.Result);
            Assert.False(SceneManager.GetSceneByName("TrackerUserConsent").isLoaded);
            Assert.True(implementation.Initialized);
            // "Hidden" was dropped by the lock and "AfterRefusal" by the refusal.
            Assert.Equal(new[] { "LevelStarted", "Score=3" }, implementation.events);
            // ConsentResponse is static and is cleared so the next test starts without an answer.
            Tracker.ConsentResponse = null;
        }

        [Fact] // J24
        public void TheStepperStepsItsServicesInOrderWhileSimulating()
        {
            var root = Root("Simulation");
            // The layer starts in Build, which is the pause state, so nothing steps until the mode
            // is set to Simulate.
            var manager = Add<StateManager>(root, "layerDefinitions", SceneData.LayerDefinitions("Mode:Build"));
            var stepper = Add<ConsistentServicesStepper>(root,
                "simulatingLayerStates", new List<LayerState> { new LayerState("Mode", "Simulate") },
                "pauseLayerStates", new List<LayerState> { new LayerState("Mode", "Build") },
                "resetLayerStateTransitions", new List<LayerStateTransition>());
            // A body whose drag clamps its speed on the consistent step.
            var body = Child(root, "Body").AddComponent<Rigidbody>();
            body.velocity = new Vector3(10, 0, 0);
            // A maxVelocity of 4 clamps the starting speed of 10 on x, which is checked as (4, 0,
            // 0) at the end.
            Add<TelroDex.AdvancedDrag>(body.gameObject, "maxVelocity", 4f);
            root.SetActive(true);
            Frames();
            var calls = new List<string>();
            // "late" (order 5) is registered before "early" (order 1), so the expected call order
            // proves that services are sorted by Order. Every service runs a phase before any
            // service runs the next phase.
            ConsistentServicesStepper.RegisterConsistentService(new Service("late", 5, calls));
            ConsistentServicesStepper.RegisterConsistentService(new Service("early", 1, calls));

            manager.Set("Mode", "Simulate");
            Assert.True(UnityHost.RunUntil(() => ConsistentServicesStepper.Step >= 2, 20));
            manager.Set("Mode", "Build");
            int steps = ConsistentServicesStepper.Step;
            // Back in Build the stepper pauses, so three more frames must leave the step count
            // unchanged.
            Frames(3);

            Assert.Equal(steps, ConsistentServicesStepper.Step);
            Assert.Equal(ConsistentServicesStepper.SimulationState.Paused, stepper.CurrentSimulationState);
            Assert.Equal(new[] { "early.init", "late.init", "early.before", "late.before", "early.update", "late.update" }, calls.GetRange(0, 6));
            Assert.Equal(new Vector3(4, 0, 0), body.velocity);
        }
    }
}
