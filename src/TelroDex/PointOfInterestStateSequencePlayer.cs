/*
 * Plays an instruction-machine sequence chosen by the current state of a point of interest. The
 * string in a state binding picks an entry from the serialized mapping. That entry supplies the
 * sequence name, an optional reward text and parameter text, which are turned into a placeholder
 * dictionary. PlaySequence waits for or checks machine readiness, marks this point of interest as
 * selected in a shared root binding, runs the block and awaits its response. Afterwards it clears
 * the selection, unless something else replaced it or the object carries a ConstructionSpot.
 */
namespace TelroDex
{
    using TelroDex.Unlockables;
    using ZALVETIA.Essentials;
    using ZALVETIA.InstructionMachine;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using UnityEngine;

    public class PointOfInterestStateSequencePlayer : InitializationBehaviour, IRewarder
    {
        /// <summary>
        /// One mapping row: a state string and the sequence, reward and parameters to use for it.
        /// </summary>
        [System.Serializable]
        public class PoiStateSequenceMapping
        {
            public const string StateNameWildcardKey = "[STATE]";

            [SerializeField]
            private string _state;
            public string State => _state;

            [SerializeField]
            private string _sequenceName;
            public string SequenceName => _sequenceName;

            [SerializeField]
            private string _sequenceParameters;

            [SerializeField]
            private string _sequenceReward;
            public string SequenceReward => _sequenceReward;

            private Dictionary<string, string> sequenceParameters = null;

            /// <summary>
            /// Builds the placeholder dictionary on the first call and caches it, so later calls
            /// return that same instance whatever point of interest they pass.
            /// </summary>
            public Dictionary<string, string> GetSequenceParameters(PointOfInterest poi)
            {
                if (sequenceParameters == null)
                {
                    if (sequenceParameters == null)
                    {
                        sequenceParameters = new Dictionary<string, string>(1);
                    }

                    // Add throws on a duplicate key, so a parameter entry keyed "[POI]", "[SQR]"
                    // or "[STATE]", or a repeated key, makes the build fail.
                    sequenceParameters.Add("[POI]", poi.Name);
                    sequenceParameters.Add(StateNameWildcardKey, SequenceName);

                    if (!string.IsNullOrEmpty(SequenceReward))
                    {
                        var reward = SequenceReward;
                        // "[POI]" inside the reward text is replaced by the point of interest's
                        // name before it is stored under "[SQR]".
                        if (reward.Contains("[POI]"))
                        {
                            reward = reward.Replace("[POI]", poi.Name);
                        }
                        sequenceParameters.Add("[SQR]", reward);
                    }

                    if (!string.IsNullOrWhiteSpace(_sequenceParameters))
                    {
                        // Example with poi name "Mill" and text "a:[POI]|b": entry 0 becomes key
                        // "a" with value "Mill", and entry 1 has no colon, so it becomes key "2"
                        // with value "b".
                        var sequenceParametersSplit = _sequenceParameters.Split(ArgumentSeparator);
                        for (int i = 0; i < sequenceParametersSplit.Length; i++)
                        {
                            string[] parameterSplit = sequenceParametersSplit[i].Split(':');

                            // The value is the part after the last colon, so "k:x:y" gives key
                            // "k", value "y", and the middle part is dropped.
                            string parameterValue = parameterSplit[parameterSplit.Length - 1].Trim();
                            if (parameterValue.Contains("[POI]"))
                            {
                                parameterValue = parameterValue.Replace("[POI]", poi.Name);
                            }

                            if (parameterSplit.Length == 1)
                            {
                                // Positional keys are one-based and count every entry, keyed or
                                // not.
                                sequenceParameters.Add("" + (i + 1), parameterValue);
                            }
                            else
                            {
                                sequenceParameters.Add(parameterSplit[0].Trim() ?? "", parameterValue);
                            }
                        }
                    }
                }
                return sequenceParameters;
            }
        }

        [SerializeField]
        private string selectedPointOfInterestBindingName = "SelectedPointOfInterest";

        [SerializeField]
        private List<PoiStateSequenceMapping> mapping = null;

        [Inject, SerializeField]
        private PointOfInterest poi = null;

        /// <summary>
        /// Point of interest whose name fills the [POI] placeholders; it can differ from poi, which
        /// is the one marked as selected.
        /// </summary>
        [Inject, SerializeField]
        private PointOfInterest poiToReplaceWildcard = null;

        [SerializeField]
        private string poiToReplaceWildcardName = null;

        [Inject, SerializeField]
        private InstructionMachine instructionMachine = null;
        [SerializeField]
        private string instructionMachineName = null;

        [Inject, SerializeField]
        private IBinding<string> poiStateBinding;
        [SerializeField]
        private string poiStateBindingName = null;

        [Inject, SerializeField]
        private RootBinding<PointOfInterest> selectedPointOfInterestBinding = null;

        /// <summary>
        /// Separates entries in a mapping's parameter text.
        /// </summary>
        internal const char ArgumentSeparator = '|';

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(

                   base.AwakeEx(),

                   base.GetService(out selectedPointOfInterestBinding, selectedPointOfInterestBindingName),

                   base.GetService(out poi),

                   base.GetService(out poiToReplaceWildcard, poiToReplaceWildcardName),

                   base.GetService(out poiStateBinding, poiStateBindingName),

                   base.GetService(out instructionMachine, instructionMachineName)
            );
        }

        /// <summary>
        /// Shared response used when the caller passes none; its result is reset to None before
        /// each such run.
        /// </summary>
        private readonly Response sequenceResponse = new Response();

        /// <summary>
        /// Plays the sequence that is fitting to this dio's Binding <see cref="#poiStateBinding"/>.
        /// </summary>
        public async void PlaySequence(Response response = null, CancellationToken yieldUntilInstructionMachineReadyToken = default)
        {
            try
            {
                var sequenceConfig = GetSequenceConfig();
                if (sequenceConfig == null || string.IsNullOrWhiteSpace(sequenceConfig.SequenceName))
                {
                    return;
                }

                if (instructionMachine == null)
                {
                    return;
                }

                // A default token equals CancellationToken.None, so callers passing none get a
                // single readiness check that logs and returns. With a real token, the machine is
                // awaited repeatedly until it can run the block or the token is cancelled.
                if(yieldUntilInstructionMachineReadyToken != CancellationToken.None)
                {
                    while (!instructionMachine.CanExecuteInstruction(sequenceConfig.SequenceName) && !yieldUntilInstructionMachineReadyToken.IsCancellationRequested)
                    {
                        await instructionMachine;
                    }
                    if (yieldUntilInstructionMachineReadyToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
                else if (!instructionMachine.CanExecuteInstruction(sequenceConfig.SequenceName))
                {
                    CSDebug.LogError($"InstructionMachine is not ready to play sequence: {sequenceConfig.SequenceName.Quoted()}");
                    return;
                }

                //only sequences running on SelectedPointOfInterest shall should be restricted by this binding. It should therefore not be used in generic conditionals.
                selectedPointOfInterestBinding.SetImmediate(poi);

                if (response == null)
                {
                    response = sequenceResponse;
                    response.Result = CallResult.None;
                }

                instructionMachine.ExecuteInstructionBlock(
                    sequenceConfig.SequenceName,
                    response,
                    sequenceConfig.GetSequenceParameters(poiToReplaceWildcard));

                // Suspends until the response completes. The selection is then cleared only if it
                // still points to this point of interest and that object has no ConstructionSpot.
                await response;

                //but they don't reset the binding, except if we are still in sequence that has played on the SelectedPoi. 
                if (selectedPointOfInterestBinding.IsBound && selectedPointOfInterestBinding.Data == poi && selectedPointOfInterestBinding.Data.GetComponent<ConstructionSpot>() == null)
                {
                    //deselect the POI after the sequence has played. But only if there are no eventually running sequences/construction/unlocking.
                    selectedPointOfInterestBinding.SetImmediate(null);
                }
            }
            finally
            {
                // A run that ended without a result, through an early return or an exception, is
                // marked Abort; an early return before a response was chosen sets nothing.
                if (response != null && response.Result == CallResult.None)
                {
                    response.Result = CallResult.Abort;
                }
            }
        }

        /// <summary>
        /// Returns the first mapping entry whose state equals the binding's current string, or null
        /// when the binding is unbound or no entry matches.
        /// </summary>
        private PoiStateSequenceMapping GetSequenceConfig()
        {
            if (!poiStateBinding.IsBound)
                return null;
            return mapping.FirstOrDefault(x => x.State == poiStateBinding.Data);
        }

        /// <summary>
        /// Same lookup as GetSequenceConfig, but returns only the raw reward text, with "[POI]" not
        /// yet replaced.
        /// </summary>
        public string GetSequenceReward()
        {
            if (!poiStateBinding.IsBound)
                return null;
            return mapping.FirstOrDefault(x => x.State == poiStateBinding.Data)?.SequenceReward;
        }
    }
}
