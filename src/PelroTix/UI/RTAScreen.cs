namespace PelroTix.UI
{
    using Cavern;
    using Cavern.Input;
    using Cavern.QuickEQ.Equalization;
    using Cavern.QuickEQ.Utilities;
    using Cavern.Utilities;
    using PelroTix.Consts;
    using PelroTix.Language;
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using LorbeRen.Unity;

    /// <summary>
    /// A screen that displays Real-Time Analysis of sound.
    /// </summary>
    public class RTAScreen : Slide
    {
        /// <summary>
        /// Microphone calibration curve applied to the analysis when available.
        /// </summary>
        internal static Equalizer calibration = null;

        /// <summary>
        /// Reference curve to display.
        /// </summary>
        Equalizer reference = null;

        /// <summary>
        /// A series of frames in the last second.
        /// </summary>
        readonly TimeWindowedAverage rta = new TimeWindowedAverage(TimeSpan.FromSeconds(1.0));

        /// <summary>
        /// Microphone input handler and audio block processor.
        /// </summary>
        [Header("RTA")]
        [Tooltip("Microphone input handler and audio block processor.")]
        public WindowAverager averager;

        /// <summary>
        /// Display the selected microphone here.
        /// </summary>
        [Tooltip("Display the selected microphone here.")]
        public Text description;

        /// <summary>
        /// Target graphic to display the measurement.
        /// </summary>
        [Tooltip("Target graphic to display the measurement.")]
        public Helpers.Curve result;

        /// <summary>
        /// UI element to take adjustable sub level into account (no offset = adjustable level sub outputs 110 dB).
        /// </summary>
        public Toggle subLeveling;

        /// <summary>
        /// Open the real-time analysis without a reference curve.
        /// </summary>
        /// <param name="source">Screen to return to when done.</param>
        public void Open(Slide source)
        {
            using (new Tracer.Function())
            {
                Open(source, null);
            }
        }

        /// <summary>
        /// Open the real-time analysis with an optional reference curve displayed as the second curve.
        /// </summary>
        /// <param name="source">Screen to return to when done.</param>
        /// <param name="reference">Graph this single room curve simultaneously.</param>
        public void Open(Slide source, Equalizer reference)
        {
            using (new Tracer.Function())
            {
                // The screen to go back to is stored before switching, so a later OnBack returns
                // to the caller rather than to whichever screen opened this one before.
                previousScreen = source;

                // The graph only rebuilds its pixel objects when the number of curves changes; two
                // curves are needed when a reference is shown, one otherwise.
                if (result.curves != (reference != null ? 2 : 1))
                { // Curve count was changed since last time
                    result.curves = reference != null ? 2 : 1;
                    // Recreate only destroys the old pixel container; the new one with the updated
                    // curve count is built the next time the graph is enabled in OnSlideIn.
                    result.Recreate();
                }

                // Set before the slide change, because OnSlideIn reads this field to decide
                // whether the sub leveling toggle is shown.
                this.reference = reference;
                Slideshow.Instance.NextSlide(this);
            }
        }

        /// <summary>
        /// Converts amplitude spectrum into a relative DSP gain curve in decibels.
        /// </summary>
        /// <param name="spectrum">Amplitude spectrum with linearly spaced frequencies</param>
        /// <returns>Normalized, smoothed, equalizable gain curve with logarithmically spaced frequency bands</returns>
        protected Equalizer ParseSpectrum(float[] spectrum)
        {
            Equalizer eq = new Equalizer();
            // The spectrum's bins are spread linearly from 0 Hz up to half the sample rate, for
            // example 0 to 24000 Hz at 48 kHz.
            spectrum.ForEachLin(0.0, averager.sampleRate * 0.5, (double freq, ref float gain) => eq.AddBand(new Band(freq, gain)));
            // The slope is applied before smoothing, so the smoothing below works on the tilted
            // curve.
            eq.AddSlope(3.0, result.startFrequency, 20000.0); // Add a 3 dB/octave slope

            // Smooth the result
            float[] smoothed = eq.Visualize(result.startFrequency, 20000.0, 2048);
            // The two fractions are one-third and one-sixth of an octave, passed as the smoothing
            // parameters.
            smoothed = smoothed.SmoothGraph(result.startFrequency, 20000.0f, 1.0f / 3.0f, 1.0f / 6.0f);
            eq = smoothed.FromGraph(result.startFrequency, 20000.0);
            eq.Limit(result.startFrequency, 20000.0);

            // The calibration stays null until one is loaded, and then the raw measured response
            // is shown.
            if (calibration != null)
            {
                eq.Calibrate(calibration); // Account for microphone frequency response
            }

            // The peak of the graph follows the measurement. It jumps up at once to a new maximum.
            // When the curve falls more than half the dynamic range below the top, the peak is
            // pulled down. With a 50 dB range and a top of 90 dB, a peak of 60 dB moves the top to
            // 85 dB.
            if (result.peak < eq.PeakGain)
            { // New maximum point, lift up to max
                result.peak = (float)eq.PeakGain;
            }
            else if (eq.PeakGain < (result.peak - result.dynamicRange * 0.5f))
            { // Below visible limit, move closer
                result.peak = (float)eq.PeakGain + result.dynamicRange * 0.5f;
            }

            return eq;
        }

        /// <summary>
        /// Prepare the result graph and start the RTA.
        /// </summary>
        internal override void OnSlideIn()
        {
            using (new Tracer.Function())
            {
                String device = PlayerPrefs.GetString(PlayerPrefConsts.inputDeviceName, String.Empty);
                String[] devices = MultiplatformMicrophone.devices;
                // Cleared first so that a saved device which is no longer connected falls back to
                // the default microphone.
                averager.microphoneDevice = String.Empty;

                for (int i = 0; i < devices.Length; ++i)
                {
                    // Only an exact match with a current device name is used.
                    if (devices[i].Equals(device))
                    {
                        averager.microphoneDevice = devices[i];
                        description.text = $"{Locale.Active.ActiveMic}: {device}";
                        break;
                    }
                }

                if (string.IsNullOrEmpty(averager.microphoneDevice))
                {
                    description.text = $"{Locale.Active.ActiveMic}: {Locale.Active.DefaultMic}";
                }

                result.enabled = true;

                if (subLeveling)
                {
                    // The sub leveling option only matters when a reference curve is drawn.
                    subLeveling.gameObject.SetActive(reference != null);
                }
            }
        }

        /// <summary>
        /// Turn the result graph off.
        /// </summary>
        internal override void OnSlideOut()
        {
            using (new Tracer.Function())
            {
                result.enabled = false;
            }
        }

        /// <summary>
        /// Calculate and display RMS gain.
        /// </summary>
        protected void OnUpdate()
        {
            if (averager.enabled)
            {
                // Frames are averaged over the last second before parsing, which steadies the
                // displayed curve.
                rta.AddFrame(averager.ForceRead());
                result.Draw(0, ParseSpectrum(rta.Average));
            }

            if (reference != null)
            { // True correction preview
                Equalizer display = reference;

                if (subLeveling != null && subLeveling.isOn)
                { // Take the adjustable sub level into account
                    // The reference is cloned before the offset, so the stored curve is not
                    // shifted again on every frame.
                    display = (Equalizer)display.Clone();
                    // The sub output's reference is 110 dB, so a 10 dB offset is removed while the
                    // toggle is on.
                    display.Offset(-10.0);
                }

                result.Draw(1, display);
            }
        }

        /// <summary>
        /// Unity updates.
        /// </summary>
        void Update() => OnUpdate();
    }
}
