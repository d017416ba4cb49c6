using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An on-screen debug graph drawn with IMGUI: the newest samples of a line, one point every
/// pixelsPerSample from the right edge, with values from minValue (bottom) to maxValue (top).
/// </summary>
[Serializable]
public class CSDebugLineDiagram
{
	public Rect rect = new Rect(10, 10, 300, 100);
	public float minValue = -50;
	public float maxValue = 50;
	public float pixelsPerSample = 3;

	/// <summary>
	/// Draws inside OnGUI. start is the oldest sample that was drawn (null for an empty line).
	/// </summary>
	public void OnGUI_DrawLine(CSDebugLineDiagramLine line, out LinkedListNode<float> start)
	{
		GUI.Box(rect, GUIContent.none);
		int fitting = Mathf.Max(1, Mathf.FloorToInt(rect.width / pixelsPerSample));
		start = line.Line.Last;
		for (int i = 1; i < fitting && start != null && start.Previous != null; i++)
		{
			start = start.Previous;
		}

		Color color = GUI.color;
		GUI.color = line.color;
		float x = rect.xMax - (line.Line.Count < fitting ? line.Line.Count : fitting) * pixelsPerSample;
		for (var node = start; node != null; node = node.Next, x += pixelsPerSample)
		{
			float y = rect.yMax - Mathf.InverseLerp(minValue, maxValue, node.Value) * rect.height;
			GUI.DrawTexture(new Rect(x, y - 1, pixelsPerSample, 2), Texture2D.whiteTexture);
		}
		GUI.color = color;
	}
}
