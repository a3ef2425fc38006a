using System.Linq;
using Cavern.QuickEQ.Equalization;
using Cavern.Utilities;
using PelroTix.Consts;
using UnityEngine;
using UnityEngine.UI;
using LorbeRen.Unity;

namespace PelroTix.UI
{
    /// <summary>
    /// Lets users export a generic EqualizerAPO profile.
    /// </summary>
    public class GenericExportScreen : Slide
    {
        /// <summary>
        /// The engine's setting for the maximum gain.
        /// </summary>
        public float MaxBoost => maxBoost.value;
        /// <summary>
        /// The engine's setting for the minimum gain.
        /// </summary>
        public float MaxCut => maxCut.value;
        /// <summary>
        /// The engine's setting for gain rounding.
        /// </summary>
        public float GainRounding => gainRounding.value * .1f;
        /// <summary>
        /// The engine's setting for maximum bands.
        /// </summary>
        public int NumberOfBands => (int)(numberOfBands.value + .5f);
        /// <summary>
        /// The engine's setting for the maximum Q..
        /// </summary>
        public float MaxQ => maxQ.value;
        /// <summary>
        /// Importer to the QuickEQ API.
        /// </summary>
        public PeakingEqualizer PackSettings()
        {
            using var _ = new Tracer.Function();
            // The band list has NumberOfBands slots that are all left empty.
            return new PeakingEqualizer(new Equalizer(new Band[NumberOfBands].ToList(), true))
            {
                // MaxCut is stored as a positive number, so it is negated to become the lowest
                // gain.
                MinGain = -MaxCut,
                MaxGain = MaxBoost,
                GainPrecision = GainRounding,
                StartQ = MaxQ * .5f,
            };
        }

        /// <summary>
        /// Exports an EQ profile.
        /// </summary>
        public void OnExport()
        {
            using var _ = new Tracer.Function();
            // Going back first means the export runs after the results screen has been slid in
            // again.
            Slideshow.Instance.PreviousSlide();
            ((ResultsScreen)previousScreen).PerformExport(MaxBoost);
        }

        /// <summary>
        /// Gives haptic feedback when a slider is moved.
        /// </summary>
        /// <param name="value">Unused, required to bind a slider to it</param>
        public void OnSlider(float value)
        {
            // Haptics fire only between OnSlideIn and OnSlideOut, so loading saved values into the
            // sliders gives no feedback.
            using (var _ = new Tracer.Function(value))
                if (haptics)
                    HapticFeedbackManager.HapticFeedback();
        }

        internal override void OnSlideIn()
        {
            using var _ = new Tracer.Function();
            maxBoost.value = PlayerPrefs.GetFloat(PlayerPrefConsts.genericEQMaxBoostName, PlayerPrefConsts.genericEQMaxBoostDefault);
            maxCut.value = PlayerPrefs.GetFloat(PlayerPrefConsts.genericEQMaxCutName, PlayerPrefConsts.genericEQMaxCutDefault);
            // The stored value is in tenths; the default of 5 gives a gain rounding of 0.5.
            gainRounding.value = PlayerPrefs.GetFloat(PlayerPrefConsts.genericEQGainRoundingName, PlayerPrefConsts.genericEQGainRoundingDefault);
            numberOfBands.value = PlayerPrefs.GetFloat(PlayerPrefConsts.genericEQNumBandsName, PlayerPrefConsts.genericEQNumBandsDefault);
            maxQ.value = PlayerPrefs.GetFloat(PlayerPrefConsts.genericEQMaxQName, PlayerPrefConsts.genericEQMaxQDefault);
            haptics = true;
        }

        internal override void OnSlideOut()
        {
            using var _ = new Tracer.Function();
            haptics = false;
            // A single | is used so that every setting gets updated, and Save runs when any of
            // them changed.
            if (PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.genericEQMaxBoostName, maxBoost.value, PlayerPrefConsts.genericEQMaxBoostDefault) |
                PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.genericEQMaxCutName, maxCut.value, PlayerPrefConsts.genericEQMaxCutDefault) |
                PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.genericEQGainRoundingName, gainRounding.value, PlayerPrefConsts.genericEQGainRoundingDefault) |
                PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.genericEQNumBandsName, numberOfBands.value, PlayerPrefConsts.genericEQNumBandsDefault) |
                PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.genericEQMaxQName, maxQ.value, PlayerPrefConsts.genericEQMaxQDefault))
                PlayerPrefs.Save();
        }

        /// <summary>
        /// The engine's setting for the maximum gain.
        /// </summary>
        [Header("Screen")]
        public Slider maxBoost;
        /// <summary>
        /// The engine's setting for the minimum gain.
        /// </summary>
        public Slider maxCut;
        /// <summary>
        /// The engine's setting for gain rounding.
        /// </summary>
        public Slider gainRounding;
        /// <summary>
        /// The engine's setting for maximum bands.
        /// </summary>
        public Slider numberOfBands;
        /// <summary>
        /// The engine's setting for the maximum Q..
        /// </summary>
        public Slider maxQ;

        private bool haptics;
    }
}
