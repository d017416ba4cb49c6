using ZALVETIA.Essentials;
using UnityEngine;


public class LineDiagramTest : MonoBehaviour
{
	public CSDebugLineDiagram lineDiagram;
	public CSDebugLineDiagramLine line;

	public float interval = .1f;
	private float currentTime;

	// Update is called once per frame
	void Update()
	{
		currentTime += Time.deltaTime;

		if (currentTime < interval) {
			return;
		}

		// Subtracting keeps the overshoot, so samples stay on the interval grid when a frame runs
		// long.
		currentTime -= interval;

		// The integer overload excludes the maximum, giving -50 to 49.
		line.Line.AddLast(Random.Range(-50, 50));

	}

	void OnGUI()
	{
		// Only draw on repaint to avoid double drawing.
		if (Event.current.type != EventType.Repaint)
		{
			return;
		}
		
		lineDiagram.OnGUI_DrawLine(line, out var start);
		// Trims entries before the first one drawn.
		line.RemoveSkippedEntries(start);
	}
}
