using UnityEngine;
using UnityEngine.UI;

using LorbeRen.Unity;

using Locale = PelroTix.Language.Locale;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// UI elements that shows the progress of a progress indicator.
    /// </summary>
    public class ProgressIndicator : MonoBehaviour
    {
        /// <summary>
        /// The text above the marker.
        /// </summary>
        [Tooltip("The text above the marker.")]
        public Text page;

        /// <summary>
        /// The markers showing the progress. The first has to be active and the last has to be inactive.
        /// </summary>
        [Tooltip("The markers showing the progress. The first has to be active and the last has to be inactive.")]
        public Image[] markers;

        /// <summary>
        /// The text below the markers.
        /// </summary>
        [Tooltip("The text below the markers.")]
        public Text percentage;

        /// <summary>
        /// Filled and empty marker sprites, taken from the first and last markers as they are set
        /// up in the scene.
        /// </summary>
        Sprite yes, no;

        /// <summary>
        /// Sets the texts and percentage.
        /// </summary>
        /// <param name="page">Page text.</param>
        /// <param name="value">Percentage.</param>
        public void SetAll(string page, int value)
        {
            using var tracer = new Tracer.Function();

            this.page.text = page;
            SetPercentage(value);
        }

        /// <summary>
        /// Sets the percentage value.
        /// </summary>
        /// <param name="value">Percentage.</param>
        public void SetPercentage(int value)
        {
            using var tracer = new Tracer.Function();

            // The value is shown as given, without clamping; the locale supplies the suffix.
            percentage.text = value + Locale.Active.ProgressPercentage;

            for (int i = 0; i < markers.Length; ++i)
            {
                // Percentage threshold at which marker i fills, using integer division. With 3
                // markers the thresholds are 33, 66 and 100.
                var threshold = (i + 1) * 100 / markers.Length;
                markers[i].sprite = value >= threshold ? yes : no;
            }
        }

        void Awake()
        {
            using var tracer = new Tracer.Function();

            // This requires the first marker to start filled and the last to start empty, as the
            // tooltip states; otherwise both sprites come out the same.
            yes = markers[0].sprite;
            no = markers[^1].sprite;
        }
    }
}
