/*
 * Exercises the core framework through small hierarchies. The areas covered are initialization
 * that waits on a service, name-based bindings that update a frame later, a positioner, visibility
 * and a binding button, custom coroutines and awaitable responses, quit vetoes, restarts,
 * instancing under a lock, and player-loop hook order with the frame-rate controller. Each test
 * builds an inactive root, activates it, then steps frames and asserts between the steps. The
 * nested types are fixtures: a service whose AwakeEx lasts two frames, a listener that can refuse
 * quitting, and two hooks that append to the shared Calls list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using ZALVETIA.Essentials.PlayerLoopInjections;

namespace Tests
{
    public class FrameworkTests : TestBase
    {
        /// <summary>A service that needs two frames to initialize.</summary>
        public class SlowService : InitializationBehaviour
        {
            /// <summary>
            /// Each yield null holds initialization for one frame, so anything that depends on this
            /// service stays Yielding for at least two frames after activation.
            /// </summary>
            protected override IEnumerable AwakeEx()
            {
                yield return null;
                yield return null;
            }
        }

        public class QuitVeto : IAppStateListener
        {
            public bool allowQuit;
            public int Order => 0;
            /// <summary>
            /// Every state change except Quit is accepted, and Quit only when allowQuit is set;
            /// returning false is what vetoes the quit in the quit test.
            /// </summary>
            public bool ApplicationStateChange(AppStateHandler.ApplicationState stateChange) => stateChange != AppStateHandler.ApplicationState.Quit || allowQuit;
        }

        /// <summary>
        /// These two orders are the reverse of the order in which the player-loop test adds the
        /// hooks. The test can therefore tell sorting by class order from insertion order.
        /// </summary>
        [DefaultExecutionOrder(10)]
        public class LateHook { public static void Run() => Calls.Add("late"); }

        [DefaultExecutionOrder(-10)]
        public class EarlyHook { public static void Run() => Calls.Add("early"); }

        /// <summary>
        /// It is static and so shared by every test in the class, which is why the player-loop test
        /// clears it before use.
        /// </summary>
        static readonly List<string> Calls = new List<string>();

        [Fact] // J02
        public void AwakeExWaitsForItsServiceAndServicesAreFoundByNameUpTheHierarchy()
        {
            var root = Root("Services");
            var slow = Add<SlowService>(root);
            // Score is the name that the first text binding looks up from UI. Lives is registered
            // nowhere, so the second binding is expected to stay unbound.
            var score = Add<IntRootBinding>(root, "_injectName", "Score");
            var ui = Child(root, "UI");
            // This depends on SlowService, so its StateChanged should fire only after the
            // service's own.
            var user = Add<InitializationBehaviour<SlowService>>(ui);
            var text = Add<IntToStringBinding>(ui, "SourceName", "Score");
            var other = Add<IntToStringBinding>(ui, "SourceName", "Lives");
            var done = new List<object>();
            ((IYield)slow).StateChanged += x => done.Add(slow);
            ((IYield)user).StateChanged += x => done.Add(user);

            // Right after activation the service is still inside its two-frame AwakeEx, so its
            // dependent is asserted to be Yielding.
            root.SetActive(true);
            Assert.Equal(YieldState.Yielding, ((IYield)user).State);
            // Three frames give the two-frame service time to finish before the Score value is
            // set.
            Frames(3);
            score.Set(7);
            Frames();

            // The order in done proves that the dependent completed after the service it waits on.
            Assert.Equal(new object[] { slow, user }, done);
            Assert.Equal(YieldState.Done, ((IYield)user).State);
            Assert.Equal("7", text.Data);
            Assert.False(other.IsBound);
        }

        [Fact] // J03
        public void AndBindingFollowsItsSourcesOnTheNextFrame()
        {
            var root = Root("Bindings");
            var a = Add<BoolRootBinding>(root, "_injectName", "A");
            var b = Add<BoolRootBinding>(root, "_injectName", "B");
            var both = Add<AndBinding>(Child(root, "And"), "SourceName", "A", "Source2Name", "B");
            root.SetActive(true);
            Frames();

            a.Set(true);
            Frames();
            Assert.False(both.Data);
            b.Set(true);
            // B is set, but no frame has passed, so And has not re-evaluated yet. The new value
            // shows only after the next frame.
            Assert.False(both.Data);
            Frames();
            Assert.True(both.Data);
        }

        [Fact]
        public void APositionerThatAlsoRotatesPutsTheBoundOffsetOntoTheTarget()
        {
            var root = Root("Positioner");
            var moved = Child(root, "Moved");
            moved.transform.rotation = Quaternion.Euler(0, 90, 0);
            var grip = Child(moved, "Grip");
            grip.transform.localPosition = new Vector3(1, 0, 0);
            // Grip sits one unit along Moved's local x and is turned 90 degrees about x. Moving
            // Moved alone would therefore not put Grip on Target.
            grip.transform.localRotation = Quaternion.Euler(90, 0, 0);
            var target = Child(root, "Target");
            target.transform.position = new Vector3(5, 0, 0);
            var gripBinding = Add<RootBinding<Transform>>(root, "_injectName", "Grip");
            var targetBinding = Add<RootBinding<Transform>>(root, "_injectName", "Target");
            // With setRotation on, the positioner must move and turn Moved so that the grip child,
            // not Moved's own origin, matches Target's position and rotation.
            Add<TransformBindingGameObjectPositioner>(moved, "opt_movedTransformOffsetName", "Grip", "opt_targetTransformName", "Target", "setRotation", true);
            root.SetActive(true);
            Frames();

            // The bindings are set only after a first frame has passed, so the positioner has to
            // react to values that arrive later.
            gripBinding.Set(grip.transform);
            targetBinding.Set(target.transform);
            Frames();
            // The tolerances absorb float error from composing the rotations.
            Assert.True(Vector3.Distance(target.transform.position, grip.transform.position) < 0.001f);
            Assert.True(Quaternion.Angle(target.transform.rotation, grip.transform.rotation) < 0.1f);
        }

        [Fact] // J04
        public void VisibilityShowsChildrenAndButtonSetsBinding()
        {
            var root = Root("UI");
            var shown = Add<BoolRootBinding>(root, "_injectName", "Shown");
            // Value starts at 3 while Target starts unset, so the click is what copies 3 into
            // Target.
            Add<IntRootBinding>(root, "_injectName", "Value", "_data", 3);
            var target = Add<IntRootBinding>(root, "_injectName", "Target");
            var panel = Child(root, "Panel");
            Add<BoolBindingVisibility>(panel, "SourceName", "Shown");
            var content = Child(panel, "Content");
            var buttonGo = Child(root, "Button");
            var button = buttonGo.AddComponent<Button>();
            Add<SetIntBindingDataButton>(buttonGo, "SourceName", "Value", "Source2Name", "Target");
            root.SetActive(true);
            Frames();
            // Shown is still false, so the visibility component keeps Content inactive.
            Assert.False(content.activeSelf);

            shown.Set(true);
            Frames();
            // onClick is invoked directly, and no frame passes before the assertion, so the copy
            // into Target happens within the click itself.
            button.onClick.Invoke();

            Assert.True(content.activeSelf);
            Assert.Equal(3, target.Data);
        }

        [Fact] // J05
        public void CoroutineExWaitsForFramesAndYieldsAndResponsesAreAwaited()
        {
            var host = Root("Host");
            var binding = Add<BoolRootBinding>(host);
            host.SetActive(true);
            var signal = new Yield();
            int step = 0;
            IEnumerable Routine()
            {
                step = 1;
                yield return null;
                step = 2;
                yield return WaitAll(signal, Yield.Done);
                step = 3;
            }
            IEnumerable WaitAll(params IYield[] yields) => yields;

            // Start runs the routine at once up to its first yield, which is why step is already
            // 1.
            CoroutineEx co = CoroutineEx.Start(binding, Routine());
            Assert.Equal(1, step);
            Frames();
            Assert.Equal(2, step);
            // Yielding an enumerable of IYield waits until each one is done. Yield.Done already is
            // done, so completing signal finishes the routine inside SetDone, without another
            // frame.
            signal.SetDone();
            Assert.Equal(3, step);
            Assert.Equal(YieldState.Done, co.State);

            var response = new Response();
            bool awaited = false;
            async void Await() { await response; awaited = true; }
            Await();
            Assert.False(awaited);
            // Assigning Result completes the response and resumes the awaiting method before this
            // assignment returns.
            response.Result = CallResult.Success;
            Assert.True(awaited);
            Assert.Equal(CallResult.Ok, response.Result);

            // A routine that yields a routine which failed goes on past it.
            IEnumerable Fails() { yield return 42; }
            IEnumerable Outer() { yield return CoroutineEx.Start(binding, Fails()); step = 4; }
            // Fails yields an int, which the test treats as a failing routine. Its failure does
            // not stop Outer, which ends Done.
            Assert.Equal(YieldState.Done, CoroutineEx.Start(binding, Outer()).State);
            Assert.Equal(4, step);
        }

        [Fact] // J06
        public void QuitWaitsWhileAListenerVetoesIt()
        {
            var root = Root("App");
            Add<AppStateHandler>(root);
            root.SetActive(true);
            Frames();
            var listener = new QuitVeto();
            AppStateHandler.RegisterOnStateChange(listener);

            // The listener refuses Quit, so after two frames the host has seen no quit and the
            // handler reports Error as the quit state.
            Application.Quit();
            Frames(2);
            Assert.False(UnityHost.QuitRequested);
            Assert.Equal(AppStateHandler.State.Error, AppStateHandler.QuitState);

            // Once the listener allows it, the same call goes through.
            listener.allowQuit = true;
            Application.Quit();
            Frames(2);
            Assert.True(UnityHost.QuitRequested);
        }

        [Fact] // J06
        public void ARestartKeepsTheSurvivorsAndDestroysTheOtherRoots()
        {
            var survivor = new GameObject("Survivor");
            survivor.AddComponent<AppRestarterSurvivor>();
            var level = new GameObject("Level");

            AppRestarter.Restart();
            // A restart spans frames, so RunUntil steps up to 100 frames until Restarting clears.
            Assert.True(UnityHost.RunUntil(() => !AppRestarter.Restarting, 100));

            // The survivor is still there after the restart; the level's root is gone.
            Assert.True(survivor != null);
            // Unity's overloaded equality reports destroyed objects as null, which is how these
            // checks observe destruction.
            Assert.True(level == null);
        }

        [Fact] // J07
        public void InstancesMadeUnderTheLockAwakeAfterIt()
        {
            var prefab = Root("Prefab");
            prefab.AddComponent<AppRestarterSurvivor>();
            Add<IntRootBinding>(prefab);
            var parent = new GameObject("Parent");
            int registered = Registry<AppRestarterSurvivor>.Elements.Count;

            GameObject first, second;
            // While the lock is held, the instances stay inactive and are not registered.
            // Disposing the lock at the end of the using block activates and registers them.
            using (Initializer.Lock())
            {
                first = prefab.Instantiate(parent.transform);
                second = prefab.Instantiate(parent.transform);
                Assert.False(first.activeSelf);
                Assert.Equal(registered, Registry<AppRestarterSurvivor>.Elements.Count);
            }

            Assert.True(first.activeSelf && second.activeSelf);
            Assert.Equal("°Prefab", first.name);
            // Each instance carries one AppRestarterSurvivor, so two registrations appear once the
            // lock ends.
            Assert.Equal(registered + 2, Registry<AppRestarterSurvivor>.Elements.Count);
            Assert.True(first.GetComponent<IntRootBinding>().IsInitialized());
            Assert.True(first.GetComponent<IntRootBinding>().IsEnabledInHierarchy);
        }

        [Fact] // J08
        public void PlayerLoopHooksRunInClassOrderAndHighFPSIsRequested()
        {
            CSPlayerLoop.Init();
            Calls.Clear();
            // Ordered once by IOrder attribute first, where both count as 0: the class order below must not reuse that.
            System.Action byAttribute = LateHook.Run;
            (byAttribute + EarlyHook.Run).OrderDelegate();
            // Late is added first and early second. The expected early-then-late order can
            // therefore only come from DefaultExecutionOrder.
            CSPlayerLoop.PostLateUpdate += LateHook.Run;
            CSPlayerLoop.PostLateUpdate += EarlyHook.Run;
            var root = Root("FrameRate");
            Add<FrameRateController>(root, "idleFrameRate", 30, "highFrameRate", 60);
            root.SetActive(true);
            // CSPlayerLoop is static, so the finally block unhooks both delegates; otherwise they
            // would keep running in later tests.
            try
            {
                Frames();
                Assert.Equal(new[] { "early", "late" }, Calls);
                // 30 is the idle rate configured above. Between Begin and End the controller
                // switches to the high rate of 60.
                Assert.Equal(30, Application.targetFrameRate);

                FrameRateController.BeginRequestHighFPS();
                Frames();
                Assert.Equal(60, Application.targetFrameRate);
                FrameRateController.EndRequestHighFPS();
                Frames();
                Assert.Equal(30, Application.targetFrameRate);
            }
            finally
            {
                CSPlayerLoop.PostLateUpdate -= LateHook.Run;
                CSPlayerLoop.PostLateUpdate -= EarlyHook.Run;
            }
        }
    }
}
