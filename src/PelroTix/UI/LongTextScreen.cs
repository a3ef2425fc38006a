using System;
using UnityEngine.UI;

namespace PelroTix.UI
{
    /// <summary>
    /// Displays a longer text.
    /// </summary>
    public class LongTextScreen : Slide
    {
        /// <summary>
        /// The text component showing the contents.
        /// </summary>
        public Text text;
        /// <summary>
        /// Text to be displayed on the next frame.
        /// </summary>
        [NonSerialized]
        public string preparedText;

        /// <summary>
        /// Nothing to prepare here; content arrives through preparedText.
        /// </summary>
        internal override void OnSlideIn()
        {
        }

        internal override void OnSlideOut()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            // Only null means nothing is pending, so an empty string is still applied and clears
            // the text.
            if (preparedText != null)
            {
                text.text = preparedText;
                // Cleared after copying so the same text is assigned to the component only once.
                preparedText = null;
            }
        }
    }
}
