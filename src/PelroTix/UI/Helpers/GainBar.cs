namespace PelroTix.UI.Helpers
{
    using Cavern.Input;
    using Cavern.Utilities;
    using LorbeRen.Unity;
    using UnityEngine;

    /// <summary>
    /// Very slow bar to display instantaneous RMS gain.
    /// </summary>
    public class GainBar : MonoBehaviour
    {
        /// <summary>
        /// Microphone to listen to.
        /// </summary>
        public InputDeviceBlockReader reader;

        /// <summary>
        /// The range shown in the gain bar below 0 dB.
        /// </summary>
        [Tooltip("The range shown in the gain bar below 0 dB.")]
        public float dynamicRange = 50f;

        /// <summary>
        /// A constant bar that's as wide as the dial can move.
        /// </summary>
        [Tooltip("A constant bar that's as wide as the dial can move.")]
        public RectTransform gainBar;

        /// <summary>
        /// The dial that moves along the gain bar.
        /// </summary>
        [Tooltip("The dial that moves along the gain bar.")]
        public RectTransform dial;

        /// <summary>
        /// The bar turns into this color when the microphone cannot be started.
        /// </summary>
        [Tooltip("The bar turns into this color when the microphone cannot be started.")]
        public Color errorColor = Color.red;

        /// <summary>
        /// Canvas the dial is moved to for glowing (bloom shaded canvas).
        /// </summary>
        [Tooltip("Move the dial here to make it glow (bloom shaded canvas).")]
        public Canvas glowCanvas;

        /// <summary>
        /// Color of the dial while the microphone works.
        /// </summary>
        Color defaultColor;

        /// <summary>
        /// Target for recoloring the dial.
        /// </summary>
        UnityEngine.UI.Image dialTexture;

        /// <summary>
        /// Vertical position within its native container.
        /// </summary>
        float yPos;

        /// <summary>
        /// Set on quit to prevent parenting back the dial.
        /// </summary>
        bool quitting = false;

        /// <summary>
        /// Initialize with component cache.
        /// </summary>
        void OnEnable()
        {
            using (new Tracer.Function())
            {
                // The dial's original colour and height are captured only once. Later enables
                // therefore do not pick up a colour or position changed while running.
                if (dialTexture == null)
                {
                    dialTexture = dial.GetComponent<UnityEngine.UI.Image>();
                    defaultColor = dialTexture.color;
                    yPos = dial.localPosition.y;
                }
            }
        }

        /// <summary>
        /// Stop parenting the gauge upon exit.
        /// </summary>
        void OnApplicationQuit()
        {
            quitting = true;
        }

        /// <summary>
        /// Fix parenting when disabiling to make it look same when enabling next time.
        /// </summary>
        void OnDisable()
        {
            using (new Tracer.Function())
            {
                // When the application quits, the dial is not moved back under the gain bar, since
                // objects are being torn down.
                if (!quitting)
                {
                    dial.SetParent(gainBar, true);
                }
            }
        }

        /// <summary>
        /// Update reading.
        /// </summary>
        void Update()
        {
            float db = QMath.GainToDb(WaveformUtils.GetRMS(reader.ForceRead()));
            // Decibels from -dynamicRange to 0 are mapped onto the width of the bar, centred on
            // its middle. With a 50 dB range, -25 dB lands at the centre, and anything above 0 dB
            // stays at the right end.
            float gain = (Mathf.Clamp01(Mathf.InverseLerp(-dynamicRange, 0f, db)) - 0.5f) * gainBar.sizeDelta.x;
            // The dial is positioned in the bar's local space and then moved under the glow canvas
            // while keeping its world position, so it glows where it belongs on the bar.
            dial.SetParent(gainBar, true);
            dial.localPosition = new Vector3(gain, yPos, 0f);
            dial.localScale = Vector3.one;
            dial.SetParent(glowCanvas.transform, true);
            // The dial turns to the error colour while the reader is not active.
            Color newColor = reader.Active ? defaultColor : errorColor;

            if (dialTexture.color != newColor)
            {
                dialTexture.color = newColor;
            }
        }
    }
}
