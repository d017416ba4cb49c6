/*
 * Sets one of two configured layer states whenever the bound construction spot changes:
 * setWhenBound if the source binding holds data, otherwise setWhenUnBound.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using UnityEngine;

namespace TelroDex
{
    public class ConstructionSpotLayerStateHandler : InitializationBehaviour<IBinding<ConstructionSpot>>
    {
        [SerializeField] private LayerState setWhenBound;
        [SerializeField] private LayerState setWhenUnBound;

        [Injected] private StateManager stateManager;
        [SerializeField] private string stateManagerName;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(), GetService(out stateManager, stateManagerName));
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            var state = source.IsBound ? setWhenBound : setWhenUnBound;
            // Set is called only when the chosen state isn't already set, so repeated changes with
            // the same bound status leave the state manager untouched.
            if (!stateManager.IsSet(state))
            {
                stateManager.Set(state, false);
            }
        }
    }
}
