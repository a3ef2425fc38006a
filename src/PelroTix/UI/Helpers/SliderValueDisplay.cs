using System.Globalization;

using UnityEngine;
using UnityEngine.UI;

using LorbeRen.Unity;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// Display a slider's value in formattable text.
    /// </summary>
    public class SliderValueDisplay : MonoBehaviour
    {
        /// <summary>
        /// Target slider containing the value.
        /// </summary>
        [Tooltip("Target slider containing the value.")]
        public Slider slider;

        /// <summary>
        /// Formattable string to write the value into.
        /// </summary>
        [Tooltip("Formattable string to write the value into.")]
        public string text;

        /// <summary>
        /// Target where the text will be output with the value of the slider.
        /// </summary>
        [Tooltip("Target where the text will be output with the value of the slider.")]
        public Text output;

        /// <summary>
        /// For whole number sliders, round to this many digits after dividing with 10^x.
        /// </summary>
        [Tooltip("For whole number sliders, round to this many digits after dividing with 10^x.")]
        public int decimals;

        /// <summary>
        /// Updates the value.
        /// </summary>
        /// <param name="value">New value.</param>
        public void UpdateValue(float value)
        {
            using var tracer = new Tracer.Function(value);

            // The value parameter is ignored and slider.value is always read, so Start and slider
            // callbacks behave the same.
            if (decimals == 0)
                output.text = string.Format(text, slider.value);
            else
            {
                // Divides by 10 to the power of decimals and keeps that many fixed digits, using
                // invariant culture so the separator is always a dot. A value of 1234 with 2
                // decimals shows as 12.34.
                string reduced = (slider.value / Mathf.Pow(10, decimals)).ToString($"0.{new string('0', decimals)}",
                    CultureInfo.InvariantCulture);
                output.text = string.Format(text, reduced);
            }
        }

        void Start() => UpdateValue(slider.value);
    }
}
