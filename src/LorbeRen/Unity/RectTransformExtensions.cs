/*
 * Captures the whole screen as a texture and copies out the block of pixels under the given
 * RectTransform, mapping its canvas units to screen pixels with the canvas scale factor and
 * treating the canvas center as the origin.
 */
using UnityEngine;

namespace LorbeRen.Unity
{
    /// <summary>
    /// Extensions to Unity's <see cref="RectTransform"/>.
    /// </summary>
    public static class RectTransformExtensions
    {
        /// <summary>
        /// Converts a <see cref="RectTransform"/> to a <see cref="Texture2D"/>.
        /// </summary>
        /// <param name="transform">Structure to convert</param>
        public static Texture2D ToTexture(this RectTransform transform)
        {
            // taken from: https://answers.unity.com/questions/1076421/convert-rect-transform-to-texture2d.html
            Canvas canvas = transform.GetComponentInParent<Canvas>();
            // The offset from the canvas center sums only this transform's and its parent's local
            // positions.
            Vector3 position = transform.localPosition + transform.parent.localPosition;
            Rect size = transform.rect;
            float scaleX = transform.localScale.x, scaleY = transform.localScale.y;
            size.x *= scaleX; size.width *= scaleX; // Scale by local scale
            size.y *= scaleY; size.height *= scaleY;
            Rect canvasSize = canvas.pixelRect;
            // Pixel size is truncated to whole pixels: a rect 100 units wide with local scale 2
            // and scale factor 1.5 gives 300 pixels.
            int width = (int)(size.width * canvas.scaleFactor), height = (int)(size.height * canvas.scaleFactor);
            Texture2D screenshot = ScreenCapture.CaptureScreenshotAsTexture(), crop = new Texture2D(width, height);
            // The left edge is (position.x + xMin) * scaleFactor plus half the canvas width,
            // rounded up: with position.x 0, xMin -150, scale factor 1 and a 1920 pixel wide
            // canvas, reading starts at pixel 810.
            Color[] pixels = screenshot.GetPixels(Mathf.CeilToInt((position.x + size.xMin) * canvas.scaleFactor + canvasSize.width / 2),
                Mathf.CeilToInt((position.y + size.yMin) * canvas.scaleFactor + canvasSize.height / 2) + 1, width, height); // Off by 1
            // The pixels are already copied, so the full screenshot is freed here, and only the
            // cropped texture is returned.
            Object.Destroy(screenshot);
            crop.SetPixels(pixels);
            crop.Apply();
            return crop;
        }
    }
}
