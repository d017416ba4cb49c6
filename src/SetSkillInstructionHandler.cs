/*
 * Handles an instruction that makes the skill with the id in parameters[0] the current skill. An
 * id the skill handler can't resolve is logged, and the early return leaves the result unset, so
 * the finally block marks it Failed. On a found skill the result is Success.
 */
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using TelroDex.Skills;

public class SetSkillInstructionHandler : AInstructionHandler
{
    [Injected]
    SkillHandler skillHandler;

    protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {

        try
        {
            // Gets the skill handler from injection on first use if the field is still empty.
            if (skillHandler.IsNull())
            {
                skillHandler = Injection.Get<SkillHandler>(this);
            }

            SkillConfig skillToSet = skillHandler.GetSkillConfig(instruction.parameters[0]);

            if (skillToSet == null)
            {
                CSDebug.LogError("Skill with id " + instruction.parameters[0] + " not found!");
                return;
            }

            skillHandler.SetCurrentSkill(skillToSet);

            request.Result = CallResult.Success;
        }
        finally
        {
            if (request.Result == CallResult.NotSet)
            {
                request.Result = CallResult.Failed;
            }
        }
    }
}
