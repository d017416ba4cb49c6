// Jobs J09–J13: state layers, localization, player preferences, the cheat overlay and UI
// scaling, driven through the stand-in's frames as a scene would drive them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.Essentials.States;

namespace Tests
{
    /// <summary>
    /// Each test builds its objects under an inactive root, passing field names paired with values
    /// to Add and Set. It then activates the root and advances frames so components start before
    /// anything is asserted.
    /// </summary>
    public class Framework2Tests : TestBase
    {
        [Fact]
        public void J09_StateLayers_PushPopNotifyListenersAndDriveInteractability()
        {
            var root = Root("States");
            // Two layers are built: Menu, whose entry names Main after a colon, and Popup, which
            // is then limited to the single allowed state On. The first transition, from Main,
            // shows that Menu starts in Main.
            var layers = SceneData.LayerDefinitions("Menu:Main", "Popup");
            Set(layers[1], "_allowedStates", new List<string> { "On" });
            var manager = Add<StateManager>(root, "layerDefinitions", layers);
            var options = Interactable(root, "Options", "Menu:Options");
            // Hint needs Menu outside Options and Popup in On, so it turns true only after the
            // menu returns to Main.
            var hint = Interactable(root, "Hint", "!Menu:Options&Popup:On");
            // A state the layer doesn't allow fails the whole condition, though the next operand holds.
            var misspelt = Interactable(root, "Misspelt", "Popup:Onn|Menu:Options");
            root.SetActive(true);
            Frames();

            var transitions = new List<LayerStateTransition>();
            // The listener is registered for the Menu layer only, so setting Popup adds nothing
            // and the list holds exactly one entry.
            StateManager.AddListener((m, t) => transitions.Add(t), new[] { "Menu" }, manager);
            Assert.False(options.interactable);
            Assert.False(hint.interactable);

            // Options is set with true here, and SetFromStack later returns Menu to Main, as the
            // second recorded transition shows.
            manager.Set("Menu", "Options", true);
            manager.Set("Popup", "On");
            Assert.True(options.interactable);
            Assert.False(hint.interactable);
            Assert.False(misspelt.interactable);
            Assert.Equal(new LayerStateTransition("Menu", "Main", "Options"), Assert.Single(transitions));

            // Returning to Main turns Options off and Hint on, and the listener records a second
            // transition, into Main.
            manager.SetFromStack("Menu");
            Assert.True(StateManager.IsSet("Menu", "Main", manager));
            Assert.Equal("Main", transitions[1].StateTo);
            Assert.False(options.interactable);
            Assert.True(hint.interactable);
        }

        [Fact]
        public void J10_Localizer_CommandLineLanguageWinsOverSavedChoice_MissingIdGivesError()
        {
            PlayerPrefs.SetString("selectedLanguage", "English");
            string[] arguments = CommandLineHelper.Arguments;
            // Arguments is static, so it is saved first and restored in finally to keep the
            // language argument from reaching other tests.
            CommandLineHelper.Arguments = new[] { "game", "-lang", "german" };
            try
            {
                var go = Root("Localization");
                // Each table holds one tab-separated id and text per CRLF-ended line. Only German
                // has OK and LC_Q, so those lookups pass only if German was picked over the saved
                // English.
                var localizer = Add<ConfigurableLocalizer>(go, "localisations", new[]
                {
                    Language(Localizer.LanguageId.English, "en", "LC_HI\tHello\r\nLC_BYE\tBye"),
                    Language(Localizer.LanguageId.German, "de", "LC_HI\tHallo\r\nLC_BYE\tTschüss\r\nOK\tOkay\r\nLC_Q\t\""),
                });
                Add<LanguageSelector>(go);
                go.SetActive(true);
                Frames();

                Assert.Equal(Localizer.LanguageId.German, localizer.CurrentLanguage);
                Assert.Equal("Hallo", Localizer.Text("LC_HI"));
                // An id absent from the table comes back as ERR: followed by the id, not as null
                // or empty.
                Assert.Equal("ERR:LC_MISSING", Localizer.Text("LC_MISSING"));
                // A short id without the prefix, and a text that is a lone quote, are shown as written.
                Assert.Equal("Okay", Localizer.Text("OK"));
                Assert.Equal("\"", Localizer.Text("LC_Q"));
            }
            finally
            {
                CommandLineHelper.Arguments = arguments;
            }
        }

        [Fact]
        public void J11_PlayerPreference_SavedAndReadBack()
        {
            // The key is deleted first so that the default 5 is read, rather than a value left
            // from an earlier run.
            PlayerPrefs.DeleteKey("volume");
            var volume = new ZALVETIA.PlayerPreferences.Int("volume", 5);
            int changedTo = 0;
            // Assigning Value raises Changed with the new value, which changedTo captures.
            volume.Changed += v => changedTo = v;

            Assert.Equal(5, volume.Value);
            volume.Value = 7;

            Assert.Equal(7, changedTo);
            Assert.Equal(7, PlayerPrefs.GetInt("volume"));
            // A fresh instance with the same key reads 7 back from PlayerPrefs instead of its
            // default.
            Assert.Equal(7, new ZALVETIA.PlayerPreferences.Int("volume", 5).Value);
        }

        [Fact]
        public void J12_CheatOverlay_EditsDisplayableFieldAndInvokesMethod()
        {
            // The overlay opens only in debug builds.
            Config_Essentials.DebugBuild = true;
            // CallOnGUI makes the frames also run OnGUI, through which the overlay takes the typed
            // text and clicks.
            UnityHost.CallOnGUI = true;
            try
            {
                var cheatGui = new GameObject("CheatGui").AddComponent<CheatGui>();
                var target = new GameObject("Target").AddComponent<Cheatable>();
                Frames();
                cheatGui.enabled = true;
                Frames();

                // Search for the component and fold it out, then type into its field and set it.
                GUIStandIn.Type("", nameof(Cheatable));
                // The foldout is clicked by its label: the prefix returned for false, a tab, and
                // the component's full type name.
                GUIStandIn.Click(CheatGui.GetFoldoutPrefix(false) + "\t" + typeof(Cheatable));
                Frames();
                // Typing 7 and clicking Set moves count from 3 to 7, and Bump then raises it to 8.
                GUIStandIn.Type("", "7");
                GUIStandIn.Click("Set");
                Frames();
                Assert.Equal(7, target.count);

                // The invoke button's label is the method's signature in the overlay's format,
                // with spaces inside the empty parentheses.
                GUIStandIn.Click("Invoke void Bump (  )");
                Frames();
                Assert.Equal(8, target.count);
            }
            finally
            {
                Config_Essentials.DebugBuild = false;
            }
        }

        [Fact]
        public void J13_UIScale_FromPlatformAndAspect()
        {
            // 1024 by 768 is exactly 4:3 and 1920 by 1080 is 16:9. After the resize, UpdateScale
            // is called before the scale is read again.
            UnityHost.SetScreen(1024, 768);
            var scaler = Add<ScreenBasedUIScaler>(Root("UIScaler"), "scaleStandaloneText", 1.5f, "scaleStandaloneVisuals", 1.5f);
            scaler.gameObject.SetActive(true);
            Frames();

            // A 4:3 screen caps the standalone scales at the 4:3 maxima; 16:9 leaves them.
            Assert.Equal(1.39f, scaler.GetScale(ScreenBasedUIScaler.Mode.TextElements), 3);
            Assert.Equal(1.26f, scaler.GetScale(ScreenBasedUIScaler.Mode.VisualElements), 3);
            UnityHost.SetScreen(1920, 1080);
            scaler.UpdateScale();
            Assert.Equal(1.5f, scaler.GetScale(ScreenBasedUIScaler.Mode.TextElements), 3);
        }

        [Fact]
        public void J13_EmergeAndVanishAnimators_ShowAndHideChildrenThroughTheirClipsEvents()
        {
            var window = Root("Window");
            // BoolBindingVisibility finds this binding only through the matching name WindowOpen
            // given as its SourceName.
            var open = Add<BoolRootBinding>(window, "_injectName", "WindowOpen");
            var animator = window.AddComponent<Animator>();
            // The controller maps the emerge and vanish triggers to states whose clips fire the
            // finished events at their end.
            animator.runtimeAnimatorController = new RuntimeAnimatorController
            {
                triggerTransitions = new Dictionary<string, string> { { "emerge", "Emerge" }, { "vanish", "Vanish" } },
                stateClips = new Dictionary<string, AnimationClip> { { "Emerge", Clip("EmergeAnimationFinished") }, { "Vanish", Clip("VanishAnimationFinished") } },
            };
            var emerge = window.AddComponent<EmergeVisibilityAnimator>();
            var vanish = window.AddComponent<VanishVisibilityAnimator>();
            Add<BoolBindingVisibility>(window, "SourceName", "WindowOpen", "emergeAnimation", emerge, "vanishAnimation", vanish);
            var content = Child(window, "Content");
            window.SetActive(true);
            // Two frames let the visibility component start and apply the initial false value,
            // which hides Content.
            Frames(2);
            Assert.False(content.activeSelf);

            // Emerging shows the content at once and plays until the clip's end event.
            open.SetImmediate(true);
            Frames();
            Assert.True(content.activeSelf);
            Assert.True(emerge.Playing);
            // The clip lasts 0.25 seconds with its event at 0.25, so playing stops once that time
            // passes, well inside the limit given.
            Assert.True(UnityHost.RunUntil(() => !emerge.Playing, 60));

            // Vanishing keeps the content until the clip's end event.
            open.SetImmediate(false);
            Frames();
            Assert.True(vanish.Playing);
            Assert.True(content.activeSelf);
            // Content goes inactive only when the vanish clip's end event fires, and by then
            // Playing is false.
            Assert.True(UnityHost.RunUntil(() => !content.activeSelf, 60));
            Assert.False(vanish.Playing);
        }

        /// <summary>
        /// Length and event time are both 0.25, so the end event fires at the clip's last moment.
        /// </summary>
        static AnimationClip Clip(string endEvent) => new AnimationClip { length = 0.25f, events = new[] { new AnimationEvent { functionName = endEvent, time = 0.25f } } };

        /// <summary>
        /// Only the marked field and method are expected in the overlay; count starts at 3, so Set
        /// and Bump each make a visible change.
        /// </summary>
        public class Cheatable : MonoBehaviour
        {
            [CheatGuiDisplayable]
            public int count = 3;

            [CheatGuiInvokable]
            public void Bump() => count++;
        }

        /// <summary>
        /// Adds a child with a Button whose interactable flag StateInteractability drives from the
        /// condition, and returns the button for the assertions.
        /// </summary>
        static Selectable Interactable(GameObject parent, string name, string condition)
        {
            var go = Child(parent, name);
            var button = Add<Button>(go);
            Add<StateInteractability>(go, "interactabilityCondition", condition);
            return button;
        }

        /// <summary>
        /// Builds a language entry by setting its private fields by name, wrapping the
        /// tab-separated table text in a TextAsset.
        /// </summary>
        internal static ConfigurableLocalizer.LanguageConfig Language(Localizer.LanguageId id, string culture, string table)
        {
            var config = new ConfigurableLocalizer.LanguageConfig();
            Set(config, "languageId", id);
            Set(config, "_languageShort", culture);
            Set(config, "_textFile", new TextAsset(table));
            return config;
        }
    }
}
