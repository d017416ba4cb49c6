/*
 * Shrinks and shifts a RectTransform so that a measured rect fits inside a reference rect, on the
 * axes chosen by the Match flags. The reference is the parent unless another is assigned. Enabling
 * sets a dirty flag, and so do size changes of this rect or, when the first child is the measured
 * rect, of that child through a helper component. LateUpdate clears the flag and runs Rebuild at
 * most once per frame. Rebuild resets to the captured position, forces layout, measures both
 * rects, moves and scales to fit, then measures again to place the result. Disabling restores unit
 * scale and the captured position and removes the helper.
 */
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Works only if Rebuilding the rects (by external sources) adjusts the calculation.
/// 
/// Invalidation stategies are quite limited (yet).
/// 
/// The initial position is set once during initialization.
/// The initial state is restored once during OnDisable.
/// 
/// 
/// you can use useFirstChildRectTransformAsWorldRect to use the childs rect to do the calculation. (Useful if the actual visible rect is determined by the children)
/// 
/// </summary>
public class RectTransformClampToReferenceRect : InitializationBehaviour
{
    /// <summary>
    /// The default clamps only the vertical axis; Everything (-1) sets every bit, so both axes
    /// clamp.
    /// </summary>
    [SerializeField]
    Match match = Match.ClampHeight;

    [System.Flags]
    public enum Match
    {
        None = 0,
        Everything = -1,
        ClampHeight = 1 << 0,
        ClampWidth = 1 << 1,
    }

    /// <summary>
    /// Leftover overflow on a side at or below this amount is ignored when deciding whether to
    /// scale.
    /// </summary>
    const float EPSILON = 0.001f;

    [SerializeField]
    [Tooltip("Parent is taken if null")]
    RectTransform optionalReferenceTransform;


    [SerializeField]
    [Tooltip("Self-RT is taken if false. This can be useful if you want to take the child rect for calculation because this rect only serves as max-size layout element and the childrect is the one that grows with size - you cant add this to child becauseit is very likely driven by a layoutGroup thus we cant change its position")]
    bool useFirstChildRectTransformAsWorldRect;

    RectTransform ThisRectTransform { get { return transform as RectTransform; } }
    RectTransform ReferenceTransform { get { return optionalReferenceTransform == null ? transform.parent as RectTransform : optionalReferenceTransform; } }
    /// <summary>
    /// When the child option is set but there are no children this is null, and Rebuild then
    /// returns without doing anything.
    /// </summary>
    RectTransform ScaledRectTransform { get { return !useFirstChildRectTransformAsWorldRect ? ThisRectTransform : (transform.childCount == 0 ? null : transform.GetChild(0).transform as RectTransform); } }

    bool ClampWidth { get { return match.HasFlag(Match.ClampWidth); } }
    bool ClampHeight { get { return match.HasFlag(Match.ClampHeight); } }

    /// <summary>
    /// Local position captured on enable. Every Rebuild starts from it, so repeated rebuilds don't
    /// add up their offsets.
    /// </summary>
    Vector2 initialPosition;

    Camera camera;
    bool active;
    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        if(camera == null)
        {
            camera = Camera.main;
        }
        // transform as RectTransform is null for a plain Transform. The component then disables
        // itself, and active stays false, so OnDisableEx restores nothing.
        if (ThisRectTransform == null)
        {
            CSDebug.LogError("Does not work without RectTransform!", this);
            enabled = false;
            return;
        }

        active = true;
        initialPosition = ThisRectTransform.localPosition;

        InitChildTransformChangedDelegator();

        // The first rebuild is deferred to LateUpdate rather than run now.
        dirty = true;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        // Skips restoring when enabling bailed out early, so no position or scale is written in
        // that case.
        if (!active)
        {
            return;
        }

        transform.localScale = Vector3.one;
        SetPosition(initialPosition);

        if (childRectTransformChangedDelegator != null)
        {
            childRectTransformChangedDelegator.OnRectTransformDimensionsChanged -= OnChildRectTransformDimensionsChange;
            Destroy(childRectTransformChangedDelegator);
        }

        active = false;
    }

    RectTransformDimensionsChangeDelegator childRectTransformChangedDelegator;
    void InitChildTransformChangedDelegator()
    {
        // The child is watched only when it is the measured rect; otherwise observedTransform
        // stays null and any existing helper is removed below.
        var considerChild = (useFirstChildRectTransformAsWorldRect && transform.childCount != 0);

        Transform observedTransform = null;
        if (considerChild)
        {
            observedTransform = transform.GetChild(0);
        }

        var existingDelegatorsTransform = childRectTransformChangedDelegator == null ? null : childRectTransformChangedDelegator.transform;

        // Replaces the helper only when the watched child differs, for example after the first
        // child was swapped. An unchanged child keeps its single helper instead of gaining
        // another.
        if (observedTransform != existingDelegatorsTransform)
        {
            if (existingDelegatorsTransform != null)
            {
                childRectTransformChangedDelegator.OnRectTransformDimensionsChanged -= OnChildRectTransformDimensionsChange;
                Destroy(childRectTransformChangedDelegator);
                childRectTransformChangedDelegator = null;
            }

            if (observedTransform != null)
            {
                childRectTransformChangedDelegator = observedTransform.gameObject.AddComponent<RectTransformDimensionsChangeDelegator>();
                childRectTransformChangedDelegator.OnRectTransformDimensionsChanged += OnChildRectTransformDimensionsChange;
            }
        }
    }

    /// <summary>
    /// Unity calls this when this rect's size changes. The helper is checked first, and this rect's
    /// own change marks dirty only when no child helper exists, because the child's callback covers
    /// that case.
    /// </summary>
    void OnRectTransformDimensionsChange()
    {
        InitChildTransformChangedDelegator();

        if (childRectTransformChangedDelegator == null)
        {
            dirty = true;
        }
    }

    void OnChildRectTransformDimensionsChange()
    {
        dirty = true;
    }

    void SetScale(Vector3 scale)
    {
        var oldPivot = ThisRectTransform.pivot;
        ThisRectTransform.pivot = new Vector2(ClampWidth ? 0.5f : oldPivot.x, ClampHeight ? 0.5f : oldPivot.y);
        ThisRectTransform.localScale = scale;
        ThisRectTransform.pivot = oldPivot;
    }

    void SetPosition(Vector2 position)
    {
        ThisRectTransform.localPosition = position;
    }

    bool dirty;
    void LateUpdate()
    {
        if (!dirty)
        {
            return;
        }
        // Cleared before rebuilding, so a change reported while Rebuild runs schedules another
        // pass next frame instead of being lost.
        dirty = false;
        // Checked on every pass because the first child may have changed since enable.
        InitChildTransformChangedDelegator();
        Rebuild();
    }

    void Rebuild()
    {
        var scaleRT = ScaledRectTransform;
        if(scaleRT == null)
        {
            return;
        }

        // Reset Size and position
        transform.localScale = Vector3.one;
        // Local copy of the position before the reset. The early exit and the unclamped axes
        // return to it, while the field this.initialPosition stays the baseline.
        var initialPosition = ThisRectTransform.localPosition;
        SetPosition(this.initialPosition);

        // Force Size and position Update
        LayoutRebuilder.ForceRebuildLayoutImmediate(ThisRectTransform);

        // Get the two screen rects
        Rect screenRect = scaleRT.RectTransformToWorldSpace();
        Rect referenceScreenRect = ReferenceTransform.RectTransformToWorldSpace();

        // Calculate the required scale offset
        float deltaXMin = referenceScreenRect.xMin - screenRect.xMin;
        // A positive delta means the measured rect sticks out past the reference on that side. For
        // example, reference x 0..100 and rect x -10..80 give deltaXMin 10 and deltaXMax -20.
        float deltaXMax = screenRect.xMax - referenceScreenRect.xMax;
        float deltaYMin = referenceScreenRect.yMin - screenRect.yMin;
        float deltaYMax = screenRect.yMax - referenceScreenRect.yMax;

        // Axis grows out of bounds currently
        bool horizontalGrow = deltaXMin > 0 || deltaXMax > 0;
        bool verticalGrow = deltaYMax > 0 || deltaYMin > 0;

        // Nothing to do!
        if (!horizontalGrow && !verticalGrow)
        {
            // No overflow on any side: keep the position from before this rebuild, at the unit
            // scale set above.
            SetPosition(initialPosition);
            return;
        }

        float verticalScaleOffset = 0;
        float horizontalScaleOffset = 0;

        if (horizontalGrow && ClampWidth)
        {
            // The returned shift is added to the max-side overflow and taken from the min-side
            // overflow. In the example above, the shift is 10, so deltaXMax becomes -10 and
            // deltaXMin becomes 0: the rect fits by moving alone, with no scaling.
            var moveDelta = MoveRectInAxisToFitRef(screenRect.center.x, referenceScreenRect.center.x, deltaXMax, deltaXMin);
            deltaXMax += moveDelta;
            deltaXMin -= moveDelta;

            if (deltaXMin > EPSILON || deltaXMax > EPSILON)
            {
                // Fraction of the width that still overflows after the move. For example, a rect
                // spanning -20..120 against 0..100 cannot gain from moving, and 40 over a width of
                // 140 gives about 0.286, so a scale of about 0.714 makes it 100 wide.
                horizontalScaleOffset = (deltaXMin + deltaXMax) * 1.0f / screenRect.width;
            }
        }

        if (verticalGrow && ClampHeight)
        {
            var moveDelta = MoveRectInAxisToFitRef(screenRect.center.y, referenceScreenRect.center.y, deltaYMax, deltaYMin);
            deltaYMax += moveDelta;
            deltaYMin -= moveDelta;

            if (deltaYMin > EPSILON || deltaYMax > EPSILON)
            {
                verticalScaleOffset = (deltaYMin + deltaYMax) * 1.0f / screenRect.height;
            }
        }

        // The larger demand of the two axes wins, so one uniform scale fits both; Min with 1 keeps
        // the rect from growing when the offset is zero or negative.
        float offset = Mathf.Max(verticalScaleOffset, horizontalScaleOffset);
        float shrinkScale = Mathf.Min(1.0f, 1.0f - offset);

        SetScale(new Vector3(shrinkScale, shrinkScale, 1));

        // Measured again because scaling changed the rect's bounds; the remaining deltas decide
        // the final shift.
        screenRect = scaleRT.RectTransformToWorldSpace();

        deltaXMin = referenceScreenRect.xMin - screenRect.xMin;
        deltaXMax = screenRect.xMax - referenceScreenRect.xMax;
        deltaYMin = referenceScreenRect.yMin - screenRect.yMin;
        deltaYMax = screenRect.yMax - referenceScreenRect.yMax;

        // Set position
        Vector2 delta = Vector2.zero;

        // Shifts inward by whatever overflow is left: overflow on the min side moves the rect
        // toward max, and overflow on the max side moves it back toward min.
        if (ClampWidth)
        {
            delta.x += Mathf.Max(deltaXMin, 0);
            delta.x -= Mathf.Max(deltaXMax, 0);
        }

        if (ClampHeight)
        {
            delta.y += Mathf.Max(deltaYMin, 0);
            delta.y -= Mathf.Max(deltaYMax, 0);
        }

        // Offsets are added to the captured baseline, not to the position from before this
        // rebuild.
        var finalPosition = this.initialPosition + delta;

        // Unclamped axes keep the position they had before this rebuild.
        if(!ClampWidth)
        {
            finalPosition.x = initialPosition.x;
        }
        if(!ClampHeight)
        {
            finalPosition.y = initialPosition.y;
        }

        SetPosition(finalPosition);
    }

    /// <summary>
    /// The summed overflows equal the rect's size minus the reference size. The result first moves
    /// the rect's center onto the reference center. When the rect is smaller, it moves back by half
    /// the spare room, so it shifts only enough to come inside. Example: center 35, reference
    /// center 50, overflows 10 and -20: the spare room is 10, so the shift of 15 becomes 10 and the
    /// left edge lands on the reference edge.
    /// </summary>
    static float MoveRectInAxisToFitRef(float center, float refCenter, float deltaMin, float deltaMax)
    {
        float delta = deltaMax + deltaMin;
        float scaledRectCenterOffset = center - refCenter;
        float refRectCenterOffset = 0.0f;
        refRectCenterOffset -= scaledRectCenterOffset;
        if (delta < 0)
        {
            var dir = delta / 2.0f;
            dir *= Mathf.Sign(scaledRectCenterOffset);
            refRectCenterOffset -= dir;
        }
        return refRectCenterOffset;
    }
}

/// <summary>
/// Helper added to the watched child. It forwards Unity's dimension-change callback as an event,
/// but only while the helper is active and enabled.
/// </summary>
class RectTransformDimensionsChangeDelegator : MonoBehaviour
{
    public event System.Action OnRectTransformDimensionsChanged;

    void OnRectTransformDimensionsChange()
    {
        if(isActiveAndEnabled)
        {
            OnRectTransformDimensionsChanged?.Invoke();
        }
    }
}
