/*
 * Handles RandomSwitch by choosing one label at random, weighted by its chance, and jumping the
 * execution context to it. The label:chance parameters are collected into a ProbabilityList, and a
 * single TakeRandom call makes the draw.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;


namespace ZALVETIA.InstructionMachine
{

    #region Usage

    //:   Usage:  <RandomSwitch>(label1:chance1+label2:chance2+...)

    #endregion

    public class RandomSwitchInstructionHandler : AInstructionHandler
    {

        #region fields

        private static readonly char[] Colon = new [] { ':' };

        #endregion

        #region methods

        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            ProbabilityList<string> probabilityList = new ProbabilityList<string>( instruction.parameters.Length );
            try
            {
                foreach ( string split in instruction.parameters )
                {
                    string[] s   = split.Split( Colon, System.StringSplitOptions.RemoveEmptyEntries );
                    // An entry without a chance gets an equal share of 100 by integer division:
                    // with three parameters, 'a' alone weighs 100 / 3 = 33, while 'b:50' weighs
                    // 50.
                    int      chance = s.Length < 2 ? (100 / instruction.parameters.Length) : s[1].Int();
                    probabilityList.Add( s[0], chance );
                }
                string randomizedLabel = probabilityList.TakeRandom();

                if ( !context.InstructionBlock.GetLineNumberByLabel( randomizedLabel, out int labelLine ) )
                {
                    CSDebug.LogError( $"Label {randomizedLabel.Quoted()} not found in instructionBlock {context.InstructionBlock.name.Quoted()}", this );
                    request.Result = CallResult.CallErrorNonRecoverable;
                    return;
                }
                context.Line   = labelLine;
                request.Result = CallResult.Ok;
            }
            finally
            {
                // Any exit that leaves Result still Postponed, such as an exception while parsing
                // a chance, becomes a non-recoverable error; the exception itself still propagates
                // after this block.
                if ( request.Result == CallResult.Postponed )
                {
                    request.Result = CallResult.CallErrorNonRecoverable;
                }
            }
        }

        #endregion

    }

}
