using UnityEngine.Rendering.Universal;

/// <summary>
/// Renders the camera's view counting fragments for OverdrawMonitor. Its data is kept in the
/// private field data, which OverdrawMonitor reads by reflection.
/// </summary>
public class OverdrawRenderer : ScriptableRenderer
{
    private OverdrawRendererData data;

    public OverdrawRenderer(OverdrawRendererData data) : base(data)
    {
        this.data = data;
    }
}
