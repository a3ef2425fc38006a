// Replacement for the Cavern audio library: spectrum measurement and graph helpers for QuickEQ.
using System;
using Cavern.Utilities;

namespace Cavern.QuickEQ
{
    /// <summary>Frequency analysis of sample blocks.</summary>
    public static class Measurements
    {
        /// <summary>
        /// Unscaled FFT of real samples (zero-padded to the next power of 2). The cache is used when its size matches.
        /// </summary>
        public static Complex[] FFT(float[] samples, FFTCache cache = null)
        {
            int size = 1;
            while (size < samples.Length)
                size <<= 1;
            var result = new Complex[size];
            for (int i = 0; i < samples.Length; i++)
                result[i].Real = samples[i];
            Complex.InPlaceFFT(result, cache);
            return result;
        }

        /// <summary>
        /// Magnitudes of the first half of an FFT result (0 Hz up to just below half the sample rate).
        /// </summary>
        public static float[] GetSpectrum(Complex[] samples)
        {
            var result = new float[samples.Length >> 1];
            for (int i = 0; i < result.Length; i++)
                result[i] = samples[i].Magnitude;
            return result;
        }
    }
}

namespace Cavern.QuickEQ.Utilities
{
    /// <summary>Called for a value of an array with the frequency it stands for.</summary>
    public delegate void FrequencyFunction(double frequency, ref float value);

    /// <summary>Helpers for curves given as arrays (graphs).</summary>
    public static class GraphUtils
    {
        /// <summary>
        /// Convert amplitudes to decibels in place; silence (and anything below <paramref name="minimum"/>) becomes
        /// <paramref name="minimum"/>, so later math never meets infinities.
        /// </summary>
        public static void ConvertToDecibels(float[] curve, float minimum = -150)
        {
            for (int i = 0; i < curve.Length; i++)
            {
                float db = 20 * MathF.Log10(curve[i]);
                curve[i] = db > minimum ? db : minimum; // also catches NaN
            }
        }

        /// <summary>
        /// Call <paramref name="function"/> for each value of a linearly spaced spectrum: value i stands for
        /// startFreq + (endFreq - startFreq) * i / length (the spacing of FFT bins when endFreq is half the sample rate).
        /// </summary>
        public static void ForEachLin(this float[] source, double startFreq, double endFreq, FrequencyFunction function)
        {
            double step = (endFreq - startFreq) / source.Length;
            for (int i = 0; i < source.Length; i++)
                function(startFreq + i * step, ref source[i]);
        }

        /// <summary>
        /// Smooth a logarithmically spaced graph (value i at startFreq * (endFreq / startFreq)^(i / (length - 1)))
        /// with a moving average whose width goes from <paramref name="startScale"/> octaves at the first value to
        /// <paramref name="endScale"/> octaves at the last one. Returns a new array.
        /// </summary>
        public static float[] SmoothGraph(this float[] samples, float startFreq, float endFreq, float startScale, float endScale)
        {
            int n = samples.Length;
            if (n < 3)
                return (float[])samples.Clone();
            double octavesPerValue = Math.Log2(endFreq / startFreq) / (n - 1);
            var prefix = new double[n + 1];
            for (int i = 0; i < n; i++)
                prefix[i + 1] = prefix[i] + samples[i];
            var result = new float[n];
            for (int i = 0; i < n; i++)
            {
                double octaves = startScale + (endScale - startScale) * i / (n - 1);
                int half = octavesPerValue > 0 ? (int)(octaves * .5 / octavesPerValue) : 0;
                int from = Math.Max(0, i - half), to = Math.Min(n - 1, i + half);
                result[i] = (float)((prefix[to + 1] - prefix[from]) / (to - from + 1));
            }
            return result;
        }
    }
}
