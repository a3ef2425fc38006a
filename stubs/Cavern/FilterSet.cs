// Replacement for the Cavern audio library: filter sets, the correction of every channel exported for a target
// device (peaking filter lists, FIR impulse responses or band gain lists).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Cavern.Filters;
using Cavern.QuickEQ.Equalization;
using Cavern.Utilities;
using WaveFile = Cavern.Format.WaveFile;

namespace Cavern.Format.FilterSet
{
    /// <summary>Devices and software a filter set can be exported for.</summary>
    public enum FilterSetTarget
    {
        Generic,
        Convolution,
        EqualizerAPO,
        CamillaDSP,
        NBandVST,
        MiniDSPAdvanced,
        MiniDSPAdvancedHalf,
        MiniDSPHD,
        MiniDSPHDHalf,
        MiniDSPDDRC88A,
        Emotiva,
        StormAudio,
        Behringer,
        Dirac,
        DiracDDRC88A,
        DiracDDRC24,
        MultEQXController,
        MultEQXControllerCurves,
        ParametricYPAO,
        YPAO,
        Multiband31
    }

    /// <summary>The corrections and levels of a set of channels, exported in a target's format.</summary>
    public abstract class FilterSet
    {
        /// <summary>One channel's setup.</summary>
        protected sealed class ChannelData
        {
            public string Name;
            public Equalizer Correction;
            public double Gain;
        }

        static readonly CultureInfo invariant = CultureInfo.InvariantCulture;

        readonly List<ChannelData> channels = new List<ChannelData>();

        /// <summary>The 10 ISO octave band centers, 31.5 Hz to 16 kHz.</summary>
        public static IReadOnlyList<double> OctaveBands { get; } =
            Array.AsReadOnly(new[] { 31.5, 63, 125, 250, 500, 1000, 2000, 4000, 8000, 16000 });

        /// <summary>The 31 ISO third-octave band centers, 20 Hz to 20 kHz.</summary>
        public static IReadOnlyList<double> ThirdOctaveBands { get; } = Array.AsReadOnly(new[] {
            20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000,
            2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000 });

        /// <summary>Sample rate of the target (0 when not known: 48 kHz is used where a rate is needed).</summary>
        public int SampleRate { get; }

        /// <summary>Number of channels set up (or created with).</summary>
        public int ChannelCount => channels.Count;

        /// <summary>Extension of the exported files, without the dot.</summary>
        public virtual string FileExtension => "txt";

        /// <summary>
        /// When set, peaking filter sets use its MinGain, MaxGain, GainPrecision and StartQ, and as many bands as its
        /// source has, instead of the target's own limits.
        /// </summary>
        public PeakingEqualizer Fitter { get; set; }

        /// <summary>The sample rate to calculate with.</summary>
        protected int WorkingSampleRate => SampleRate > 0 ? SampleRate : 48000;

        /// <summary>Everything goes into the root file; no file a channel.</summary>
        protected virtual bool SingleFile => false;

        protected FilterSet(int channels, int sampleRate)
        {
            SampleRate = sampleRate;
            Grow(channels);
        }

        /// <summary>
        /// An empty filter set for a target, created with a channel count (it grows as channels are set up).
        /// </summary>
        public static FilterSet Create(FilterSetTarget target, int channels, int sampleRate) => target switch
        {
            FilterSetTarget.Convolution or FilterSetTarget.Dirac or FilterSetTarget.DiracDDRC88A or
                FilterSetTarget.DiracDDRC24 => new FIRFilterSet(channels, sampleRate),
            FilterSetTarget.MultEQXControllerCurves => new BandFilterSet(null, channels, sampleRate),
            FilterSetTarget.YPAO => new BandFilterSet(new double[] { 63, 160, 400, 1000, 2500, 6300, 16000 }, channels, sampleRate),
            FilterSetTarget.Multiband31 => new BandFilterSet(ThirdOctaveBands, channels, sampleRate),
            _ => new PeakingFilterSet(target, channels, sampleRate)
        };

        /// <summary>
        /// A graphic EQ filter set: the correction's average gain in each band around the given center frequencies
        /// (e.g. <see cref="OctaveBands"/> for a 10-band EQ).
        /// </summary>
        public static FilterSet CreateBands(IReadOnlyList<double> frequencies, int channels, int sampleRate) =>
            new BandFilterSet(frequencies, channels, sampleRate);

        /// <summary>Set a channel's correction curve (dB over frequency), level offset (dB) and display name.</summary>
        public void SetupChannel(int channel, string name, Equalizer correction, double gain)
        {
            Grow(channel + 1);
            channels[channel] = new ChannelData { Name = name ?? $"Channel {channel + 1}", Correction = correction ?? new Equalizer(), Gain = gain };
        }

        /// <summary>
        /// Export the set: the root file at <paramref name="path"/> and, unless the target keeps everything in one
        /// file, a "{root name} {channel name}.{FileExtension}" file a channel beside it. The root file holds the
        /// channel levels and is only written if one of them is not 0 (or if it is the only file).
        /// </summary>
        public void Export(string path)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path)), prefix = Path.GetFileNameWithoutExtension(path);
            Directory.CreateDirectory(folder);
            if (SingleFile)
            {
                File.WriteAllText(path, ExportSingleFile());
                return;
            }
            var used = new HashSet<string>();
            for (int i = 0; i < channels.Count; i++)
            {
                string name = string.Concat(channels[i].Name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)), unique = name;
                for (int n = 2; !used.Add(unique); n++)
                    unique = $"{name} ({n})";
                ExportChannel(Path.Combine(folder, $"{prefix} {unique}.{FileExtension}"), i);
            }
            if (channels.Any(c => c.Gain != 0))
                ExportLevels(path);
        }

        /// <summary>
        /// The whole set as text to type in by hand: per channel its name, level, and filters or band gains.
        /// </summary>
        public string ExportToText()
        {
            var result = new StringBuilder();
            for (int i = 0; i < channels.Count; i++)
            {
                result.AppendLine(channels[i].Name).Append("Level: ").Append(Format(channels[i].Gain)).AppendLine(" dB");
                foreach (string line in GetChannelLines(i))
                    result.AppendLine(line);
                result.AppendLine();
            }
            return result.ToString();
        }

        /// <summary>A channel's setup.</summary>
        protected ChannelData GetChannel(int channel) => channels[channel];

        /// <summary>Write a channel's own file.</summary>
        protected abstract void ExportChannel(string path, int channel);

        /// <summary>The lines describing a channel's filters in <see cref="ExportToText"/>.</summary>
        protected abstract IEnumerable<string> GetChannelLines(int channel);

        /// <summary>The content of the only file of a single-file target.</summary>
        protected virtual string ExportSingleFile() => throw new NotSupportedException();

        /// <summary>Write the root file holding the levels of the channels.</summary>
        protected virtual void ExportLevels(string path) =>
            File.WriteAllLines(path, channels.Select(c => $"{c.Name}: {Format(c.Gain)} dB"));

        /// <summary>A number with at most 2 decimals, invariant culture.</summary>
        protected static string Format(double value, string format = "0.##") => value.ToString(format, invariant);

        void Grow(int count)
        {
            while (channels.Count < count)
                channels.Add(new ChannelData { Name = $"Channel {channels.Count + 1}", Correction = new Equalizer() });
        }
    }

    /// <summary>
    /// Peaking filters fitted on each correction: one text file a channel, or one config file for EqualizerAPO and
    /// CamillaDSP.
    /// </summary>
    sealed class PeakingFilterSet : FilterSet
    {
        readonly FilterSetTarget target;
        readonly int bands;
        readonly double minGain, maxGain, precision;

        public PeakingFilterSet(FilterSetTarget target, int channels, int sampleRate) : base(channels, sampleRate)
        {
            this.target = target;
            (bands, minGain, maxGain, precision) = target switch
            {
                FilterSetTarget.EqualizerAPO or FilterSetTarget.CamillaDSP => (20, -20, 10, .01),
                FilterSetTarget.NBandVST => (16, -20, 10, .01),
                FilterSetTarget.MiniDSPAdvanced or FilterSetTarget.MiniDSPHD or FilterSetTarget.MiniDSPDDRC88A => (10, -12, 6, .1),
                FilterSetTarget.MiniDSPAdvancedHalf or FilterSetTarget.MiniDSPHDHalf => (5, -12, 6, .1),
                FilterSetTarget.Emotiva => (11, -12, 6, .5),
                FilterSetTarget.StormAudio => (20, -12, 6, .1),
                FilterSetTarget.Behringer or FilterSetTarget.MultEQXController => (8, -12, 6, .1),
                FilterSetTarget.ParametricYPAO => (7, -6, 6, .5),
                _ => (20, -12, 6, .1) // Generic without a fitter
            };
        }

        public override string FileExtension => target == FilterSetTarget.CamillaDSP ? "yml" : "txt";

        protected override bool SingleFile => target == FilterSetTarget.EqualizerAPO || target == FilterSetTarget.CamillaDSP;

        /// <summary>The fitted filters of a channel.</summary>
        PeakingFilter[] GetFilters(int channel)
        {
            var fit = new PeakingEqualizer(GetChannel(channel).Correction)
            {
                MinGain = Fitter?.MinGain ?? minGain,
                MaxGain = Fitter?.MaxGain ?? maxGain,
                GainPrecision = Fitter?.GainPrecision ?? precision,
            };
            if (Fitter != null)
                fit.StartQ = Fitter.StartQ;
            return fit.GetPeakingEQ(WorkingSampleRate, Fitter?.Source != null ? Fitter.Source.Bands.Count : bands);
        }

        static string FilterLine(int index, PeakingFilter filter) =>
            $"Filter {index}: ON PK Fc {Format(filter.CenterFreq, "0.0")} Hz Gain {Format(filter.Gain)} dB Q {Format(filter.Q, "0.000")}";

        protected override void ExportChannel(string path, int channel) =>
            File.WriteAllLines(path, GetFilters(channel).Select((f, i) => FilterLine(i + 1, f)));

        protected override IEnumerable<string> GetChannelLines(int channel) =>
            GetFilters(channel).Select((f, i) => FilterLine(i + 1, f));

        protected override string ExportSingleFile()
        {
            var result = new StringBuilder();
            if (target == FilterSetTarget.EqualizerAPO)
            {
                for (int i = 0; i < ChannelCount; i++)
                {
                    result.Append("# ").AppendLine(GetChannel(i).Name).Append("Channel: ").AppendLine((i + 1).ToString())
                        .Append("Preamp: ").Append(Format(GetChannel(i).Gain)).AppendLine(" dB");
                    foreach (string line in GetChannelLines(i))
                        result.AppendLine(line);
                    result.AppendLine();
                }
                return result.ToString();
            }

            // CamillaDSP: a gain and the peaking filters a channel, and a pipeline applying them
            var names = new List<string>[ChannelCount];
            result.AppendLine("devices:").Append("  samplerate: ").AppendLine(WorkingSampleRate.ToString()).AppendLine("filters:");
            for (int i = 0; i < ChannelCount; i++)
            {
                string name = $"ch{i + 1}_" + string.Concat(GetChannel(i).Name.Select(c => char.IsLetterOrDigit(c) ? c : '_'));
                names[i] = new List<string> { name + "_gain" };
                result.Append("  ").Append(name).AppendLine("_gain:").AppendLine("    type: Gain").AppendLine("    parameters:")
                    .Append("      gain: ").AppendLine(Format(GetChannel(i).Gain));
                PeakingFilter[] filters = GetFilters(i);
                for (int f = 0; f < filters.Length; f++)
                {
                    string filterName = $"{name}_peq{f + 1}";
                    names[i].Add(filterName);
                    result.Append("  ").Append(filterName).AppendLine(":").AppendLine("    type: Biquad").AppendLine("    parameters:")
                        .AppendLine("      type: Peaking")
                        .Append("      freq: ").AppendLine(Format(filters[f].CenterFreq, "0.0"))
                        .Append("      gain: ").AppendLine(Format(filters[f].Gain))
                        .Append("      q: ").AppendLine(Format(filters[f].Q, "0.000"));
                }
            }
            result.AppendLine("pipeline:");
            for (int i = 0; i < ChannelCount; i++)
            {
                result.AppendLine("  - type: Filter").Append("    channels: [").Append(i).AppendLine("]").AppendLine("    names:");
                foreach (string name in names[i])
                    result.Append("      - ").AppendLine(name);
            }
            return result.ToString();
        }
    }

    /// <summary>
    /// Minimum-phase FIR impulse responses of the corrections, one 32-bit float mono WAV file a channel. The levels
    /// (root file) are a WAV of one sample a channel: each channel's gain as a single-sample impulse.
    /// </summary>
    sealed class FIRFilterSet : FilterSet
    {
        public FIRFilterSet(int channels, int sampleRate) : base(channels, sampleRate) { }

        public override string FileExtension => "wav";

        /// <summary>Samples in each impulse response.</summary>
        int Length => WorkingSampleRate > 48000 ? 8192 : 4096;

        /// <summary>
        /// The minimum-phase impulse response with the correction's magnitude (real cepstrum method, calculated at 4
        /// times the length against cepstral aliasing, then cut with a fade-out on the last eighth).
        /// </summary>
        float[] GetImpulse(int channel)
        {
            Equalizer correction = GetChannel(channel).Correction;
            int size = Length * 4, rate = WorkingSampleRate;
            var cache = new FFTCache(size);
            var spectrum = new Complex[size];
            for (int k = 0; k <= size / 2; k++)
            {
                float logMagnitude = (float)(correction.GetGain((double)k * rate / size) * Math.Log(10) / 20);
                spectrum[k] = new Complex(logMagnitude);
                if (k > 0 && k < size / 2)
                    spectrum[size - k] = new Complex(logMagnitude);
            }
            Complex.InPlaceIFFT(spectrum, cache); // real cepstrum
            for (int n = 1; n < size / 2; n++)
                spectrum[n] = new Complex(2 * spectrum[n].Real);
            spectrum[0] = new Complex(spectrum[0].Real);
            spectrum[size / 2] = new Complex(spectrum[size / 2].Real);
            for (int n = size / 2 + 1; n < size; n++)
                spectrum[n] = new Complex(0);
            Complex.InPlaceFFT(spectrum, cache);
            for (int k = 0; k < size; k++)
            {
                float magnitude = MathF.Exp(spectrum[k].Real);
                spectrum[k] = new Complex(magnitude * MathF.Cos(spectrum[k].Imaginary), magnitude * MathF.Sin(spectrum[k].Imaginary));
            }
            Complex.InPlaceIFFT(spectrum, cache);
            var result = new float[Length];
            int fade = Length / 8;
            for (int n = 0; n < Length; n++)
            {
                result[n] = spectrum[n].Real;
                int left = Length - n;
                if (left <= fade)
                    result[n] *= (float)(.5 - .5 * Math.Cos(Math.PI * left / fade));
            }
            return result;
        }

        protected override void ExportChannel(string path, int channel) =>
            WaveFile.Write(path, GetImpulse(channel), 1, WorkingSampleRate);

        protected override void ExportLevels(string path)
        {
            var levels = new float[ChannelCount];
            for (int i = 0; i < levels.Length; i++)
                levels[i] = (float)QMath.DbToGain(GetChannel(i).Gain);
            WaveFile.Write(path, levels, Math.Max(1, levels.Length), WorkingSampleRate);
        }

        protected override IEnumerable<string> GetChannelLines(int channel)
        {
            yield return $"Minimum-phase FIR: {Length} samples at {WorkingSampleRate} Hz";
        }
    }

    /// <summary>
    /// Gains at fixed band centers (the correction's average over each band, rounded to 0.1 dB), or with no band list
    /// the correction curve's own bands: one "frequency gain" text file a channel.
    /// </summary>
    sealed class BandFilterSet : FilterSet
    {
        readonly double[] frequencies;

        public BandFilterSet(IReadOnlyList<double> frequencies, int channels, int sampleRate) : base(channels, sampleRate) =>
            this.frequencies = frequencies?.OrderBy(f => f).ToArray();

        IEnumerable<(double freq, double gain)> GetBands(int channel)
        {
            Equalizer correction = GetChannel(channel).Correction;
            if (frequencies == null)
            {
                foreach (Band band in correction.Bands)
                    yield return (band.Frequency, band.Gain);
                yield break;
            }
            for (int i = 0; i < frequencies.Length; i++)
            {
                double f = frequencies[i],
                    below = i > 0 ? Math.Sqrt(frequencies[i - 1] * f) : (frequencies.Length > 1 ? f * f / Math.Sqrt(f * frequencies[1]) : f / Math.Sqrt(2)),
                    above = i + 1 < frequencies.Length ? Math.Sqrt(frequencies[i + 1] * f) : f * f / below;
                yield return (f, Math.Round(correction.GetAverageLevel(below, above), 1));
            }
        }

        protected override void ExportChannel(string path, int channel) =>
            File.WriteAllLines(path, GetBands(channel).Select(b => $"{Format(b.freq, "0.###")} {Format(b.gain)}"));

        protected override IEnumerable<string> GetChannelLines(int channel) =>
            GetBands(channel).Select(b => $"{Format(b.freq, "0.###")} Hz: {Format(b.gain, "0.0")} dB");
    }
}
