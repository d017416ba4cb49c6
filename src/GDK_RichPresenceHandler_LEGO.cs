/*
 * The class body declares only fields: an injected world binding and GamersNetwork service, a
 * serialized binding name, a world-context stat, separate presence ids for menu and world, and a
 * cancellation token source.
 */
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.GamersNetwork;
using ZALVETIA.GamersNetwork.GDK;
using Newtonsoft.Json;
using System.Threading;
using UnityEngine;

public class GDK_RichPresenceHandler_LEGO : SingletonInitializationBehaviour<GDK_RichPresenceHandler_LEGO>
{
    [Injected]
    private IBinding<World> currentWorldBinding;

    [Injected]
    private GamersNetwork gamersNetwork;

    [SerializeField]
    private string currentWorldBindingName;

    [SerializeField]
    private GDKStat worldContextStat;

    [SerializeField]
    private string inMenuPresenceId;

    [SerializeField]
    private string inWorldPresenceId;

    private CancellationTokenSource cts;
}
