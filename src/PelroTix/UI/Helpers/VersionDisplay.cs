using UnityEngine;
using UnityEngine.UI;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// Display the current version number of the app.
    /// </summary>
    public class VersionDisplay : MonoBehaviour
    {
        /// <summary>
        /// Target graphic to write the version number onto.
        /// </summary>
        public Text output;

        void Start()
        {
            // Application.version is the version set in the player settings.
            output.text = $"v{Application.version}";
        }
    }
}
