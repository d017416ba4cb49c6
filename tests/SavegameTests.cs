/*
 * Covers four runtime services. The selection binding decides between selectors by priority and
 * activity. The static manipulation lock follows registered manipulators. A scene event fans out
 * to an audio delegator and a prefab spawner. The profile handler is driven through deleting a
 * savegame and through the cheat overlay's bundled-savegame loader. The profile tests share Start
 * and Save: Start builds the boot hierarchy and waits for the profile to load, and Save waits for
 * a save to settle. A restart is detected by the handler being destroyed, followed by
 * UnityHost.Reset and a fresh Start that reads back what was persisted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Audio;
using ZALVETIA.GameSDK.Profiles;

namespace Tests
{
    /// <summary>J25: selection and manipulation lock, scene events, the debug savegame loader and delete savegame.</summary>
    public class SavegameTests : TestBase
    {
        /// <summary>
        /// Records each selection callback in order, so the test can check exactly which
        /// notifications an element received.
        /// </summary>
        public class Element : ISelectableElement
        {
            public readonly List<string> calls = new List<string>();
            public void OnSelected() => calls.Add("selected");
            public void OnDeSelected() => calls.Add("deselected");
            public Type InputDelegatorType => null;
        }

        public class Selector : IElementSelector
        {
            public bool Active { get; set; } = true;
            public uint Priority { get; set; }
        }

        public class Manipulator : IElementManipulator
        {
            public string ManipulatorIdentifier => "Drag";
            public bool IsManipulating { get; set; }
            public bool cancelled;
            public void Cancel() => cancelled = true;
        }

        /// <summary>
        /// Raises SceneEvent with a null transform, so listeners only get the id and the world
        /// position.
        /// </summary>
        public class Dispatcher : MonoBehaviour, ISceneEventDispatcher
        {
            public event Action<string, Vector3, Transform> SceneEvent;
            public void Raise(string id, Vector3 position) => SceneEvent?.Invoke(id, position, null);
        }

        [Fact] // J25
        public void ALowerSelectorCannotTakeTheSelectionAndAManipulatingElementHoldsTheLock()
        {
            var binding = Add<SelectableElementRootBinding>(Root("Selection"));
            binding.gameObject.SetActive(true);
            Frames();
            var first = new Element();
            var second = new Element();
            var cursor = new Selector { Priority = 1 };
            var touch = new Selector { Priority = 0 };

            // The cursor has priority 1 and the touch selector priority 0, so while the cursor is
            // active the touch selection is ignored. Once the cursor is inactive the same call
            // succeeds, deselecting the first element.
            binding.SetImmediate(first, cursor);
            binding.SetImmediate(second, touch);
            Assert.Same(first, binding.Data);
            cursor.Active = false;
            binding.SetImmediate(second, touch);
            Assert.Same(second, binding.Data);
            Assert.Equal(new[] { "selected", "deselected" }, first.calls);
            Assert.Equal(new[] { "selected" }, second.calls);

            var drag = new Manipulator();
            // The lock is static, and the finally block unregisters the manipulator so that a
            // failed assertion cannot leave it registered for later tests.
            ElementManipulationLock.RegisterManipulator(drag);
            try
            {
                Assert.False(ElementManipulationLock.IsLocked);
                drag.IsManipulating = true;
                Assert.True(ElementManipulationLock.IsLockedBy(typeof(Manipulator)));
                ElementManipulationLock.CancelAll();
                Assert.True(drag.cancelled);
            }
            finally
            {
                ElementManipulationLock.UnRegisterManipulator(drag);
            }
            // Unregistering releases the lock even though drag.IsManipulating is still true.
            Assert.False(ElementManipulationLock.IsLocked);
        }

        [Fact] // J25
        public void ASceneEventPlaysItsSoundAndSpawnsItsPrefab()
        {
            var audio = Root("Audio");
            var category = new AudioController.AudioCategory { Name = "SFX", Volume = 1f };
            // The audio item takes the event id as its name, and the clip is one second of mono
            // audio at 44100 Hz.
            category.AudioItems.Add(new AudioController.AudioItem { Name = "BrickCollision", clip = AudioClip.Create("clack", 44100, 1, 44100, false) });
            Add<AudioController>(audio, "categories", new List<AudioController.AudioCategory> { category });
            audio.AddComponent<HierarchyServicesProvider>();
            audio.AddComponent<TelroDex.AudioControllerAudioEventHandler>();
            var dust = UnityHost.CreatePrefab("Dust");
            var mapping = new EventObjectSpawner_Generic.SpawnObjectMapping();
            Set(mapping, "eventID", "BrickCollision");
            Set(mapping, "_prefab", dust);
            var bricks = Root("Bricks");
            var dispatcher = bricks.AddComponent<Dispatcher>();
            Add<AudioEventDelegator>(bricks, "attachAsChild", true);
            Add<EventObjectSpawner_Generic>(bricks, "spawnConfig", new List<EventObjectSpawner_Generic.SpawnObjectMapping> { mapping });
            audio.SetActive(true);
            bricks.SetActive(true);
            // Two frames let both hierarchies start and subscribe before the event is raised.
            Frames(2);

            dispatcher.Raise("BrickCollision", new Vector3(1, 2, 3));
            Frames();

            // With attachAsChild set, the playing AudioObject is created under the Bricks root.
            Assert.True(bricks.GetComponentInChildren<AudioObject>().GetComponent<AudioSource>().isPlaying);
            var spawned = GameObject.Find("°Dust");
            Assert.NotNull(spawned);
            Assert.Equal(new Vector3(1, 2, 3), spawned.transform.position);
        }

        /// <summary>The boot scene's profile services, plus whatever <paramref name="more"/> adds to the root.</summary>
        private static ProfilesHandler Start(out CSPrimitivesProfile primitives, Action<GameObject> more = null)
        {
            // The helper's hierarchy is assembled while inactive and the optional extras are added
            // to it, so everything activates together. It waits up to 100 frames for the handler
            // to reach Loaded and the global primitives to exist.
            UnityHost.RegisterScene("Boot", scene => { });
            var root = Root("Boot");
            var handler = ProfileServices(root);
            primitives = Add<CSPrimitivesProfile>(Child(root, "Primitives"));
            more?.Invoke(root);
            root.SetActive(true);
            // An out parameter cannot be used inside a lambda, so it is copied to a local first.
            var p = primitives;
            Assert.True(UnityHost.RunUntil(() => handler.ProfileState == ProfilesHandler.State.Loaded && p.GlobalPrimitives != null, 100));
            return handler;
        }

        private static void Save(ProfilesHandler handler)
        {
            // SaveProfile must accept the request, and the handler must then settle back to Loaded
            // before the caller continues.
            Assert.True(handler.SaveProfile());
            Assert.True(UnityHost.RunUntil(() => handler.ProfileState == ProfilesHandler.State.Loaded, 100));
        }

        [Fact] // J25
        public void DeleteSavegameWritesANewProfileAndRestarts()
        {
            DataFolder("delete");
            Button delete = null;
            var handler = Start(out var primitives, root =>
            {
                var go = Child(root, "DeleteSavegame");
                go.AddComponent<DeleteSavegameButton>();
                delete = go.AddComponent<Button>();
            });
            primitives.GlobalPrimitives.SetInt("Coins", 12);
            primitives.GamePrimitives.SetString("World", "Castle");
            Save(handler);

            delete.onClick.Invoke();
            // A destroyed Unity object compares equal to null, so this waits for the restart to
            // tear down the old handler and for AppRestarter to finish.
            Assert.True(UnityHost.RunUntil(() => handler == null && !AppRestarter.Restarting, 100));

            // The game's primitives are gone; the global ones (as the options) stay.
            UnityHost.Reset();
            Start(out primitives);
            Assert.False(primitives.GamePrimitives.HasString("World"));
            Assert.True(primitives.GlobalPrimitives.HasInt("Coins"));
        }

        [Fact] // J25
        public void TheCheatOverlayRestartsTheGameWithABundledSavegame()
        {
            DataFolder("loader");
            string file = ProfileFile;
            var handler = Start(out var primitives);
            primitives.GlobalPrimitives.SetInt("Coins", 7);
            Save(handler);
            // Snapshots the profile file holding Coins = 7 as Base64 before saving 99, so the
            // bundled savegame differs from the current state.
            string level7 = Convert.ToBase64String(File.ReadAllBytes(file));
            primitives.GlobalPrimitives.SetInt("Coins", 99);
            Save(handler);
            UnityHost.Reset();

            var data = ScriptableObject.CreateInstance<CheatGUISavegameLoaderData>();
            data.Base64Savegames = new GenericDictionary<string, string> { { "Level7", level7 } };
            handler = Start(out primitives, root => Add<CheatGUISavegameLoader>(Child(root, "Savegames"), "Base64SavegamesContainer", data));
            Assert.True(primitives.GlobalPrimitives.GetInt("Coins", out int coins) && coins == 99);
            Config_Essentials.DebugBuild = true;
            UnityHost.CallOnGUI = true;
            try
            {
                var cheatGui = new GameObject("CheatGui").AddComponent<CheatGui>();
                Frames();
                cheatGui.enabled = true;
                Frames();
                GUIStandIn.Type("", nameof(CheatGUISavegameLoader));
                // Clicks the loader's foldout, whose label is the closed-foldout prefix, a tab and
                // the loader's type name.
                GUIStandIn.Click(CheatGui.GetFoldoutPrefix(false) + "\t" + typeof(CheatGUISavegameLoader));
                Frames();
                GUIStandIn.Click("Level7");
                Assert.True(UnityHost.RunUntil(() => handler == null && !AppRestarter.Restarting, 100));
            }
            finally
            {
                // The debug build and OnGUI flags are static, so they are reset even if the
                // restart wait fails.
                Config_Essentials.DebugBuild = false;
                UnityHost.CallOnGUI = false;
                GUIStandIn.Clear();
            }

            UnityHost.Reset();
            Start(out primitives);
            // Loading the bundled "Level7" savegame replaced the saved 99 with its own 7.
            Assert.True(primitives.GlobalPrimitives.GetInt("Coins", out coins) && coins == 7);
        }
    }
}
