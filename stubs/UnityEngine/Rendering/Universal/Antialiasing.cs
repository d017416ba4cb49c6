// Stand-in for the Universal Render Pipeline's camera anti-aliasing settings (UnityEngine.Rendering.Universal):
// the post-process anti-aliasing mode and SMAA quality a camera holds. Nothing renders.
namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode
    {
        None,
        FastApproximateAntialiasing,
        SubpixelMorphologicalAntiAliasing,
        TemporalAntiAliasing
    }

    public enum AntialiasingQuality
    {
        Low,
        Medium,
        High
    }
}
