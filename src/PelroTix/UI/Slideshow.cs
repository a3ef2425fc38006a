using System;
using PelroTix.Language;
using PelroTix.Persistence;
using PelroTix.UI.Helpers;
using UnityEngine;
using UnityEngine.UI;
using LorbeRen.Unity;

namespace PelroTix.UI
{
    /// <summary>
    /// Manages the slideshow of the program.
    /// </summary>
    public class Slideshow : MonoBehaviour
    {
        /// <summary>
        /// Source of the canvas size.
        /// </summary>
        [UnityEngine.Tooltip("Source of the canvas size.")]
        public CanvasScaler scaler;
        /// <summary>
        /// The initial screen to show on launch.
        /// </summary>
        [UnityEngine.Tooltip("The initial screen to show on launch.")]
        public Slide firstSlide;
        /// <summary>
        /// Error dialog handling component.
        /// </summary>
        [UnityEngine.Tooltip("Error dialog handling component.")]
        public ErrorDialog error;

        /// <summary>
        /// The currently active slideshow.
        /// </summary>
        public static Slideshow Instance { get; private set; }

        /// <summary>
        /// True, if navigation was backwards (right to left), false of forward (left to right).
        /// </summary>
        public static bool Backing { get; private set; }

        /// <summary>
        /// Frequency for a frame to slide in.
        /// </summary>
        [Tooltip("Frequency for a frame to slide in.")]
        public float rollSpeed = 8f;

        /// <summary>
        /// Use this if you want to go to a new page.
        /// </summary>
        [NonSerialized]
        public Slide slideTo;

        /// <summary>
        /// Changes to the selected page.
        /// </summary>
        /// <param name="slide">Page to go to from the current</param>
        /// <param name="inverseDirection">Should the transition take place backwards? Use <see cref="Backing"/> to read the current state.</param>
        public void NextSlide(Slide slide, bool inverseDirection = false)
        {
            using var _ = new Tracer.Function(inverseDirection);
            // Backing is set first so that screens can read the direction while they slide in.
            Backing = inverseDirection;
            RectTransform slideInTransform = slide.GetComponent<RectTransform>();
            // A backward move brings the new screen in from the left and a forward move from the
            // right.
            var position = new Vector3(inverseDirection ? -slidePos : slidePos, y, 0);
            // A third screen still animating out is parked on the far side and hidden, so only two
            // screens ever move at once.
            if (slideOut)
            {
                slideOut.localPosition = -position;
                slideOut.gameObject.SetActive(false);
            }
            if (lastSlide)
            {
                try
                {
                    lastSlide.OnSlideOut();
                }
                catch (Exception e)
                {
                    DumpSlideException(e);
                }
            }
            // The screen on show becomes the one sliding out, and the new screen starts off-screen
            // at the position computed above.
            slideOut = slideIn;
            slideIn = slideInTransform;
            lastSlide = slide;
            slideInTransform.localPosition = position;
            try
            {
                // A microphone screen stays hidden until the permission request completes;
                // OnAuthorized then shows it.
                if (slide.usesMicrophone)
                    Application.RequestUserAuthorization(UserAuthorization.Microphone).completed += OnAuthorized;
                else
                {
                    slideInTransform.gameObject.SetActive(true);
                    slide.OnSlideIn();
                }
            }
            catch (Exception e)
            {
                DumpSlideException(e);
            }
        }

        /// <summary>
        /// Navigates to the last page.
        /// </summary>
        public void PreviousSlide()
        {
            using var _ = new Tracer.Function();
            lastSlide.OnBack();
        }

        /// <summary>
        /// Called when the program is closed, either by close button or Esc.
        /// </summary>
        public void OnClose()
        {
            using var _ = new Tracer.Function();
            Application.Quit();
        }

        /// <summary>
        /// Let the app show an error dialog.
        /// </summary>
        /// <param name="message">The error message to show</param>
        public void Error(string message)
        {
            using var _ = new Tracer.Function();
            error.Error(message);
        }

        /// <summary>
        /// Ask the user a question in a dialog.
        /// </summary>
        /// <param name="message">The question</param>
        /// <param name="continuation">Action to perform if the user clicks "Yes"</param>
        public void Question(string message, Action continuation)
        {
            using var _ = new Tracer.Function();
            error.Question(message, continuation);
        }

        private float slidePos;
        private int consecutiveLags;
        private RectTransform slideOut, slideIn;
        private Slide lastSlide;
        private float oldWidth, oldHeight, y;

        /// <summary>
        /// This runs whether or not permission was granted; the result is only logged.
        /// </summary>
        private void OnAuthorized(AsyncOperation e)
        {
            using var _ = new Tracer.Function();
            slideIn.gameObject.SetActive(true);
            lastSlide.OnSlideIn();
            Tracer.LogInfo("Microphone permission: " + Application.HasUserAuthorization(UserAuthorization.Microphone));
        }

        private void Awake()
        {
            using var _ = new Tracer.Function();
            if (Instance)
            {
                Debug.LogError("More than 1 Slideshow was created. Removing the previous one.");
                // Destroy is given the component, so the old Slideshow's GameObject stays in the
                // scene.
                Destroy(Instance);
            }
            Instance = this;
            // Every screen slides at the first screen's height.
            y = firstSlide.GetComponent<RectTransform>().localPosition.y;
            NextSlide(firstSlide);
        }

        private void Update()
        {
            // Buffered screen change
            if (slideTo != null)
            {
                // The change is buffered and applied here on the next frame.
                NextSlide(slideTo);
                slideTo = null;
            }

            // Screen resize handling
            if (oldWidth != Screen.width || oldHeight != Screen.height)
            {
                oldWidth = Screen.width;
                oldHeight = Screen.height;
                // The slide distance is the reference height scaled by the aspect ratio, about one
                // screen width in canvas units; for example 1080 × 1920 / 1080 = 1920.
                slidePos = scaler.referenceResolution.y * Screen.width / Screen.height;
            }

            // Prevent sudden jerk of the aniamtion due to framerate drops
            if (Time.deltaTime > 1f / 20f)
            {
                // Each slow frame adds how many 20 fps frames it spans, and the animation waits
                // until at least 10 have piled up.
                consecutiveLags += (int)(Time.deltaTime * 20f);
                if (consecutiveLags < 10)
                    return;
            }
            else
                consecutiveLags = 0;

            // Slide handling
            Vector3 wantedPosition = new Vector3(0, y, 0);
            // The outgoing screen stays exactly one slide distance beside the incoming one, on the
            // side it came from.
            if (slideOut != null)
            {
                // Sliding animation
                if (slideIn.localPosition.x > 0)
                    slideOut.localPosition = new Vector3(slideIn.localPosition.x - slidePos, y, 0);
                else
                    slideOut.localPosition = new Vector3(slideIn.localPosition.x + slidePos, y, 0);

                // Animation ended
                if (Vector3.Distance(slideIn.localPosition, wantedPosition) < 0.1f)
                {
                    // The animation counts as finished once the incoming screen is within 0.1
                    // units of its resting place.
                    slideOut.gameObject.SetActive(false);
                    slideOut = null;
                }
            }
            // Position wrap
            slideIn.localPosition = Vector3.Lerp(slideIn.transform.localPosition, wantedPosition, rollSpeed * Time.deltaTime);

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Esc goes back when a previous screen is set; otherwise it quits the app.
                if (lastSlide.previousScreen != null)
                    lastSlide.OnBack();
                else
                    Application.Quit();
            }
        }

        private void DumpSlideException(Exception e)
        {
            using var _ = new Tracer.Function();
            Error(Locale.Active.SlideInError);
            ErrorHandling.DumpException(e);
        }
    }
}
