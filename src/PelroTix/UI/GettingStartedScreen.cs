using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using LorbeRen.Unity;

namespace PelroTix.UI
{
    /// <summary>
    /// A self-serve webpage with instructions for the user.
    /// </summary>
    public class GettingStartedScreen : Slide
    {
        /// <summary>
        /// The next screen in the workflow.
        /// </summary>
        [Tooltip("The next screen in the workflow.")]
        public Slide nextScreen;
        /// <summary>
        /// If the page has a video, control functions will handle this panel.
        /// </summary>
        [Tooltip("If the page has a video, control functions will handle this panel.")]
        public VideoPlayer video;
        public Slider videoTime;

        /// <summary>
        /// Call onward to the task the page was for.
        /// </summary>
        public void Continue()
        {
            using var _ = new Tracer.Function();
            Slideshow.Instance.NextSlide(nextScreen);
        }

        /// <summary>
        /// If the page has a video, play or pause depending on the current state.
        /// </summary>
        public void PlayPauseVideo()
        {
            using var _ = new Tracer.Function();
            // Screens without a video ignore the play and pause controls.
            if (!video)
                return;
            if (video.isPlaying)
                video.Pause();
            else
                video.Play();
        }

        internal override void OnSlideIn()
        {
            new Tracer.Function();
            // If the video is not prepared yet, it does not start on its own here.
            if (video && video.isPrepared && !video.isPlaying)
                video.Play();
        }

        internal override void OnSlideOut()
        {
            new Tracer.Function();
            if (video)
            {
                // Rewinding the slider leaves lastTime behind, so the next Update will seek the
                // video to match the slider.
                videoTime.value = 0f;
                video.Stop();
            }
        }

        private float lastTime;

        private void Update()
        {
            if (!video || !video.isPrepared)
                return;
            // Time is handled as a 0 to 1 fraction of the length; for example 30 s of 120 s gives
            // 0.25.
            float time = (float)(video.time / video.length);
            // A slider that differs from the last value written means the user dragged it, so the
            // video seeks there; otherwise the slider follows playback.
            if (videoTime.value != lastTime)
            {
                lastTime = videoTime.value;
                video.time = lastTime * video.length;
            }
            else
                videoTime.value = lastTime = time;
        }
    }
}
