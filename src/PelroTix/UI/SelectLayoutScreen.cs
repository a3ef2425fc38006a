namespace PelroTix.UI
{
    using PelroTix.Consts;
    using PelroTix.Language;
    using PelroTix.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using LorbeRen.Unity;

    /// <summary>
    /// A screen that lets the user select a predefined speaker layout for TrueTarget, or use custom.
    /// </summary>
    public class SelectLayoutScreen : Slide
    {
        /// <summary>
        /// The next screen for setting up the custom layout if that's selected.
        /// </summary>
        [Tooltip("The next screen for setting up the custom layout if that's selected.")]
        public CustomLayoutScreen customLayoutScreen;

        /// <summary>
        /// The next screen for setting up any channel count if the 128 channel option is selected.
        /// </summary>
        [Tooltip("The next screen for setting up any channel count if the 128 channel option is selected.")]
        public MassivelyMultichannelScreen massivelyMultichannelScreen;

        /// <summary>
        /// Ask for credentials before microphone selection for True Target.
        /// </summary>
        [Tooltip("Ask for credentials before microphone selection for True Target.")]
        public LoginScreen loginScreen;

        /// <summary>
        /// The next screen in the process setting up the microphone.
        /// </summary>
        [Tooltip("The next screen in the process setting up the microphone.")]
        public SelectMicrophoneScreen selectMicrophoneScreen;

        /// <summary>
        /// Selector for layout presets.
        /// </summary>
        [Header("Screen")]
        [Tooltip("Selector for layout presets.")]
        public Dropdown layouts;

        /// <summary>
        /// Proceed with the chosen layout or start the external editor for the custom layout.
        /// </summary>
        public void OnNext()
        {
            using (new Tracer.Function())
            {
                // Index 0 of the dropdown is Custom, followed by the layouts in order. The
                // 128-channel entry comes after the last layout and exists only for Pro users.
                if (layouts.value == 0)
                { // Custom
                    PlayerPrefs.SetString(PlayerPrefConsts.layoutName, "custom");
                    Slideshow.Instance.NextSlide(customLayoutScreen);
                }
                else if (layouts.value == (Layout.Layouts.Length + 1))
                { // 128 channels
                    PlayerPrefs.SetString(PlayerPrefConsts.layoutName, "128ch");
                    Slideshow.Instance.NextSlide(massivelyMultichannelScreen);
                }
                else
                {
                    // The dropdown index minus one gives the layout index, because Custom is
                    // prepended at index 0.
                    PlayerPrefs.SetString(PlayerPrefConsts.layoutName, Layout.Layouts[layouts.value - 1].Name);
                    loginScreen.Login(previousScreen, selectMicrophoneScreen);
                }
            }
        }

        /// <summary>
        /// Display a selector for System's available speaker layouts and Custom.
        /// </summary>
        internal override void OnSlideIn()
        {
            using (new Tracer.Function())
            {
                layouts.ClearOptions();
                // The option order here has to match the index mapping in OnNext.
                IEnumerable<String> options = Layout.Layouts.Select(x => x.Name).Prepend(Locale.Active.Custom);

                if (LoginScreen.Pro)
                {
                    options = options.Append(Locale.Active.MassivelyMultichannel);
                }

                layouts.AddOptions(options.ToList());

                // With a single layout the screen skips itself. When going backward it steps back
                // again, so the user is not trapped here; when going forward it selects that
                // layout.
                if (Layout.Layouts.Length == 1)
                { // If there's only one available layout, never mind this screen and go to next
                    if (Slideshow.Backing)
                    {
                        OnBack();
                    }
                    else
                    {
                        layouts.value = 1;
                        OnNext();
                    }
                }
                else
                { // Initialize with previously used options
                    // The saved layout name is turned back into a dropdown index; an empty string
                    // is the value used when nothing has been saved.
                    layouts.value = Layout.GetLayoutIndexByName(PlayerPrefs.GetString(PlayerPrefConsts.layoutName, String.Empty));
                }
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
