namespace PelroTix.UI
{
    using UnityEngine;
    using UnityEngine.UI;
    using LorbeRen.Unity;

    /// <summary>
    /// Menu item to change password, view the credits, or log out.
    /// </summary>
    public class UserHandlingScreen : Slide
    {
        /// <summary>
        /// The screen that holds the login state, used to log the user out.
        /// </summary>
        [Header("Screen")]
        [Tooltip("The screen that holds the login state, used to log the user out.")]
        public LoginScreen loginScreen;

        /// <summary>
        /// The screen that opens when the password change button was clicked.
        /// </summary>
        [Tooltip("The screen that opens when the password change button was clicked.")]
        public ChangePasswordScreen changePasswordScreen;

        /// <summary>
        /// The screen that opens when the Third-party Licenses button was clicked.
        /// </summary>
        [Tooltip("The screen that opens when the Third-party Licenses button was clicked.")]
        public LongTextScreen licensesScreen;

        /// <summary>
        /// Open the screen for changing the password.
        /// </summary>
        public void ChangePassword()
        {
            using (new Tracer.Function())
            {
                Slideshow.Instance.NextSlide(changePasswordScreen);
            }
        }

        /// <summary>
        /// Open the screen for viewing internationalized third party license disclosures.
        /// </summary>
        public void ShowLicenses()
        {
            using (new Tracer.Function())
            {
                Slideshow.Instance.NextSlide(licensesScreen);
            }
        }

        /// <summary>
        /// Clean the login state to require the user's real-world identification again.
        /// </summary>
        public void Logout()
        {
            using (new Tracer.Function())
            {
                // The login state is cleared before going back, so the previous screen already
                // sees the user as logged out.
                loginScreen.Logout();
                OnBack();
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
