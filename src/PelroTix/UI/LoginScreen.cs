using UnityEngine;
using UnityEngine.UI;
using static LorbeRen.Unity.Tracer;
using PelroTix.Consts;
using PelroTix.Language;
using PelroTix.Persistence;
using PelroTix.UI.Helpers;

namespace PelroTix.UI
{
    /// <summary>
    /// Account login screen.
    /// </summary>
    public class LoginScreen : TabNavigableSlide
    {
        /// <summary>
        /// Number of seconds a network operation is allowed to run for at max.
        /// </summary>
        [Header("Network")]
        [Tooltip("Number of seconds a network operation is allowed to run for at max.")]
        public int timeoutSeconds = 20;
        /// <summary>
        /// The Third-party Licenses screen.
        /// </summary>
        [Tooltip("The Third-party Licenses screen.")]
        public LongTextScreen licenses;
        /// <summary>
        /// Root directory of the PHP endpoints.
        /// </summary>
        [Tooltip("Root directory of the PHP endpoints.")]
        public string userHandlingPath;
        /// <summary>
        /// Set only by a successful credential check and cleared by Logout; while true, Login skips
        /// this screen entirely.
        /// </summary>
        private bool loggedIn;
        private bool emailSent;
        private Slide next;
        /// <summary>
        /// Written by the progress task and read by Update, which sets it back to null so each
        /// response is handled exactly once.
        /// </summary>
        private UserHandlingResult? result;

        /// <summary>
        /// Has the user logged in and is a PelroTix Pro user?
        /// </summary>
        public static bool Pro { get; private set; }

        /// <summary>
        /// Attempt to log in. If the user is already logged in, the next screen will open automatically.
        /// </summary>
        public void Login(Slide previous, Slide next)
        {
            using Function f = new Function();
            // Already logged in: previousScreen and next are left as they were and the caller's
            // next slide opens directly.
            if (loggedIn)
                Slideshow.Instance.NextSlide(next);
            else
            {
                // Both are stored before this screen opens because Update uses next after a
                // successful login.
                previousScreen = previous;
                this.next = next;
                Slideshow.Instance.NextSlide(this);
            }
        }

        /// <summary>
        /// Log the user out.
        /// </summary>
        public void Logout()
        {
            // Only the field is cleared here; remembered credentials in PlayerPrefs stay until
            // OnSlideOut runs with remembering turned off.
            loggedIn = false;
            password.text = string.Empty;
        }

        /// <summary>
        /// Displays authentication progress.
        /// </summary>
        [Header("Screen")]
        [Tooltip("Displays authentication progress.")]
        public ProgressPanel progressor;
        /// <summary>
        /// The user-entered username.
        /// </summary>
        [Tooltip("The user-entered username.")]
        public InputField username;
        /// <summary>
        /// The user-entered password.
        /// </summary>
        [Tooltip("The user-entered password.")]
        public InputField password;
        /// <summary>
        /// Save the login credentials and load them when the page is opened again.
        /// </summary>
        [Tooltip("Save the login credentials and load them when the page is opened again.")]
        public Toggle rememberLogin;
        /// <summary>
        /// The popup on a login error.
        /// </summary>
        [Tooltip("The popup on a login error.")]
        public GameObject errorPanel;

        /// <summary>
        /// Called when the user presses "Log In"
        /// </summary>
        public void OnLogin()
        {
            using Function f = new Function();
            // Copied into locals so the work delegate uses these values and does not read the
            // input fields itself.
            string name = username.text, pass = password.text;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(pass))
                Slideshow.Instance.Error(Locale.Active.EmptyFields);
            else
            {
                // The text is set before Do so the panel shows the right message from its first
                // frame.
                progressor.progressText = Locale.Active.Authenticating;
                // The delegate only stores the response; Update reacts to it on a later frame.
                progressor.Do(() => result = UserHandling.CheckCredentials(name, pass));
            }
        }

        /// <summary>
        /// Called when the user presses "Forgot Password?"
        /// </summary>
        public void OnForgotPassword()
        {
            using Function f = new Function();
            // A reset request needs only the user name; an empty password is allowed here.
            string name = username.text;
            if (string.IsNullOrEmpty(name))
                Slideshow.Instance.Error(Locale.Active.EmptyName);
            else
            {
                progressor.progressText = Locale.Active.SendingEmail;
                progressor.Do(() =>
                {
                    // The flag must be set before result: Update acts as soon as result has a
                    // value, and with the flag still false an OK would be taken as a login.
                    emailSent = true;
                    result = UserHandling.ForgotPassword(name);
                });
            }
        }

        /// <summary>
        /// Display the third-party licenses.
        /// </summary>
        public void OnLicenses()
        {
            using Function f = new Function();
            Slideshow.Instance.NextSlide(licenses);
        }

        // Enumerates the UI components and prepares them for navigation.
        internal override void OnSlideIn()
        {
            using Function f = new Function();
            // OnLogin is handed over together with the two fields, listed in tab order.
            SetupTabbing(OnLogin, username.gameObject, password.gameObject);
            // Stored as an int; any nonzero value means on.
            rememberLogin.isOn = PlayerPrefs.GetInt(PlayerPrefConsts.rememberLogin, PlayerPrefConsts.rememberLoginDefault) != 0;

            // When remembering is off, the fields keep whatever they already contain.
            if (rememberLogin.isOn)
            {
                username.text = PlayerPrefs.GetString(PlayerPrefConsts.username, string.Empty);
                password.text = PlayerPrefs.GetString(PlayerPrefConsts.password, string.Empty);
            }
        }

        // Push preferences out.
        internal override void OnSlideOut()
        {
            using Function f = new Function();
            // The toggle state is saved on every exit, whether or not a login happened.
            PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.rememberLogin, rememberLogin.isOn ? 1 : 0, PlayerPrefConsts.rememberLoginDefault);

            // Credentials are written only after a successful login; remember on without a login
            // leaves the stored values untouched.
            if (loggedIn && rememberLogin.isOn)
            {
                PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.username, username.text, string.Empty);
                PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.password, password.text, string.Empty);
            }
            else if (!rememberLogin.isOn)
            {
                // Turning remembering off erases any previously stored credentials.
                PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.username, string.Empty, string.Empty);
                PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.password, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// The settings are static on UserHandling, so they are applied in Awake, before any
        /// request can be started from this screen.
        /// </summary>
        private void Awake()
        {
            UserHandling.Timeout = timeoutSeconds;
            UserHandling.UserHandlingPath = userHandlingPath;
        }

        // Update is called once per frame
        private void Update()
        {
            // At most one response is processed per frame.
            if (result.HasValue)
            {
                // Pro is reassigned on every response, so a failed attempt or a password-reset
                // reply sets it to false.
                Pro = result.Value == UserHandlingResult.OKProFeatures;
                if (result.Value == UserHandlingResult.OK || Pro)
                {
                    // After a reset request an OK means the email went out; the message is shown
                    // and the user stays on this screen.
                    if (emailSent)
                        Slideshow.Instance.Error(Locale.Active.SentEmail);
                    else
                    {
                        loggedIn = true;
                        Slideshow.Instance.NextSlide(next);
                    }
                }
                else
                    Slideshow.Instance.Error(Locale.GetEndpointError(result.Value));
                // Both are cleared on every path, including failures, so the next button press
                // starts from a clean state.
                result = null;
                emailSent = false;
            }

            // Runs every frame, including frames with a pending response.
            HandleTabbing();
        }
    }
}
