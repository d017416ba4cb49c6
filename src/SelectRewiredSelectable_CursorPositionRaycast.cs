/// <summary>
/// Picks the RewiredSelectable under the cursor by raycasting against a configured list of
/// colliders, and forwards the "ObjectClicked" button to it. AwakeEx waits for the cursor snapper
/// and the root binding, then builds a collider-to-mapping dictionary and a collider list. On each
/// service change, UpdateSelectable casts a ray from the snapped cursor position through the cursor
/// camera. It picks the nearest hit within the far clip plane and writes that collider's
/// selectable, or null, into the root binding. While the component is active, player 0's press
/// calls Pressed on the bound selectable, and the release calls Release on that same selectable.
/// </summary>
public class SelectRewiredSelectable_CursorPositionRaycast : ZALVETIA.GameSDK.PlayerInput.Rewired.InputFocusStackChecker {
    [System.Serializable]
    public class Collider_Selectable_Mapping {
        [UnityEngine.SerializeField]
        private UnityEngine.Collider _collider;
        [UnityEngine.SerializeField]
        private ZALVETIA.GameSDK.PlayerInput.Rewired.RewiredSelectable _selectable;
        public UnityEngine.Collider Collider { get { return _collider; } }
        public ZALVETIA.GameSDK.PlayerInput.Rewired.RewiredSelectable Selectable { get { return _selectable; } }
    }
    [UnityEngine.SerializeField]
    private System.Collections.Generic.List<SelectRewiredSelectable_CursorPositionRaycast.Collider_Selectable_Mapping> mapping;
    [ZALVETIA.Essentials.InjectedAttribute]
    private ZALVETIA.GameSDK.PlayerInput.Rewired.RewiredSelectableRootBinding selectableRootBinding;
    [UnityEngine.SerializeField]
    private string selectableRootBindingName;
    [ZALVETIA.Essentials.InjectedAttribute]
    private ZALVETIA.GameSDK.Cursor.CursorPositionSnapper cursorPositionSnapper;
    /// <summary>
    /// Built in AwakeEx; ToDictionary throws when two mappings share a collider or a collider is
    /// null.
    /// </summary>
    private System.Collections.Generic.Dictionary<UnityEngine.Collider, SelectRewiredSelectable_CursorPositionRaycast.Collider_Selectable_Mapping> lookUp;
    /// <summary>
    /// The key list lets UpdateSelectable loop by index instead of enumerating the dictionary.
    /// </summary>
    private System.Collections.Generic.List<UnityEngine.Collider> colliderLookup;
    /// <summary>
    /// Selectable that received Pressed and still awaits Release; it is null when none is pending.
    /// </summary>
    private ZALVETIA.GameSDK.PlayerInput.Rewired.RewiredSelectable clickedSelectable;
    protected override System.Collections.IEnumerable AwakeEx() {
        yield return ZALVETIA.Essentials.InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out cursorPositionSnapper, null, false, true, true), GetService(out selectableRootBinding, selectableRootBindingName, false, true, false));
        lookUp = System.Linq.Enumerable.ToDictionary(mapping, x => x.Collider);
        colliderLookup = System.Linq.Enumerable.ToList(lookUp.Keys);
    }
    protected override void OnServiceChanged() {
        base.OnServiceChanged();
        // Selection is recomputed only on service changes, not every frame.
        UpdateSelectable();
    }
    protected override void Activate() {
        // Both handlers listen to player 0's "ObjectClicked" action in the Update loop.
        Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
        player.AddInputEventDelegate(PressSelectable, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, "ObjectClicked");
        player.AddInputEventDelegate(PressSelectableRelease, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, "ObjectClicked");
    }
    protected override void DeActivate() {
        Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
        player.RemoveInputEventDelegate(PressSelectable, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, "ObjectClicked");
        player.RemoveInputEventDelegate(PressSelectableRelease, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, "ObjectClicked");
        // Releasing here means a press still held when the component deactivates still gets its
        // Release.
        ReleaseSelectable();
    }
    private void PressSelectable(Rewired.InputActionEventData obj) {
        if (!selectableRootBinding.IsBound) {
            return;
        }
        // The pressed selectable is stored so the release reaches it even if the binding has
        // changed by then.
        clickedSelectable = selectableRootBinding.Data;
        clickedSelectable.Pressed();
    }
    private void PressSelectableRelease(Rewired.InputActionEventData obj) {
        ReleaseSelectable();
    }
    private void ReleaseSelectable() {
        if (clickedSelectable != null) {
            clickedSelectable.Release();
            clickedSelectable = null;
        }
    }
    private void UpdateSelectable() {
        UnityEngine.Ray ray = cursorPositionSnapper.CursorCamera.ScreenPointToRay(cursorPositionSnapper.SnappedCursorPosition_SS);
        UnityEngine.Collider closestCollider = null;
        // -1 means no hit yet, and hit distances are never negative, so the first hit is always
        // taken; for example, hits at 5 and then 3 leave the collider hit at 3.
        float closestDistance = -1f;
        for (int i = 0; i < colliderLookup.Count; i++) {
            UnityEngine.Collider collider = colliderLookup[i];
            UnityEngine.RaycastHit hit;
            // The ray length is the camera's far clip plane, so colliders beyond it cannot be
            // selected.
            if (collider.Raycast(ray, out hit, cursorPositionSnapper.CursorCamera.farClipPlane)) {
                if (closestDistance == -1f || hit.distance < closestDistance) {
                    closestCollider = collider;
                    closestDistance = hit.distance;
                }
            }
        }
        if (closestCollider == null) {
            // When no collider is hit, the binding is cleared.
            selectableRootBinding.SetImmediate(null);
            return;
        }
        selectableRootBinding.SetImmediate(lookUp[closestCollider].Selectable);
    }
}
