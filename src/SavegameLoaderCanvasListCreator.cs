/*
 * Builds one button per entry in the assigned savegame asset during initialization. Each button's
 * string binding receives the entry key, and clicking it decodes the entry's Base64 value and
 * restarts with those bytes as the profile.
 */
using ZALVETIA.Essentials;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SavegameLoaderCanvasListCreator : InitializationBehaviour
{

    [SerializeField]
    private GameObject buttonPrefab = default;

    [SerializeField]
    private CheatGUISavegameLoaderData Base64SavegamesContainer = default;

    private GenericDictionary<string, string> Base64Savegames => Base64SavegamesContainer.Base64Savegames;

    protected override System.Collections.IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();

        CreateList();
    }

    private void CreateList()
    {
        using (Initializer.Lock())
        {
            foreach (var savegame in Base64Savegames)
            {
                GameObject gameObject = GameObjectHelper.Instantiate(buttonPrefab, transform);
                gameObject.GetComponent<RootBinding<string>>().SetImmediate(savegame.Key);

                gameObject.GetComponent<Button>().onClick.AddListener(
                    delegate
                    {
                        // Decoding happens on click, so a malformed Base64 value throws a
                        // FormatException only when its button is pressed, not while the list is
                        // built.
                        SingletonInitializationBehaviour<ZALVETIA.GameSDK.Profiles.ProfilesHandler>.instance.RestartWithProfile(Convert.FromBase64String(savegame.Value));
                    }
                );
            }
        }
    }
}
