/*
 * Maps the Escape key, which stands for the Android back button, to one configured action.
 * Initialization looks up a StateManager service by the serialized name. On each frame with an
 * Escape press, the handlers are checked in list order: each one's logical expression is evaluated
 * over layer states through StateManager.IsSet. Only the first match runs, either setting a layer
 * state or loading a scene through SceneFader.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;

public class AndroidBackButtonHandling : InitializationBehaviour
{
   [Injected]
   private StateManager stateManager;
   [SerializeField]
   private string stateManagerName;

   [SerializeField]
   private List<AndroidBackButtonCondition> backButtonHandlers = new List<AndroidBackButtonCondition>();

   protected override System.Collections.IEnumerable AwakeEx()
   {
      yield return WaitAll(base.AwakeEx(), GetService(out stateManager, stateManagerName));
   }

   /// <summary>
   /// The back button is Escape in Unity; it performs only the first handler whose condition holds.
   /// </summary>
   private void Update()
   {
      if(!Input.GetKeyDown(KeyCode.Escape))
      {
         return;
      }
      // Find returns the first matching element or null, so list order sets priority and an empty
      // list does nothing.
      AndroidBackButtonCondition handler = backButtonHandlers.Find(x => x.Match(LayerState_EvalFunction));
      if(handler != null)
      {
         handler.Perform(stateManager);
      }
   }

   private LogicalExpressionEvalFunctionOutput LayerState_EvalFunction(LayerState arg)
   {
      bool wasError;
      // Wraps IsSet as the parser's evaluation callback, passing its error flag along with the
      // result.
      return new LogicalExpressionEvalFunctionOutput() { retValue = StateManager.IsSet(arg, out wasError, stateManager), wasError = wasError };
   }

   [System.Serializable]
   public class AndroidBackButtonCondition
   {
      public enum Action { SetState, ChangeScene }

      [SerializeField]
      public string condition;

      [SerializeField]
      private Action performAction;
      [SerializeField]
      private string sceneName;
      [SerializeField]
      private LayerState layerState;

      public bool Match(System.Func<LayerState, LogicalExpressionEvalFunctionOutput> evalFunction)
      {
         bool outBool;
         // A parse or evaluation failure counts as no match, even if outBool happens to be true.
         return LogicalExpressionParser<LayerState>.EvaluateExpression(condition, LayerState.LayerState_ParseFunction, evalFunction, out outBool) && outBool;
      }

      public void Perform(StateManager stateManager)
      {
         // Any other action value does nothing.
         switch(performAction)
         {
            case Action.SetState:
               stateManager.Set(layerState, false);
               break;
            case Action.ChangeScene:
               // This branch ignores the passed StateManager and uses the SceneFader singleton
               // instead.
               SingletonInitializationBehaviour<SceneFader>.instance.LoadScene(sceneName, true);
               break;
         }
      }
   }
}
