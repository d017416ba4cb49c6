/*
 * Keeps a UI element over the bound landing spot. Each frame, Update projects the spot's world
 * position through Camera.main to screen space, converts it into the canvas rect's local space and
 * places the element there. The canvas and rect references are cached on enable.
 */
using TelroDex;
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;

public class LandingSpotWorldToScreenPosition : InitializationBehaviour
{
    [Injected]
    private IBinding<LandingSpot> landingSpotBinding;

    private Canvas canvas;
    private RectTransform canvasRect;
    private RectTransform rectTransform;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(), 
            GetService(out landingSpotBinding));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        canvas = GetComponentInParent<Canvas>();
        canvasRect = canvas.GetComponent<RectTransform>();
        rectTransform = GetComponent<RectTransform>();
    }

    private void Update()
    {
        var screenPos = Camera.main.WorldToScreenPoint(landingSpotBinding.Data.transform.position);

        Vector2 canvasPos;
        // Screen Space Overlay canvases need a null camera for this conversion, while other render
        // modes use the canvas's own worldCamera.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPos, canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera, out canvasPos);

        rectTransform.localPosition = canvasPos;
    }
}
