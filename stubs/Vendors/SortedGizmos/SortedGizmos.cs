// Stands in for the SortedGizmos editor utility (global namespace): gizmo cubes drawn depth-sorted in a
// batch. Plain: holds the colour; nothing is drawn, as no scene view exists.
using UnityEngine;

public static class SortedGizmos
{
    public static Color color = Color.white;

    public static void DrawCube(Vector3 center, Vector3 size)
    {
    }

    public static void DrawCube(Vector3 center, Quaternion rotation, Vector3 size)
    {
    }

    public static void BatchCommit()
    {
    }
}
