using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ZALVETIA.Undo
{

    /// <summary>
    /// Static undo/redo history. All state lives in the current context, so swapping contexts swaps
    /// stacks, grouping and locks together.
    /// </summary>
    public static class ChangeHistory
    {

        // a class to replace the static variables
        public class ChangeHistoryContext
        {
            /// <summary>
            /// Group id given to the next recorded command. The shown code only ever increments it.
            /// </summary>
            internal int  undoGroupingId;
            internal bool somethingAddedToGroup;
            internal int  lockCount;
            internal int  useCount;

            internal UndoGroupHandle undoGroupHandle;

            internal Stack<IChangeHistoryCommand> undoStack        = new Stack<IChangeHistoryCommand>();
            internal Stack<IChangeHistoryCommand> redoStack        = new Stack<IChangeHistoryCommand>();
            internal bool                         allowSubCommands = true;
        }

        static ChangeHistoryContext GlobalContext = new ChangeHistoryContext();
        static ChangeHistoryContext _overrideContext = null;

        /// <summary>
        /// Passing null falls back to the global context.
        /// </summary>
        public static void SetContext(ChangeHistoryContext context)
        {
            CurrentContext = context;
        }

        public static void UnsetContext(ChangeHistoryContext context)
        {
            // Clears only when the given context is the active override, so unsetting another
            // workspace's context leaves the current one in place.
            if (CurrentContext == context && context != GlobalContext)
            {
                CurrentContext = null;
            }
        }

        public static ChangeHistoryContext CurrentContext
        {
            get
            {
                if (_overrideContext != null) return _overrideContext;
                return GlobalContext;
            }
            private set
            {
                // Assigning the same context again keeps its counts.
                if (_overrideContext == value) return;
                // After assignment, CurrentContext is the new context, or the global one for null.
                // Its lock and open-group counts are zeroed, so locks or groups held across a
                // switch are dropped.
                _overrideContext = value;

                // reset state
                CurrentContext.lockCount = 0;
                CurrentContext.useCount = 0;

                CallChangedEvents();
            }
        }

        // Event called when an undo or redo action is planned
        public static event Func<bool> UndoRedoPredicate;

        // Event called prior to any undo or redo
        public static event Action WillUndoRedo;

        // Event called after any change in the undo system
        public static event Action Changed;

        // Event called prior to any undo or redo with context
        public static event Action<ChangeHistoryContext> WillUndoRedoWithContext;

        // Event called after any change in the undo system with context
        public static event Action<ChangeHistoryContext> ChangedWithContext;

        // Accessor to redirect the commands to the context
        static Stack<IChangeHistoryCommand> UndoStack => CurrentContext.undoStack;
        static Stack<IChangeHistoryCommand> RedoStack => CurrentContext.redoStack;

        // Can we currently undo
        public static bool CanUndo => UndoStack.Count > 0;

        // Can we currently redo
        public static bool CanRedo => RedoStack.Count > 0;
        static int UndoGroupingId
        {
            get => CurrentContext.undoGroupingId;
            set => CurrentContext.undoGroupingId = value;
        }
        static UndoGroupHandle CurrentGroupHandle
        {
            get => CurrentContext.undoGroupHandle;
            set => CurrentContext.undoGroupHandle = value;
        }
        /// <summary>
        /// A group is open while the current context has any outstanding handle use.
        /// </summary>
        static bool ShouldGroup => CurrentContext.undoGroupHandle.IsValid;
        static bool SomethingAddedToGroup
        {
            get => CurrentContext.somethingAddedToGroup;
            set => CurrentContext.somethingAddedToGroup = value;
        }
        static bool AllowSubCommands
        {
            get => CurrentContext.allowSubCommands;
            set => CurrentContext.allowSubCommands = value;
        }
        public static bool IsLocked => LockCount > 0;
        static int LockCount
        {
            get => CurrentContext.lockCount;
            set => CurrentContext.lockCount = value;
        }



        // Sends the events for changed state
        static void CallChangedEvents()
        {
            // Changed fires before ChangedWithContext.
            Changed?.Invoke();
            ChangedWithContext?.Invoke(CurrentContext);
        }

        // Sends the event that we are about to undo/redo
        static void CallWillUndoRedoEvents()
        {
            WillUndoRedo?.Invoke();
            WillUndoRedoWithContext?.Invoke(CurrentContext);
        }

        // Register a lock on the undo system. This will prevent any
        // further commands from being added to the undo stack until the
        // lock count drops to 0
        public static UnlockOnDispose Lock()
        {
            // Locks nest: two Lock calls need two Unlock calls before commands are recorded again.
            // The return value lets a using block release the lock.
            LockCount++;
            return new UnlockOnDispose();
        }

        // Release a lock on the undo system.
        public static void Unlock()
        {
            // Extra unlocks stay at zero instead of going negative.
            if (LockCount > 0)
                LockCount--;
        }

        // Clear the history of the undo system.
        public static void ClearHistory()
        {
            // Only the stacks are emptied; the grouping id is left as it is.
            UndoStack.Clear();
            RedoStack.Clear();
            CallChangedEvents();
        }

        // Gets a grouping value for commands pushed to the stack.
        // Commands with the same group id take part in one undo operation.
        public static UndoGroupHandle GetUndoGroupHandle()
        {
            // Starts a new group only when none is open. Nested calls reuse it and only raise the
            // use count, so three nested calls leave useCount at 3.
            if (!ShouldGroup)
            {
                SomethingAddedToGroup = false;
                CurrentGroupHandle = new UndoGroupHandle(CurrentContext);
            }

            CurrentGroupHandle.Use();
            return CurrentGroupHandle;
        }

        // End a custom undo group. Nested calls to this method are replaced
        // with one big call, so call it exactly 1 time for each call to
        // GetUndoGroupHandle
        public static void ReturnUndoGroupHandle(UndoGroupHandle groupHandle)
        {
            // Default handles, which have no context, and handles from an ended group are ignored.
            if (!ShouldGroup || !groupHandle.IsValid || groupHandle.GroupId != UndoGroupingId)
            {
                return;
            }

            groupHandle.Dispose();
        }

        static void EndUndoGroup(UndoGroupHandle groupHandle)
        {
            // this topmost command is not in our group
            if (groupHandle.GroupId != UndoGroupingId)
            {
                return;
            }

            // we added something to the group
            // force the next command to add to under its own new group
            if (SomethingAddedToGroup)
            {
                // The id is bumped only if something was recorded, so an empty group does not use
                // up an id.
                UndoGroupingId++;
            }
        }

        // Performs a command and stores its reverse on the undo stack. This history keeps no
        // transactions, so ignoreTransactionStatus changes nothing.
        public static bool PerformCommand(IChangeHistoryCommand command, bool ignoreTransactionStatus = false)
        {
            return PerformCommand(command, addToUndoStack: true);
        }

        // Performs and stores a new command using the undo stack an allows
        // you to control what happens with subcommands
        public static bool PerformCommand<T>(T command, bool addToUndoStack, bool groupPossibleSubCommands = true, bool mustPerformWhenLocked = true) where T : IChangeHistoryCommand
        {
            return PerformCommand(command, out T _, addToUndoStack, groupPossibleSubCommands, mustPerformWhenLocked);
        }

        // Performs and stores a new command using the undo stack an allows you to control what happens with subcommands
        public static bool PerformCommand<T>(T command, out T returnCommand, bool addToUndoStack, bool groupPossibleSubCommands = true, bool mustPerformWhenLocked = true) where T : IChangeHistoryCommand
        {
            // False during Undo and Redo, so commands issued from inside a reverse's Perform are
            // refused and not recorded.
            if (!AllowSubCommands)
            {
                returnCommand = default;
                return false;
            }

            // Stays default when not grouping; ReturnUndoGroupHandle then ignores it.
            UndoGroupHandle groupHandle = default;
            try
            {
                // Holding a handle while Perform runs makes nested PerformCommand calls share this
                // group. If outer C runs subcommands A and B in group 4, the stack gets A, B and
                // then C's reverse, all tagged 4.
                if (addToUndoStack && groupPossibleSubCommands)
                {
                    groupHandle = GetUndoGroupHandle();
                }

                // Execute and get a reverse
                // if we are locked we don't mind skipping non-essential commands if
                // it is specified
                IChangeHistoryCommand returnHistory = null;
                // While locked, only commands flagged mustPerformWhenLocked run, and even these
                // are not recorded below.
                if (LockCount == 0 || mustPerformWhenLocked)
                {
                    returnHistory = command.Perform();
                }

                // command was canceled or skipped.
                if (returnHistory == null)
                {
                    returnCommand = default;
                    return false;
                }

                if (LockCount == 0 && addToUndoStack)
                {
                    SomethingAddedToGroup = true;
                    returnHistory.GroupIndex = UndoGroupingId;
                    UndoStack.Push(returnHistory);
                    // A new edit discards the redo branch.
                    RedoStack.Clear();
                    // if there is no group handle the next is its own group
                    if (!ShouldGroup)
                    {
                        UndoGroupingId++;
                    }
                }
                CallChangedEvents();
                returnCommand = command;
            }
            finally
            {
                // Runs on early return and on exceptions too, so the group is always returned.
                ReturnUndoGroupHandle(groupHandle);
            }
            return true;
        }

        // Undo the last command.
        public static void Undo()
        {
            if (!MayUndoRedo())
                return;

            // -1 makes the first pop unconditional, whatever its group.
            int startGroupIndex = -1;

            if (UndoStack.Count > 0)
                CallWillUndoRedoEvents();

            AllowSubCommands = false;
            try
            {
                // Pops everything sharing the top command's group. With A, B, C tagged 4 above an
                // entry tagged 3, one undo runs C, B, A and stops at the entry tagged 3.
                while (UndoStack.Count > 0 && (startGroupIndex == -1 || UndoStack.Peek().GroupIndex == startGroupIndex))
                {
                    // grab group index
                    var command = UndoStack.Pop();
                    startGroupIndex = command.GroupIndex;

                    // perform reverse, substituting in a new reverse that recreates the current state
                    IChangeHistoryCommand newUndo;
                    try
                    {
                        newUndo = command.Perform();
                    }
                    catch
                    {
                        UndoStack.Push(command);
                        throw;
                    }
                    if (newUndo == null)
                    {
                        UndoStack.Push(command);
                        break;
                    }
                    // Reverses keep the group so the step redoes as one. The redo stack gets C', B',
                    // A', so redo replays A first, in the original order.
                    newUndo.GroupIndex = startGroupIndex;
                    RedoStack.Push(newUndo);
                }
            }
            finally
            {
                AllowSubCommands = true;
            }


            CallChangedEvents();
        }

        // Redo the last command.
        public static void Redo()
        {
            if (!MayUndoRedo())
                return;

            int startGroupIndex = -1;

            if (RedoStack.Count > 0)
                CallWillUndoRedoEvents();

            AllowSubCommands = false;
            try
            {
                while (RedoStack.Count > 0 && (startGroupIndex == -1 || RedoStack.Peek().GroupIndex == startGroupIndex))
                {
                    // grab group index
                    var command = RedoStack.Pop();
                    startGroupIndex = command.GroupIndex;

                    // perform reverse, substituting in a new reverse that recreates the current state
                    IChangeHistoryCommand newUndo;
                    try
                    {
                        newUndo = command.Perform();
                    }
                    catch
                    {
                        RedoStack.Push(command);
                        throw;
                    }
                    if (newUndo == null)
                    {
                        RedoStack.Push(command);
                        break;
                    }
                    newUndo.GroupIndex = startGroupIndex;
                    UndoStack.Push(newUndo);
                }
            }
            finally
            {
                AllowSubCommands = true;
            }

            CallChangedEvents();
        }

        static bool MayUndoRedo()
        {
            bool allow = true;
            if (UndoRedoPredicate != null)
            {
                // Each handler is invoked separately because invoking a multicast Func<bool>
                // returns only the last result. Any false vetoes, and later handlers are skipped.
                foreach (Delegate handler in UndoRedoPredicate.GetInvocationList())
                {
                    allow &= (bool)handler.DynamicInvoke();
                    if (!allow)
                        break;
                }
            }

            return allow;
        }

        public struct UnlockOnDispose: IDisposable
        {
            bool _isDiposed;

            public void Dispose()
            {
                // The flag makes repeated Dispose on this value release only one lock.
                if (!_isDiposed)
                {
                    _isDiposed = true;
                    ChangeHistory.Unlock();
                }
            }
        }

        public struct UndoGroupHandle: IDisposable
        {
            /// <summary>
            /// A default handle has a null Context and is never valid.
            /// </summary>
            public bool                IsValid => Context?.useCount > 0;
            public int                 GroupId { get; private set; }
            public ChangeHistoryContext Context { get; private set; }

            public UndoGroupHandle(ChangeHistoryContext context)
            {
                Context = context;
                // The id is captured at creation so ReturnUndoGroupHandle can reject handles from
                // groups that have already ended.
                GroupId = context.undoGroupingId;
            }

            public void Use()
            {
                Context.useCount++;
            }
            
            public void Dispose()
            {
                if (!IsValid)
                {
                    return;
                }

                Context.useCount--;
                // The last outstanding use closes the group.
                if (!IsValid)
                    EndUndoGroup(this);
            }
        }
    }

}
