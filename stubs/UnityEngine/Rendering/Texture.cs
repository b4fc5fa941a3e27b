// Stand-in for the Unity engine: Texture, Texture2D and RenderTexture. A Texture2D keeps its pixels in
// memory (all clear until set); LoadImage takes the size from a PNG or JPEG header (the pixels are not
// decoded). Nothing is uploaded or drawn.
using System;

namespace UnityEngine
{
    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public partial class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public override int width { get => base.width; set => throw new NotSupportedException("Texture2D width is read-only"); }
        public override int height { get => base.height; set => throw new NotSupportedException("Texture2D height is read-only"); }

        internal void Resize(int w, int h)
        {
            base.width = Math.Max(0, w);
            base.height = Math.Max(0, h);
            pixels = null;
        }

        Color[] Pixels => pixels ??= new Color[width * height];

        public Color[] GetPixels() => (Color[])Pixels.Clone();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
            {
                Debug.LogError("Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + width + ")");
                return new Color[0];
            }
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(Pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }
        /// Uploads the pixels to the graphics card: nothing to do here.
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public static class ImageConversion
    {
        /// Takes the image's size from a PNG or JPEG header; false (texture unchanged) for anything else.
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        /// <summary>
        /// markNonReadable is ignored here, so GetPixels still works after loading; in Unity, true
        /// drops the in-memory pixel copy.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (data == null) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                // Resize empties the pixel buffer, so every pixel reads as clear after a load,
                // where Unity would hold the decoded image.
                tex.Resize(BigEndian(data, 16), BigEndian(data, 20));
                return true;
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (startOfFrame)
                    {
                        int h = (data[i + 5] << 8) | data[i + 6];
                        int w = (data[i + 7] << 8) | data[i + 8];
                        tex.Resize(w, h);
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        static int BigEndian(byte[] d, int at) => (d[at] << 24) | (d[at + 1] << 16) | (d[at + 2] << 8) | d[at + 3];
    }

    public partial class RenderTexture : Texture
    {
        public int depth { get; set; }
        bool created;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public bool Create() => created = true;
        public void Release() => created = false;
    }
}
