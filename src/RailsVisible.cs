/*
 * Decides whether a rail element is shown, from the skill handler, the state manager and the bound
 * skill config, each time a service changes. A locked skill hides it and the current skill shows
 * it; otherwise the visibilityCondition expression over layer states decides.
 */
using ZALVETIA.Essentials.States;
using TelroDex.Skills;
using ZALVETIA.Essentials;
using UnityEngine;

public class RailsVisible : Visibility<SkillHandler, StateManager, IBinding<SkillConfig>>
{
    [SerializeField]
    [TextArea]
    [Tooltip("Expression that defines the visibility depending on the states/layers e.g. LayerName:StateName & LayerName2:StateName2")]
    private string visibilityCondition = "Diorama:Navigate & Screens:Menu";

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        var skillHandler = this.Source;
        var skillConfig = this.Source3.Data;

        if(!skillHandler.IsSkillUnlocked(skillConfig))
        {
            this.SetVisible(false);
            return;
        }

        if(skillHandler.CurrentSkill == skillConfig)
        {
            this.SetVisible(true);
            return;
        }

        bool evaluationResult;
        // When the expression cannot be parsed or evaluated, visibility falls back to the
        // inherited invert value.
        if(!LogicalExpressionParser<LayerState>.EvaluateExpression(visibilityCondition, LayerState.LayerState_ParseFunction, this.LayerState_EvalFunction, out evaluationResult))
        {
            this.SetVisible(invert);
            return;
        }
        
        this.SetVisible(evaluationResult);
    }

    /// <summary>
    /// Each Layer:State term is answered by the state manager's IsSet, and its error flag is passed
    /// on so the parser can report failure.
    /// </summary>
    private LogicalExpressionEvalFunctionOutput LayerState_EvalFunction(LayerState arg)
    {
        bool isError;
        return new LogicalExpressionEvalFunctionOutput()
        {
            retValue = this.Source2.IsSet(arg, out isError),
            wasError = isError
        };
    }
}
