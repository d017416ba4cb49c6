using System;
using UnityEngine;

namespace TelroDex
{
    [Flags]
    public enum ShaderKeywordFloat
    {
        None = 0,
        UseTint = (1 << 0),
        ClipHole = (1 << 1),
        FlipLogo = (1 << 2),
        DimensionMaskedObject = (1 << 4),
        DissolvedObject = (1 << 5),
        Particle = (1 << 6),
        _EFFECT_OBJECT_BIT = (1 << 3),

        // The shader's keyword names, as the material setters call them.
        _FLIP_BIT = FlipLogo, _USE_DIMENSION_MASK_BIT = DimensionMaskedObject, _USE_DISSOLVING_BIT = DissolvedObject,
        // The plain top-and-side variant, as BrickColorMaterialCacher names it.
        TopAndSide__Default_AND__LowPrio = None,
    }
}
