/*
 * Runs named instruction blocks line by line, handing each parsed instruction to the registered
 * handler with the matching InstructionName and waiting for its request to finish.
 * ExecuteInstructionBlock sets up the responses and the cancellation source,
 * ExecuteInstructionBlockAsync pushes an ExecutionContext, ExecuteContext walks its lines, and
 * FinalizeCurrentExecution resolves the results, clears state and raises Ended. A running block
 * can be interrupted only through an InterruptContext on a stack; if that context's callbacks ask
 * to continue, execution resumes from the context it saved on entry. Flags live in a per-machine
 * list and in a static list shared by all machines, and the awaiter waits for the machine to
 * become idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using JetBrains.Annotations;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public partial class InstructionMachine : InitializationBehaviour
    {
        /// <summary>
        /// Raised through Ended with the machine and whether the block's execution response ended
        /// as Success.
        /// </summary>
        public delegate void InstructionMachineEnded(InstructionMachine machine, bool succeeded);

        /// <summary>
        /// Comma-separated labels that are passed to every line lookup as labels to ignore. The
        /// string is read only once, see IgnoreLabels.
        /// </summary>
        [SerializeField] private string ignoreLablesCommaSep = "#";

        // Flags
        private static List<string> globalFlags = new();

        /// <summary>
        /// Flags of this machine only. ExecutionContext receives this same list, so changes made by
        /// handlers are seen here; the static globalFlags list is shared by every machine.
        /// </summary>
        private List<string> machineFlags = new();

        private HashSet<string> _ignoreLabels;

        // Interrupt Context Stuff
        private GenericObjectPool<InterruptContext>
            interruptContextPool = new(3, 0,
                InterruptContext.Initialize, InterruptContext.DeInitialize);

        /// <summary>
        /// Nested interrupt contexts. The top one decides whether the running block may be
        /// interrupted, and by which block names.
        /// </summary>
        private Stack<InterruptContext> interruptContextStack = new();

        [UnityEngine.SerializeField] private bool _debugLog = true;

        [UnityEngine.SerializeField] private bool _extendedDebugLog = true;

        /// <summary>
        /// Execution contexts of nested block calls, with CurrentContext on top. The bottom one is
        /// kept until finalization so the logs can still name the block.
        /// </summary>
        private readonly Stack<ExecutionContext> executionContextStack = new(5);

        /// <summary>
        /// Built lazily and then cached: "#, //" becomes {"#", "//"} with blank entries dropped.
        /// Later edits to the serialized string are therefore not picked up.
        /// </summary>
        private HashSet<string> IgnoreLabels => _ignoreLabels ??=
            ignoreLablesCommaSep.Split(',').Distinct().Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).ToHashSet();

        /// <summary>
        /// Static, so a single FireInstructionEvent call reaches the subscribers of every machine.
        /// </summary>
        internal static event Action<string> InstructionEventFired;

        public static void FireInstructionEvent(string eventName)
        {
            InstructionEventFired?.Invoke(eventName);
        }

        /// <summary>
        /// Raised on every push and pop of the interrupt context stack.
        /// </summary>
        public event Action InterruptContextChanged;

        #region FlagStuff

        [PublicAPI]
        public void AddGlobalFlag(string flag)
        {
            globalFlags.AddDistinct(flag);
        }

        [PublicAPI]
        public void RemoveGlobalFlag(string flag)
        {
            globalFlags.Remove(flag);
        }

        public bool HasFlag(string flag)
        {
            // Machine flags are checked first; a flag found in either list counts.
            return HasMachineFlag(flag) || HasGlobalFlag(flag);
        }

        public bool HasMachineFlag(string flag)
        {
            return machineFlags.Contains(flag);
        }

        public bool HasGlobalFlag(string flag)
        {
            return globalFlags.Contains(flag);
        }

        #endregion

        #region Values

        /// <summary>
        /// Null when no interrupt context is active, and in that state the running block cannot be
        /// interrupted.
        /// </summary>
        private InterruptContext CurrentInterruptContext => interruptContextStack.TryPeek(out InterruptContext context) ? context : null;

        /// <summary>
        /// Takes a pooled context, fills the list of block names allowed to interrupt, and records
        /// the current execution context as the resume point. The reference is stored rather than
        /// copied, so a later resume starts from whatever Line that context holds at that time.
        /// Pair each call with ExitInterruptContext.
        /// </summary>
        internal InterruptContext EnterInterruptContext(IEnumerable<string> interruptingInstructionBlocks = null)
        {
            // Instantiate
            interruptContextPool.GetObject(out InterruptContext context);

            // Initialize
            if (interruptingInstructionBlocks != null) context.InterruptingInstructionBlocks.AddRange(interruptingInstructionBlocks);

            context.ExecutionContext = CurrentContext;

            // Store to stack
            interruptContextStack.Push(context);
            InterruptContextChanged?.Invoke();

            // Return
            return context;
        }

        /// <summary>
        /// Pops the top interrupt context, notifies listeners and returns the context to the pool;
        /// a null entry is only logged.
        /// </summary>
        internal void ExitInterruptContext()
        {
            InterruptContext removedContext = interruptContextStack.Pop();

            if (removedContext == null) // In case we exit interrupt context not while in it.
            {
                CSDebug.LogWarning("ExitInterruptContext while not in InterruptContext", this);
                return;
            }

            InterruptContextChanged?.Invoke();
            // Recycle
            interruptContextPool.ReturnObject(removedContext);
        }

        public event InstructionMachineEnded Ended;

        internal bool DebugLog => _debugLog;
        internal bool ExtendedDebugLog => _extendedDebugLog;

        /// <summary>
        /// The setter ignores assignment of the same instance, so SetChanged runs only on a real
        /// change.
        /// </summary>
        private CancellationTokenSource Cts
        {
            get => _cts;
            set
            {
                if (_cts == value) return;

                _cts = value;
                SetChanged();
            }
        }

        #endregion

        [PublicAPI]
        public void AddFlag(string flag, bool global = false)
        {
            (global ? globalFlags : machineFlags).AddDistinct(flag);
        }

        [PublicAPI]
        public void RemoveFlag(string flag, bool global = false)
        {
            (global ? globalFlags : machineFlags).Remove(flag);
        }

        /// <summary>
        /// Clears only this machine's flags; global flags stay.
        /// </summary>
        public void ClearFlags()
        {
            machineFlags.Clear();
        }

        /// <summary>
        /// The machine is busy from the moment ExecuteInstructionBlock stores the caller response
        /// until FinalizeCurrentExecution clears it.
        /// </summary>
        public bool Idle => currentInstructionResponse == null;

        /// <summary>
        /// Null when no block is running.
        /// </summary>
        private ExecutionContext CurrentContext => executionContextStack.TryPeek(out ExecutionContext context) ? context : null;

        /// <summary>
        /// Lets code write "await machine"; the await resumes once the machine is idle.
        /// </summary>
        public InstructionMachineAwaiter GetAwaiter()
        {
            return new InstructionMachineAwaiter(this);
        }

        /// <summary>
        /// Disabling cancels any running block and drops every interrupt context.
        /// </summary>
        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            Cleanup();
        }

        /// <summary>
        /// True when the machine is idle, or when the running block accepts an interrupt from the
        /// given context.
        /// </summary>
        public bool CanExecuteInstruction(string interruptionContext = "")
        {
            return Idle || CanInterruptCurrentContext(interruptionContext);
        }

        /// <summary>
        /// An empty name in the interrupt context's list acts as a wildcard. With ["", "Intro"] any
        /// caller may interrupt; with ["Intro"] only "Intro" may.
        /// </summary>
        public bool CanInterruptCurrentContext(string interruptionContext = "")
        {
            return !Idle && CurrentInterruptContext != null &&
                   (CurrentInterruptContext.InterruptingInstructionBlocks.Contains("") ||
                    CurrentInterruptContext.InterruptingInstructionBlocks.Contains(interruptionContext));
        }

        /// <summary>
        /// Fire-and-forget wrapper; the bool result is discarded.
        /// </summary>
        public async void InterruptCurrentContext(string interruptionContext = "")
        {
            await _InterruptCurrentContext(interruptionContext);
        }

        /// <summary>
        /// Returns true when the interrupt went through or the machine was already idle. Returns
        /// false when the current interrupt context refuses it.
        /// </summary>
        public async Task<bool> _InterruptCurrentContext(string interruptionContext = "")
        {
            if (Idle)
            {
                CSDebug.LogError(ResultColorize("Tried to Interrupt but InstructionMachine is Idle", CallResult.Undefined), this);
                return true;
            }

            if (!CanInterruptCurrentContext(interruptionContext))
            {
                CSDebug.LogError(ResultColorize($"Running InstructionBlock {CurrentContext.InstructionBlock.name.Quoted()} cannot be interrupted by context {interruptionContext.Quoted()}", CallResult.Error), this);
                return false;
            }

            // Execute Interrupt callbacks
            CurrentInterruptContext?.Interrupt();
            // This branch runs only when the OnInterrupt callbacks returned true. The old token is
            // cancelled so the running ExecuteContext stops, then the saved context replaces the
            // whole execution stack. It resumes under a fresh token with yielding forbidden, so
            // every instruction there must finish synchronously.
            if (CurrentInterruptContext is { ContinueExecution: true })
            {
                Cts.Cancel();
                Cts = new CancellationTokenSource();

                executionContextStack.Clear();
                executionContextStack.Push(CurrentInterruptContext.ExecutionContext);

                await ExecuteContext(currentInstructionExecutionResponse, CurrentContext, Cts.Token, allowYield: false);
            }

            // Resolves an Undefined result as Success and clears state. This nulls the execution
            // response, so the finally block of the interrupted ExecuteInstructionBlock call does
            // not finalize a second time.
            FinalizeCurrentExecution(true);
            return true;
        }

        /// <summary>
        /// Starts a block, first trying to interrupt a running one using the new block's name as
        /// the interruption context. If the interrupt is refused, the call returns and nothing
        /// starts. runtimeParams become the block's variables.
        /// </summary>
        public async void ExecuteInstructionBlock(string instructionBlockName, Response response = null, Dictionary<string, string> runtimeParams = null)
        {
            if (!Idle)
            {
                if (!await _InterruptCurrentContext(instructionBlockName)) return;
            }

            // Create References
            response ??= new Response();
            Cts = new CancellationTokenSource();

            currentInstructionResponse = response;
            // The local reference identifies this run. The caller's response receives the final
            // result only on finalization.
            Response executionResponse = new();
            currentInstructionExecutionResponse = executionResponse;

            // Logging
            if (DebugLog) CSDebug.Log(ResultColorize($"Starting InstructionBlock {instructionBlockName.Quoted()}", CallResult.Undefined), this);

            try
            {
                // Run
                await ExecuteInstructionBlockAsync(instructionBlockName, currentInstructionExecutionResponse, runtimeParams, Cts.Token);
            }
            finally
            {
                // Finalizes only if this run is still the current one. An interrupt has already
                // finalized it and may have started another run with a new execution response.
                if (executionResponse == currentInstructionExecutionResponse) FinalizeCurrentExecution(false);
            }
        }

        /// <summary>
        /// The interrupted flag decides how an Undefined result is resolved: true gives Success,
        /// false gives Error. The outcome is logged, and aborts caused by quit or restart are
        /// logged as plain messages instead of errors.
        /// </summary>
        private void FinalizeCurrentExecution(bool interrupted)
        {
            if (currentInstructionExecutionResponse.Result == CallResult.Undefined)
                currentInstructionExecutionResponse.Result = interrupted ? CallResult.Success : CallResult.Error;

            // Logging
            if (currentInstructionExecutionResponse.Result == CallResult.Success)
            {
                if (DebugLog)
                {
                    if (interrupted) CSDebug.Log(ResultColorize($"InstructionBlock {CurrentContext.InstructionBlock.name.Quoted()} got successfully interrupted.", CallResult.Success), this);
                    else CSDebug.Log(ResultColorize($"InstructionBlock {CurrentContext.InstructionBlock.name.Quoted()} ended successfully", CallResult.Success), this);
                }
            }
            else if (AppStateHandler.ApplicationQuitting)
            {
                if (DebugLog) CSDebug.Log(ResultColorize($"InstructionBlock {CurrentContext.InstructionBlock.name.Quoted()} was aborted due to application quit.", CallResult.Error), this);
            }
            else if (AppRestarter.Restarting)
            {
                if (DebugLog) CSDebug.Log(ResultColorize($"InstructionBlock {CurrentContext.InstructionBlock.name.Quoted()} was aborted due to application restart.", CallResult.Error), this);
            }
            else
            {
                if (interrupted) CSDebug.LogError(ResultColorize($"InstructionBlock {CurrentContext.InstructionBlock.name.Quoted()} got interrupted with error.", CallResult.Error), this);
                else CSDebug.LogError(ResultColorize($"InstructionBlock {CurrentContext?.InstructionBlock.name.Quoted()} ended with error.", CallResult.Error), this);
            }

            // Cancels the token and exits every interrupt context before the responses are
            // released.
            Cleanup();

            bool succeeded = currentInstructionExecutionResponse.Result == CallResult.Success;
            // The responses are captured before the fields are nulled, which makes Idle true
            // before Ended fires. Awaiters resuming from Ended therefore see an idle machine.
            Response callerResponse = currentInstructionResponse;
            Response executionResponse = currentInstructionExecutionResponse;

            currentInstructionResponse = null;
            currentInstructionExecutionResponse = null;
            executionContextStack.Clear();

            // A caller response that was already set elsewhere keeps its value; otherwise it takes
            // the execution result.
            if (callerResponse.Result == CallResult.Undefined)callerResponse.Result = executionResponse.Result;
            
            // Announce Instruction Block done
            Ended?.Invoke(this, succeeded);
        }

        /// <summary>
        /// Runs one block, possibly nested inside another, and returns the variable mapping as the
        /// block left it so the caller can pick up changes. A missing block or an exception is
        /// logged, not thrown, and an Undefined result is then left as Error.
        /// </summary>
        internal async Task<Dictionary<string, string>> ExecuteInstructionBlockAsync(string instructionBlockName, Response executionResponse,
                                                                                     Dictionary<string, string> environmentVariableMapping, CancellationToken token)
        {
            try
            {
                if (!InstructionBlockSourceRegistry.TryGetInstructionBlock(instructionBlockName, out InstructionBlock instructionBlock))
                {
                    CSDebug.LogError(ResultColorize($"Block with name {instructionBlockName} not found.", CallResult.Error), this);
                    return environmentVariableMapping;
                }

                ExecutionContext execContext = new ExecutionContext
                {
                    GlobalFlags = globalFlags,
                    MachineFlags = machineFlags,
                    InstructionMachine = this,
                    Line = 1,
                    InstructionBlock = instructionBlock,
                    RuntimeParams_Readonly = environmentVariableMapping
                };

                executionContextStack.Push(execContext);

                try
                {
                    await ExecuteContext(executionResponse, CurrentContext, token, true);

                    // Transfer environment variable changes to caller
                    environmentVariableMapping = execContext.RuntimeParams_Readonly;
                }
                catch (Exception e)
                {
                    CSDebug.LogError($"Exception in InstructionBlock {execContext.InstructionBlock.name.Quoted()}\n{e}");
                }

                // A nested context is popped only while it is still on top. The bottom one stays
                // so FinalizeCurrentExecution can name the block in its logs.
                if (CurrentContext == execContext && executionContextStack.Count > 1) executionContextStack.Pop();
            }
            finally
            {
                if (executionResponse.Result == CallResult.Undefined) executionResponse.Result = CallResult.Error;
            }

            return environmentVariableMapping;
        }

        /// <summary>
        /// Executes lines from context.Line to InstructionBlock.count inclusive. Success is set
        /// only when the loop runs past the last line. Any early return, cancellation or exception
        /// leaves an Undefined result, which the finally block turns into Error.
        /// </summary>
        private async Task ExecuteContext(Response executionResponse, ExecutionContext context, CancellationToken token, bool allowYield)
        {
            try
            {
                while (context.Line <= context.InstructionBlock.count)
                {
                    var line = context.Line;

                    // A line that produces no instruction is simply skipped.
                    if (context.InstructionBlock.GetInstructionForLine(line, context.RuntimeParams_Readonly, IgnoreLabels, out Instruction instruction))
                    {
                        // The first registered handler whose InstructionName equals the
                        // instruction name handles it. An unknown name ends the block with Error.
                        AInstructionHandler handler = Registry<AInstructionHandler>.Elements.FirstOrDefault(x => x.InstructionName == instruction.instruction);
                        if (handler == null)
                        {
                            CSDebug.LogError(ResultColorize("Handler for Instruction " + instruction.instruction + " not registered.", CallResult.Error), this);
                            return;
                        }

                        Request_Instruction instructionRequest = new Request_Instruction
                        {
                            CancellationToken = token
                        };

                        // Kept in a variable so the cancellation path can unsubscribe it. It stays
                        // null unless extended logging is on, and the handler detaches itself on
                        // its first call.
                        Action<CallResult> logResultChanged = null;

                        if (DebugLog)
                        {
                            CSDebug.Log($"Block:[{context.InstructionBlock.name}] Handler:[{handler.GetType().Name}]\n{instruction}", handler);

                            if (ExtendedDebugLog)
                            {
                                logResultChanged = delegate(CallResult result)
                                {
                                    instructionRequest.ResultChanged -= logResultChanged;
                                    if (!token.IsCancellationRequested)
                                        CSDebug.Log(
                                            $"Block:[{context.InstructionBlock.name}] Handler:[{handler.GetType().Name}] " +
                                            $"{ResultColorize(result.ToString(), result)}\n{instruction}", handler);
                                };
                                instructionRequest.ResultChanged += logResultChanged;
                            }
                        }

                        // The handler reports completion through instructionRequest.Result, and
                        // may finish inside this call or later.
                        handler.Execute(instruction, instructionRequest, context);

                        if (!allowYield && instructionRequest.Result == CallResult.Undefined) // Some Instruction Handlers wait until arbitrary operations are complete by yielding
                        {
                            CSDebug.LogError("Instruction got interrupted and must not perform any yield operation in [OnInterrupt] block");
                            return;
                        }

                        // Waits until the handler sets a result or the token is cancelled.
                        while (instructionRequest.Result == CallResult.Undefined && !token.IsCancellationRequested)
                        {
                            if (handler.TimingCriticalContinue)
                            {
                                // TimingCriticalContinue means InstructionHandler itself will respect the cancellation token
                                // and stop and break at a point of its own choice instead of just stopping immediately.
                                // That's why we await the InstructionRequest and hook up callbacks to request handling termination instead
                                // of just waiting for the cancellation token. the Request will either complete at its own pace or be terminated.
                                // This comes in handy in cases where we want to wait for a complete animation to run before we allow Cancellation.

                                using (token.Register(instructionRequest.Cancel))
                                {
                                    await instructionRequest;
                                }
                            }
                            else
                            {
                                // Request Continue next Frame
                                await Task.Yield();
                            }

                            // On cancellation the block stops without touching context.Line.
                            if (token.IsCancellationRequested)
                            {
                                instructionRequest.ResultChanged -= logResultChanged;
                                return;
                            }
                        }

                        if (context.Line != line) context.Line--;
                        // An Error from a handler stops the block, and the finally block then
                        // marks the execution response Error.
                        if (instructionRequest.Result == CallResult.Error || token.IsCancellationRequested) return; // Returning without continuing
                    }

                    context.Line++;
                }

                if (executionResponse.Result == CallResult.Undefined) executionResponse.Result = CallResult.Success;
            }
            finally
            {
                if (executionResponse.Result == CallResult.Undefined) executionResponse.Result = CallResult.Error;
            }
        }

        /// <summary>
        /// Repeated calls do nothing harmful: the source is null after the first call, and the loop
        /// ends on an empty stack.
        /// </summary>
        private void Cleanup()
        {
            Cts?.Cancel();
            Cts?.Dispose();
            Cts = null;

            // Cleanup InterruptContexts
            while (interruptContextStack.Count > 0) ExitInterruptContext();
        }

        /// <summary>
        /// Wraps the text in Unity rich-text color tags: green for Success, red for Error, blue
        /// otherwise.
        /// </summary>
        private string ResultColorize(string text, CallResult result)
        {
            return result switch
            {
                CallResult.Success => "<color=#27ae60>" + text + "</color>",
                CallResult.Error => "<color=#e74c3c>" + text + "</color>",
                _ => "<color=#3498db>" + text + "</color>"
            };
        }

        /// <summary>
        /// The request handed to a handler; it carries the block's token so the handler can observe
        /// cancellation.
        /// </summary>
        public class Request_Instruction : Response
        {
            public CancellationToken CancellationToken { get; set; }
        }

        /// <summary>
        /// State of one running block: its flags, owner, block, current line and variables.
        /// Handlers may change Line to jump, and may replace RuntimeParams_Readonly, which is
        /// returned to the caller.
        /// </summary>
        public class ExecutionContext
        {
            public List<string> GlobalFlags { get; set; }
            public List<string> MachineFlags { get; set; }
            public InstructionMachine InstructionMachine { get; set; }

            public InstructionBlock InstructionBlock { get; set; }

            // this indicates which line is currently performed.
            public int Line { get; set; }
            /// <summary>
            /// These mapping contain the local variables
            /// </summary>
            public Dictionary<string, string> RuntimeParams_Readonly { get; set; }
        }


        /// <summary>
        /// Pooled record of one interruptible region: which block names may interrupt, the
        /// execution context to resume, and the callbacks run on interrupt.
        /// </summary>
        internal class InterruptContext
        {
            internal event Func<bool> OnInterrupt;

            internal bool ContinueExecution { get; private set; }

            internal ExecutionContext ExecutionContext { get; set; }

            internal List<string> InterruptingInstructionBlocks => _interruptingInstructionBlocks;

            private List<string> _interruptingInstructionBlocks = new();

            /// <summary>
            /// Initialize and DeInitialize are the pool callbacks. They clear the allowed-block
            /// list and the OnInterrupt subscribers, so a reused context carries nothing over from
            /// its previous use.
            /// </summary>
            internal static void Initialize(InterruptContext obj)
            {
                obj._interruptingInstructionBlocks.Clear();
            }

            internal static void DeInitialize(InterruptContext obj)
            {
                obj.OnInterrupt = null;
            }

            /// <summary>
            /// With several OnInterrupt subscribers, only the last one's return value counts, as
            /// for any multicast Func. With no subscriber the result is false.
            /// </summary>
            internal void Interrupt()
            {
                // ReSharper disable once PossibleNullReferenceException
                ContinueExecution = OnInterrupt != null && OnInterrupt();
            }
        }
    }

    /// <summary>
    /// Awaits the machine reaching idle. GetResult returns nothing, so success must be read from
    /// Ended or from the caller's response.
    /// </summary>
    public struct InstructionMachineAwaiter : INotifyCompletion
    {
        private readonly InstructionMachine instructionMachine;

        public InstructionMachineAwaiter(InstructionMachine instructionMachine)
        {
            this.instructionMachine = instructionMachine;
        }

        public bool IsCompleted => instructionMachine.Idle;

        public void GetResult()
        {
        }

        public void OnCompleted(Action continuation)
        {
            InstructionMachine awaitedMachine = instructionMachine;

            // Already idle, so the continuation runs at once.
            if (awaitedMachine.Idle)
            {
                continuation();
                return;
            }
            
            // Capture the current SynchronizationContext
            var capturedContext = SynchronizationContext.Current;
            
            // Callback for Ended event
            InstructionMachine.InstructionMachineEnded onEnded = null;
            // Ignores other machines and unsubscribes after its first run. If Ended fires on a
            // different SynchronizationContext, the continuation is posted to the one captured
            // when the await began.
            onEnded = (machine, b) =>
            {
                if (machine != awaitedMachine) return;
                awaitedMachine.Ended -= onEnded;
    
                if (capturedContext != null && SynchronizationContext.Current != capturedContext)
                {
                    // Post the continuation back to the captured context
                    capturedContext.Post(_ => continuation(), null);
                }
                else continuation();
            };
            awaitedMachine.Ended += onEnded;
        }
    }
}
