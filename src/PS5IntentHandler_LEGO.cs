/*
 * Declares two injected root bindings, one bool and one string, each paired with a serialized name
 * field; no method here reads them.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.GameSDK;
using UnityEngine;

public class PS5IntentHandler_LEGO : InitializationBehaviour
{
    [Injected] private RootBinding<bool> gameJustStartedBinding;
    [SerializeField] private string gameJustStartedBindingName;
    
    [Injected] private RootBinding<string> worldSceneNameBinding;
    [SerializeField] private string worldSceneNameBindingName;
}
