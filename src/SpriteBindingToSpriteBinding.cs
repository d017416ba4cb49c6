/*
 * Unwraps a binding that holds another sprite binding into a plain sprite value.
 */
using ZALVETIA.Essentials;
using UnityEngine;

public class SpriteBindingToSpriteBinding : BindingToBinding<IBinding<Sprite>, Sprite>
{
    protected override Sprite GetData(IBinding<Sprite> source)
    {
        // Returns null if either the outer or the inner binding is unbound.
        if (!Source.IsBound) return null;
        if (!Source.Data.IsBound) return null;

        return Source.Data.Data;
    }
}
