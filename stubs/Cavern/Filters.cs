// Replacement for the Cavern audio library: a peaking (bell) biquad filter with its magnitude response.
using System;

namespace Cavern.Filters
{
    /// <summary>Peaking biquad filter with coefficients from the RBJ audio EQ cookbook.</summary>
    public sealed class PeakingFilter
    {
        public int SampleRate { get; }
        /// <summary>Center frequency in Hz.</summary>
        public double CenterFreq { get; }
        public double Q { get; }
        /// <summary>Gain at the center frequency in dB.</summary>
        public double Gain { get; }

        /// <summary>Normalized coefficients (a0 = 1).</summary>
        public double B0 { get; }
        public double B1 { get; }
        public double B2 { get; }
        public double A1 { get; }
        public double A2 { get; }

        public PeakingFilter(int sampleRate, double centerFreq, double q, double gain)
        {
            if (sampleRate <= 0)
                throw new ArgumentOutOfRangeException(nameof(sampleRate));
            SampleRate = sampleRate;
            CenterFreq = centerFreq;
            Q = q;
            Gain = gain;
            double a = Math.Pow(10, gain / 40), w0 = 2 * Math.PI * centerFreq / sampleRate,
                alpha = Math.Sin(w0) / (2 * q), cos = Math.Cos(w0), a0 = 1 + alpha / a;
            B0 = (1 + alpha * a) / a0;
            B1 = -2 * cos / a0;
            B2 = (1 - alpha * a) / a0;
            A1 = B1;
            A2 = (1 - alpha / a) / a0;
        }

        /// <summary>The filter's magnitude response at a frequency in dB.</summary>
        public double GetGainAt(double frequency)
        {
            double w = 2 * Math.PI * frequency / SampleRate, c1 = Math.Cos(w), s1 = Math.Sin(w),
                c2 = Math.Cos(2 * w), s2 = Math.Sin(2 * w),
                nr = B0 + B1 * c1 + B2 * c2, ni = B1 * s1 + B2 * s2,
                dr = 1 + A1 * c1 + A2 * c2, di = A1 * s1 + A2 * s2;
            return 10 * Math.Log10((nr * nr + ni * ni) / (dr * dr + di * di));
        }
    }
}
