namespace PelroTix.UI
{
    using UnityEngine;
    using LorbeRen.Unity;

    /// <summary>
    /// The title screen where the user is requested to log in.
    /// </summary>
    public class WelcomeScreen : Slide
    {
        /// <summary>
        /// Ask for credentials before starting the calibration.
        /// </summary>
        public LoginScreen loginScreen;

        /// <summary>
        /// The first screen of the TrueTarget calibration.
        /// </summary>
        [Tooltip("The first screen of the TrueTarget calibration.")]
        public GettingStartedScreen gettingStartedScreen;

        /// <summary>
        /// Channel setup now requires logging in with a TrueTarget account.
        /// </summary>
        public SelectLayoutScreen selectLayoutScreen;

        /// <summary>
        /// A microphone setup screen for mic check.
        /// </summary>
        [Tooltip("A microphone setup screen for mic check.")]
        public SelectMicrophoneScreen selectMicrophoneScreen;

        /// <summary>
        /// The screen that opens when the user clicks on the user icon.
        /// </summary>
        [Tooltip("The screen that opens when the user clicks on the user icon.")]
        public UserHandlingScreen userHandlingScreen;

        /// <summary>
        /// Real-time analysis for users not logged in.
        /// </summary>
        [Tooltip("Real-time analysis for users not logged in.")]
        public RTAScreen rtaScreen;
        /// <summary>
        /// Screen for loading a saved measurement, opened only after login.
        /// </summary>
        public LoadMeasurementScreen loadMeasurementScreen;

        /// <summary>
        /// Open the microphone selector.
        /// </summary>
        /// <param name="micCheckOnly">True to not calibrate for microphone response.</param>
        public void OpenSelectMicrophoneScreen(bool micCheckOnly)
        {
            using (new Tracer.Function())
            {
                // The flag is set on the shared microphone screen before it opens, so the flag
                // chosen here is what that screen sees.
                selectMicrophoneScreen.micCheckOnly = micCheckOnly;
                Slideshow.Instance.NextSlide(selectMicrophoneScreen);
            }
        }

        /// <summary>
        /// Open the real-time analysis screen.
        /// </summary>
        public void OpenRTAScreen()
        {
            using (new Tracer.Function())
            {
                rtaScreen.Open(this);
            }
        }

        /// <summary>
        /// Ask for credentials before starting the calibration.
        /// </summary>
        public void OnNext()
        {
            using (new Tracer.Function())
            {
                // A mic-check flag from an earlier visit is reset, so the full calibration path
                // calibrates for the microphone's response.
                selectMicrophoneScreen.micCheckOnly = false;
                loginScreen.Login(this, gettingStartedScreen);
            }
        }

        /// <summary>
        /// Requires a login before a saved measurement can be loaded.
        /// </summary>
        public void OnLoadMeasurement()
        {
            using (new Tracer.Function())
            {
                loginScreen.Login(this, loadMeasurementScreen);
            }
        }

        /// <summary>
        /// Ask for credentials before allowing password change.
        /// </summary>
        public void OnChangePassword()
        {
            using (new Tracer.Function())
            {
                loginScreen.Login(this, userHandlingScreen);
            }
        }

        /// <summary>
        /// Unity does nothing special for intro.
        /// </summary>
        internal override void OnSlideIn()
        {
            using (new Tracer.Function())
            {
            }
        }

        /// <summary>
        /// Unity does nothing special for outro.
        /// </summary>
        internal override void OnSlideOut()
        {
            using (new Tracer.Function())
            {
            }
        }
    }
}
