/*
 * Uses the generic SetBindingDataButton with BrickSet and adds nothing of its own.
 */
using TelroDex;
using ZALVETIA.Undo;
using ZALVETIA.Essentials;
using UnityEngine;
using Random = UnityEngine.Random;

public class SetBrickSetBindingDataButton : SetBindingDataButton<BrickSet>
{
    
}
