/*
 * Shows its target only when the selected construction spot has its default bridge loaded, as
 * reported by the ConstructionsHandler. It re-checks whenever the ConstructionsProfile reports a
 * spot construction change, and falls back to the invert flag when no spot is bound.
 */
using ZALVETIA.Essentials;
using TelroDex;
using UnityEngine;

public class DefaultBridgeLoadedVisibility : Visibility<IBinding<ConstructionSpot>, ConstructionsHandler, ConstructionsProfile>
{
    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        Source3.SpotConstructionChanged += Source3_SpotConstructionChanged;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        Source3.SpotConstructionChanged -= Source3_SpotConstructionChanged;
    }

    void Source3_SpotConstructionChanged(string _)
    {
        OnServiceChanged();
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        if(!Source.IsBound)
        {
            SetVisible(invert);
            return;
        }

        SetVisible(Source2.IsDefaultBridgeLoaded(Source.Data));
    }
}
