using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One series of a CSDebugLineDiagram: samples are appended at the end, the oldest first.
/// </summary>
[Serializable]
public class CSDebugLineDiagramLine
{
	public Color color = Color.green;

	public LinkedList<float> Line { get; } = new LinkedList<float>();

	/// <summary>
	/// Drops the samples before start, e.g. those that no longer fit the diagram. A null start
	/// keeps everything.
	/// </summary>
	public void RemoveSkippedEntries(LinkedListNode<float> start)
	{
		if (start == null || start.List != Line)
		{
			return;
		}
		while (Line.First != start)
		{
			Line.RemoveFirst();
		}
	}
}
