// Replacement for the Cavern audio library: math helpers, a radix-2 FFT, windowing, waveform helpers and averages.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Cavern.Utilities
{
    /// <summary>Decibel conversions.</summary>
    public static class QMath
    {
        /// <summary>Amplitude to decibels (20 * log10).</summary>
        public static float GainToDb(float gain) => 20 * MathF.Log10(gain);

        /// <summary>Amplitude to decibels (20 * log10).</summary>
        public static double GainToDb(double gain) => 20 * Math.Log10(gain);

        /// <summary>Decibels to amplitude.</summary>
        public static float DbToGain(float gain) => MathF.Pow(10, gain * .05f);

        /// <summary>Decibels to amplitude.</summary>
        public static double DbToGain(double gain) => Math.Pow(10, gain * .05);
    }

    /// <summary>A complex number, with the radix-2 FFT working on arrays of them.</summary>
    public struct Complex
    {
        public float Real;
        public float Imaginary;

        public Complex(float real, float imaginary = 0)
        {
            Real = real;
            Imaginary = imaginary;
        }

        /// <summary>Absolute value.</summary>
        public readonly float Magnitude => MathF.Sqrt(Real * Real + Imaginary * Imaginary);

        public static Complex operator +(Complex a, Complex b) => new Complex(a.Real + b.Real, a.Imaginary + b.Imaginary);
        public static Complex operator -(Complex a, Complex b) => new Complex(a.Real - b.Real, a.Imaginary - b.Imaginary);
        public static Complex operator *(Complex a, Complex b) =>
            new Complex(a.Real * b.Real - a.Imaginary * b.Imaginary, a.Real * b.Imaginary + a.Imaginary * b.Real);

        /// <summary>
        /// Unscaled forward FFT in place. The length must be a power of 2; the cache is used when its size matches.
        /// </summary>
        public static void InPlaceFFT(Complex[] samples, FFTCache cache = null) => Transform(samples, cache, false);

        /// <summary>Inverse FFT in place, scaled by 1/N so that it undoes <see cref="InPlaceFFT"/>.</summary>
        public static void InPlaceIFFT(Complex[] samples, FFTCache cache = null)
        {
            Transform(samples, cache, true);
            float scale = 1f / samples.Length;
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i].Real *= scale;
                samples[i].Imaginary *= scale;
            }
        }

        static void Transform(Complex[] samples, FFTCache cache, bool inverse)
        {
            int n = samples.Length;
            if (n < 2)
                return;
            if (cache == null || cache.Size != n)
                cache = new FFTCache(n);
            int[] reverse = cache.reverse;
            for (int i = 0; i < n; i++)
            {
                int j = reverse[i];
                if (j > i)
                    (samples[i], samples[j]) = (samples[j], samples[i]);
            }
            float sign = inverse ? 1 : -1;
            for (int length = 2; length <= n; length <<= 1)
            {
                int half = length >> 1, step = n / length;
                for (int start = 0; start < n; start += length)
                {
                    for (int k = 0; k < half; k++)
                    {
                        float cos = cache.cos[k * step], sin = sign * cache.sin[k * step];
                        Complex odd = samples[start + k + half];
                        var twiddled = new Complex(odd.Real * cos - odd.Imaginary * sin, odd.Real * sin + odd.Imaginary * cos);
                        Complex even = samples[start + k];
                        samples[start + k] = even + twiddled;
                        samples[start + k + half] = even - twiddled;
                    }
                }
            }
        }
    }

    /// <summary>Precomputed twiddle factors and bit reversal for an FFT size (a power of 2).</summary>
    public sealed class FFTCache
    {
        /// <summary>The FFT size this cache is for.</summary>
        public int Size { get; }

        internal readonly float[] cos, sin;
        internal readonly int[] reverse;

        public FFTCache(int size)
        {
            if (size < 1 || (size & (size - 1)) != 0)
                throw new ArgumentException("The FFT size must be a power of 2.", nameof(size));
            Size = size;
            cos = new float[Math.Max(1, size >> 1)];
            sin = new float[cos.Length];
            for (int i = 0; i < cos.Length; i++)
            {
                double angle = 2 * Math.PI * i / size;
                cos[i] = (float)Math.Cos(angle);
                sin[i] = (float)Math.Sin(angle);
            }
            reverse = new int[size];
            int bits = 0;
            while ((1 << bits) < size)
                bits++;
            for (int i = 0; i < size; i++)
            {
                int r = 0;
                for (int b = 0; b < bits; b++)
                    if ((i & (1 << b)) != 0)
                        r |= 1 << (bits - 1 - b);
                reverse[i] = r;
            }
        }
    }

    /// <summary>Window functions.</summary>
    public enum Window
    {
        /// <summary>No windowing.</summary>
        Rectangular,
        /// <summary>Raised cosine (0.5 - 0.5 cos).</summary>
        Hann
    }

    /// <summary>Applies window functions.</summary>
    public static class Windowing
    {
        /// <summary>Multiply the samples by the window function in place (the window spans the whole array).</summary>
        public static void ApplyWindow(this float[] samples, Window function)
        {
            if (function != Window.Hann || samples.Length < 2)
                return;
            double step = 2 * Math.PI / (samples.Length - 1);
            for (int i = 0; i < samples.Length; i++)
                samples[i] *= (float)(.5 - .5 * Math.Cos(i * step));
        }
    }

    /// <summary>Sample array helpers.</summary>
    public static class WaveformUtils
    {
        /// <summary>Root mean square of the samples (0 for an empty array).</summary>
        public static float GetRMS(float[] samples)
        {
            if (samples == null || samples.Length == 0)
                return 0;
            double sum = 0;
            for (int i = 0; i < samples.Length; i++)
                sum += samples[i] * samples[i];
            return (float)Math.Sqrt(sum / samples.Length);
        }

        /// <summary>Multiply every sample by <paramref name="gain"/> in place.</summary>
        public static void Gain(float[] samples, float gain)
        {
            for (int i = 0; i < samples.Length; i++)
                samples[i] *= gain;
        }

        /// <summary>
        /// Add the <paramref name="source"/> to the <paramref name="target"/> (over their common length).
        /// </summary>
        public static void Mix(float[] source, float[] target)
        {
            int length = Math.Min(source.Length, target.Length);
            for (int i = 0; i < length; i++)
                target[i] += source[i];
        }
    }

    /// <summary>Running mean of every frame added since the last reset.</summary>
    public sealed class InfiniteAverage
    {
        float[] sum;

        /// <summary>Frames added since the last reset.</summary>
        public int Count { get; private set; }

        /// <summary>The mean of the added frames, null before the first one.</summary>
        public float[] Average
        {
            get
            {
                if (sum == null)
                    return null;
                var result = new float[sum.Length];
                for (int i = 0; i < sum.Length; i++)
                    result[i] = sum[i] / Count;
                return result;
            }
        }

        /// <summary>Add a frame; a frame of a different length than the previous ones restarts the average.</summary>
        public void AddFrame(float[] frame)
        {
            if (sum == null || sum.Length != frame.Length)
            {
                sum = new float[frame.Length];
                Count = 0;
            }
            for (int i = 0; i < frame.Length; i++)
                sum[i] += frame[i];
            Count++;
        }

        /// <summary>Forget every frame.</summary>
        public void Reset()
        {
            sum = null;
            Count = 0;
        }
    }

    /// <summary>Mean of the frames added within the last time window (measured in real time).</summary>
    public sealed class TimeWindowedAverage
    {
        readonly TimeSpan window;
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Queue<(TimeSpan time, float[] frame)> frames = new Queue<(TimeSpan, float[])>();

        public TimeWindowedAverage(TimeSpan window) => this.window = window;

        /// <summary>The mean of the frames in the window, null if there is none.</summary>
        public float[] Average
        {
            get
            {
                Expire();
                if (frames.Count == 0)
                    return null;
                float[] result = null;
                foreach (var (_, frame) in frames)
                {
                    if (result == null)
                        result = new float[frame.Length];
                    WaveformUtils.Mix(frame, result);
                }
                WaveformUtils.Gain(result, 1f / frames.Count);
                return result;
            }
        }

        /// <summary>Add a frame (it is copied); a frame of a different length drops the older ones.</summary>
        public void AddFrame(float[] frame)
        {
            if (frames.Count != 0 && frames.Peek().frame.Length != frame.Length)
                frames.Clear();
            frames.Enqueue((clock.Elapsed, (float[])frame.Clone()));
            Expire();
        }

        /// <summary>Forget every frame.</summary>
        public void Reset() => frames.Clear();

        void Expire()
        {
            TimeSpan limit = clock.Elapsed - window;
            while (frames.Count > 1 && frames.Peek().time < limit)
                frames.Dequeue();
        }
    }
}
