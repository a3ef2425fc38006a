using System;

using UnityEngine;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// Scales the object with the screen width but not with more than the object's published scale
    /// and not above the specified padding distances on the sides.
    /// </summary>
    public class ScaleWithScreenWidth : MonoBehaviour
    {
        /// <summary>
        /// Free pixels to always have on the sides.
        /// </summary>
        [Tooltip("Free pixels to always have on the sides.")]
        public int padding;

        RectTransform rectTransform, parent;

        float originalWidth, maxScale;

        void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            parent = (RectTransform)rectTransform.parent;
            // Width plus padding on both sides; shifting left by one doubles the padding. A
            // 300-wide element with 10 padding needs 320.
            originalWidth = rectTransform.rect.width + (padding << 1);
            // The scale set in the scene is the upper limit, so the element only ever shrinks from
            // its authored size.
            maxScale = rectTransform.localScale.x;
        }

        void Update()
        {
            // Below 1 only when the parent is narrower than the padded width. For example, 320
            // needed in a 240-wide parent gives 0.75.
            var scale = Math.Min(originalWidth, parent.rect.width) / originalWidth;

            if (scale > maxScale)
                scale = maxScale;

            rectTransform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
