using UnityEngine;
using UnityEngine.UI;
using PelroTix.Language;
using static LorbeRen.Unity.Tracer;
using PelroTix.Consts;

namespace PelroTix.UI
{
    /// <summary>
    /// Choose for the amount of signals to measure and analyze.
    /// </summary>
    public class MassivelyMultichannelScreen : Slide
    {
        /// <summary>
        /// The screen to open for the next step of the process.
        /// </summary>
        public Slide nextScreen;
        /// <summary>
        /// The channel count selector.
        /// </summary>
        public Dropdown selector;

        /// <summary>
        /// Continue to the next step of the process.
        /// </summary>
        public void OnNext()
        {
            using Function f = new Function();
            Slideshow.Instance.NextSlide(nextScreen);
        }

        // Fills in the dropdown.
        internal override void OnSlideIn()
        {
            using Function f = new Function();

            // The list is filled only on the first visit; later visits keep both the options and
            // the current selection.
            if (selector.options.Count == 0)
            {
                // Option index i - 1 stands for i channels: index 0 is one channel and index 127
                // is 128 channels.
                selector.options.Add(new Dropdown.OptionData(Locale.Active.SingularChannel));
                for (int i = 2; i <= 128; i++)
                    selector.options.Add(new Dropdown.OptionData(string.Format(Locale.Active.PluralChannels, i)));
                // The stored value is a channel count, so one is subtracted to get the index; the
                // default of 32 channels selects index 31.
                selector.value = PlayerPrefs.GetInt("128ch", 32) - 1;
            }
        }

        // Push preferences out.
        internal override void OnSlideOut()
        {
            using Function f = new Function();
            // Saved back as a count (index + 1) to match how it is read in OnSlideIn.
            PlayerPrefs.SetInt("128ch", selector.value+ 1);
        }
    }
}
