namespace PelroTix.UI.Helpers
{
    using Cavern.QuickEQ.Equalization;
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using LorbeRen.Unity;

    /// <summary>
    /// Can display a 2D line graph on a surface.
    /// </summary>
    public class Curve : MonoBehaviour
    {
        /// <summary>
        /// Colors of the <see cref="curves"/>.
        /// </summary>
        static readonly Color[] curveColors =
        {
            new Color(0.043137256f, 0.6117647f, 0.7882353f),
            new Color(1f, 0.698f, 0.42f)
        };

        /// <summary>
        /// First frequency to display.
        /// </summary>
        [Header("Settings")]
        [Tooltip("First frequency to display.")]
        public float startFrequency = 10f;

        /// <summary>
        /// Last frequency to display.
        /// </summary>
        [Tooltip("Last frequency to display.")]
        public float endFrequency = 20000f;

        /// <summary>
        /// The difference between the highest and lowest displayed values in decibels.
        /// </summary>
        [Tooltip("The difference between the highest and lowest displayed values in decibels.")]
        public float dynamicRange = 50f;

        /// <summary>
        /// Number of discrete points to render per curve.
        /// </summary>
        [Tooltip("Number of discrete points to render per curve.")]
        public int displayedPoints = 512;

        /// <summary>
        /// Number of curves to draw.
        /// </summary>
        [Tooltip("Number of curves to draw.")]
        public int curves = 1;

        /// <summary>
        /// The UI element to put the curve in.
        /// </summary>
        [Header("UI components")]
        [Tooltip("The UI element to put the curve in.")]
        public Image graphic;

        /// <summary>
        /// Equally spaced labels for gain displays on grid points.
        /// </summary>
        [Tooltip("Equally spaced labels for gain displays on grid points.")]
        public Text[] gainMarkers;

        /// <summary>
        /// Decibel value of the highest displayed point.
        /// </summary>
        [Tooltip("Decibel value of the highest displayed point.")]
        public float peak;

        /// <summary>
        /// A container for the interwoven curves to render to the target surface.
        /// </summary>
        RectTransform placeholder;

        /// <summary>
        /// All reusable pixels that will build the curve.
        /// </summary>
        RectTransform[] pixels;

        /// <summary>
        /// Cached <see cref="peak"/>.
        /// </summary>
        float oldPeak = float.NaN;

        /// <summary>
        /// Height multiplier of every curve.
        /// </summary>
        const float curveMultiplier = 1f;

        /// <summary>
        /// Position the pixels of a curve without updating the labels.
        /// </summary>
        /// <param name="index">Index of the curve.</param>
        /// <param name="curve">The equalizer to display.</param>
        public void JustUpdate(int index, Equalizer curve)
        {
            // All curves share one pixel array, and each curve owns a block of displayedPoints
            // entries. Curve 1 of 512 points starts at index 512.
            int start = index * displayedPoints;
            float[] response = curve.Visualize(startFrequency, endFrequency, displayedPoints);
            float width = graphic.rectTransform.sizeDelta.x;
            float height = graphic.rectTransform.sizeDelta.y;
            // The x positions start near the left edge, one pixel in, and the spacing uses width
            // minus 2 so the curve keeps a 1-pixel margin on both sides.
            float xStart = -width + 1f;
            float xDistance = (width - 2f) / displayedPoints;
            float yDistance = (height - 2f) / dynamicRange;

            // Normalize gains
            for (int i = 0; i < displayedPoints; i++)
            {
                // Gains are turned into a downward offset from the top, where peak lies at about
                // 0. With a height of 302 and a 50 dB range, each dB is 6 pixels, so peak minus 10
                // dB lands near -60.
                response[i] = (response[i] - peak) * yDistance - 0.5f;

                if (response[i] < -height)
                { // Limit below range
                    response[i] = -height;
                }
                else if (response[i] > 0f)
                { // Limit above range
                    response[i] = 0f;
                }
            }

            float scale = transform.localScale.x;
            // The first point only sets a position and keeps its default scale. Every later point
            // is a vertical segment joining it to the point before.
            pixels[start].localPosition = new Vector3(xStart * scale, response[0] * scale);
            float pixelWidth = width / displayedPoints;

            for (int x = 1; x < displayedPoints; x++)
            { // Position each pixel along the line
                pixels[start + x].localPosition = new Vector3(xStart + x * xDistance, (response[x] + response[x - 1]) * 0.5f, 0f) * scale;
                // The segment's height is the jump between neighbouring values plus 1, so flat
                // stretches are still drawn 1 pixel tall.
                pixels[start + x].localScale = new Vector3(pixelWidth, MathF.Abs(response[x] - response[x - 1]) + 1f);
            }
        }

        /// <summary>
        /// Render a curve grid using pixel objects.
        /// </summary>
        /// <param name="index">Index of the curve.</param>
        /// <param name="curve">The equalizer to display.</param>
        public void Draw(int index, Equalizer curve)
        {
            JustUpdate(index, curve);

            // Labels are rebuilt only when the peak moves. With 6 markers and a 50 dB range, each
            // step is 10 dB.
            if (oldPeak != peak)
            { // Update labels only when necessary
                // At least two markers are needed; with one, the step divides by zero.
                float step = dynamicRange / (gainMarkers.Length - 1);

                for (int i = 0; i < gainMarkers.Length; ++i)
                { // Update labels
                    gainMarkers[i].text = (peak - i * step).ToString("0 dB");
                }

                oldPeak = peak;
            }
        }

        /// <summary>
        /// Re-render everything when the graph number was changed.
        /// </summary>
        public void Recreate()
        {
            if (placeholder != null)
            {
                Destroy(placeholder.gameObject);
                placeholder = null;
            }
        }

        /// <summary>
        /// Load first, then show.
        /// </summary>
        void OnEnable()
        {
            using (new Tracer.Function())
            {
                if (placeholder != null)
                {
                    placeholder.gameObject.SetActive(true);
                }
                else
                {
                    // The pixels live under a separate canvas. Update moves that container to
                    // follow the graphic every frame.
                    placeholder = new GameObject().AddComponent<RectTransform>();
                    placeholder.SetParent(newCanvas.transform, true);
                    placeholder.localScale = transform.parent.localScale;

                    // Reserve pixel drawing objects
                    pixels = new RectTransform[curves * displayedPoints];

                    for (int curve = 0; curve < curves; ++curve)
                    { // Reserve each curve
                        int start = curve * displayedPoints;

                        for (int i = 0; i < displayedPoints; ++i)
                        { // Reserve each pixel
                            var pixel = new GameObject().AddComponent<Image>();
                            pixel.material = material;
                            // Only two colours are defined, so further curves repeat them.
                            pixel.color = curveColors[curve % curveColors.Length];
                            pixels[start + i] = pixel.rectTransform;
                            pixels[start + i].SetParent(placeholder.transform, false);
                            pixels[start + i].sizeDelta = Vector2.one;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hide along with the UI.
        /// </summary>
        void OnDisable()
        {
            using (new Tracer.Function())
            {
                if (placeholder != null)
                {
                    placeholder.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Canvas to render to.
        /// </summary>
        [Header("Re-rendering")]
        public Canvas newCanvas;

        /// <summary>
        /// Material to use on the curve's points.
        /// </summary>
        [Tooltip("Material to use on the curve's points.")]
        public Material material;

        /// <summary>
        /// Align to the UI element.
        /// </summary>
        void Update()
        {
            // Update relies on OnEnable having created the placeholder.
            placeholder.position = graphic.transform.position;
        }
    }
}
