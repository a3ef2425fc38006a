using UnityEngine;
using UnityEngine.UI;

using LorbeRen.Unity;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// Clear an input field's text content.
    /// </summary>
    public class InputFieldClearer : MonoBehaviour
    {
        /// <summary>
        /// The input field to clear when the button is pressed.
        /// </summary>
        [Tooltip("The input field to clear when the button is pressed.")]
        public InputField target;

        /// <summary>
        /// Clears the target input field.
        /// </summary>
        public void Clear()
        {
            // Only the text is cleared; other input field state is left as it was.
            using var tracer = new Tracer.Function();

            target.text = string.Empty;
        }
    }
}
