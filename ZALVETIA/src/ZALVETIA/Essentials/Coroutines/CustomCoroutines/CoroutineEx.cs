/*
 * Runs a coroutine that can wait both on Unity yield instructions and on IYield objects, and
 * reports its own end through the IYield interface. The given enumerator is flattened by
 * Enumerator.Recursive. RecurseIntoCoroutines advances it: a null or YieldInstruction hands
 * control to a Unity coroutine (UnityCoroutineHandler) on the host behaviour, while an IYield is
 * waited on through its StateChanged event and resumes in OnYieldStateChanged. The two paths pass
 * control back and forth and every step checks IsActive. The coroutine ends exactly once, through
 * Stop (Done) or Error, which notify and clear subscribers; disabling the host or deactivating its
 * GameObject stops it.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ZALVETIA.Essentials.Coroutines.CustomCoroutines
{
    public class CoroutineEx : IYield
    {
        private MonoBehaviour _coroutineMonoBehaviour;
        private GameObject _coroutineGameObject;
        private IEnumerator enumerator;
        public event Action<IYield> StateChanged;

        public YieldState State { get; private set; }
        public Exception Exception { get; protected set; }
        public MonoBehaviour Behaviour { get; private set; }
        /// <summary>
        /// The null comparison uses Unity's overloaded equality, so a destroyed host also counts as
        /// inactive, and a finished coroutine is never active.
        /// </summary>
        private bool IsActive => !this.IsFinished() && _coroutineMonoBehaviour != null && _coroutineMonoBehaviour.enabled && _coroutineGameObject.activeInHierarchy;

        public CoroutineEx(MonoBehaviour monoBehaviour, IEnumerator enumerator, MonoBehaviour coroutineMonoBehaviour = null)
        {
            // ReferenceEquals catches a real null, while the following == check catches a Unity
            // object that has already been destroyed.
            if (ReferenceEquals(monoBehaviour, null))
            {
                throw new ArgumentNullException("monoBehaviour");
            }

            if (monoBehaviour == null)
            {
                throw new ArgumentException("MonoBehaviour is already destroyed!", "monoBehaviour");
            }

            State = YieldState.Yielding;
            Behaviour = monoBehaviour;
            this.enumerator = Enumerator.Recursive(enumerator);
            // Unity coroutines run on the host behaviour, which can differ from Behaviour;
            // Behaviour is only used as the context for logged exceptions.
            _coroutineMonoBehaviour = coroutineMonoBehaviour ?? monoBehaviour;
            if (_coroutineMonoBehaviour is ICustomCoroutineBehaviour customCoroutineBehaviour)
            {
                // The handler is removed again in Stop and Error, so the host does not keep a
                // finished coroutine alive through its event.
                customCoroutineBehaviour.OnDisabled += callbackOnDisable;
            }
            _coroutineGameObject = _coroutineMonoBehaviour.gameObject;
        }

        private void RecurseIntoCoroutines(bool performEnumeratorInitializationStep)
        {
            StepToNextUnfinishedElement(performEnumeratorInitializationStep);

            // The step above may already have stopped or failed the coroutine, and stopping an
            // ended coroutine does nothing.
            if (!IsActive)
            {
                Stop();
                return;
            }

            if (IsUnityYieldInstruction(enumerator.Current))
            {
                // The handler's first step does not call MoveNext, so Unity receives the same
                // Current that was just found here.
                _coroutineMonoBehaviour.StartCoroutine(UnityCoroutineHandler());
                return;
            }

            if (enumerator.Current is IYield y)
            {
                // Finished yields were skipped by the step above, so this subscription waits for a
                // later state change.
                y.StateChanged += OnYieldStateChanged;
                return;
            }

            else
            {
                // Any other value, for example a number or string, is rejected because neither
                // Unity nor the IYield path can wait on it.
                Error(new InvalidOperationException("A CustomCoroutine returned unexpectedly " + StringHelper.Quoted(enumerator.Current) + ". This is not supported!"));
            }
        }

        private void StepToNextUnfinishedElement(bool performEnumeratorInitializationStep)
        {
            try
            {
                // Yields that are already Done or Error are skipped within the same call, so no
                // frame is lost. Passing true forces one MoveNext even when Current is not a finished
                // yield.
                while (performEnumeratorInitializationStep || IsDoneIYield(enumerator.Current))
                {
                    performEnumeratorInitializationStep = false;
                    if (this.IsFinished() || !IsActive)
                    {
                        Stop();
                        return;
                    }
                    // MoveNext runs the coroutine's own code, so an exception thrown there is
                    // caught below and ends the coroutine with Error.
                    if (!enumerator.MoveNext())
                    {
                        Stop();
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        private IEnumerator UnityCoroutineHandler()
        {
            // False for the first step because Current was already advanced by
            // RecurseIntoCoroutines; afterwards true so each resume moves on.
            bool performEnumeratorInitializationStep = false;
            while (true)
            {
                StepToNextUnfinishedElement(performEnumeratorInitializationStep);

                if (!IsActive)
                {
                    Stop();
                    yield break;
                }

                if (IsUnityYieldInstruction(enumerator.Current))
                {
                    // Unity waits on the instruction (null means one frame) and resumes this loop
                    // afterwards.
                    yield return enumerator.Current;
                }
                else if (enumerator.Current is IYield)
                {
                    // The event-driven path takes over, so this Unity coroutine must end here to
                    // avoid stepping the enumerator twice.
                    RecurseIntoCoroutines(false);
                    yield break;
                }
                else
                {
                    Error(new InvalidOperationException("A CustomCoroutine returned unexpectedly " + StringHelper.Quoted(enumerator.Current) + ". This is not supported!"));
                    yield break;
                }

                performEnumeratorInitializationStep = true;
            }
        }

        private void OnYieldStateChanged(IYield x)
        {
            if (!IsActive)
            {
                // Unsubscribing first means a later change of this yield cannot reach a stopped
                // coroutine.
                x.StateChanged -= OnYieldStateChanged;
                Stop();
                return;
            }

            // Non-final state changes are ignored; only Done or Error resumes the coroutine.
            if (!x.IsFinished())
            {
                return;
            }

            x.StateChanged -= OnYieldStateChanged;
            RecurseIntoCoroutines(false);
        }

        public void Stop()
        {
            // Only the first move away from Yielding has any effect, so repeated Stop or a Stop
            // after Error does nothing.
            if (State == YieldState.Yielding)
            {
                State = YieldState.Done;

                if (_coroutineMonoBehaviour is ICustomCoroutineBehaviour customCoroutineBehaviour)
                {
                    customCoroutineBehaviour.OnDisabled -= callbackOnDisable;
                }

                // The event is cleared before it is invoked, so each subscriber is notified once
                // and a handler that calls Stop again sees nothing left to fire.
                var temp = StateChanged;
                StateChanged = null;
                if (temp != null)
                {
                    temp(this);
                }
            }
        }

        private void Error(Exception e)
        {
            // The exception is logged even when the coroutine has already ended.
            Debug.LogException(e, Behaviour);

            if (State == YieldState.Yielding)
            {
                Exception = e;
                State = YieldState.Error;

                if (_coroutineMonoBehaviour is ICustomCoroutineBehaviour customCoroutineBehaviour)
                {
                    customCoroutineBehaviour.OnDisabled -= callbackOnDisable;
                }

                var temp = StateChanged;
                StateChanged = null;
                if (temp != null)
                {
                    temp(this);
                }
            }
        }

        private void YieldFinished()
        {
            RecurseIntoCoroutines(false);
        }

        private void callbackOnDisable(ICustomCoroutineBehaviour b)
        {
            Stop();
        }

        static bool IsDoneIYield(object obj)
        {
            var yield = obj as IYield;
            return yield != null && yield.IsFinished();
        }

        /// <summary>
        /// Null counts as a Unity instruction because yielding null waits one frame.
        /// </summary>
        static bool IsUnityYieldInstruction(object obj) => obj == null || obj is YieldInstruction;

        /// <summary>
        /// Because the out variable is written through a reference, the caller's variable already
        /// holds the handle before the first step runs.
        /// </summary>
        public static void Start(MonoBehaviour behaviour, IEnumerable coroutine, out CoroutineEx co, MonoBehaviour coroutineBehaviour = null)
        {
            co = new CoroutineEx(behaviour, coroutine.GetEnumerator(), coroutineBehaviour);
            // True forces the first MoveNext, as a new enumerator has no Current yet.
            co.RecurseIntoCoroutines(true);
        }

        public static CoroutineEx Start(MonoBehaviour behaviour, IEnumerable coroutine, MonoBehaviour coroutineBehaviour = null)
        {
            Start(behaviour, coroutine, out CoroutineEx co, coroutineBehaviour);

            return co;
        }

        public static CoroutineEx Start(MonoBehaviour behaviour, IEnumerator coroutine, MonoBehaviour coroutineBehaviour = null)
        {
            var coroutineHandler = new CoroutineEx(behaviour, coroutine, coroutineBehaviour);
            coroutineHandler.RecurseIntoCoroutines(true);
            return coroutineHandler;
        }
    }
}
