/*
 * Draws a rubber-band line from the brick being dragged to the snapped cursor, and publishes the
 * on-screen drag distance in centimetres through a float binding. The brick translator's start and
 * end events switch a translating flag, and LateUpdate does the per-frame work only while that
 * flag is set. The line starts at the grid-aligned or raw manipulation position plus an offset. It
 * ends where the cursor ray meets a camera-facing plane through that position, and it is shown
 * only beyond minDistance_WS.
 */
using System.Collections;
using System.Collections.Generic;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using Shapes;
using ZALVETIA.GameSDK.Cursor;
using UnityEngine;

/// <summary>
/// A high execution order makes this LateUpdate run after components with lower order values.
/// </summary>
[DefaultExecutionOrder(32000)]
public class BrickTranslationRubberBandVisualizer : InitializationBehaviour
{
    [SerializeField] private float minDistance_WS = 30.0f; // the rubberband will be hidden if closer to the source object position
    [SerializeField] private Vector3 startPointOffset_WS = Vector3.zero; // relative to the main brick position

    [SerializeField] private bool useGridAlignedSourcePosition = true; // if true, Input position will be taken from brick grid aligned behavior

    [Injected] private CursorPositionSnapper cursorPositionSnapper;
    [Injected] private BrickTranslator2 brickTranslator;
    [Injected] private RootBinding<float> distanceBinding;
    [SerializeField] private string distanceBindingName;

    [SerializeField] private GameObject visualsParent;
    [SerializeField] private Line lineRenderer;

    private Camera camera;
    private bool translating;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(), GetService(out brickTranslator), GetService(out cursorPositionSnapper), GetService(out distanceBinding, distanceBindingName));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        brickTranslator.TranslateStarted += BrickTranslator_TranslateStarted;
        brickTranslator.TranslateEnded += BrickTranslator_TranslateEnded;

        camera = Camera.main;
        visualsParent.SetActive(false);
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        brickTranslator.TranslateStarted -= BrickTranslator_TranslateStarted;
        brickTranslator.TranslateEnded -= BrickTranslator_TranslateEnded;
    }

    private void BrickTranslator_TranslateStarted(IEnumerable<Brick> bricks)
    {
        // Clears the published distance at drag start, before the first LateUpdate writes a new
        // value.
        distanceBinding.SetImmediate(0.0f);
        translating = true;
    }

    private void BrickTranslator_TranslateEnded(IEnumerable<Brick> bricks, bool cancelled)
    {
        // Also reached from LateUpdate when the translator's meta is invalid, which stops later
        // frames until the next TranslateStarted.
        visualsParent.SetActive(false);
        translating = false;
    }
    
    private void LateUpdate()
    {
        if (!translating) { return; }

        if (translating && brickTranslator.Meta.Valid)
        {
            Vector3 sourcePos = useGridAlignedSourcePosition ? brickTranslator.Meta.ManipulationMeta.CurrentAlignedManipulationPosition_Visual_WS : brickTranslator.Meta.ManipulationMeta.CurrentManipulationPosition_Visual_WS;
            Vector3 sourceVisualWithOffset = sourcePos + startPointOffset_WS;

            // Line endpoints are set in the line's local space, so world positions are converted
            // through its transform.
            lineRenderer.Start = lineRenderer.transform.InverseTransformPoint(sourceVisualWithOffset);

            // The plane faces the camera and passes through the brick, so the end point stays at
            // the brick's depth under the cursor.
            Plane plane = new Plane(sourcePos - camera.transform.position, sourcePos);
            Ray r = camera.ScreenPointToRay(cursorPositionSnapper.SnappedCursorPosition_SS);
            plane.Raycast(r, out float d);
            Vector3 end = r.origin + r.direction * d;

            lineRenderer.End = lineRenderer.transform.InverseTransformPoint(end);
            // For example, with minDistance_WS at 30, an end point 20 units from the brick keeps
            // the band hidden.
            visualsParent.SetActive(Vector3.Distance(end, sourcePos) > minDistance_WS);

            Vector2 delta = camera.WorldToScreenPoint(sourcePos).XY() - cursorPositionSnapper.SnappedCursorPosition_SS;
            // The pixel distance is converted to centimetres; 300 pixels at 100 dots per
            // centimetre gives 3.
            distanceBinding.SetImmediate(delta.magnitude / ScreenDimension.GetDotsPerCentimeter());
        }
        else
        {
            BrickTranslator_TranslateEnded(null, false);
        }
    }
}
