/*
 * Holds one layer's current state and a runtime stack of earlier states, with inspector flags
 * deciding how transitions treat repeats, empty states and states already on the stack.
 * StateManager calls Init in its AwakeEx, Reset on disable, and SetState or SetFromStack for each
 * change. A true result comes with a transition built from the layer, the old state and the new
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.Essentials.States
{
    [System.Serializable]
    internal class LayerDefinition
    {
        /// <summary>
        /// Not serialized, so it starts empty; its top is the state SetFromStack returns to.
        /// </summary>
        public Stack<string> Stack { get; private set; } = new Stack<string>();
        [SerializeField] 
        private string _layer = "";
        public string Layer => _layer;
        [SerializeField] 
        private string _state = "";
        public string State => _state;
        [SerializeField] 
        private List<string> _allowedStates = new List<string>();
        public List<string> AllowedStates => _allowedStates;
        [SerializeField]
        [Tooltip("Should the Stack get cleared when an empty stirng is set as new State")]
        private bool _clearStackOnEmptyStateSet = false;
        public bool ClearStackOnEmptyStateSet => _clearStackOnEmptyStateSet;
        [SerializeField]
        [Tooltip("When a state is set which is already on stack then nothing gets added to stack but everything on the stack is deleted up to the set state (including set state)")]
        private bool _cropStackLoops = true;
        public bool CropStackLoops => _cropStackLoops;
        [SerializeField]
        [Tooltip("When true the same state can be set again and changed is called. Otherwise the SetState call is ignored")]
        private bool _allowSameStateTransitions = false;
        public bool AllowSameStateTransitions => _allowSameStateTransitions;
        /// <summary>
        /// Filled by Init from the serialized _state so that Reset can restore the starting state
        /// set in the inspector.
        /// </summary>
        private string startState = "";
        [SerializeField]
        [Tooltip("Will this LayerDefinition reset its state and clear its stack when StateManager gets disabled? THIS WILL NOT TRIGGER CALLBACK ONDISABLE!")]
        private bool resetOnDisable = false;

        internal void Init()
        {
            startState = _state;
        }
        internal void Reset()
        {
            if (!resetOnDisable)
                return;
            _state = startState;
            Stack.Clear();
        }

        internal bool SetState(string newState, bool oldStateToStack, out LayerStateTransition transition)
        {
            transition = default(LayerStateTransition);
            if (State == newState && !AllowSameStateTransitions)
                return false;

            if (!CheckIfStateIsAllowed(newState))
                return false;

            // Clearing runs before the push below, so with oldStateToStack a non-empty current
            // state still lands on the emptied stack.
            if (ClearStackOnEmptyStateSet && string.IsNullOrEmpty(newState))
                Stack.Clear();


            // Contains guarantees the loop stops; e.g. stack A,B with B on top and setting A pops
            // B, then A, leaving an empty stack and pushing nothing.
            if (CropStackLoops && Stack.Contains(newState))
                while (Stack.Pop() != newState) ;
            else if (oldStateToStack && !string.IsNullOrEmpty(State))
                Stack.Push(State);

            // Built before _state is overwritten so it carries the old state.
            transition = new LayerStateTransition(_layer, _state, newState);
            _state = newState;
            return true;
        }

        internal bool SetFromStack(out LayerStateTransition transition)
        {
            // Passing false keeps the current state from being pushed back; an empty stack makes
            // the target an empty state, which CheckIfStateIsAllowed always accepts.
            return SetState(Stack.Count == 0 ? "" : Stack.Pop(), false, out transition);
        }

        public bool CheckIfStateIsAllowed(string newState)
        {
            // An empty allowed list, or an empty or null state, is always accepted; otherwise an
            // exact, case-sensitive match is required.
            if (_allowedStates.Count > 0 && !string.IsNullOrEmpty(newState))
            {
                for (int i = 0; i < _allowedStates.Count; i++)
                    if (_allowedStates[i] == newState)
                        return true;
                Debug.LogWarning("State " + newState + " in layer " + Layer + " is not in list of allowed states");
                return false;
            }
            return true;
        }
    }
}
