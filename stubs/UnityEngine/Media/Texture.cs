// Stand-in for UnityEngine.Texture, Texture2D, Sprite and the texture enums (Unity engine): sizes and a real Color[] pixel buffer; loaded PNG/JPEG bytes are kept and their size read from the header, nothing is decoded or drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        YUY2 = 21, RGB9e5Float = 22, BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27, DXT1Crunched = 28, DXT5Crunched = 29,
        PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34,
        EAC_R = 41, EAC_R_SIGNED = 42, EAC_RG = 43, EAC_RG_SIGNED = 44, ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47,
        ASTC_RGB_4x4 = 48, ASTC_RGB_5x5 = 49, ASTC_RGB_6x6 = 50, ASTC_RGB_8x8 = 51, ASTC_RGB_10x10 = 52, ASTC_RGB_12x12 = 53,
        ASTC_RGBA_4x4 = 54, ASTC_RGBA_5x5 = 55, ASTC_RGBA_6x6 = 56, ASTC_RGBA_8x8 = 57, ASTC_RGBA_10x10 = 58, ASTC_RGBA_12x12 = 59,
        ETC_RGB4_3DS = 60, ETC_RGBA8_3DS = 61, RG16 = 62, R8 = 63
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public Texture() { }

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize { get { return new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f); } }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;
        byte[] m_Encoded;   // PNG/JPEG bytes as loaded, until the pixels are changed

        // A blank placeholder.
        private Texture2D() : this(0, 0) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must be non-negative.");
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            m_Pixels = new Color[width * height];
            mipmapCount = mipChain ? MipCount(width, height) : 1;
        }

        static int MipCount(int w, int h)
        {
            int n = 1;
            while (w > 1 || h > 1) { w = Math.Max(1, w / 2); h = Math.Max(1, h / 2); n++; }
            return n;
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        /// <summary>
        /// isReadable is always true here, even after Apply is called with makeNoLongerReadable
        /// set. In Unity that call makes the pixels unreadable from script.
        /// </summary>
        public bool isReadable { get { return true; } }
        public bool alphaIsTransparency { get; set; }

        public override int width { get { return m_Width; } set { throw new Exception("Texture2D width can not be set; use Resize."); } }
        public override int height { get { return m_Height; } set { throw new Exception("Texture2D height can not be set; use Resize."); } }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            else
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return new Color();
            return m_Pixels[Index(x, y)];
        }

        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return new Color();
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
        /// <summary>
        /// The mip level is ignored and the full-size pixels are returned, whereas Unity returns
        /// the pixels of the requested level.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }

        public Color32[] GetPixels32()
        {
            var r = new Color32[m_Pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i];
            return r;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
            m_Encoded = null;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        /// <summary>
        /// The mip level is ignored and the full-size level is written, whereas Unity writes to the
        /// requested level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
            m_Encoded = null;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            var c = new Color[colors.Length];
            for (int i = 0; i < c.Length; i++) c[i] = colors[i];
            SetPixels(c);
        }

        /// <summary>
        /// The Apply overloads do nothing here and ignore their flags. In Unity, Apply uploads
        /// changed pixels to the GPU and can rebuild mipmaps.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Resize(int width, int height)
        {
            if (width < 0 || height < 0) return false;
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
            m_Encoded = null;
            return true;
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.format = format;
            mipmapCount = hasMipMap ? MipCount(width, height) : 1;
            return Resize(width, height);
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w, h;
            bool png;
            if (data == null || !ReadImageSize(data, out w, out h, out png))
            {
                Resize(8, 8);
                return false;
            }
            // After a load the pixel buffer is left blank (all-zero colors), so GetPixel returns
            // transparent black until pixels are set. Unity decodes the image into the pixels.
            Resize(w, h, png ? TextureFormat.RGBA32 : TextureFormat.RGB24, mipmapCount > 1);
            m_Encoded = (byte[])data.Clone();
            return true;
        }

        // Width and height from a PNG IHDR chunk or a JPEG start-of-frame segment.
        internal static bool ReadImageSize(byte[] b, out int width, out int height, out bool png)
        {
            width = height = 0;
            png = false;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G' && b[12] == 'I' && b[13] == 'H' && b[14] == 'D' && b[15] == 'R')
            {
                width = BE32(b, 16);
                height = BE32(b, 20);
                png = true;
                return width > 0 && height > 0;
            }
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int pos = 2;
                while (pos + 3 < b.Length)
                {
                    if (b[pos] != 0xFF) { pos++; continue; }
                    int marker = b[pos + 1];
                    if (marker == 0xFF) { pos++; continue; }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { pos += 2; continue; }
                    if (marker == 0xD9) break;
                    int len = (b[pos + 2] << 8) | b[pos + 3];
                    bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (sof && pos + 8 < b.Length)
                    {
                        height = (b[pos + 5] << 8) | b[pos + 6];
                        width = (b[pos + 7] << 8) | b[pos + 8];
                        return width > 0 && height > 0;
                    }
                    pos += 2 + len;
                }
            }
            return false;
        }

        static int BE32(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }

        // The loaded bytes while the pixels are untouched, else a PNG made from the pixel buffer.
        public byte[] EncodeToPNG()
        {
            if (m_Encoded != null && m_Encoded.Length > 8 && m_Encoded[0] == 0x89) return (byte[])m_Encoded.Clone();
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                var ihdr = new byte[13];
                WriteBE32(ihdr, 0, m_Width);
                WriteBE32(ihdr, 4, m_Height);
                ihdr[8] = 8;  // bit depth
                ihdr[9] = 6;  // RGBA
                WriteChunk(png, "IHDR", ihdr);
                using (var raw = new MemoryStream())
                {
                    using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                    {
                        var row = new byte[1 + m_Width * 4];
                        for (int y = m_Height - 1; y >= 0; y--)   // PNG rows run top to bottom
                        {
                            for (int x = 0; x < m_Width; x++)
                            {
                                Color32 c = m_Pixels[y * m_Width + x];
                                row[1 + x * 4] = c.r;
                                row[2 + x * 4] = c.g;
                                row[3 + x * 4] = c.b;
                                row[4 + x * 4] = c.a;
                            }
                            z.Write(row, 0, row.Length);
                        }
                    }
                    WriteChunk(png, "IDAT", raw.ToArray());
                }
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static void WriteBE32(byte[] b, int i, int v)
        {
            b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBE32(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in data) crc = Crc(crc, b);
            var tail = new byte[4];
            WriteBE32(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            return crc;
        }
    }

    public sealed class Sprite : Object
    {
        // A blank placeholder: no texture, empty rect.
        private Sprite() { pixelsPerUnit = 100f; }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 textureRectOffset { get { return Vector2.zero; } }
        public Vector2 pivot { get; private set; }     // in pixels, from the rect's bottom-left corner
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        /// <summary>
        /// packed is always false and textureRectOffset is always zero here, since no atlas packing
        /// takes place. Unity's values can differ for packed sprites.
        /// </summary>
        public bool packed { get { return false; } }

        public Bounds bounds
        {
            get
            {
                float ppu = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
                Vector2 size = rect.size / ppu;
                Vector2 center = (rect.size * 0.5f - pivot) / ppu;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero); }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            if (rect.xMin < 0f || rect.yMin < 0f || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
            var s = new Sprite();
            s.name = "";
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            s.border = border;
            return s;
        }
    }
}
