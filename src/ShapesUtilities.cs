/*
 * Scrolls the dash pattern of a list of lines each frame, using real time so the animation ignores
 * the time scale. UILineEndpoint is an empty marker component that also runs in edit mode.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using Shapes;
using UnityEngine;

public class ShapesLineOffsetAnimator : InitializationBehaviour
{
    [SerializeField] List<Line> lines;
    [SerializeField] float unitsPerSecond = 10;

    void Update()
    {
        if (lines == null)
        {
            return;
        }

        double time = Time.realtimeSinceStartupAsDouble;

        foreach (var item in lines)
        {
            // Keeps only the fractional part of units times seconds; for example, 10 units at
            // 12.34 s gives 0.4. Negative speeds yield values in (-1, 0] because % keeps the sign.
            item.DashOffset = (float)((unitsPerSecond * time) % 1);
        }
    }
}

[ExecuteInEditMode]
public class UILineEndpoint : MonoBehaviour
{
}
