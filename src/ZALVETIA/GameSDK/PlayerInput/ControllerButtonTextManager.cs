/*
 * Supplies display text for controller buttons from per-platform lists configured on the singleton
 * instance. The first GetText call picks one platform container and keeps it in a static field for
 * all later calls. Each lookup then searches that container's elements by id and may pass the text
 * through Localizer.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput
{
    public class ControllerButtonTextManager : SingletonInitializationBehaviour<ControllerButtonTextManager>
    {
        [System.Serializable]
        public class PlatformTextContainer
        {
            public PlatformHelper.Platform platform;
            public List<PlatformTextElement> elements = new List<PlatformTextElement>();
        }

        [System.Serializable]
        public class PlatformTextElement
        {
            /// <summary>
            /// Matched exactly against the id passed to GetText; when ids repeat, the first element
            /// in the list wins.
            /// </summary>
            public string id;
            public string text;
            /// <summary>
            /// When set, the text is passed to Localizer.Text instead of being returned as written.
            /// </summary>
            public bool localize;
        }

        public enum ElementIdentifiers
        {
            Left_Stick_X,
            Left_Stick_Y,
            Right_Stick_X,
            Right_Stick_Y,
            Action_Bottom_Row_1,
            Action_Bottom_Row_2,
            Action_Bottom_Row_3,
            Action_Top_Row_1,
            Action_Top_Row_2,
            Action_Top_Row_3,
            Left_Shoulder_1,
            Left_Shoulder_2,
            Right_Shoulder_1,
            Right_Shoulder_2,
            Center_1,
            Center_2,
            Center_3,
            Left_Stick_Press,
            Right_Stick_Press,
            DPad_Up,
            DPad_Right,
            DPad_Down,
            DPad_Left
        }

        [SerializeField]
        List<PlatformTextContainer> platforms = new List<PlatformTextContainer>() { new PlatformTextContainer() };

        static PlatformTextContainer selectedContainer;

        static bool isInitialized;

        /// <summary>
        /// Only the first call does any work. On Android, the ANDROID entry is used only for device
        /// models that pass the model check, and every other Android device gets the first
        /// container. On other platforms the entry matching the current platform is chosen, again
        /// falling back to the first. An empty platforms list makes First throw.
        /// </summary>
        static void Initialize()
        {
            if (isInitialized) { return; }
            isInitialized = true;

            if (PlatformHelper.GetPlatform() == PlatformHelper.Platform.ANDROID)
            {
                if (SystemInfo.deviceModel.Contains("NVIDIA SHIELD"))
                {
                    selectedContainer = instance.platforms.FirstOrDefault(x => x.platform == PlatformHelper.Platform.ANDROID);
                }

                if (selectedContainer == null)
                {
                    selectedContainer = instance.platforms.First();
                    return;
                }
            }
            else
            {
                selectedContainer = instance.platforms.FirstOrDefault(x => x.platform == PlatformHelper.GetPlatform());

                if (selectedContainer == null)
                {
                    selectedContainer = instance.platforms.First();
                }
            }
        }

        public static string GetText(string id)
        {
            Initialize();

            var element = selectedContainer.elements.FirstOrDefault(x => x.id == id);
            // Unknown ids return null, so callers must handle a missing entry.
            if (element == null) { return null; }

            if (element.localize)
            {
                return Localizer.Text(element.text);
            }
            else
            {
                return element.text;
            }
        }
    }
}
