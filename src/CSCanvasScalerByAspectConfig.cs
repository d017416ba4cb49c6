/*
 * Stores an animation curve and a minimum scale (default 0.5) as asset data and exposes both
 * read-only; nothing here evaluates them.
 */
using UnityEngine;

using ZALVETIA.Essentials;
using System.Runtime.CompilerServices;

using Rewired;

public class CSCanvasScalerByAspectConfig : ScriptableObject
{
    [SerializeField] AnimationCurve uiScaleByAspect;
    public AnimationCurve UIScaleByAspect { get { return uiScaleByAspect; } }

    public float MinScale { get { return minScale; } }
    [SerializeField] float minScale = 0.5f;
}
