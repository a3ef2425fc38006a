using UnityEngine;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// UI element acting differently based on the platform.
    /// </summary>
    public class PlatformDependent : MonoBehaviour
    {
        /// <summary>
        /// Supported platforms.
        /// </summary>
        public enum Platform
        {
            /// <summary>
            /// Apple iOS-exclusive behaviour.
            /// </summary>
            iOS,

            /// <summary>
            /// Microsoft Windows-exclusive behaviour.
            /// </summary>
            Windows
        }

        /// <summary>
        /// Show this element on this platform only.
        /// </summary>
        [Tooltip("Show this element on this platform only.")]
        public Platform platform;

        void Awake()
        {
            // Maps the chosen option to the player platform it stands for. Any other value maps to
            // the Windows editor, so such an element survives only in that editor.
            var actualPlatform = platform switch
            {
                Platform.iOS => RuntimePlatform.IPhonePlayer,
                Platform.Windows => RuntimePlatform.WindowsPlayer,
                _ => RuntimePlatform.WindowsEditor
            };

            // Removes the element on every other platform. Editor runs count as other platforms
            // too, so iOS and Windows elements are destroyed in the editor.
            if (Application.platform != actualPlatform)
                Destroy(gameObject);
        }
    }
}
