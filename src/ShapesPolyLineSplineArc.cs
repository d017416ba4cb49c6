/*
 * Runs in both edit and play mode and only stores control-point objects and a point count, default
 * five.
 */
using System.Collections.Generic;
using UnityEngine;
using Shapes;
using ZALVETIA.Essentials;

[ExecuteAlways]
public class ShapesPolyLineSplineArc : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> controlPoints = new List<GameObject>();
    [SerializeField]
    private int numberOfPoints = 5;
}
