// The log overlay of the game's boot scene: UnitySendLog with the serialized values the scene
// gives it, its host and port pointed at the stand-in log server on this machine (stubs/LogServer), and the
// Ctrl+L shortcut. The log capture itself starts from UnitySendLog's [RuntimeInitializeOnLoadMethod] and
// writes persistentDataPath/temp/Current_Output_Log.txt. With LOGSERVER_PORT set (LOGSERVER_PASSWORD gives
// the password), the start opens the overlay and presses Send in the first frame, as a tester would.
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.UnitySendLog;
using static SceneData;

static class BootMedia
{
    public static void Build()
    {
        string port = Environment.GetEnvironmentVariable("LOGSERVER_PORT");
        var logOverlay = new GameObject("UnitySendLog");
        logOverlay.SetActive(false);
        var sendLog = logOverlay.AddComponent<UnitySendLog>();
        Set(sendLog, "serverIp", "127.0.0.1");
        Set(sendLog, "port", port ?? "3381");
        Set(sendLog, "serverPW", Environment.GetEnvironmentVariable("LOGSERVER_PASSWORD") ?? "");
        sendLog.ApplicationName = "TelroDex";
        sendLog.additionalFilesToSend = new List<string>();
        logOverlay.AddComponent<EnableUnitySendLog>();
        logOverlay.SetActive(true);

        if (port != null)
        {
            UnityHost.CallOnGUI = true;
            UnitySendLog.Show();
            // The overlay's "Send" tab, then its "Send" button.
            GUIStandIn.Click("Send");
            GUIStandIn.Click("Send");
        }
    }
}
