/*
 * Presents the render scale as a dropdown and writes the chosen scale to the
 * RenderScaleOptionHandler service. The dropdown index is the index into the handler's
 * AllowedRenderScales, so the list order defines the option order. With mustBeApplied set, the
 * scale changes only in ApplyOption; without it, every selection takes effect at once.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RenderScaleOptionEntry : AOptionEntry
{
    [SerializeField]
    private bool mustBeApplied = true;

    private TMP_Dropdown dropdown;

    [Injected]
    private RenderScaleOptionHandler renderScaleOptionManager;

    protected override IEnumerable AwakeEx()
    {
        yield return
            WaitAll(
                base.AwakeEx(),
                GetService(out renderScaleOptionManager, null, false, true, false)
            );

        this.dropdown = this.GetComponentInChildren<TMP_Dropdown>();
        this.dropdown.onValueChanged.AddListener(this.SelectionChanged);
        this.dropdown.options.Clear();

        for (int i = 0; i < this.renderScaleOptionManager.AllowedRenderScales.Count; i++)
        {
            float scale = this.renderScaleOptionManager.AllowedRenderScales[i];
            // Labels are percentages rounded to whole numbers, e.g. 0.75 shows "75%" and 1.25
            // shows "125%".
            this.dropdown.options.Add(new TMP_Dropdown.OptionData($"{scale * 100f:0}%"));
        }

        // IndexOf compares floats exactly, so a current scale that is not in the list gives -1.
        this.dropdown.value = this.renderScaleOptionManager.AllowedRenderScales.IndexOf(this.renderScaleOptionManager.RenderScale);
        this.dropdown.RefreshShownValue();
    }

    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();
        this.dropdown.onValueChanged.RemoveListener(this.SelectionChanged);
    }

    private void SelectionChanged(int arg0)
    {
        // The entry is marked changed even when the scale is also written immediately below.
        SetChanged();

        if (!this.mustBeApplied)
        {
            this.renderScaleOptionManager.RenderScale = this.renderScaleOptionManager.AllowedRenderScales[this.dropdown.value];
        }
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
    }

    protected override void ApplyOption()
    {
        this.renderScaleOptionManager.RenderScale = this.renderScaleOptionManager.AllowedRenderScales[this.dropdown.value];
    }

    protected override void CancelOption()
    {
    }

    protected override void SetValueFromProfile()
    {
        this.dropdown.value = this.renderScaleOptionManager.AllowedRenderScales.IndexOf(this.renderScaleOptionManager.RenderScale);
        this.dropdown.RefreshShownValue();
    }

    public override bool SomethingToApply()
    {
        // Pending when the dropdown index differs from the index of the handler's current scale.
        // With mustBeApplied false, the two match right after each selection.
        return this.renderScaleOptionManager.AllowedRenderScales.IndexOf(this.renderScaleOptionManager.RenderScale) != this.dropdown.value;
    }
}
