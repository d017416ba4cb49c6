/*
 * Loads a spot's stored solution when a gamepad user holds PanRecenter for more than two seconds.
 * Each frame it skips mouse users and frames with no bound spot, then accumulates how long the
 * button is held. It fires once per hold, and only while the Diorama, ConstructionSpot and Screens
 * layers are in the expected states. It tries several solution names on the spot's serialized
 * constructions and loads the first match into the selected spot, honouring its sandbox flag.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GamersNetwork;
using TelroDex;
using UnityEngine;

public class JoystickSpotSolutionLoader : InitializationBehaviour
{
    [Injected] IBinding<ConstructionSpot> selectedConstructionSpotBinding;
    [SerializeField] string selectedConstructionSpotBindingName;

    [Injected] StateManager stateManager;

    Rewired.Player _player;

    /// <summary>
    /// Seconds the button has been held. The value -1 marks a hold that already fired and blocks
    /// repeats until releasing the button resets it to 0.
    /// </summary>
    float pressTime;

    Rewired.Player Player
    {
        // Player 0 is fetched on first access and cached.
        get { return _player ?? (_player = Rewired.ReInput.players.GetPlayer(0) ); }
    }

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            GetService(out stateManager),
            GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName)
           );
    }

    void Update()
    {
        //most likely on a pc with mouse and keyboard connected
        if (PointerTypeManager.instance.LastPointerType == PointerTypeManager.PointerType.MOUSE)
            return;

        if(!selectedConstructionSpotBinding.IsBound) return;

        if(!Player.GetButton("PanRecenter"))
        {
            pressTime = 0;
            return;
        }

        if(pressTime != -1)
            pressTime += Time.deltaTime;

        if(pressTime > 2f)
        {
            pressTime = -1;
            // The hold is consumed even when these checks fail, so the user must release and hold
            // again.
            if(!stateManager.IsSet("Diorama", "ConstructionSpot")) return;
            if(!stateManager.IsSet("ConstructionSpot", "BuildMode")) return;
            if(!stateManager.IsSet("Screens", "")) return;

            var factory = selectedConstructionSpotBinding.Data.GetComponentInChildren<SerializedConstructionSpotConstructions>();
            if(factory == null) return;

            var solution = factory.GetConstruction("Solution");

            if(solution == null) solution = factory.GetConstruction("solution");
            if(solution == null) solution = factory.GetConstruction("Ghost_Fin");

            if(solution == null) return;

            ConstructionSerializer.RuntimeLoadSerializedConstruction(solution, selectedConstructionSpotBinding.Data, selectedConstructionSpotBinding.Data.SandboxModeOn);
        }
    }
}
