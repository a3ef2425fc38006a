using System;
using PelroTix.Language;
using PelroTix.Consts;
using PelroTix.UI.Helpers;
using UnityEngine;
using UnityEngine.UI;
using LorbeRen.Unity;

namespace PelroTix.UI
{
    /// <summary>
    /// Handles changing the password of a MagicMeter account.
    /// </summary>
    public class ChangePasswordScreen : TabNavigableSlide
    {
        /// <summary>
        /// Displays authentication progress.
        /// </summary>
        [Header("Screen")]
        [Tooltip("Displays authentication progress.")]
        public ProgressPanel progressor;
        public LoginScreen loginScreen;
        /// <summary>
        /// The user's old password.
        /// </summary>
        [Tooltip("The user's old password.")]
        public InputField oldPassword;
        /// <summary>
        /// The user's new password.
        /// </summary>
        [Tooltip("The user's new password.")]
        public InputField newPassword;
        /// <summary>
        /// The user's new password again. The new passwords have to match.
        /// </summary>
        [Tooltip("The user's new password again. The new passwords have to match.")]
        public InputField newPasswordAgain;

        internal override void OnSlideIn()
        {
            using var _ = new Tracer.Function();
            // Enter submits the form, and Tab cycles through the three password fields.
            SetupTabbing(Change, new GameObject[] { oldPassword.gameObject, newPassword.gameObject, newPasswordAgain.gameObject });
            oldPassword.text = newPassword.text = newPasswordAgain.text = string.Empty;
        }

        /// <summary>
        /// The tracer object is never disposed, so only the entry is logged and no exit is written.
        /// </summary>
        internal override void OnSlideOut() => new Tracer.Function();

        /// <summary>
        /// Validates input and tries to change the password if valid.
        /// </summary>
        public void Change()
        {
            using var _ = new Tracer.Function();
            string username = loginScreen.username.text,
                oldPassword = this.oldPassword.text, newPassword = this.newPassword.text;
            var newPasswordAgain = this.newPasswordAgain.text;
            // Every field has to be filled before the two new passwords are compared.
            if (string.IsNullOrEmpty(oldPassword) || string.IsNullOrEmpty(newPassword) || string.IsNullOrEmpty(newPasswordAgain))
            {
                Slideshow.Instance.Error(Locale.Active.EmptyAny);
                return;
            }

            // An ordinal comparison means case and culture differences count as a mismatch.
            if (newPassword.Equals(newPasswordAgain, StringComparison.Ordinal))
            {
                progressor.progressText = Locale.Active.Authenticating;
                // The request runs through the progress panel, and the result is handled in
                // Update.
                progressor.Do(() => result = UserHandling.ChangePassword(username, oldPassword, newPassword));
            }
            else
                Slideshow.Instance.Error(Locale.Active.PasswordsDontMatch);
        }

        private UserHandlingResult? result;

        private void Update()
        {
            // Update polls the result, so the outcome is handled on the main thread.
            if (result != null)
            {
                if (result == UserHandlingResult.Success)
                {
                    PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.password, string.Empty, string.Empty);
                    // Wipe the old password
                    loginScreen.Logout();
                    // If you change your password, then you were logged in to change it
                    previousScreen.OnBack();
                }
                else
                    Slideshow.Instance.Error(Locale.GetEndpointError(result.Value));
                // The result is cleared so each answer is handled only once.
                result = null;
            }
            HandleTabbing();
        }
    }
}
