// Stand-in for UnityEngine.U2D.SpriteAtlas and SpriteAtlasManager: an atlas asset, and the event Unity raises
// when a scene asks for an atlas that is not loaded (nothing here raises it: no atlases are streamed).
using System;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
    }

    public static class SpriteAtlasManager
    {
        public static event Action<string, Action<SpriteAtlas>> atlasRequested;
    }
}
