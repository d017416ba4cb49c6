// Stand-in for UnityEngine.Sprite, Font and TextAsset: asset data held in memory.
using System.Text;

namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        /// <summary>The pivot is given normalized (0..1) and held in pixels, as Unity does.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            // extrude and meshType are ignored because no sprite mesh is built; Unity uses them to
            // shape the sprite's mesh.
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border
            };
        }
    }

    public sealed class Font : Object
    {
        public Font() { }

        public Font(string name)
        {
            this.name = name;
        }

        public int fontSize { get; set; }
        /// <summary>
        /// This is always true here, whereas Unity reports whether the font was imported as
        /// dynamic.
        /// </summary>
        public bool dynamic => true;
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            _bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        /// <summary>The stand-in's own constructor for binary assets (Unity makes those from files).</summary>
        public TextAsset(byte[] bytes)
        {
            _bytes = bytes ?? new byte[0];
        }

        public string text => Encoding.UTF8.GetString(_bytes);
        public byte[] bytes => (byte[])_bytes.Clone();
        public long dataSize => _bytes.Length;

        public override string ToString() => text;
    }
}
