using System;
using UnityEngine;

namespace ZALVETIA.Essentials.States
{
    [Serializable]
    public struct LayerState
    {
        #region Members
        [SerializeField] private string _layer;
        [SerializeField] private string _state;
        #endregion

        #region Methods
        /// <summary>
        /// Splits arg on every colon, so "Base:Idle" gives layer "Base" and state "Idle"; input
        /// with no colon or more than one, such as "A:B:C", throws.
        /// </summary>
        public static LayerState LayerState_ParseFunction(string arg)
        {
            var parts = arg.Split(':');
            if (parts.Length != 2)
            {
                throw new Exception(
                    "[LayerState:LayerState_ParseFunction] Layer state not correctly specified, needs to be in format \"LayerName:LayerState\"");
            }
            // A lone ":" still passes and yields empty layer and state, which Valid then reports
            // as false.
            return new LayerState(parts[0], parts[1]);
        }
        #endregion

        #region Properties
        public string Layer => _layer;
        public string State => _state;
        /// <summary>
        /// Only the layer is checked, so an empty or whitespace state still counts as valid.
        /// </summary>
        public bool Valid => !string.IsNullOrWhiteSpace(_layer);
        #endregion

        #region Constructor

        public LayerState(string layer, string state)
        {
            _layer = layer;
            _state = state;
        }
        #endregion

        #region Operators

        public static bool operator ==(LayerState ls1, LayerState ls2)
        {
            // Compares both strings by value; two default structs, whose fields are null, are
            // equal.
            return ls1.Layer == ls2.Layer && ls1.State == ls2.State;
        }

        public static bool operator !=(LayerState ls1, LayerState ls2)
        {
            return !(ls1 == ls2);
        }

        public override bool Equals(object obj)
        {
            if (obj is LayerState)
            {
                var ls = (LayerState)obj;
                // Uses operator == so Equals and the operators always agree.
                return ls == this;
            }
            return false;
        }
        #endregion
    }
}
