// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, Cubemap, their formats and ImageConversion (engine rendering): sizes and settings are kept; a Texture2D holds real pixels and encodes a real PNG; nothing renders into a RenderTexture.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RFloat = 14, DefaultHDR = 9 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        internal int widthValue, heightValue;

        public virtual int width { get => widthValue; set => throw new NotSupportedException("Texture.width can't be set."); }
        public virtual int height { get => heightValue; set => throw new NotSupportedException("Texture.height can't be set."); }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture, ICloneableAsset
    {
        Color[] pixels;
        static Texture2D black;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException($"Texture2D size must be positive, was {width}x{height}.");
            widthValue = width;
            heightValue = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        public TextureFormat format { get; }

        /// <summary>A 4x4 black texture, made once.</summary>
        public static Texture2D blackTexture
        {
            get
            {
                if (black != null) return black;
                black = new Texture2D(4, 4) { name = "BlackTexture" };
                for (var i = 0; i < black.pixels.Length; i++) black.pixels[i] = new Color(0f, 0f, 0f, 0f);
                return black;
            }
        }

        Object ICloneableAsset.CloneAsset()
            => new Texture2D(width, height, format, true) { name = name + "(Clone)", pixels = (Color[])pixels.Clone(), filterMode = filterMode, wrapMode = wrapMode };

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        /// <summary>
        /// Unity clamps or repeats out-of-range coordinates according to wrapMode, but this stub
        /// always clamps them to the edge pixel and ignores wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y)
            => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        /// <summary>Uploads to the graphics card in the engine; here the pixels are already where they are read.</summary>
        public void Apply() { }

        /// <summary>Copies from RenderTexture.active; nothing renders into it, so the copied texels are transparent black.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var active = RenderTexture.active;
            int sourceWidth = active != null ? active.width : Screen.width, sourceHeight = active != null ? active.height : Screen.height;
            for (var y = 0; y < (int)source.height; y++)
                for (var x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    if (sx < 0 || sy < 0 || sx >= sourceWidth || sy >= sourceHeight) continue;
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f));
                }
        }
    }

    public class RenderTexture : Texture
    {
        bool created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            widthValue = width;
            heightValue = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>The render target that ReadPixels, GL and Graphics.DrawTexture use; null is the screen.</summary>
        public static RenderTexture active { get; set; }

        public override int width { get => widthValue; set => widthValue = Resize(widthValue, value); }
        public override int height { get => heightValue; set => heightValue = Resize(heightValue, value); }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        int Resize(int current, int value)
        {
            if (!created || current == value) return value;
            Debug.LogError("Setting the size of an already created RenderTexture is not supported; Release it first.");
            return current;
        }

        public bool Create()
        {
            if (width <= 0 || height <= 0)
            {
                Debug.LogError($"RenderTexture.Create failed: width and height must be larger than 0 ({width}x{height}).");
                return false;
            }
            created = true;
            return true;
        }

        public void Release() => created = false;
        public bool IsCreated() => created;
    }

    public sealed class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat format, bool mipChain)
        {
            widthValue = heightValue = width;
        }
    }

    public static class ImageConversion
    {
        /// <summary>Encodes the texture's pixels as an 8-bit RGBA PNG (rows top-down, as PNG stores them).</summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            int width = tex.width, height = tex.height;
            var raw = new byte[(width * 4 + 1) * height];
            var i = 0;
            for (var y = height - 1; y >= 0; y--)
            {
                raw[i++] = 0;
                for (var x = 0; x < width; x++)
                {
                    var c = tex.GetPixel(x, y);
                    raw[i++] = ToByte(c.r);
                    raw[i++] = ToByte(c.g);
                    raw[i++] = ToByte(c.b);
                    raw[i++] = ToByte(c.a);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            var data = new MemoryStream();
            using (var zlib = new ZLibStream(data, CompressionLevel.Optimal, true)) zlib.Write(raw);
            WriteChunk(png, "IDAT", data.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static byte ToByte(float value) => (byte)Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);

        static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var length = new byte[4];
            WriteInt(length, 0, data.Length);
            stream.Write(length);
            var typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typeAndData, 0);
            data.CopyTo(typeAndData, 4);
            stream.Write(typeAndData);
            var crc = new byte[4];
            WriteInt(crc, 0, (int)Crc32(typeAndData));
            stream.Write(crc);
        }

        static uint Crc32(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
