/*
 * Shows or hides its target by whether the bound construction spot has sandbox mode on,
 * re-evaluating whenever the constructions profile reports a slot's sandbox change.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
  public class ConstructionInSandboxModeVisibility : Visibility<IBinding<ConstructionSpot>, ConstructionsProfile>
  {
    protected override void OnEnableEx()
    {
      base.OnEnableEx();

      Source2.SlotSandboxChanged += Source2_SlotSandboxChanged;
    }
    protected override void OnDisableEx()
    {
      base.OnDisableEx();

      Source2.SlotSandboxChanged -= Source2_SlotSandboxChanged;
    }

    /// <summary>
    /// Both arguments are ignored; any slot change triggers a full re-evaluation.
    /// </summary>
    private void Source2_SlotSandboxChanged(string spotName, string slotName)
    {
      OnServiceChanged();
    }

    protected override void OnServiceChanged()
    {
      if (!Source.IsBound)
      {
        SetVisible(invert, false);
        return;
      }

      SetVisible(Source.Data.SandboxModeOn, false);
    }
  }
}
