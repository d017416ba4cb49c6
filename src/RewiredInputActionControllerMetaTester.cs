/*
 * Ticking the test flag makes the next Update look up controller meta for the chosen pointer type
 * and action. It then logs "Invalid" or the name of each prefab.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using UnityEngine;

public class RewiredInputActionControllerMetaTester : InitializationBehaviour
{
    [SerializeField]
    PointerTypeManager.PointerType pointerType;
    [SerializeField]
    string action;
    [SerializeField]
    bool test;

    void Update()
    {
        if(!test)
        {
            return;
        }
        // The flag is reset first, so each tick runs the lookup once, even when the result is
        // invalid.
        test = false;


        var result = RewiredControllerMetaHandler.GetActionMeta(pointerType, action);
        if(!result.Valid)
        {
            CSDebug.Log("Invalid");
            return;
        }

        foreach (var prefab in result.Prefabs)
        {
            CSDebug.Log(prefab.name);
        }
    }
}
