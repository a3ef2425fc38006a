// Replacement for the Cavern audio library: the Unity microphone part, standing in for input devices with the WAV
// files of a folder that the host names, each played in a loop at game time.
using System;
using System.IO;
using System.Linq;
using Cavern.Format;

namespace Cavern.Input
{
    /// <summary>Lists the input devices: the WAV files of <see cref="Folder"/>.</summary>
    public static class MultiplatformMicrophone
    {
        /// <summary>
        /// The folder whose WAV files are the microphones (set by the host); null or a missing folder means no device.
        /// </summary>
        public static string Folder { get; set; }

        /// <summary>
        /// Device names: the names of the folder's .wav files without the extension, sorted ordinally.
        /// </summary>
        public static string[] devices => GetFiles().Select(Path.GetFileNameWithoutExtension).ToArray();

        static string[] GetFiles()
        {
            if (string.IsNullOrEmpty(Folder) || !Directory.Exists(Folder))
                return Array.Empty<string>();
            return Directory.GetFiles(Folder).Where(f => Path.GetExtension(f).Equals(".wav", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// The file of a device: an empty name is the first (default) device; null if there is no such device.
        /// </summary>
        internal static string GetFile(string deviceName)
        {
            string[] files = GetFiles();
            if (string.IsNullOrEmpty(deviceName))
                return files.FirstOrDefault();
            return files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == deviceName);
        }
    }

    /// <summary>
    /// Reads a device in blocks: opens it when enabled, closes it when disabled, and while open plays its file in a loop
    /// at game time, raising <see cref="Callback"/> for every new block.
    /// </summary>
    public class InputDeviceBlockReader : UnityEngine.MonoBehaviour
    {
        string device = string.Empty;

        /// <summary>The device to read; empty (or null) means the default device. A change reopens it on the next Update.</summary>
        public string deviceName
        {
            get => device;
            set => device = value ?? string.Empty;
        }

        /// <summary>Samples in a block.</summary>
        public int blockSize = 4096;

        /// <summary>Samples shared by successive blocks: a new block starts every blockSize - overlap samples.</summary>
        public int overlap;

        /// <summary>
        /// Requested sample rate; opening a device sets it to the rate the device actually works at (the file's).
        /// A change reopens the device on the next Update.
        /// </summary>
        public int sampleRate = 48000;

        /// <summary>Raised with each new block (a fresh array of <see cref="blockSize"/> samples).</summary>
        public event Action<float[]> Callback;

        /// <summary>The device is open and playing.</summary>
        public bool Active { get; private set; }

        float[] data; // first channel of the file
        string openedDevice;
        int openedRate;
        double played; // samples played since opening
        long nextBlock; // start of the next block to raise

        /// <summary>
        /// The latest <see cref="blockSize"/> samples (a fresh array; silence before anything was played or when the
        /// device is not open).
        /// </summary>
        public float[] ForceRead()
        {
            var result = new float[Math.Max(0, blockSize)];
            if (Active)
                Fill(result, (long)played - result.Length);
            return result;
        }

        void OnEnable() => Open();

        void OnDisable() => Close();

        void Update()
        {
            if (deviceName != openedDevice || sampleRate != openedRate)
                Open();
            if (!Active || blockSize <= 0)
                return;
            played += UnityEngine.Time.deltaTime * (double)sampleRate;
            int hop = Math.Max(1, blockSize - overlap);
            while (nextBlock + blockSize <= (long)played)
            {
                var block = new float[blockSize];
                Fill(block, nextBlock);
                nextBlock += hop;
                Callback?.Invoke(block);
                if (!Active)
                    break;
            }
        }

        void Open()
        {
            Close();
            openedDevice = deviceName;
            try
            {
                string file = MultiplatformMicrophone.GetFile(deviceName);
                if (file != null)
                {
                    float[] samples = WaveFile.Read(file, out int channels, out int rate);
                    if (channels > 0 && rate > 0 && samples.Length >= channels)
                    {
                        data = new float[samples.Length / channels];
                        for (int i = 0; i < data.Length; i++)
                            data[i] = samples[i * channels];
                        sampleRate = rate;
                        Active = true;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is UnauthorizedAccessException ||
                e is EndOfStreamException)
            {
                data = null;
            }
            openedRate = sampleRate;
        }

        void Close()
        {
            Active = false;
            data = null;
            played = 0;
            nextBlock = 0;
        }

        /// <summary>Copy the looped stream from a position; positions before the start are silence.</summary>
        void Fill(float[] target, long from)
        {
            for (int i = 0; i < target.Length; i++)
            {
                long position = from + i;
                target[i] = position < 0 ? 0 : data[position % data.Length];
            }
        }
    }
}
