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
         // A match needs both a successful parse and a true result, so an unparsable condition
         // never matches.
         return LogicalExpressionParser<LayerState>.EvaluateExpression(condition, LayerState.LayerState_ParseFunction, evalFunction, out outBool) && outBool;
      }

      /// <summary>
      /// Only the field matching performAction is used: sceneName is ignored for SetState, and
      /// layerState for ChangeScene.
      /// </summary>
      public void Perform(StateManager stateManager)
      {
         switch(performAction)
         {
            case Action.SetState:
               stateManager.Set(layerState, false);
               break;
            case Action.ChangeScene:
               SingletonInitializationBehaviour<SceneFader>.instance.LoadScene(sceneName, true);
               break;
         }
      }
   }
}
