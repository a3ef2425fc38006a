using UnityEngine;
using UnityEngine.UI;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// Change the size of various texts in the app based on the device's aspect ratio.
    /// </summary>
    public class TextSizeByAspectRatio : MonoBehaviour
    {
        /// <summary>
        /// Target texts to resize.
        /// </summary>
        public Text[] texts;

        /// <summary>
        /// Value below which the <see cref="smallerRatioSize"/> text size will be used.
        /// </summary>
        public float smallerRatio = 9 / 16f;

        /// <summary>
        /// Text size to be used under the <see cref="smallerRatio"/> aspect ratio.
        /// </summary>
        public float smallerRatioSize = 14;

        /// <summary>
        /// Value above which the <see cref="largerRatioSize"/> text size will be used.
        /// </summary>
        public float largerRatio = 16 / 9f;

        /// <summary>
        /// Text size to be used above the <see cref="largerRatio"/> aspect ratio.
        /// </summary>
        public float largerRatioSize = 20;

        void Update()
        {
            // Maps the width-to-height ratio into 0..1 between the two ratios, clamped at both
            // ends. Portrait 9:16 gives 0, landscape 16:9 gives 1.
            var inLerp = Mathf.InverseLerp(smallerRatio, largerRatio, (float)Screen.width / Screen.height);
            // The size is interpolated linearly and rounded. A square screen gives about 0.36, so
            // 14 + 6 × 0.36 ≈ 16.
            int size = Mathf.RoundToInt(Mathf.Lerp(smallerRatioSize, largerRatioSize, inLerp));

            // Reapplied every frame so rotating the device or resizing the window takes effect.
            for (int i = 0; i < texts.Length; ++i)
                texts[i].fontSize = size;
        }
    }
}
