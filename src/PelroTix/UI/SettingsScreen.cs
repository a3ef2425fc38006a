namespace PelroTix.UI
{
    using PelroTix.Consts;
    using UnityEngine;
    using UnityEngine.UI;
    using LorbeRen.Unity;

    /// <summary>
    /// A screen to adjust miscellaneous options.
    /// </summary>
    public class SettingsScreen : Slide
    {
        /// <summary>
        /// Toggle wait time before starting measurements (longer is better when impulse response is longer, shorter is better to capture everything).
        /// </summary>
        [Header("Screen")]
        [Tooltip("Wait 5 seconds before starting a measurement.")]
        public Toggle measurementDelay;

        /// <summary>
        /// Save the data after pressing the button.
        /// </summary>
        public void OnSave()
        {
            using (new Tracer.Function())
            {
                // 1 means the delay is on; the default in OnSlideIn is also on.
                PlayerPrefs.SetInt(PlayerPrefConsts.measurementDelayName, measurementDelay.isOn ? 1 : 0);
                PlayerPrefs.Save();
                Slideshow.Instance.PreviousSlide();
            }
        }

        /// <summary>
        /// Load the saved settings to the UI.
        /// </summary>
        internal override void OnSlideIn()
        {
            using (new Tracer.Function())
            {
                // With no saved value, the default of 1 turns the delay on.
                measurementDelay.isOn = PlayerPrefs.GetInt(PlayerPrefConsts.measurementDelayName, PlayerPrefConsts.measurementDelayDefault) != 0;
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
