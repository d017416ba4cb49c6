/*
 * Builds a standalone dialog box from a prefab for testing text. Show creates a bare GameObject
 * carrying two bindings with set inject names, instantiates the prefab under it and caches its
 * text components. SetText pushes text through the prefab's text binding and forces layout so that
 * IsTextOverflowing can be read right away. SetText and IsTextOverflowing rely on the references
 * cached by Show, so Show must come first. Hide destroys the mock together with the prefab
 * instance.
 */
using System.Reflection;
using ZALVETIA.Essentials;
using Febucci.UI;
using TMPro;
using UnityEngine;

namespace TelroDex.LocalizationTest
{
    public class DialogWindow
    {
        private readonly GameObject prefab;

        private GameObject instance;
        private StringRootBinding textBinding;
        private TextAnimator textAnimator;
        private TextAnimatorPlayer textAnimatorPlayer;

        public bool HasInstance => instance != null;
        public bool IsTextOverflowing => textMeshProText.isTextOverflowing;

        private TextMeshProUGUI textMeshProText;

        public DialogWindow(GameObject prefab)
        {
            this.prefab = prefab;
        }

        public void SetText(string text, bool useTypewriter)
        {
            textAnimatorPlayer.useTypeWriter = useTypewriter;

            // The queued dependency updates are run now, so the new text reaches the animator
            // within this call.
            textBinding.SetImmediate(text);
            ZALVETIA.Essentials.Dependency.DependencySynchronizer.RunQueue();
            if (!useTypewriter)
            {
                // Without the typewriter all characters are shown at once, and the animator's
                // Update is invoked by message so the text is processed before the canvas update
                // below.
                textAnimator.ShowAllCharacters(true);
            }
            textAnimator.SendMessage("Update");

            // Forces all canvases to rebuild, so the TextMeshPro overflow flag reflects the new
            // text when it is read right after this call.
            Canvas.ForceUpdateCanvases();
        }

        public void Show()
        {
            instance = CreateMock();
            CreateDialogInstance(instance);
        }

        public void Hide()
        {
            // Destroying the mock root also removes the prefab instance parented under it.
            Object.DestroyImmediate(instance);
            instance = null;
        }

        private static GameObject CreateMock()
        {
            var gameObject = new GameObject("Test");
            gameObject.AddComponent<PointOfInterest>();
            var isNpcTalkingBinding = gameObject.AddComponent<BoolRootBinding>();
            var textAudioBinding = gameObject.AddComponent<StringRootBinding>();

            SetIsNpcTalkingBinding(isNpcTalkingBinding);
            SetTextAudioBinding(textAudioBinding);

            return gameObject;
        }

        private static void SetIsNpcTalkingBinding(BoolRootBinding isNpcTalkingBinding)
        {
            SetInjectName(isNpcTalkingBinding, "NPCTalkingBinding");
        }

        private static void SetTextAudioBinding(StringRootBinding textAudioBinding)
        {
            SetInjectName(textAudioBinding, "MinifigureMoodToTextAudioIdBinding");
            textAudioBinding.SetImmediate("DialogTypewriter_Rusty");
        }

        private static void SetInjectName(InitializationBehaviour initializationBehaviour, string injectName)
        {
            // Sets the non-public instance field _injectName through reflection; if that field did
            // not exist, GetField would return null and SetValue would throw.
            typeof(InitializationBehaviour).GetField("_injectName", BindingFlags.NonPublic | BindingFlags.Instance)
                                           .SetValue(initializationBehaviour, injectName);
        }

        private void CreateDialogInstance(GameObject gameObject)
        {
            var created = GameObjectHelper.Instantiate(prefab, gameObject.transform);
            // The text components are found by a fixed child path; with a prefab of another
            // hierarchy, Find returns null and the GetComponent calls below throw.
            var textBox = created.transform.Find("Canvas/MaxBounds/MaxSize/TextBox/Text");
            textAnimator = textBox.GetComponent<TextAnimator>();
            textAnimatorPlayer = textBox.GetComponent<TextAnimatorPlayer>();
            textMeshProText = textBox.GetComponent<TextMeshProUGUI>();

            created.transform.GetChild(0).gameObject.SetActive(true);

            textAnimator.SetText(" ", false);
            Injection.Get<BoolRootBinding>(created.transform, "SpeakingBinding").SetImmediate(true);
            textBinding = Injection.Get<StringRootBinding>(created.transform, "TextBinding");

            // The visibility binding, the emerge and vanish animators and the Animator are removed
            // at once, so nothing on the root toggles or animates the box afterwards.
            Object.DestroyImmediate(created.GetComponent<BoolBindingVisibility>());
            Object.DestroyImmediate(created.GetComponent<EmergeVisibilityAnimator>());
            Object.DestroyImmediate(created.GetComponent<VanishVisibilityAnimator>());
            Object.DestroyImmediate(created.GetComponent<Animator>());
        }
    }
}
