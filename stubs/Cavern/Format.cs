// Replacement for the Cavern audio library: a RIFF WAVE reader and writer.
using System;
using System.IO;
using System.Text;

namespace Cavern.Format
{
    /// <summary>Reads and writes RIFF WAVE files.</summary>
    public static class WaveFile
    {
        /// <summary>
        /// Read a WAV file (PCM 8/16/24/32-bit or 32/64-bit float, also in an extensible header) as interleaved
        /// samples between -1 and 1.
        /// </summary>
        public static float[] Read(string path, out int channels, out int sampleRate)
        {
            using var reader = new BinaryReader(File.OpenRead(path));
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                throw new FormatException("Not a RIFF file.");
            reader.ReadInt32();
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                throw new FormatException("Not a WAVE file.");
            int format = 0, bits = 0;
            channels = sampleRate = 0;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                long size = reader.ReadUInt32(), next = reader.BaseStream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    format = reader.ReadUInt16();
                    channels = reader.ReadUInt16();
                    sampleRate = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadUInt16();
                    bits = reader.ReadUInt16();
                    if (format == 0xFFFE && size >= 26)
                    {
                        reader.ReadBytes(8); // extension size, valid bits, channel mask
                        format = reader.ReadUInt16(); // the sub-format GUID starts with the format tag
                    }
                }
                else if (id == "data")
                {
                    if (channels == 0 || bits == 0)
                        throw new FormatException("The data chunk comes before the format.");
                    size = Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position);
                    return Decode(reader.ReadBytes((int)size), format, bits);
                }
                reader.BaseStream.Position = next;
            }
            throw new FormatException("No data chunk.");
        }

        static float[] Decode(byte[] data, int format, int bits)
        {
            int bytes = bits >> 3;
            var result = new float[data.Length / Math.Max(1, bytes)];
            for (int i = 0, p = 0; i < result.Length; i++, p += bytes)
            {
                result[i] = (format, bits) switch
                {
                    (1, 8) => (data[p] - 128) / 128f,
                    (1, 16) => BitConverter.ToInt16(data, p) / 32768f,
                    (1, 24) => ((data[p] << 8 | data[p + 1] << 16 | data[p + 2] << 24) >> 8) / 8388608f,
                    (1, 32) => BitConverter.ToInt32(data, p) / 2147483648f,
                    (3, 32) => BitConverter.ToSingle(data, p),
                    (3, 64) => (float)BitConverter.ToDouble(data, p),
                    _ => throw new FormatException($"Unsupported WAV format {format} with {bits} bits.")
                };
            }
            return result;
        }

        /// <summary>Write interleaved samples as a 32-bit float WAV file.</summary>
        public static void Write(string path, float[] samples, int channels, int sampleRate)
        {
            using var writer = new BinaryWriter(File.Create(path));
            int dataSize = samples.Length * 4;
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + dataSize);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)3); // IEEE float
            writer.Write((short)channels);
            writer.Write(sampleRate);
            writer.Write(sampleRate * channels * 4);
            writer.Write((short)(channels * 4));
            writer.Write((short)32);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(dataSize);
            foreach (float sample in samples)
                writer.Write(sample);
        }
    }
}
