using TelroDex;
using CS.JsonData;
using ZALVETIA.Undo;
using CS.UI.Inventory;
using ZALVETIA.Essentials;
using CS.Game;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Closes the generic base over BrickSet so it can be attached as a component.
/// </summary>
public class SetBrickSetBindingDataButton : SetBindingDataButton<BrickSet>
{
    
}
