/*
 * Describes a move on one named layer from a source state to a target state, where each end is a
 * specific state name, any state, or any state but the named one. Static factories build common
 * shapes from a LayerState and return an invalid default when its layer is blank. The equality
 * operators test whether two descriptions match rather than comparing every field, and Equals and
 * GetHashCode follow them.
 */
using System;
using UnityEngine;

namespace ZALVETIA.Essentials.States
{
	[System.Serializable]
	public struct LayerStateTransition
	{
		[SerializeField]
		private string _layer;
		[SerializeField]
		private StateSelector _stateFromSelector;
		[SerializeField]
		private string _stateFrom;
		[SerializeField]
		private StateSelector _stateToSelector;
		[SerializeField]
		private string _stateTo;

		public string Layer => _layer;
		public string StateFrom => _stateFrom;
		public string StateTo => _stateTo;

		/// <summary>
		/// Not serialized and ignored by equality; both constructors clear it and only code in this
		/// assembly can set it.
		/// </summary>
		public bool TransitionedFromStack { get; internal set; }
		/// <summary>
		/// A default value has a null layer, so the factories' error returns report false here.
		/// </summary>
		public bool Valid => !String.IsNullOrWhiteSpace(_layer);

		public LayerStateTransition(string layer, string stateFrom, string stateTo)
		{
			_layer = layer;
			_stateFrom = stateFrom;
			_stateTo = stateTo;
			_stateFromSelector = StateSelector.Specific;
			_stateToSelector = StateSelector.Specific;

			TransitionedFromStack = false;
		}
		public LayerStateTransition(string layer, StateSelector stateFromSelector, StateSelector stateToSelector, string stateFrom, string stateTo)
		{
			_layer = layer;
			_stateFrom = stateFrom;
			_stateTo = stateTo;
			_stateFromSelector = stateFromSelector;
			_stateToSelector = stateToSelector;

			TransitionedFromStack = false;
		}

		public static LayerStateTransition FromAnyToSpecific(LayerState specificToState)
		{
			if (String.IsNullOrWhiteSpace(specificToState.Layer))
			{
				Debug.LogError($"[LayerStateTransition] Tried to create LayerStateTransition.FromAnyToSpecific from LayerState without layer set!");
				return default;
			}

			// The from name stays empty because the Any selector makes equality skip it.
			return new LayerStateTransition(specificToState.Layer, StateSelector.Any, StateSelector.Specific, "", specificToState.State);
		}
		public static LayerStateTransition FromAnyToAnyBut(LayerState anyButState)
			{
			if (String.IsNullOrWhiteSpace(anyButState.Layer))
			{
				Debug.LogError($"[LayerStateTransition] Tried to create LayerStateTransition.FromAnyToAnyBut from LayerState without layer set!");
				return default;
			}

			return new LayerStateTransition(anyButState.Layer, StateSelector.Any, StateSelector.AnyBut, "", anyButState.State);
		}
		public static LayerStateTransition FromSpecificToAnyBut(LayerState state)
		{
			if (String.IsNullOrWhiteSpace(state.Layer))
			{
				Debug.LogError($"[LayerStateTransition] Tried to create LayerStateTransition.FromSpecificToAnyBut from LayerState without layer set!");
				return default;
			}

			// Both ends hold the same name, describing a move out of this state into any other.
			return new LayerStateTransition(state.Layer, StateSelector.Specific, StateSelector.AnyBut, state.State, state.State);
		}

		/// <summary>
		/// For each end, equal selectors compare names unless both are Any; Specific against Any
		/// (values 0 and 1, summing to 1) always matches; other mixed pairs match only when the
		/// names differ. For example, Specific "Idle" against AnyBut "Idle" fails, while against
		/// AnyBut "Run" it matches.
		/// </summary>
		public static bool operator ==(LayerStateTransition transition1, LayerStateTransition transition2)
		{
			if (transition1._layer != transition2._layer)
				return false;

			if (transition1._stateFromSelector == transition2._stateFromSelector)
			{
				if (transition1._stateFromSelector != StateSelector.Any && transition1._stateFrom != transition2._stateFrom)
					return false;
			}
			else if ((int)transition1._stateFromSelector + (int)transition2._stateFromSelector == 1)
			{
				// Ignore state from
			}
			else if(transition1._stateFrom == transition2._stateFrom)
				return false;

			if (transition1._stateToSelector == transition2._stateToSelector)
			{
				if (transition1._stateToSelector != StateSelector.Any && transition1._stateTo != transition2._stateTo)
					return false;
			}
			else if ((int)transition1._stateToSelector + (int)transition2._stateToSelector == 1)
			{
				// Ignore state to
			}
			else if (transition1._stateTo == transition2._stateTo)
				return false;

			return true;
		}

		public static bool operator !=(LayerStateTransition transition1, LayerStateTransition transition2)
		{
			return !(transition1 == transition2);
		}

		public override bool Equals(object obj)
		{
			if (obj is LayerStateTransition)
			{
				LayerStateTransition transition = (LayerStateTransition)obj;
				return transition == this;
			}

			return false;
		}

		/// <summary>
		/// Only the layer is hashed because == can match transitions with different names and
		/// selectors, but never with different layers.
		/// </summary>
		public override int GetHashCode()
		{
			return _layer != null ? _layer.GetHashCode() : 0;
		}

		public override string ToString()
		{
			return $"Layer: {Layer}  From: {_stateFromSelector} {StateFrom}  To: {_stateToSelector} {StateTo}";
		}

		/// <summary>
		/// The values 0, 1 and 2 matter because == adds them to spot the Specific and Any pair, so
		/// each alias below behaves exactly like the selector whose value it shares.
		/// </summary>
		public enum StateSelector
		{
			Specific,
			Any,
			AnyBut,
			// Names some callers use for the same selectors.
			State0 = Specific,
			State1 = Any,
			State2 = AnyBut,
			Set = AnyBut,
			Reset = Specific
		}
	}
}
