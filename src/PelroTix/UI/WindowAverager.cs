using System;
using System.Runtime.CompilerServices;
using Cavern.Input;
using Cavern.QuickEQ;
using Cavern.Utilities;
using PelroTix.Language;
using UnityEngine;
using UnityEngine.UI;
using static LorbeRen.Unity.Tracer;
using static Cavern.QuickEQ.Utilities.GraphUtils;
using static Cavern.Utilities.WaveformUtils;

namespace PelroTix.UI
{
    /// <summary>
    /// Finds the response curve of an environment by averaging whole block FFT analyses in the time domain
    /// (average the FFT of blocks, not collective samples).
    /// </summary>
    public class WindowAverager : MonoBehaviour
    {
        #region Fields

        #region Public

        /// <summary>
        /// Microphone sample rate.
        /// </summary>
        [Tooltip("Microphone sample rate.")]
        public int sampleRate = 48000;

        /// <summary>
        /// Averaging has to run at least this many frames to be considered a new result.
        /// </summary>
        [Tooltip("Averaging has to run at least this many frames to be considered a new result.")]
        public int framesForResult = 20;

        /// <summary>
        /// Windowing applied on sample blocks for improved band separation.
        /// </summary>
        [Tooltip("Windowing applied on sample blocks for improved band separation.")]
        public Window windowFunction = Window.Hann;

        /// <summary>
        /// Display name of the microphone. Empty string means the default microphone.
        /// </summary>
        [Tooltip("Display name of the microphone. Empty string means the default microphone.")]
        public string microphoneDevice;
        #endregion

        /// <summary>
        /// Sum of the analyzed spectra while averaging, <see langword="null"/> when averaging is not running.
        /// </summary>
        float[] average;

        /// <summary>
        /// Copy of the last sample block received from the microphone.
        /// </summary>
        float[] samples;

        /// <summary>
        /// Preallocated FFT values for the block size.
        /// </summary>
        FFTCache cache;

        /// <summary>
        /// Reads sample blocks from the microphone.
        /// </summary>
        InputDeviceBlockReader microphoneReader;

        /// <summary>
        /// <see cref="WaveformUtils.Gain(float[], float)"/> applied on the live spectrum.
        /// </summary>
        public float LastGain { get; private set; }
        #endregion

        /// <summary>
        /// Get the size of buffers for anything generated within this class.
        /// </summary>
        public int BlockSize => microphoneReader.blockSize;

        /// <summary>
        /// Frames already estimated in the averaging process.
        /// </summary>
        public int AveragedFrames { get; private set; }

        #region Callbacks

        /// <summary>
        /// Averaging is ready to be started.
        /// </summary>
        public event Action OnAveragingStarted;

        /// <summary>
        /// Averaging got cancelled or failed.
        /// </summary>
        public event Action OnAveragingFailed;

        /// <summary>
        /// <para>Triggered <see cref="OnAveragingStarted"/> and when new input data gets analyzed.</para>
        /// <para>If something goes differently, <see cref="OnResultAvailable"/> is triggered instead.</para>
        /// </summary>
        public event ProcessSpectrum OnIntermediateResult;

        /// <summary>
        /// <para>Triggered when enough frames are analyzed, or averaging failed (result's <see langword="null"/> in that case).</para>
        /// <para>Triggered after <see cref="OnAveragingFailed"/> if the process had been cancelled.</para>
        /// </summary>
        public event ProcessSpectrum OnResultAvailable;
        #endregion

        /// <summary>
        /// Begin averaging.
        /// </summary>
        public void StartAveraging()
        {
            using (new Function())
            {
                OnAveragingStarted?.Invoke();
                // The spectrum of a block has half as many values as the block has samples.
                average = new float[samples.Length >> 1];
                AveragedFrames = 0;
            }
        }

        /// <summary>
        /// Terminate averaging.
        /// </summary>
        public void StopAveraging()
        {
            using (new Function())
            {
                // Nothing to stop when averaging is not running.
                if (average == null) return;
                // Too few frames means the run counts as failed and no result is raised.
                if (AveragedFrames >= framesForResult) // Minimum sample count is met
                {
                    // The sum of spectra divided by the frame count gives the mean, e.g. a sum
                    // over 25 frames times 1/25.
                    Gain(average, 1f / AveragedFrames); // Normalize results
                    ConvertToDecibels(average);
                    OnResultAvailable?.Invoke(average);
                }
                else OnAveragingFailed?.Invoke();

                // A null average marks averaging as stopped, so later blocks are no longer added.
                average = null;
            }
        }

        /// <summary>
        /// Analyzes a new batch of data and returns the result gathered this way. Used for checking microphone without initializing averaging.
        /// </summary>
        public float[] ForceRead()
        {
            // Getting the samples
            var samples = microphoneReader.ForceRead();
            // The length is kept before the block is cut, for the gain below.
            int length = samples.Length;

            // Analyzing frame and converting results to decibels for the screen
            samples = GetFrame(samples[^4096..]);
            // A read of 8192 samples gives a gain of 2.
            Gain(samples, length / 4096f);
            ConvertToDecibels(samples);
            return samples;
        }

        #region Unity messages

        void OnEnable()
        {
            using (new Function())
            {
                // Attaching reader to microphone and configuring other variables
                microphoneReader = gameObject.AddComponent<InputDeviceBlockReader>();
                microphoneReader.deviceName = microphoneDevice;
                microphoneReader.sampleRate = sampleRate;
                // Blocks overlap by half, so each new block brings blockSize/2 new samples.
                microphoneReader.overlap = microphoneReader.blockSize >> 1;
                microphoneReader.Callback += SampleBlockProcessor;
                LogInfo("Enabled averaging for {0}.", microphoneDevice);

                // Preparing FFT results averaging
                if (cache == null || cache.Size != microphoneReader.blockSize)
                {
                    cache = new FFTCache(microphoneReader.blockSize);
                    samples = new float[microphoneReader.blockSize];
                }
            }
        }

        private void Update()
        {
            // Keeps the reader on the device currently selected in the public field, checked every
            // frame.
            if (!microphoneReader.deviceName.Equals(microphoneDevice))
            {
                microphoneReader.deviceName = microphoneDevice;
                LogInfo("Changed averaging mic to {0}.", microphoneDevice);
            }
        }

        void OnDisable()
        {
            using (new Function())
            {
                // A new reader component is added on each enable, so it is destroyed here to avoid
                // stacking readers.
                Destroy(microphoneReader);
            }
        }
        #endregion

        #region Functions

        float[] GetFrame(float[] samples)
        {
            // Windowing reduces FFT side effects, such as spectral leakage, increasing frequency resolution of the result
            samples.ApplyWindow(windowFunction);
            return Measurements.GetSpectrum(Measurements.FFT(samples, cache));
        }

        void SampleBlockProcessor(float[] samplesIn)
        {
            // Copying (forced to copy, Unity doesn't work with Span), calculating the current average, the FFT result, sample rate ratio and starting averaging
            using (new Function())
            {
                // Reads back the rate the reader actually uses, which may differ from the
                // requested one.
                sampleRate = microphoneReader.sampleRate;
                // Only samples.Length values are copied, so an incoming block shorter than the
                // buffer would throw.
                System.Array.Copy(samplesIn, samples, samples.Length);
                LastGain = QMath.GainToDb(GetRMS(samples));
                float[] current = GetFrame(samples);

                // Linear magnitudes are summed before the decibel conversion, because averaging
                // has to happen on linear values.
                if (average != null)
                {
                    Mix(current, average);
                }

                // Counted even when not averaging; StartAveraging resets it to 0.
                ++AveragedFrames;
                // Converted to decibels only after mixing, because this changes the array in
                // place.
                ConvertToDecibels(current);
                OnIntermediateResult?.Invoke(current);
            }
        }
        #endregion

        #region Nested types

        /// <summary>
        /// Processes an analyzed sample.
        /// </summary>
        /// <param name="spectrum">Magnitude of complex numbers of an FFT analysis.</param>
        public delegate void ProcessSpectrum(float[] spectrum);
        #endregion
    }
}
