/*
 * Shifts the touch cursor away from the finger while a brick is being moved, so the brick stays
 * visible under touch input. The offset is set in centimetres and turned into screen pixels using
 * the screen's dots per centimetre. A saved option for left-hand building mirrors the sideways
 * part, and an optional saved multiplier scales the whole offset.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Cursor;
using UnityEngine;
using System.Collections;
using ZALVETIA.GameSDK.PlayerInput;

public class CursorPositionManipulator_OffsetTouch : ACursorPositionManipulator
{
    [SerializeField] private float TouchYOffsetCm = 0.7f;
    [SerializeField] private float TouchXOffsetCm;

    [Injected] OptionsProfile optionsProfile;

    [SerializeField]
    private SavedOptionConfig leftHandBuildingOptionConfig;
    [SerializeField, Tooltip("optional")]
    private SavedOptionConfig fingerOffsetMultiplierFloatOptionConfig;

    [Injected] BrickTranslator2 mover;

    [SerializeField]
    private string modifierDownBindingName = "InputModifierBinding";
    [Injected] private IBinding<bool> modifierDownBinding;

    public override bool Active => IsActive();

    private bool IsActive()
    {
        // The non-short-circuit & evaluates mover.Meta.Valid even when the pointer is not touch.
        return SingletonInitializationBehaviour<PointerTypeManager>.instance.LastPointerType == PointerTypeManager.PointerType.Touch & mover.Meta.Valid;
    }

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out modifierDownBinding, modifierDownBindingName),
            GetService(out optionsProfile),
            GetService(out mover)
            );
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
    }

    public override bool Perform(Vector2 cursorPosition_SS, out Vector2 cursorPosition_SS_Manipulated)
    {
        var leftHandBuilding = optionsProfile.GetBoolOptionValue(leftHandBuildingOptionConfig);
        // With a hypothetical 100 dots per cm, the defaults give 70 px up and no sideways shift.
        // An X offset of 0.5 cm adds 50 px to the left, or to the right when building left-handed.
        Vector2 offset_SS = (leftHandBuilding ? Vector2.right : Vector2.left)
                * (ScreenDimension.GetDotsPerCentimeter() * TouchXOffsetCm)
                + (Vector2.up
                * (ScreenDimension.GetDotsPerCentimeter() * TouchYOffsetCm));

        //Multiply offset by multiplier
        if (fingerOffsetMultiplierFloatOptionConfig != null)
        {
            float fingerOffsetMultiplierOptionValue = optionsProfile.GetFloatOptionValue(fingerOffsetMultiplierFloatOptionConfig);
            // A multiplier of 1.5 turns that 70 px upward shift into 105 px.
            offset_SS *= fingerOffsetMultiplierOptionValue;
        }

        cursorPosition_SS_Manipulated = cursorPosition_SS + offset_SS;
        // Always reports success; whether the manipulator applies at all is decided by Active.
        return true;
    }
}
