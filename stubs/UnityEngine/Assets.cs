// Stand-in for the Unity engine: assets (Sprite, Material, Texture2D with a real PNG encoder) and ScreenCapture,
// which has no renderer to read, so it gives a plain black screen-sized texture.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Sprite : Object { }

    /// <summary>
    /// Unity's Material has no public parameterless constructor and is built from a shader or
    /// another material, while this stub allows new Material() and carries no properties.
    /// </summary>
    public class Material : Object { }

    /// <summary>RGBA pixels; row 0 is the bottom row, as in Unity.</summary>
    public class Texture2D : Object
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException($"Texture size {width}x{height} is not positive.");
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException($"Texture rectangle ({x}, {y}, {blockWidth}, {blockHeight}) is out of the {width}x{height} texture's bounds.");
            var result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(pixels, (y + row) * width + x, result, row * blockWidth, blockWidth);
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors is null || colors.Length != pixels.Length)
                throw new ArgumentException($"SetPixels needs {pixels.Length} colors for a {width}x{height} texture.");
            pixels = (Color[])colors.Clone();
        }

        /// <summary>There is no GPU to upload to.</summary>
        public void Apply() { }

        /// <summary>Encodes as an 8-bit RGBA PNG, top row first.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new byte[height * (width * 4 + 1)];
            int o = 0;
            for (int row = height - 1; row >= 0; row--)
            {
                raw[o++] = 0; // No filter
                for (int col = 0; col < width; col++)
                {
                    Color c = pixels[row * width + col];
                    raw[o++] = ToByte(c.r);
                    raw[o++] = ToByte(c.g);
                    raw[o++] = ToByte(c.b);
                    raw[o++] = ToByte(c.a);
                }
            }
            var data = new MemoryStream();
            using (var zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
                zlib.Write(raw);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8; // Bit depth
            header[9] = 6; // RGBA
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", data.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static byte ToByte(float f) => (byte)Math.Clamp((int)MathF.Round(f * 255), 0, 255);

        static void WriteBigEndian(byte[] target, int offset, uint value)
        {
            target[offset] = (byte)(value >> 24);
            target[offset + 1] = (byte)(value >> 16);
            target[offset + 2] = (byte)(value >> 8);
            target[offset + 3] = (byte)value;
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            var buffer = new byte[data.Length + 12];
            WriteBigEndian(buffer, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, buffer, 4);
            data.CopyTo(buffer, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteBigEndian(buffer, data.Length + 8, ~crc);
            png.Write(buffer);
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Nothing is rendered, so the capture is an opaque black texture of the screen's size.</summary>
        public static Texture2D CaptureScreenshotAsTexture()
        {
            // In Unity the capture is only reliable once the frame's rendering has ended, for
            // example after yielding WaitForEndOfFrame. This stub can be called at any point,
            // because its result never depends on timing.
            var texture = new Texture2D(Screen.width, Screen.height);
            var pixels = new Color[Screen.width * Screen.height];
            Array.Fill(pixels, Color.black);
            texture.SetPixels(pixels);
            return texture;
        }
    }
}
