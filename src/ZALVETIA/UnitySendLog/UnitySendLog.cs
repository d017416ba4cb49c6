/*
 * Runs an in-game log viewer and uploader as a singleton component. A static load hook copies the
 * last run's log aside and creates a logger before any scene loads; the instance later reads the
 * saved password and builds the list of extra files. While the viewer is hidden, Update opens it
 * on Ctrl+L or a two-finger hold, but only while some caller has raised the default-key counter.
 * Once open, OnGUI draws under a scaled matrix either a log panel, whose label heights and offsets
 * are computed incrementally and cached in the logger's message lists, or a send panel that hands
 * the logger to the connection client and shows its reply. Opening and closing also adds and
 * removes a cursor-unlock callback in the shared config.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using Config_Essentials = ZALVETIA.Essentials.Config_Essentials;

namespace ZALVETIA.UnitySendLog {

	/// <summary>
	/// The static entry points check DoesInstanceExist before touching Instance, and when there is
	/// no instance they log a warning instead.
	/// </summary>
	public class UnitySendLog : SingletonMonoBehaviour<UnitySendLog> {
		#region settable in editor
		[SerializeField] private string port = "3381";
		[SerializeField] private string serverIp = "logserver.example";
		/// <summary>
		/// When this is non-empty, the password field is hidden and uploads use this value; the
		/// typed password is then neither used nor saved to PlayerPrefs.
		/// </summary>
		[SerializeField] [Tooltip("If you enter the password here the user will not have to enter it")] private string serverPW = "";
		public string ApplicationName;
		[Tooltip("Paths of files in PersistentData directory to send")] 
		public List<string> additionalFilesToSend;
		/// <summary>
		/// Seconds, measured on real time, that two fingers must stay down before the viewer opens.
		/// </summary>
		public float touchTimeToActivate = 4f;
		/// <summary>
		/// GUI matrix scale for the panels; the log area switches to uiScaleLogText while it draws
		/// and then switches back.
		/// </summary>
		public float uiScale = 2f;
		public float uiScaleLogText = 1f;
		#endregion settable in editor

		#region button positioning
		/// <summary>
		/// The layout values below are fractions of _uiWidth and _uiHeight, which are the screen
		/// size divided by the active scale; fields left unset start at 0.
		/// </summary>
		private float CloseButtonLeft = 0.85f;
		private float CloseButtonTop = 0.9f;
		#endregion button positioning
		#region log positioning
		private float ShowLogLeft = 0.85f;
		private float ShowLogTop = 0.7f;
		/// <summary>
		/// Left at 0, so the log box starts at the top-left corner and spans 85% of the width.
		/// </summary>
		private float ShowLogBoxLeft;
		private float ShowLogBoxTop;
		private float ShowLogBoxWidth = 0.85f;
		private float ShowLogBoxHeight = 1f;
		private float ShowLogToggleBoxLeft = 0.85f;
		private float ShowLogToggleBoxTop = 0.8f;
		private float ShowLogToggleBoxWidth = 0.15f;
		private float ShowLogToggleBoxHeight = 0.05f;
 
		#endregion log positioning
		#region settings positioning
		private float SettingsBoxLeft = 0.6f;
		private float SettingsBoxTop;
		private float SettingsBoxWidth = 0.4f;
		private float SettingsBoxHeight = 0.25f;
		private float SettingsPwLeft = 0.65f;
		private float SettingsPwTop;
		private float SettingsSendLeft = 0.65f;
		private float SettingsSendTop = 0.1f;
		private float ResponseLeft = 0.79f;
		private float ResponseTop = 0.07f;
		#endregion settings positioning
 
		//additional files to send
		[NonSerialized] internal List<SendLogFile> _additionalFilesToSend = new List<SendLogFile>();
		/// <summary>
		/// One extra file to upload; the single-name constructor sets no UTF-8 header and an empty
		/// server prefix.
		/// </summary>
		public struct SendLogFile {
			public string name;
			public bool appendUTF8HeaderToFile;
			public string serverFilenamePrefix;
 
			public SendLogFile (string name) {
 
				this.name = name;
 
				//defaults:
				appendUTF8HeaderToFile  = false;
				serverFilenamePrefix = "";
			}
		}
 
		#region variables
		private float ButtonTextSize;
		/// <summary>
		/// These two flip together on the top button, so the log panel and the send panel
		/// alternate, starting with the log.
		/// </summary>
		private bool _debugShowLogOn = true;
		private bool _debugSendOn = false;
		private bool _showPreviousLog = false;
		private bool _sendButtonEnable = true;
		/// <summary>
		/// Static so OnLoad can create it before any instance exists; OnLoad's guard stops it from
		/// being set up a second time.
		/// </summary>
		private static UnitySendLogLogger logger;
 
		private Vector2 scrollPosition;
		/// <summary>
		/// Per-list caches for CalcScrollLableSizes: the summed label height, and how many entries
		/// already have their height and offset set.
		/// </summary>
		private int totalCurrentScrollHeight;
		private int totalPreviousScrollHeight;
		private int finishedCurrentEntries = 0;
		private int finishedPreviousEntries = 0;
 
		private string _serverPw = "";
 
		private string _response = "Response";
 
		private UnitySendLogConnectionClient connectionClient = new UnitySendLogConnectionClient();
		/// <summary>
		/// All styles are created on the first OnGUI pass, since GUI.skin is only available inside
		/// OnGUI.
		/// </summary>
		private GUIStyle guiStyleLable;
		private GUIStyle guiStyleLog_Info;
		private GUIStyle guiStyleLog_Warning;
		private GUIStyle guiStyleLog_Error;
		private GUIStyle guiStyleLog_Bgrd;
		private GUIStyle guiStyleButton;
		private GUIStyle guiStyleTextField;
		private GUIStyle guiStyleLogHeader;
 
		//variables for touch opening
		private Vector2[] touchStartPositions = new Vector2[2];
		private Vector2[] requiredTouchSpotTolerance = new Vector2[2];
		/// <summary>
		/// Last seen state of both fingers, refreshed only on frames with exactly two touches down;
		/// their start positions are kept in touchStartPositions.
		/// </summary>
		private Touch[] currentTouches = new Touch[2];
		#endregion variables
 
		#region show-logic
		private bool _showGui;
		/// <summary>
		/// 0 means no hold is in progress and a positive value is the hold's start time; -1 marks a
		/// hold broken by moving too far, and it stays so until the finger count changes or a
		/// finger ends.
		/// </summary>
		private float touchTime;
		// debug window position/size variables
		private float _uiWidth;
		private float _uiHeight;
		/// <summary>
		/// Runs before the splash screen, so the last session's log is copied aside before the new
		/// logger is created with the same persistent path.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
		public static void OnLoad() {
			if (logger != null) {
				return;
			} 
 
			// persistent path to save log file
			string logPath = Application.persistentDataPath;
 
			//save previous log
			UnitySendLogSaver.SetPaths(logPath);
			UnitySendLogSaver.CopyCurrentLogToPreviousLog();
 
			//sets up an instance to store debug messages to a list
			logger = new UnitySendLogLogger(logPath);
		}
 
		/// <summary>
		/// Sets to the current value are ignored, so the callback is added or removed once per real
		/// change; adding the delegate twice would leave a copy behind that a single -= does not
		/// remove.
		/// </summary>
		private bool showGui {
			get { return _showGui; }
			set {
				if (_showGui == value) {
					return;
				}
				if (value) {
					// While the viewer is open, IsMouseCursorActive, which returns true, takes
					// part in the shared config's cursor-unlock evaluation.
					Config_Essentials.mouseHardwareCursorForceUnlockedEval += IsMouseCursorActive;
				}
				else {
					Config_Essentials.mouseHardwareCursorForceUnlockedEval -= IsMouseCursorActive;
				}
				_showGui = value;
 
				// Each opening starts with a fresh response label and an enabled send button.
				if (_showGui) {
					//send Log Button reset
					_response = "Response";
					_sendButtonEnable = true;
				}
			}
		}
		protected override void Awake() {
			base.Awake();
			// Restores the password saved by the last SendLog; PlayerPrefs gives an empty string
			// when none was saved.
			_serverPw = ""+PlayerPrefs.GetString("DebugLogServerPassword");
 
			// Example: "save/data.json" becomes the persistent data path joined with
			// save/data.json.
			foreach (var name in additionalFilesToSend) {
				_additionalFilesToSend.Add(new SendLogFile(System.IO.Path.Combine(Application.persistentDataPath, name)));
			}
		}
		#endregion show-logic
 
		/// <summary>
		/// A count rather than a flag: each enabling caller adds one and each disabling caller
		/// takes one away, so the triggers stay live until the last caller disables them.
		/// </summary>
		private int defaultKeyEnabled;
		public static void EnableWithDefaultKey (bool on) {
			if (!SingletonMonoBehaviour<UnitySendLog>.DoesInstanceExist()) {
				Debug.LogWarning("No UnitySendLog present");
				return;
			}
 
			if (on) {
				SingletonMonoBehaviour<UnitySendLog>.Instance.defaultKeyEnabled ++;
			} else {
				// The count never goes below zero; a disable without a matching enable only logs a
				// warning.
				if (SingletonMonoBehaviour<UnitySendLog>.Instance.defaultKeyEnabled == 0) {
					Debug.LogWarning("UnitySendLog: Can not disable with default key before enable");
					return;
				}
				SingletonMonoBehaviour<UnitySendLog>.Instance.defaultKeyEnabled --;
			}
		}
 
		private void Update() {
			// The triggers are polled only while the viewer is hidden, so holding Ctrl+L or two
			// fingers after it opens does nothing more.
			if (!showGui && defaultKeyEnabled > 0) {
				var ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
				if (ctrl && Input.GetKey(UnityEngine.KeyCode.L)) {
					showGui = true;
				}
 
				if (Input.touchSupported) {
						ProcessForTouchDisplay();
				}
			}
 
			// The previous log is loaded the first time it is shown; while its list stays empty,
			// PreparePreviousLog is called again each frame.
			if (_showPreviousLog == true) {
				if (logger.previousLogMessages.Count == 0) {
					logger.PreparePreviousLog();
				}
			}
		}
 
		#region show OnGui elements depending on showGui BOOL
		/// <summary>
		/// Tracks a two-finger hold: the first frame with two touches records the time and the
		/// start positions, a later two-finger frame at least touchTimeToActivate seconds on opens
		/// the viewer, and any other finger count resets the hold. With the default of 4 s, fingers
		/// down at 10.0 s open the viewer on the first two-finger frame at or after 14.0 s.
		/// </summary>
		void ProcessForTouchDisplay() {
			int fingerCount = Input.touchCount;
			if (fingerCount == 2 && touchTime == 0f) {
				touchTime = Time.realtimeSinceStartup;
				touchStartPositions[0] = Input.GetTouch(0).position;
				touchStartPositions[1] = Input.GetTouch(1).position;
			}
			else if (touchTime > 0f && Time.realtimeSinceStartup - touchTime >= touchTimeToActivate && fingerCount == 2) {
				showGui = true;
				touchTime = 0f;
			}
			else if (fingerCount != 2){
				//reset
				touchTime = 0f;
			}
 
			if (fingerCount == 2) {
				currentTouches[0] = Input.GetTouch(0);
				currentTouches[1] = Input.GetTouch(1);
			}
 
			try {
				if (Input.touchCount == 2) {
					// The tolerance and release checks run only when at least one finger is not
					// stationary.
					if (currentTouches[0].phase != TouchPhase.Stationary || currentTouches[1].phase != TouchPhase.Stationary) {
 
						//touchpoint wanders out of tollerance range
						if (Input.touchCount >= 1) {
							// Moving either finger more than 200 pixels on one axis from its start
							// sets touchTime to -1, which blocks opening until the hold is reset.
							if (Math.Abs(touchStartPositions[0].x - currentTouches[0].position.x) > 200 || Math.Abs(touchStartPositions[0].y - currentTouches[0].position.y) > 200) {
								touchTime = -1f;
							}
						}
 
						if (Input.touchCount >= 2) {
							if (Math.Abs(touchStartPositions[1].x - currentTouches[1].position.x) > 200 || Math.Abs(touchStartPositions[1].y - currentTouches[1].position.y) > 200) {
								touchTime = -1f;
							}
						}
 
						//released touchpoint
						if (Input.touchCount >= 2) {
							// A lifted finger clears the hold, so the next two-finger frame starts
							// timing again.
							if (currentTouches[0].phase == TouchPhase.Ended || currentTouches[1].phase == TouchPhase.Ended) {
								touchTime = 0;
							}
						}
					}
				}
			}
			catch (IndexOutOfRangeException e) {
				Debug.Log(e);
			}
		}
 
		/// <summary>
		/// Goes through the showGui setter, so if the viewer was closed, opening it also resets the
		/// send state.
		/// </summary>
		public static void Show () {
			if (!SingletonMonoBehaviour<UnitySendLog>.DoesInstanceExist()) {
				Debug.LogWarning("No UnitySendLog present");
				return;
			}
			SingletonMonoBehaviour<UnitySendLog>.Instance.showGui = true;
		}
		
		/// <summary>
		/// Flips visibility through the same setter, so the cursor callback and the send reset
		/// follow.
		/// </summary>
		public static void Toggle() {
			if (!SingletonMonoBehaviour<UnitySendLog>.DoesInstanceExist()) {
				Debug.LogWarning("No UnitySendLog present");
				return;
			}
			SingletonMonoBehaviour<UnitySendLog>.Instance.showGui = !SingletonMonoBehaviour<UnitySendLog>.Instance.showGui;
		}
 
		void OnGUI() {
			if (!showGui) {
				return;
			}
 
			// The depth and matrix are saved here and restored at the end, so GUI code drawn later
			// is not affected.
			var _oldDepth = GUI.depth;
			GUI.depth = 0;
 
			// Only guiStyleButton is checked, because all the styles are created together.
			if (guiStyleButton == null ) {
				guiStyleButton = new GUIStyle(GUI.skin.button);
				guiStyleTextField = new GUIStyle(GUI.skin.textField);
				guiStyleLogHeader = new GUIStyle(GUI.skin.toggle);
				guiStyleLable = new GUIStyle(GUI.skin.label);
				guiStyleLog_Info = new GUIStyle(GUI.skin.label);
				guiStyleLog_Warning = new GUIStyle(GUI.skin.label);
				SetStyleTextColor(guiStyleLog_Warning, Color.yellow);
				guiStyleLog_Error = new GUIStyle(GUI.skin.label);
				SetStyleTextColor(guiStyleLog_Error, Color.red);
				guiStyleLog_Bgrd = new GUIStyle(GUI.skin.box);
			}
			guiStyleLogHeader.fontSize = (int) ButtonTextSize;
			guiStyleButton.fontSize = (int) ButtonTextSize;
			guiStyleTextField.fontSize = (int) ButtonTextSize;
 
			var orgMatrix = GUI.matrix;
			// Must run before any layout, because every Rect below is built from the _uiWidth and
			// _uiHeight it sets.
			SetUIScale(uiScale);
 
			//full background box
			GUI.Box(new Rect(0, 0, _uiWidth, _uiHeight), "");
 
			#region Show Log Button
			// With ShowLogBoxLeft at 0 this is 15% of the scaled width, the strip to the right of
			// the log box; a 1920-pixel screen at scale 2 gives 960 * 0.15 = 144.
			float btnWidth = ((1f - ShowLogBoxWidth) - ShowLogBoxLeft) * _uiWidth;
			float btnHeight = 30;
			// Reads Send while the log is shown and Show Log while the send panel is shown; each
			// press swaps the two panels and clears the response.
			if (GUI.Button(new Rect(_uiWidth * ShowLogLeft, _uiHeight * ShowLogTop, btnWidth, btnHeight), (!_debugShowLogOn) ? "Show Log" : "Send", guiStyleButton)) {
				_debugShowLogOn = !_debugShowLogOn;
				_debugSendOn = !_debugSendOn;
				_response = "Response";
			}
			#endregion Show Log Button
 
			// The log panel draws under uiScaleLogText, so the layout size is recomputed for it,
			// and the panel scale is restored after the scroll view.
			if (_debugShowLogOn) {
				guiStyleLable.name = "ShowLogStyle";
				SetUIScale(uiScaleLogText);
 
				// Runs before drawing, so new messages get heights and offsets and the content
				// rect uses the updated total height.
				CalcScrollLableSizes();
 
				//Toggle Log
				GUI.Box(new Rect(_uiWidth * ShowLogToggleBoxLeft, _uiHeight * ShowLogToggleBoxTop, (_uiWidth * ShowLogToggleBoxWidth), (_uiHeight * ShowLogToggleBoxHeight)), "");
				_showPreviousLog = GUI.Toggle(new Rect(_uiWidth * ShowLogToggleBoxLeft, _uiHeight * ShowLogToggleBoxTop, (_uiWidth * ShowLogToggleBoxWidth), (_uiHeight * ShowLogToggleBoxHeight)), _showPreviousLog, (_showPreviousLog) ? "Previous Log" : "Current Log", guiStyleLogHeader);
 
				//Message LogBox
				Rect scrollRect = new Rect(_uiWidth * ShowLogBoxLeft, _uiHeight * ShowLogBoxTop, _uiWidth * ShowLogBoxWidth, _uiHeight * ShowLogBoxHeight);
				Rect contentRect = default(Rect);
				// The 20 pixels held back from the width match the label width used in
				// CalcScrollLableSizes and ListLogMessages.
				if (!_showPreviousLog) {
					contentRect = new Rect(_uiWidth * ShowLogBoxLeft, _uiHeight * ShowLogBoxTop, (_uiWidth * ShowLogBoxWidth) - 20, totalCurrentScrollHeight);
				}
				else {
					contentRect = new Rect(_uiWidth * ShowLogBoxLeft, _uiHeight * ShowLogBoxTop, (_uiWidth * ShowLogBoxWidth) - 20, totalPreviousScrollHeight);
				}
 
				GUI.Box(scrollRect, "", guiStyleLog_Bgrd);
				GUI.Box(scrollRect, "", guiStyleLog_Bgrd);
 
				// Every event type reaches BeginScrollView, so it always pairs with the
				// EndScrollView below.
				switch (Event.current.type) {
					case EventType.Repaint:
					case EventType.Ignore:
					default:
						scrollPosition = GUI.BeginScrollView(scrollRect, scrollPosition, contentRect);
						break;
				}
 
				if (_showPreviousLog) {
					ListLogMessages(logger.previousLogMessages);
				}
				else {
					ListLogMessages(logger.logMessages);
				}
 
				GUI.EndScrollView();
 
				SetUIScale(uiScale);
			}
 
			// The send panel's password field appears only when no password is set on the
			// component.
			if (_debugSendOn) {
				//background settings box
				GUI.Box(new Rect(_uiWidth * SettingsBoxLeft, _uiHeight * SettingsBoxTop, _uiWidth * SettingsBoxWidth, _uiHeight * SettingsBoxHeight), "");
				
				//password prompt
				if (String.IsNullOrEmpty(serverPW)) {
					GUI.Label(new Rect(_uiWidth * SettingsPwLeft, _uiHeight * SettingsPwTop, btnWidth, btnHeight), "Password", guiStyleLable);
					// Placed one button width to the right of its label.
					_serverPw = GUI.TextField(new Rect(_uiWidth * SettingsPwLeft + btnWidth, _uiHeight * SettingsPwTop, btnWidth, btnHeight), _serverPw, guiStyleTextField);
				}
 
				//feedback/percentage string
				GUI.Label(new Rect(_uiWidth * ResponseLeft, _uiHeight * ResponseTop, btnWidth * 1.5f, btnHeight * 2), _response, guiStyleLable);
 
				// After a successful send, the Send button is drawn disabled. A failure text falls
				// to the else branch, which enables it again so the user can retry. After a
				// success, only reopening the viewer, which resets both values, brings the button
				// back; switching panels resets only the text.
				if (!_sendButtonEnable && (_response == "Success!" || _response == "Response")) {
					GUI.enabled = (_sendButtonEnable);
				}
				else {
					_sendButtonEnable = true;
				}
 
				if (GUI.Button(new Rect(_uiWidth * SettingsSendLeft, _uiHeight * SettingsSendTop, btnWidth * 0.8f, btnHeight), "Send", guiStyleButton)) {
					if (String.IsNullOrEmpty(serverPW)) {
						SendLog();
					}
					else {
						SendLogWithPrefabPW();
					}
					// Becomes false after a press; together with the checks above, this disables
					// the button from the next frame on only if the send succeeded.
					_sendButtonEnable = !_sendButtonEnable;
				}
 
				// Turns GUI.enabled back on after the disabled Send button, so the Close button
				// below stays clickable.
				if (!_sendButtonEnable && (_response == "Success!" || _response == "Response")) {
					GUI.enabled = !(_sendButtonEnable);
				}
			}
 
			if (GUI.Button(new Rect(_uiWidth * CloseButtonLeft, _uiHeight * CloseButtonTop, btnWidth, btnHeight), "Close", guiStyleButton)) {
				showGui = false;
			}
 
			// Restores the saved state, so the scaling applies only to this viewer.
			GUI.matrix = orgMatrix;
			GUI.depth = _oldDepth;
		}
 
		/// <summary>
		/// Sets the normal, hover and active text colours, so labels keep one colour under the
		/// pointer.
		/// </summary>
		void SetStyleTextColor(GUIStyle style, Color col) {
			style.normal.textColor = col;
			style.hover.textColor = col;
			style.active.textColor = col;
		}
 
		/// <summary>
		/// Example: a 1920 × 1080 screen at scale 2 gives a 960 × 540 layout space, which the
		/// matrix draws back at full size.
		/// </summary>
		void SetUIScale(float scale) {
			GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, scale));
			_uiWidth = UnityEngine.Screen.width / scale;
			_uiHeight = UnityEngine.Screen.height / scale;
		}
 
		/// <summary>
		/// Draws every message at the offset and height cached by CalcScrollLableSizes, relative to
		/// the top of the log box, so the labels stack without gaps.
		/// </summary>
		void ListLogMessages(List<UnitySendLogLogger.LogMessage> logMessages) {
			for (int i = 0, n = logMessages.Count; i < n; i++) {
				UnitySendLogLogger.LogMessage message = logMessages[i];
				GUIStyle textStyle = GetGuiStyle(message);
 
				GUI.Label(new Rect(_uiWidth * ShowLogBoxLeft, (_uiHeight * ShowLogBoxTop) + message.lablePos, (_uiWidth * ShowLogBoxWidth) - 20, message.lableHeight), message.ToString(), textStyle);
			}
		}
 
		/// <summary>
		/// Exceptions share the red error style; Assert and any other type fall to the default info
		/// style.
		/// </summary>
		GUIStyle GetGuiStyle(UnitySendLogLogger.LogMessage msg) {
			switch (msg.type) {
				case LogType.Warning:
					return guiStyleLog_Warning;
				case LogType.Exception:
				case LogType.Error:
					return guiStyleLog_Error;
				case LogType.Log:
				default:
					return guiStyleLog_Info;
			}
		}
		#endregion show OnGui elements depending on showGui BOOL
 
		#region calculate how much we need to scroll
		private GUIContent tempContent = new GUIContent();
		/// <summary>
		/// Lays out only the entries past the finished count of the list on show. Each entry gets
		/// its height from the label style at the log width minus 20, and an offset equal to the
		/// running total; the total and the count are then stored for that list. Example: a cached
		/// total of 120 with two finished entries and a new third message 30 high gives that
		/// message offset 120 and a new total of 150.
		/// </summary>
		public void CalcScrollLableSizes() {
			//calculate only the new ones, not everything new time
			float totalTempScrollHeight = 0;
			float lableHeight = 0;
 
			int logMessageCount = 0;
			int finishedEntrys = 0;
			if (!_showPreviousLog) {
				logMessageCount = logger.logMessages.Count;
				finishedEntrys = finishedCurrentEntries;
				totalTempScrollHeight = (float) totalCurrentScrollHeight;
			}
			else {
				logMessageCount = logger.previousLogMessages.Count;
				finishedEntrys = finishedPreviousEntries;
				totalTempScrollHeight = (float) totalPreviousScrollHeight;
			}
 
			for (int i = finishedEntrys; i < logMessageCount; i++) {
				UnitySendLogLogger.LogMessage message;
				if (!_showPreviousLog) {
					message = logger.logMessages[i];
				}
				else {
					message = logger.previousLogMessages[i];
				}
 
				// The text measured here is the same ToString that ListLogMessages draws, so the
				// cached heights fit the labels.
				tempContent.text = message.ToString();
				lableHeight = guiStyleLable.CalcHeight(tempContent, (_uiWidth * ShowLogBoxWidth) - 20);
				message.SetHeight(lableHeight);
				message.SetLablePos(totalTempScrollHeight);
				totalTempScrollHeight += lableHeight;
 
				//save changes
				if (!_showPreviousLog) {
					totalCurrentScrollHeight = (int) totalTempScrollHeight;
					// The changed message is written back into the list at its index, so
					// ListLogMessages reads the new height and offset.
					logger.logMessages[i] = message;
				}
				else {
					totalPreviousScrollHeight = (int) totalTempScrollHeight;
					logger.previousLogMessages[i] = message;
				}
 
				//track which entries were already calculated, so we do not repeat the calculation unecessarily
				finishedEntrys++;
			}
 
			//refresh the right fishnish value
			if (!_showPreviousLog) {
				finishedCurrentEntries = finishedEntrys;
			}
			else {
				finishedPreviousEntries = finishedEntrys;
			}
		}
		#endregion calculate how much we need to scroll
 
		#region called through OnGui()
		/// <summary>
		/// Saves the typed password to PlayerPrefs, where Awake reads it back on the next run, then
		/// uploads with it.
		/// </summary>
		public void SendLog() {
			PlayerPrefs.SetString("DebugLogServerPassword", _serverPw);
			// CheckResponse runs straight after this call, within the same OnGUI pass.
			connectionClient.SendLogString(logger, serverIp, port, _serverPw, ApplicationName);
			CheckResponse();
		}
 
		/// <summary>
		/// Uses the component's password and leaves PlayerPrefs untouched.
		/// </summary>
		public void SendLogWithPrefabPW() {
			connectionClient.SendLogString(logger, serverIp, port, serverPW, ApplicationName);
			CheckResponse();
		}
 
		/// <summary>
		/// Only the exact reply "Received" counts as success; any other reply is shown under a
		/// "Failed:" line, and the Send button checks in OnGUI rely on the "Success!" text.
		/// </summary>
		private void CheckResponse() {
			_response = connectionClient.GetResponse();
 
			if (_response.Equals("Received")) {
				_response = "Success!";
			}
			else {
				_response = "Failed:\n" + _response;
			}
		}
		#endregion called throug OnGui()
 
		#region touch helper
		/// <summary>
		/// Begins a scroll view and moves its y offset with one finger. A touch that begins inside
		/// scrollRect, once its GUI position is divided by uiScaleLogText, is claimed through
		/// fingerID, where -1 means none. The claimed finger's frame-adjusted delta moves the view
		/// by 30%, so a 50-pixel drag scrolls 15 pixels, and ending or cancelling the touch frees
		/// the claim. The caller must close the scroll view.
		/// </summary>
		Vector2 TouchScrollView(Rect scrollRect, Vector2 scrollPos, Rect contentRect, ref int fingerID) {
			scrollPos = GUI.BeginScrollView(scrollRect, scrollPos, contentRect);
 
			foreach (Touch touch in Input.touches) {
				if (touch.phase == TouchPhase.Began && fingerID == -1) {
					Vector2 guiPos = touch.GetGUIPosition();
					guiPos.x = guiPos.x / uiScaleLogText;
					guiPos.y = guiPos.y / uiScaleLogText;
 
					if (scrollRect.Contains(guiPos)) {
						fingerID = touch.fingerId;
					}
				}
				else if (fingerID == touch.fingerId) {
					Vector2 delta = touch.FixedTouchDelta();
					scrollPos.y += delta.y * 0.3f;
					if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
						fingerID = -1;
					}
				}
			}
 
			return scrollPos;
		}
 
		/// <summary>
		/// Counts \r and \n separately, so a \r\n pair counts twice, and returns 0.8 per break;
		/// "a\r\nb" gives 2 * 0.8 = 1.6.
		/// </summary>
		float CountNewLine(string s) {
			float count = (s.Split('\r').Length - 1) + (s.Split('\n').Length - 1);
 
			return count * (0.8f);
		}
		#endregion touch helper
 
		/// <summary>
		/// Returns true whenever it is called; the showGui setter registers it only while the
		/// viewer is open.
		/// </summary>
		bool IsMouseCursorActive () {
			return true;
		}
	}
}
