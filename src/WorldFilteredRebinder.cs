/*
 * Passes the source World through only if it is in validWorlds; an unbound source or any other
 * world yields null.
 */
using TelroDex;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

public class WorldFilteredRebinder : BindingToBinding<World, World>
{
    [SerializeField]
    List<World> validWorlds;

    protected override World GetData()
    {
        if (!Source.IsBound) return null;
        if (!validWorlds.Contains(Source.Data)) return null;

        return Source.Data;
    }
}
