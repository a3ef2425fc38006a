using LorbeRen.Unity;

namespace PelroTix.UI
{
    /// <summary>
    /// One simple, independent screen of the application.
    /// </summary>
    public abstract class Slide : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Request microphone permission before launching this screen.
        /// </summary>
        [UnityEngine.Tooltip("Request microphone permission before launching this screen.")]
        public bool usesMicrophone;

        /// <summary>
        /// The screen to go to when the back button is pressed. If this is not set, the button won't be available.
        /// </summary>
        [UnityEngine.Header("Navigation")]
        [UnityEngine.Tooltip("The screen to go to when the back button is pressed. If this is not set, the button won't be available.")]
        public Slide previousScreen;

        /// <summary>
        /// Slideshow calls this after the screen is activated, or after the microphone request
        /// completes when usesMicrophone is set.
        /// </summary>
        internal abstract void OnSlideIn();
        /// <summary>
        /// Slideshow calls this when another screen replaces this one; any exception is shown as an
        /// error instead of stopping navigation.
        /// </summary>
        internal abstract void OnSlideOut();

        /// <summary>
        /// Called by either a back button or the Esc key to return to a previous page.
        /// </summary>
        public virtual void OnBack()
        {
            using var _ = new Tracer.Function();
            // The true flag makes the slide run backwards.
            Slideshow.Instance.NextSlide(previousScreen, true);
        }
    }
}
