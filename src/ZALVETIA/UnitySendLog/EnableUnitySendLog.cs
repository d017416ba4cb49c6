/*
 * Ties the log viewer to this component's enable state: OnEnable shows the viewer at once or adds
 * one to its Ctrl+L key counter, and OnDisable takes that one back in DefaultKey mode.
 */
using UnityEngine;
 
namespace ZALVETIA.UnitySendLog {
 
	public class EnableUnitySendLog : MonoBehaviour {
		public enum OpenEventType {
			Disabled,
			OnEnable,
			DefaultKey,
		}
		[SerializeField] private OpenEventType openSendLog = OpenEventType.DefaultKey;
 
		public void OnEnable() {
			switch (openSendLog) {
				case OpenEventType.OnEnable:
					UnitySendLog.Show();
					break;
				
				case OpenEventType.DefaultKey:
					UnitySendLog.EnableWithDefaultKey(true);
					break;
				
				default:
				break;
			}
		}
 
		public void OnDisable() {
			if (!UnitySendLog.DoesInstanceExist() ) { 
				return;
			}
			if (openSendLog == OpenEventType.DefaultKey) {
				UnitySendLog.EnableWithDefaultKey(false);
			}
		}
	}
}
