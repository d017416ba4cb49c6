using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Renderer data of the overdraw renderer. OverdrawMonitor writes m_SimulateDepthPriming by
/// reflection so the overdraw pass matches the main renderer's depth priming.
/// </summary>
public class OverdrawRendererData : ScriptableRendererData
{
    [SerializeField]
    private bool m_SimulateDepthPriming;

    protected override ScriptableRenderer Create()
    {
        return new OverdrawRenderer(this);
    }
}
