/*
 * Base for components that try to snap the cursor onto a selectable element. Each instance is in
 * CursorPositionSnapper's snapper list while enabled and out of it while disabled. The snapper
 * asks active entries in descending Priority, and the first success ends the search.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System.Collections;
using UnityEngine;

namespace ZALVETIA.GameSDK.Cursor
{
    public abstract class ACursorSnapper : InitializationBehaviour, IObjectSnapper
    {
        [Injected] protected StateManager stateManager = default;
        [Injected] protected CursorPositionSnapper cursorPositionSnapper = default;

        [SerializeField] int _priority = default;

        public abstract bool Active { get; }

        public int Priority => _priority;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(),
                GetService(out stateManager, logErrorWhenNotFound: false),
                GetService(out cursorPositionSnapper, logErrorWhenNotFound: false));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            cursorPositionSnapper.RegisterObjectSnapper(this);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            cursorPositionSnapper.UnRegisterObjectSnapper(this);
        }

        /// <summary>
        /// A true result makes snappedPosition_WS the cursor's world position. The element out
        /// value may be null, and it is passed on to the selection binding.
        /// </summary>
        public abstract bool TrySnapToElement(Camera viewCamera, Vector2 cursorPosition_SS, Vector3 cursorPosition_WS, out Vector3 snappedPosition_WS, out ISelectableElement selectableElement_optional);
    }
}
