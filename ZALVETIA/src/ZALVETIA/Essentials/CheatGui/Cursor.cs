using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// A mutable struct, so it is copied on assignment and when passed by value. Callers must hold
	/// it in a variable and pass it by ref, or the advanced y is lost.
	/// </summary>
	public struct Cursor
	{
		public Rect LastRect { get; private set; }

		/// <summary>
		/// The current x position of the cursor
		/// </summary>
		public float x;

		/// <summary>
		/// The current Y position of the cursor
		/// </summary>
		public float y;

		/// <summary>
		/// The current width of the cursor
		/// </summary>
		public float width;

		/// <summary>
		/// Indents both the cursor's x position and width
		/// </summary>
		public void Indent(float offset)
		{
			x += offset;
			width -= offset;
		}

		/// <summary>
		/// Allocates a rect for a text in a style
		/// </summary>
		public Rect Allocate(GUIStyle style, string text)
		{
			GUIContent content = GUIContent.none;
			if (!string.IsNullOrEmpty(text))
				content = new GUIContent(text);

			// The height is measured at the current width, so wrapped text grows taller after an
			// Indent narrows the cursor.
			return Allocate(style.CalcHeight(content, width));
		}

		/// <summary>
		/// Allocates a rect for a GUIContent in a style
		/// </summary>
		public Rect Allocate(GUIStyle style, GUIContent content = null)
		{
			if (content == null)
				content = GUIContent.none;

			return Allocate(style.CalcHeight(content, width));
		}

		public Rect Allocate(float height = 0.0f)
		{
			// LastRect is replaced on every allocation, including zero-height ones.
			LastRect = new Rect(x, y, width, height);
			y += height;
			return LastRect;
		}

		/// <summary>
		/// Creates a vertical space at the current position
		/// </summary>
		public void Space(float unscaledSpace)
			=> CheatGui.Space(ref this, unscaledSpace);

		/// <summary>
		/// Creates a property-sized vertical space at the current position
		/// </summary>
		public void PropertySpace()
			=> CheatGui.PropertySpace(ref this);

		/// <summary>
		/// Creates the rect for a background
		/// </summary>
		public Rect Background(float bottom)
		{
			// The height is negative if bottom lies above the current y.
			return new Rect(x, y, width, bottom - y);
		}
	}
}
