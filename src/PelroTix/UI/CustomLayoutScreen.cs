using PelroTix.Consts;
using UnityEngine;
using UnityEngine.UI;
using LorbeRen.Unity;

namespace PelroTix.UI
{
    /// <summary>
    /// Lets users select which channels to calibrate for if there is not a system matching their actual layout or if they want to override an arrangement.
    /// </summary>
    public class CustomLayoutScreen : Slide
    {
        /// <summary>
        /// The next screen in the process, setting up the microphone.
        /// </summary>
        [Tooltip("The next screen in the process, setting up the microphone.")]
        public SelectMicrophoneScreen selectMicrophoneScreen;
        /// <summary>
        /// Ask for credentials before microphone selection for True Target.
        /// </summary>
        [Tooltip("Ask for credentials before microphone selection for True Target.")]
        public LoginScreen loginScreen;

        /// <summary>
        /// Movement toggle for the center channel.
        /// </summary>
        [Header("Screen")]
        public Toggle center;
        /// <summary>
        /// Movement toggle for the front channels.
        /// </summary>
        public Toggle fronts;
        /// <summary>
        /// Movement toggle for the wide channels.
        /// </summary>
        public Toggle wides;
        /// <summary>
        /// Movement toggle for the side channels.
        /// </summary>
        public Toggle sides;
        /// <summary>
        /// Movement toggle for the rear channels.
        /// </summary>
        public Toggle rears;
        /// <summary>
        /// Movement toggle for the top front channels.
        /// </summary>
        public Toggle topFronts;
        /// <summary>
        /// Upfiring toggle for the top front channels.
        /// </summary>
        public Toggle topFrontsUpfiring;
        /// <summary>
        /// Movement toggle for the top side channels.
        /// </summary>
        public Toggle topSides;
        /// <summary>
        /// Upfiring toggle for the top side channels.
        /// </summary>
        public Toggle topSidesUpfiring;
        /// <summary>
        /// Movement toggle for the top rear channels.
        /// </summary>
        public Toggle topRears;
        /// <summary>
        /// Upfiring toggle for the top rear channels.
        /// </summary>
        public Toggle topRearsUpfiring;
        /// <summary>
        /// Movement toggle for the subwoofer.
        /// </summary>
        public Toggle lfe;
        /// <summary>
        /// Movement toggle for the center height channel.
        /// </summary>
        public Toggle centerHeight;
        /// <summary>
        /// Movement toggle for the directly overhead channel.
        /// </summary>
        public Toggle voiceOfGod;

        /// <summary>
        /// Moves to the next screen.
        /// </summary>
        public void OnNext()
        {
            using var _ = new Tracer.Function();
            // The mask holds one bit for each channel group, from centre (1) up to voice of god
            // (1024).
            int mask = GetChannelMask();
            // A layout with no channels is rejected before anything is saved.
            if (mask == 0)
            {
                Slideshow.Instance.Error(Language.Locale.Active.NoChannels);
                return;
            }
            // The chosen layout is saved before login, so it is kept whichever way login goes.
            PlayerPrefs.SetInt("custom", mask);
            // Upfiring flags use the same bits as their base channels
            PlayerPrefs.SetInt(PlayerPrefConsts.upfiringChannelsName, (topFrontsUpfiring.isOn ? 32 : 0) + (topSidesUpfiring.isOn ? 64 : 0) + (topRearsUpfiring.isOn ? 128 : 0));
            // Login decides whether to go on to microphone selection or back to the previous
            // screen.
            loginScreen.Login(previousScreen, selectMicrophoneScreen);
        }

        /// <summary>
        /// Handles upfiring toggle interactions.
        /// </summary>
        /// <param name="upfiring">The toggle that was pressed.</param>
        public void UpfiringBaseChanged(Toggle upfiring)
        {
            using var _ = new Tracer.Function();
            // An upfiring toggle cannot stay on without its base channel, so it is switched
            // straight back off.
            if (upfiring == topFrontsUpfiring && !topFronts.isOn)
                topFrontsUpfiring.isOn = false;
            if (upfiring == topSidesUpfiring && !topSides.isOn)
                topSidesUpfiring.isOn = false;
            if (upfiring == topRearsUpfiring && !topRears.isOn)
                topRearsUpfiring.isOn = false;
        }

        /// <summary>
        /// Makes sure upfiring base is enabled for upfiring speakers.
        /// </summary>
        /// <param name="channel">Speaker to have in base mode</param>
        public void UpfiringChanged(Toggle channel)
        {
            using var _ = new Tracer.Function();
            // Turning on upfiring switches the base channel back on, so base off with upfiring on
            // can never be shown.
            if (channel == topFronts && topFrontsUpfiring.isOn)
                topFronts.isOn = true;
            if (channel == topSides && topSidesUpfiring.isOn)
                topSides.isOn = true;
            if (channel == topRears && topRearsUpfiring.isOn)
                topRears.isOn = true;
        }

        internal override void OnSlideIn()
        {
            using var _ = new Tracer.Function();
            // With no saved layout, the default of 2 selects only the front channels.
            var channels = PlayerPrefs.GetInt("custom", 2);
            center.isOn = (channels & 1) != 0;
            fronts.isOn = (channels & 2) != 0;
            wides.isOn = (channels & 4) != 0;
            sides.isOn = (channels & 8) != 0;
            rears.isOn = (channels & 16) != 0;
            topFronts.isOn = (channels & 32) != 0;
            topSides.isOn = (channels & 64) != 0;
            topRears.isOn = (channels & 128) != 0;
            lfe.isOn = (channels & 256) != 0;
            centerHeight.isOn = (channels & 512) != 0;
            voiceOfGod.isOn = (channels & 1024) != 0;
            // Upfiring flags use the same bits as their base channels
            channels = PlayerPrefs.GetInt(PlayerPrefConsts.upfiringChannelsName, PlayerPrefConsts.upfiringChannelsDefault);
            topFrontsUpfiring.isOn = (channels & 32) != 0;
            topSidesUpfiring.isOn = (channels & 64) != 0;
            topRearsUpfiring.isOn = (channels & 128) != 0;
        }

        internal override void OnSlideOut() => new Tracer.Function();

        private int GetChannelMask()
        {
            using var _ = new Tracer.Function();
            // The bits do not overlap, so adding them gives the same result as a bitwise OR.
            return (center.isOn ? 1 : 0) + (fronts.isOn ? 2 : 0) + (wides.isOn ? 4 : 0) + (sides.isOn ? 8 : 0) + (rears.isOn ? 16 : 0) +
                (topFronts.isOn ? 32 : 0) + (topSides.isOn ? 64 : 0) + (topRears.isOn ? 128 : 0) +
                (lfe.isOn ? 256 : 0) + (centerHeight.isOn ? 512 : 0) + (voiceOfGod.isOn ? 1024 : 0);
        }
    }
}
