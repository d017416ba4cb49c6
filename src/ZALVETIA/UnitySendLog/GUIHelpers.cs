/*
 * Touch extensions that turn a touch into top-down GUI coordinates and into a frame-rate-adjusted
 * movement.
 */
using UnityEngine;
 
namespace ZALVETIA.UnitySendLog {
 
	public static class GUIHelpers {
		public static Vector2 GetGUIPosition(this Touch aTouch) {
			Vector2 guiPos = aTouch.position;
			guiPos.y = Screen.height - guiPos.y;
			return guiPos;
		}
 
		public static Vector2 FixedTouchDelta (this Touch aTouch) {
			// A frame of 0.02 s over a touch step of 0.01 s doubles the delta; a zero or
			// non-finite ratio leaves it unchanged.
			float fixTime = Time.deltaTime / aTouch.deltaTime;
			if ((fixTime == 0f) || float.IsNaN(fixTime)  || float.IsInfinity(fixTime)  ) {
				fixTime = 1f;
			}
			
			return aTouch.deltaPosition * fixTime;
		}
	}
}
