/*
 * Tests media and runtime utilities through built scenes: outline rendering with smoothed normals,
 * parameterized timeline signals, a timeline track that plays controller audio under a bound
 * transform, an overdraw renderer that mirrors depth priming, log capture and upload to a log
 * server, and a world-space canvas with back-key state handling. NumberEmitter and Lamp are the
 * signal test's emitter and target, and Pair builds receiver entries. StartLogCapture and
 * LogOverlay prepare both log tests, which stop the server and switch OnGUI calls off again in
 * finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TelroDex;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering.Universal;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;
using ZALVETIA.AudioToolkit;
using ZALVETIA.AudioToolkit.Timelines;
using SendLog = ZALVETIA.UnitySendLog.UnitySendLog;

namespace Tests
{
    public class MediaTests : TestBase
    {
        /// <summary>
        /// A signal marker whose parameter is its number field.
        /// </summary>
        public class NumberEmitter : ParameterizedEmitter<int>
        {
            public int number;
            protected override int Param1 => number;
        }

        /// <summary>
        /// Records calls: Light stores its argument and Dim stores −1, so the list shows which
        /// methods ran and with what.
        /// </summary>
        public class Lamp : MonoBehaviour
        {
            public readonly List<int> lit = new List<int>();
            public void Light(int times) => lit.Add(times);
            public void Dim(string reason) => lit.Add(-1);
        }

        /// <summary>
        /// One signal paired with one event per method name, all aimed at the same receiver object.
        /// </summary>
        private static ParameterizedSignalReceiver.SignalAssetEventPair Pair(SignalAsset signal, UnityEngine.Object receiver, params string[] methods)
        {
            var pair = new ParameterizedSignalReceiver.SignalAssetEventPair();
            Set(pair, "signalAsset", signal);
            foreach (string method in methods)
            {
                var e = new ParameterizedSignalReceiver.SignalAssetEventPair.ParameterizedEvent();
                Set(e, "receiver", receiver);
                Set(e, "methodName", method);
                pair.Events.Add(e);
            }
            return pair;
        }

        [Fact] // J36
        public void OutlineSmoothsTheNormalsOfACopyOfTheMeshAndDrawsEachSubMeshWithMaskThenFill()
        {
            // Registers the mask and fill materials under these resource paths before the outline
            // starts.
            UnityHost.RegisterResource("Materials/OutlineMask1", new Material(Shader.Find("Outline/Mask")));
            UnityHost.RegisterResource("Materials/OutlineFill1", new Material(Shader.Find("Outline/Fill")));
            var mesh = new Mesh();
            // Vertices 0 and 1 share the origin with normals right and up; vertex 2, alone at
            // right, has normal up.
            mesh.vertices = new[] { Vector3.zero, Vector3.zero, Vector3.right, Vector3.up };
            mesh.normals = new[] { Vector3.right, Vector3.up, Vector3.up, Vector3.right };
            mesh.subMeshCount = 2;
            mesh.SetTriangles(new[] { 1, 3, 2 }, 0);
            mesh.SetTriangles(new[] { 0, 3, 2 }, 1);
            var root = Root("Brick");
            var child = Child(root, "Body");
            Add<MeshFilter>(child).sharedMesh = mesh;
            Add<MeshRenderer>(child);
            var outline = Add<Outline>(root);
            Graphics.drawMeshCalls.Clear();

            root.SetActive(true);
            // Waits for the first draws, then clears them so the frame after the width change is
            // recorded alone.
            Assert.True(UnityHost.RunUntil(() => Graphics.drawMeshCalls.Count > 0, 10));
            Graphics.drawMeshCalls.Clear();
            outline.OutlineWidth = 4f;
            Frames();

            Mesh drawn = child.GetComponent<MeshFilter>().sharedMesh;
            // The filter now holds a copy, and the original mesh gets no outline-normals channel.
            Assert.NotSame(mesh, drawn);
            Assert.False(OutlineNormalsUvChannel.HasOutlineNormalsChannel(mesh));
            var outlineNormals = new List<Vector3>();
            drawn.GetUVs(6, outlineNormals);
            // Normals at one position are averaged: right + up, normalized, is (0.7071, 0.7071,
            // 0). Vector3 == compares with Unity's small tolerance, which absorbs the rounding.
            Assert.True(outlineNormals[0] == new Vector3(0.7071068f, 0.7071068f, 0f));
            Assert.Equal(outlineNormals[0], outlineNormals[1]);
            // Vertex 2 shares its position with no other vertex, so it keeps its own normal.
            Assert.Equal(Vector3.up, outlineNormals[2]);
            var calls = Graphics.drawMeshCalls.Select(c => (c.material.shader.name, c.submeshIndex)).ToArray();
            // Every submesh is drawn with the mask first, then every submesh with the fill.
            Assert.Equal(new[] { ("Outline/Mask", 0), ("Outline/Mask", 1), ("Outline/Fill", 0), ("Outline/Fill", 1) }, calls);
            Assert.All(Graphics.drawMeshCalls, c => Assert.Same(drawn, c.mesh));
            // Call 2 is the first fill draw, whose material carries the width set above.
            Assert.Equal(4f, Graphics.drawMeshCalls[2].material.GetFloat("_OutlineWidth"));
        }

        [Fact] // J37
        public void SignalOnTheTimelineReachesTheReceiverMethodWithItsParameterOnceTheBinderBoundTheTrack()
        {
            var signal = ScriptableObject.CreateInstance<SignalAsset>();
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var track = timeline.CreateTrack<ParameterizedSignalTrack>("Lamp Signals");
            // The marker fires 0.25 seconds into the timeline, carrying the parameter 3.
            var emitter = track.CreateMarker<NumberEmitter>(0.25);
            emitter.asset = signal;
            emitter.number = 3;
            var stage = Root("Stage");
            var director = Add<PlayableDirector>(stage, "m_PlayableAsset", timeline);
            var lampObject = Child(stage, "Lamp");
            var lamp = Add<Lamp>(lampObject);
            var receiver = Add<ParameterizedSignalReceiver>(lampObject);
            Set(receiver, "events", new List<ParameterizedSignalReceiver.SignalAssetEventPair> { Pair(signal, lamp, "Light", "Dim") });
            // The binder finds the track by its name and binds it to this object's receiver, as
            // checked below.
            Add<DynamicTimelineBinder>(lampObject, "trackName", "Lamp Signals");

            stage.SetActive(true);
            Frames();
            // The director plays on awake, as the scene's does.
            Assert.Same(receiver, director.GetGenericBinding(track));
            Assert.True(UnityHost.RunUntil(() => lamp.lit.Count > 0, 60));
            // After thirty more frames the list is still { 3 }: the signal is delivered once, and
            // Dim, which takes a string, gets nothing from the int signal.
            Frames(30);

            Assert.Equal(new[] { 3 }, lamp.lit);
        }

        [Fact] // J37
        public void AudioObjectTrackPlaysItsSoundUnderTheBoundTransformAndPausesItWithTheDirector()
        {
            var controller = Root("Audio");
            var category = new AudioController.AudioCategory { Name = "SFX", Volume = 0.5f };
            // A 20-second mono clip, 44100 × 20 samples at 44100 Hz, long enough to keep playing
            // through the test.
            category.AudioItems.Add(new AudioController.AudioItem { Name = "Hum", clip = AudioClip.Create("hum", 44100 * 20, 1, 44100, false) });
            Add<AudioController>(controller, "categories", new List<AudioController.AudioCategory> { category });
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var track = timeline.CreateTrack<AudioObjectTrack>("Hum");
            var clip = (AudioObjectAsset)track.CreateClip<AudioObjectAsset>().asset;
            clip.audioClipName = "Hum";
            // The clip names the controller's item and pauses its sound whenever the graph pauses.
            clip.pauseEvents = AudioObjectAsset.PauseEvents.GraphPaused;
            var stage = Root("Stage");
            var director = Add<PlayableDirector>(stage, "m_PlayableAsset", timeline);
            var speaker = Child(stage, "Speaker");
            director.SetGenericBinding(track, speaker.transform);
            controller.SetActive(true);
            stage.SetActive(true);

            director.Play();
            Frames(2);
            // The sound object is found on or under the bound speaker.
            var sound = speaker.GetComponentInChildren<AudioObject>();
            var source = sound.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            // The source takes the SFX category's volume of 0.5.
            Assert.Equal(0.5f, source.volume);
            director.Pause();
            // Pause stops the source at once, without a frame; after Resume, one frame starts it
            // again.
            Assert.False(source.isPlaying);
            director.Resume();
            Frames();
            Assert.True(source.isPlaying);
        }

        [Fact] // J38
        public void OverdrawMonitorCopiesTheMainRenderersDepthPrimingIntoItsRendererData()
        {
            var mainData = ScriptableObject.CreateInstance<UniversalRendererData>();
            mainData.depthPrimingMode = DepthPrimingMode.Forced;
            var overdrawData = ScriptableObject.CreateInstance<OverdrawRendererData>();
            // The asset gets the main data first and the overdraw data second; finally clears the
            // global pipeline again for later tests.
            QualitySettings.renderPipeline = UniversalRenderPipelineAsset.Create(mainData, overdrawData);
            try
            {
                var mainCamera = Root("Main Camera");
                mainCamera.tag = "MainCamera";
                Add<Camera>(mainCamera);
                var monitorObject = Root("Overdraw");
                // The monitor's own camera draws with renderer 1.
                Add<Camera>(monitorObject).GetUniversalAdditionalCameraData().SetRenderer(1);
                Add<OverdrawMonitor>(monitorObject, "active", true, "showOnScreen", true);
                var errors = new List<string>();
                // Only exceptions are collected, and any raised during the first frame fails the
                // test.
                Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) errors.Add(message); };
                mainCamera.SetActive(true);
                monitorObject.SetActive(true);
                Frames();
                Assert.Empty(errors);
                Frames();

                // The copied setting is non-public, so it is read by reflection; Forced on the
                // main data makes it true.
                FieldInfo simulate = typeof(OverdrawRendererData).GetField("m_SimulateDepthPriming", BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.True((bool)simulate.GetValue(overdrawData));
                // After the monitor's frames, the main camera's renderer is an OverdrawRenderer.
                Assert.IsType<OverdrawRenderer>(mainCamera.GetComponent<Camera>().GetUniversalAdditionalCameraData().scriptableRenderer);
            }
            finally
            {
                QualitySettings.renderPipeline = null;
            }
        }

        /// <summary>
        /// A fresh start of the player: the log capture starts once per process, from its
        /// [RuntimeInitializeOnLoadMethod].
        /// </summary>
        private static void StartLogCapture()
        {
            DataFolder("media");
            // Clearing the non-public static logger lets the initialize-on-load methods start
            // capture again, even when an earlier test in this process already did.
            typeof(SendLog).GetField("logger", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            UnityHost.RunRuntimeInitializeOnLoadMethods(true, typeof(SendLog).Assembly);
        }

        private static SendLog LogOverlay(int port, string password)
        {
            var go = Root("UnitySendLog");
            // The server address, port and password come from the test, and no extra files are
            // attached.
            var overlay = Add<SendLog>(go, "serverIp", "127.0.0.1", "port", port.ToString(), "serverPW", password, "ApplicationName", "TelroDex", "additionalFilesToSend", new List<string>());
            go.SetActive(true);
            UnityHost.CallOnGUI = true;
            // OnGUI calls are switched on so that clicks reach the overlay's buttons.
            SendLog.Show();
            return overlay;
        }

        [Fact] // J39
        public void CapturedLogIsUploadedToTheLogServerAndLandsInItsFile()
        {
            StartLogCapture();
            Debug.Log("media test: brick placed");
            string current = Path.Combine(Application.persistentDataPath, "temp", "Current_Output_Log.txt");
            // Captured lines reach the current log file under the persistent data path at once,
            // before any frame.
            Assert.Contains("media test: brick placed", File.ReadAllText(current));
            string received = EmptyFolder("logserver");
            // Port 0 is passed, and the port actually used is read from server.Port after Start.
            var server = new LogServer(0, "letmein", received);
            server.Start();
            try
            {
                LogOverlay(server.Port, "letmein");
                GUIStandIn.Click("Send");
                GUIStandIn.Click("Send");
                Frames();

                Assert.Equal(LogServer.Received, server.LastReply);
                // Exactly one uploaded copy of the log exists anywhere under the received folder,
                // and it carries the app name set on the overlay.
                string uploaded = Directory.GetFiles(received, "Current_Output_Log.txt", SearchOption.AllDirectories).Single();
                Assert.Contains("media test: brick placed", File.ReadAllText(uploaded));
                Assert.Contains("App Name: TelroDex", File.ReadAllText(uploaded));
            }
            finally
            {
                server.Stop();
                UnityHost.CallOnGUI = false;
                GUIStandIn.Clear();
            }
        }

        [Fact] // J39
        public void LogServerRefusesAnUploadWithAWrongPasswordAndTheTypedPasswordIsKept()
        {
            StartLogCapture();
            Debug.Log("media test: secret");
            string received = EmptyFolder("logserver");
            var server = new LogServer(0, "letmein", received);
            server.Start();
            try
            {
                // The overlay starts with an empty password; only after the first Send and a frame
                // is a wrong one typed in and sent.
                LogOverlay(server.Port, "");
                GUIStandIn.Click("Send");
                Frames();
                GUIStandIn.Type("", "guess");
                GUIStandIn.Click("Send");
                Frames();

                // The server's last reply is the wrong-password one, and nothing was stored under
                // the received folder.
                Assert.Equal(LogServer.WrongPassword, server.LastReply);
                Assert.False(Directory.Exists(received) && Directory.EnumerateFiles(received, "*", SearchOption.AllDirectories).Any());
                // The password typed into the overlay is saved in PlayerPrefs.
                Assert.Equal("guess", PlayerPrefs.GetString("DebugLogServerPassword"));
            }
            finally
            {
                server.Stop();
                UnityHost.CallOnGUI = false;
                GUIStandIn.Clear();
            }
        }

        [Fact] // J40
        public void WorldSpaceCanvasTurnsWithTheCameraAndKeepsItsSizeOnScreenAndTheBackButtonGoesBack()
        {
            var cameraObject = Root("Main Camera");
            cameraObject.tag = "MainCamera";
            Add<Camera>(cameraObject);
            cameraObject.transform.rotation = Quaternion.Euler(30f, 45f, 0f);
            var canvas = Root("Name Tag");
            // Five units along the camera's view direction.
            canvas.transform.position = cameraObject.transform.forward * 5f;
            var image = Add<Image>(Child(canvas, "Background"));
            Add<WorldSpaceCanvas>(canvas, "scale", 0.01f);
            cameraObject.SetActive(true);
            canvas.SetActive(true);
            Frames();

            Assert.Equal(cameraObject.transform.rotation, canvas.transform.rotation);
            // Scale 0.01 times distance 5 gives 0.05, so the canvas keeps its size on screen.
            Assert.Equal(0.05f, canvas.transform.localScale.x, 4);
            // 8 is CompareFunction.Always: the canvas graphic ignores depth and draws on top.
            Assert.Equal(8, image.material.GetInt("unity_GUIZTestMode"));

            // The back key performs the first handler whose condition holds: from the options to the main screen.
            AndroidBackButtonHandling.AndroidBackButtonCondition Back(string condition, string state)
            {
                var handler = new AndroidBackButtonHandling.AndroidBackButtonCondition { condition = condition };
                Set(handler, "layerState", new ZALVETIA.Essentials.States.LayerState("Screens", state));
                return handler;
            }
            var ui = Root("UI");
            var states = Add<ZALVETIA.Essentials.States.StateManager>(ui, "layerDefinitions", SceneData.LayerDefinitions("Screens:Options"));
            // The second handler would send Main back to Options, so the Main asserted below shows
            // that one press applies one handler.
            Add<AndroidBackButtonHandling>(ui, "backButtonHandlers", new List<AndroidBackButtonHandling.AndroidBackButtonCondition> { Back("Screens:Options", "Main"), Back("Screens:Main", "Options") });
            ui.SetActive(true);
            Frames();
            // Escape is the key read as the back button.
            InputStandIn.SetKey(KeyCode.Escape, true);
            Frames();
            Assert.True(ZALVETIA.Essentials.States.StateManager.IsSet("Screens", "Main", states));
        }
    }
}
