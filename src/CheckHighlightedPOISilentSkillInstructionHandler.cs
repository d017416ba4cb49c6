/*
 * Handles an instruction that jumps to one of two labels depending on the current skill and its
 * charge. parameters[0] is a skill id, [1] the required charge, [2] the label taken on a pass and
 * [3] the label taken otherwise. With no current skill, a blank id counts as a pass; a current
 * skill with a different id always goes to [3]. For a matching skill, the charge must reach the
 * required amount, written either as a plain number or as 'T' followed by a tick count. Goto
 * resolves the chosen label in the context's instruction block and sets the next line.
 */
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using TelroDex.Skills;

public class CheckHighlightedPOISilentSkillInstructionHandler : AInstructionHandler
{
    [Injected]
    SkillHandler skillHandler;

    protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {

        try
        {
            if (skillHandler.IsNull())
            {
                // Fetches the skill handler on first use when injection left the field empty.
                skillHandler = Injection.Get<SkillHandler>(this);
            }

            //If no skill is selected
            SkillConfig skillConfig = skillHandler.CurrentSkill;
            string forkSkillId = instruction.parameters[0];
            if (skillConfig == null)
            {
                if (string.IsNullOrWhiteSpace(forkSkillId))
                {
                    Goto(request, context, instruction.parameters[2]);
                }
                else
                {
                    Goto(request, context, instruction.parameters[3]);
                }
            }
            else if (skillConfig.Id != forkSkillId)
            {
                Goto(request, context, instruction.parameters[3]);
            }
            else
            {
                //working with 'T' parameter?
                string forkParam = instruction.parameters[1];
                float forkConsumption;
                if (forkParam.StartsWithFast("T"))
                {
                    // Example: 'T3' with UnitsPerTick 2.5 needs a charge of at least 7.5. If
                    // parsing throws, the finally block still marks the unset result Failed before
                    // the exception leaves.
                    forkConsumption = float.Parse(forkParam.Substring(1)) * skillConfig.UnitsPerTick;
                }
                else
                {
                    forkConsumption = float.Parse(forkParam);
                }

                Goto(request, context, (skillHandler.SkillCharge >= forkConsumption) ? instruction.parameters[2] : instruction.parameters[3]);
            }
            // Keeps a Failed result set by Goto when a label was missing.
            if (request.Result == CallResult.NotSet)
            {
                request.Result = CallResult.Success;
            }
        }
        finally
        {
            // Runs on every exit, including exceptions, so the request is never left NotSet.
            if (request.Result == CallResult.NotSet)
            {
                request.Result = CallResult.Failed;
            }
        }
    }

    void Goto(InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context, string label)
    {

        int line;
        // On a missing label the error is logged with the block's name and the request is marked
        // Failed.
        if (!context.InstructionBlock.GetLineNumberByLabel(label, out line))
        {
            CSDebug.LogError("Label " + label.Quoted() + " not found in instructionBlock " + context.InstructionBlock.name.Quoted(), this);
            request.Result = CallResult.Failed;
        }
        context.Line = line;
    }
}
