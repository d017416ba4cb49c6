// Stand-in for UnityEngine textures: Texture, Texture2D (pixels held in memory), RenderTexture, and their enums; no GPU.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        R8 = 63,
        RG16 = 62
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGB64 = 10,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16,
        ARGBInt = 17,
        RGInt = 18,
        RInt = 19,
        BGRA32 = 20
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }

    public class Texture : Object
    {
        private int _width;
        private int _height;

        public virtual int width { get { return _width; } set { _width = value; } }
        public virtual int height { get { return _height; } set { _height = value; } }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        /// <summary>
        /// This is always true in this stub, and Apply ignores makeNoLongerReadable; Unity gives
        /// false for a texture imported without read/write or after Apply with makeNoLongerReadable
        /// set.
        /// </summary>
        public virtual bool isReadable => true;
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D s_White;

        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>A new texture's pixels are all zero (transparent black).</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            base.width = width;
            base.height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            _pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        public static Texture2D whiteTexture => s_White ?? (s_White = Filled(Color.white, "UnityWhite"));

        private static Texture2D Filled(Color color, string name)
        {
            var texture = new Texture2D(4, 4) { name = name };
            for (int i = 0; i < texture._pixels.Length; i++)
                texture._pixels[i] = color;
            return texture;
        }

        public Color GetPixel(int x, int y)
        {
            x = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(x, 0, width - 1) : Mod(x, width);
            y = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(y, 0, height - 1) : Mod(y, height);
            return _pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            _pixels[y * width + x] = color;
        }

        /// <summary>Row by row from the bottom-left, as Unity orders them.</summary>
        public Color[] GetPixels()
        {
            return (Color[])_pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(_pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < width * height)
                throw new ArgumentException("Array size must be at least width*height");
            var pixels = new Color[width * height];
            Array.Copy(colors, pixels, pixels.Length);
            _pixels = pixels;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            var pixels = (Color[])_pixels.Clone();
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(colors, row * blockWidth, pixels, (y + row) * width + x, blockWidth);
            _pixels = pixels;
        }

        /// <summary>Nothing to upload in the stand-in.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>New size and format; the pixels become undefined (here: zero).</summary>
        public bool Reinitialize(int width, int height)
        {
            return Reinitialize(width, height, format, mipmapCount > 1);
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            base.width = width;
            base.height = height;
            // mipmapCount keeps its old value whatever hasMipMap says, while Unity sets it from
            // the new size and flag; for example, a 256x256 texture with mips keeps a count of 9
            // after Reinitialize(1024, 1024).
            this.format = format;
            _pixels = new Color[width * height];
            return true;
        }

        public bool Resize(int width, int height)
        {
            return Reinitialize(width, height);
        }

        private static int Mod(int value, int size)
        {
            int m = value % size;
            return m < 0 ? m + size : m;
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_Temporaries = new List<RenderTexture>();

        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// readWrite is ignored here; Unity uses it to choose linear or sRGB conversion.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            : this(width, height, depth, format) { }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool enableRandomWrite { get; set; }

        private bool _created;

        public bool Create()
        {
            _created = true;
            return true;
        }

        public void Release()
        {
            _created = false;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            // Each call makes a new texture, while Unity reuses a released temporary of the same
            // size and format from its pool.
            var texture = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            s_Temporaries.Add(texture);
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && s_Temporaries.Remove(temp))
                temp.Release();
        }
    }
}
