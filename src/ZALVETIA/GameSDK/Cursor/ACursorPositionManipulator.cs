/*
 * Base for components that adjust the raw cursor screen position. Each instance joins
 * CursorPosition's manipulator list while it is enabled and leaves it when disabled.
 * CursorPosition runs active manipulators in descending Priority, and each one receives the result
 * of the one before it.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System.Collections;
using UnityEngine;

namespace ZALVETIA.GameSDK.Cursor
{
    public abstract class ACursorPositionManipulator : InitializationBehaviour, ICursorPositionManipulator
    {
        [Injected] protected StateManager stateManager = default;
        [Injected] CursorPosition cursorPosition = default;

        [SerializeField] int _priority = default;

        public abstract bool Active { get; }
        /// <summary>
        /// Return true only when the position was changed; on false, CursorPosition ignores the out
        /// value.
        /// </summary>
        public abstract bool Perform(Vector2 cursorPosition_SS, out Vector2 cursorPosition_SS_Manipulated);
        public int Priority => _priority;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(),
                GetService(out stateManager, logErrorWhenNotFound: false),
                GetService(out cursorPosition, logErrorWhenNotFound: false));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // Registering twice has no effect, because CursorPosition skips manipulators it
            // already holds.
            cursorPosition.RegisterPositionManipulator(this);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            cursorPosition.UnRegisterPositionManipulator(this);
        }
    }
}
