/*
 * Instruction handler that jumps within an instruction block according to a registered game
 * collection's current value. The first parameter names the collection, and each later parameter
 * is a threshold and a label separated by a colon. The handler picks the jump target, moves the
 * execution context's line there and reports success. It reports an error when the collection or
 * the label cannot be found.
 */
using System.Linq;
using ZALVETIA.GameCollections;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;

namespace TelroDex {
    namespace UnlockableContent {
        namespace Rewards {
            using static ZALVETIA.InstructionMachine.InstructionMachine;
            
            
            public class GameCollectionValueInstructionHandler : AInstructionHandler {
                /// <summary>
                /// Shared separator array for Split, reused on every call.
                /// </summary>
                private static readonly char[] Colon = new char[] { ':' };
                protected override void Execute(Instruction instruction, Request_Instruction request, ExecutionContext context) {
                    try {
                        string collectionName = instruction.parameters[0];
                        // Takes the first registered collection whose id matches.
                        var collection = Registry<GameCollection>.Elements.FirstOrDefault(x => x.CollectionId == collectionName);
                        if(collection == null) {
                            CSDebug.LogError($"Collection with name {collectionName} not registered!", this);
                            return;
                        }
                        
                        int value = collection.GetValue();

                        // Scans from the last parameter down to index 1 and takes the first
                        // threshold the value reaches, so thresholds listed in ascending order
                        // select the highest one reached. Example: with parameters Animals,
                        // 0:start, 5:half, 10:all and value 7, the scan skips 10:all and jumps to
                        // half.
                        for(int i = instruction.parameters.Length - 1; i >= 1; --i) {
                            // Empty pieces are dropped, so a doubled colon still yields the
                            // threshold first and the label second.
                            var c = instruction.parameters[i].Split(Colon, System.StringSplitOptions.RemoveEmptyEntries);
                            int collectionValueNeeded = CultureNeutralParse.Int(c[0]);
                            if(value < collectionValueNeeded) {
                                continue;
                            }
                            
                            var label = c[1];
                            if(!context.InstructionBlock.GetLineNumberByLabel(label, out int toLine)) {
                                CSDebug.LogError(
                                    $"Label {label.Quoted()} not found in instructionBlock {context.InstructionBlock.name.Quoted()}",
                                    this
                                );
                                request.Result = CallResult.Error;
                                return;
                            }
                            context.Line = toLine;
                            request.Result = CallResult.Success;
                            return;
                        }

                        // No threshold was reached: the call succeeds without changing
                        // context.Line.
                        request.Result = CallResult.Success;
                        return;
                    } finally {
                        // Any path that leaves the result Unknown ends as Error, including the
                        // not-found return and an exception; an exception still propagates.
                        if(request.Result == CallResult.Unknown) {
                            request.Result = CallResult.Error;
                        }
                    }
                }
            }
        }
    }
}
