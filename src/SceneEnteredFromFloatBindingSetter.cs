/*
 * Sets a named float root binding when the scene handler finishes a scene swap inside the same
 * world, choosing the value by the scene that was left. The handler is subscribed in OnEnableEx
 * and unsubscribed in OnDisableEx.
 */
using ZALVETIA.Essentials;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SceneEnteredFromFloatBindingSetter : InitializationBehaviour
{
    [Injected]
    RootBinding<float> rootBinding = null;
    [SerializeField]
    string rootBindingName = null;
    [Serializable]
    public class Mapping
    {
        [SerializeField]
        string fromScene = null;
        public string FromScene => fromScene;
        [SerializeField]
        float stateValue = 0;
        public float StateValue => stateValue;
    }
    [SerializeField]
    List<Mapping> mappings = new List<Mapping>();
    [Injected]
    private SingleSceneHandler sceneHandler = null;

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out sceneHandler),
            GetService(out rootBinding, rootBindingName)
            );
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        sceneHandler.SceneSwapComplete += SceneHandler_SceneSwapComplete;
    }
    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        sceneHandler.SceneSwapComplete -= SceneHandler_SceneSwapComplete;
    }

    /// <summary>
    /// Swaps into another world are ignored. Otherwise the first mapping whose FromScene equals
    /// lastScene applies: leaving Cave with a mapping {Cave, 2} sets the binding to 2. With no
    /// match the binding is left unchanged.
    /// </summary>
    private void SceneHandler_SceneSwapComplete(bool success, bool newWorld, string lastScene)
    {
        if(newWorld)
        {
            return;
        }
        var mapping = mappings.FirstOrDefault(x => x.FromScene == lastScene);
        if(mapping == null)
        {
            return;
        }
        rootBinding.SetImmediate(mapping.StateValue);
    }
}
