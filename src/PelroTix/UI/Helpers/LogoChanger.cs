using UnityEngine;
using UnityEngine.UI;

using LorbeRen.Unity;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// UI element which toggles between two logo images during various frames of the app.
    /// </summary>
    public class LogoChanger : MonoBehaviour
    {
        /// <summary>
        /// The game object to toggle.
        /// </summary>
        public Image logo;

        /// <summary>
        /// The new logo.
        /// </summary>
        public Sprite newLogo;

        /// <summary>
        /// Captured in Awake, before the first OnEnable replaces it, so disabling restores the
        /// sprite set in the scene.
        /// </summary>
        Sprite originalLogo;

        void Awake()
        {
            using var tracer = new Tracer.Function();

            originalLogo = logo.sprite;
        }

        void OnEnable()
        {
            using var tracer = new Tracer.Function();

            // The new logo shows only while this component is enabled.
            logo.sprite = newLogo;
        }

        void OnDisable()
        {
            using var tracer = new Tracer.Function();

            logo.sprite = originalLogo;
        }
    }
}
