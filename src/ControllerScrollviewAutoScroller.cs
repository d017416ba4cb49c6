/*
 * Keeps the selected item in view inside the ScrollRect on this object while a controller is the
 * last pointer type used. When the injected selection binding changes, OnServiceChanged works out
 * a target vertical normalized position from where the selected item sits between the first and
 * last active selectables. LateUpdate then eases the scroll rect toward that target with
 * SmoothDamp, or jumps straight to it when there is no previous selection. Remembered selections
 * are cleared on disable, so the first selection after re-enabling is applied instantly.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using Rewired;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A very late execution order makes this LateUpdate write the scroll position after other scripts'
/// LateUpdate calls that frame.
/// </summary>
[DefaultExecutionOrder(30000)]
public class ControllerScrollviewAutoScroller : InitializationBehaviour
{
    [Injected]
    IBinding<RewiredSelectable> selectedSelectableBinding;
    [SerializeField] float smoothTime = 0.2f;

    /// <summary>
    /// A null lastSelected marks a first selection, or a switch to other content. Both
    /// OnServiceChanged and LateUpdate treat that as "jump without smoothing".
    /// </summary>
    PoolableReference<RewiredSelectable> lastSelected = new PoolableReference<RewiredSelectable>();
    PoolableReference<RewiredSelectable> currentSelected = new PoolableReference<RewiredSelectable>();

    ScrollRect scrollRect;
    /// <summary>
    /// Target in ScrollRect normalized units, where 1 is the top and 0 the bottom; velocity carries
    /// SmoothDamp's state between frames.
    /// </summary>
    float desiredVerticalNormalizedPosition;
    float velocity;
    RewiredSelectable[] allSelectables;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            GetService(out selectedSelectableBinding)
            );

        scrollRect = GetComponent<ScrollRect>();

        velocity = 0;
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        desiredVerticalNormalizedPosition = scrollRect.verticalNormalizedPosition;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        lastSelected.Set(null);
        currentSelected.Set(null);
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        if(PointerTypeManager.instance.LastPointerType != PointerTypeManager.PointerType.CONTROLLER)
        {
            return;
        }
        if (!selectedSelectableBinding.IsBound)
        {
            return;
        }
        if (scrollRect == null)
        {
            return;
        }

        // Inactive children are included so a previous selection that is only hidden still counts
        // as part of this list; only active ones are used for positioning.
        allSelectables = scrollRect.content.GetComponentsInChildren<RewiredSelectable>(true);

        var activeSelectables = allSelectables.Where(x => x.isActiveAndEnabled);  // filter out inactive selectables (MoveAPartnerUI)
        var selectablesCount = activeSelectables.Count();

        // No changes on empty content.
        if(selectablesCount == 0)
        {
            return;
        }

        var current = currentSelected.Get();
        // If the previous selection belongs to other content, lastSelected is cleared so the new
        // target is applied instantly instead of animated.
        if(current != null && !allSelectables.Any(x => x == current))
        {   // This means we moved from one sort of tab to anoter -> we want to stop interpolating the scrollrect
            lastSelected.Set(null);
        }
        else
        {
            lastSelected.Set(current);
        }

        current = selectedSelectableBinding.Data;
        currentSelected.Set(current);

        // activeSelectables is a lazy LINQ query, so Count, First and ElementAt each run the
        // isActiveAndEnabled filter again.
        var indexOfSelectableInArray = activeSelectables.IndexOf(x => x == current);
        var endIndex = selectablesCount - 1;

        // No list element selected
        if(indexOfSelectableInArray == -1)
        {
            return;
        }
        // first child
        if (indexOfSelectableInArray == 0)
        {
            // The end items snap to the exact top or bottom, so the list reaches its full extent
            // rather than stopping at the edge item's center.
            desiredVerticalNormalizedPosition = 1.0f;
            return;
        }
        // last child
        if (indexOfSelectableInArray == endIndex)
        {
            desiredVerticalNormalizedPosition = 0.0f;
            return;
        }

        RewiredSelectable firstSelectable = activeSelectables.First();
        RewiredSelectable lastSelectable = activeSelectables.ElementAt(endIndex);
        RewiredSelectable currentSelectable = activeSelectables.ElementAt(indexOfSelectableInArray);

        float firstSelectableCenterY = (firstSelectable.transform as RectTransform).RectTransformToWorldSpace().center.y;
        float lastSelectableCenterY = (lastSelectable.transform as RectTransform).RectTransformToWorldSpace().center.y;
        float currentSelectableCenter = (currentSelectable.transform as RectTransform).RectTransformToWorldSpace().center.y;

        // InverseLerp gives how far the current center lies from the first center toward the last;
        // subtracting from 1 maps the first item to the top and the last to the bottom. Example:
        // first at y=500, last at y=100 and current at y=400 give 0.25, so the target is 0.75.
        desiredVerticalNormalizedPosition = 1.0f - Mathf.InverseLerp(
            firstSelectableCenterY,
            lastSelectableCenterY,
            currentSelectableCenter
            );

        // With no previous selection, the position is written now and the layout rebuilt so the
        // content is placed in this frame.
        if(lastSelected.Get() == null)
        {   // An initial selection, so set everything instant
            scrollRect.verticalNormalizedPosition = desiredVerticalNormalizedPosition;
            scrollRect.Rebuild(CanvasUpdate.PostLayout);
        }
    }

    void LateUpdate()
    {
        if(PointerTypeManager.instance.LastPointerType != PointerTypeManager.PointerType.CONTROLLER)
        {
            return;
        }

        // Stops once within 0.001 of the target, so no further damping steps or frame rate
        // requests are made for changes too small to matter.
        if(Mathf.Abs(desiredVerticalNormalizedPosition - scrollRect.verticalNormalizedPosition) < 0.001)
        {
            return;
        }

        if(lastSelected.Get() == null)
        {   // Skip one frame ignore without smoothing because of potential layout rebuild-
            scrollRect.verticalNormalizedPosition = desiredVerticalNormalizedPosition;
            return;
        }

        // Asks for a high frame rate slightly longer than the smoothing time so the damped motion
        // renders smoothly; the velocity field carries the motion across frames.
        FrameRateController.RequestHighFPSForSeconds(smoothTime + 0.1f);
        scrollRect.verticalNormalizedPosition = Mathf.SmoothDamp(scrollRect.verticalNormalizedPosition, desiredVerticalNormalizedPosition, ref velocity, smoothTime);
    }
}
