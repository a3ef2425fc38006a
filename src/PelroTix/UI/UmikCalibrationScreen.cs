namespace PelroTix.UI
{
    using PelroTix.Language;
    using PelroTix.Persistence;
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using LorbeRen.Unity;

    /// <summary>
    /// A screen that lets the user download a UMIK calibration file by the microphone's serial number.
    /// </summary>
    public class UmikCalibrationScreen : Slide
    {
        /// <summary>
        /// Serial number to download a calibration file for.
        /// </summary>
        [Header("Screen")]
        public InputField serialNumber;

        /// <summary>
        /// Download and save the calibration file for the entered serial number, then return.
        /// </summary>
        public void OnNext()
        {
            using (new Tracer.Function())
            {
                // Dashes are removed so that a serial typed with separators still parses. Serials
                // that do not fit in an Int32 are rejected as a format error.
                if (!Int32.TryParse(serialNumber.text.Replace("-", string.Empty), out int intSerial))
                {
                    Slideshow.Instance.Error(Locale.Active.UmikFormatError);
                    return;
                }

                // Any exception from downloading or saving is shown as a connection error. The
                // screen stays open, so the user can try again.
                try
                { // Get the calibration file and save it
                    Cavern.QuickEQ.Equalization.Equalizer eq = UMIK.Get0DegCalibration(intSerial);
                    // The file is saved under the serial as typed, dashes included.
                    CalibrationFile.SaveCalibrationFile(serialNumber.text, eq);
                    OnBack();
                }
                catch
                {
                    Slideshow.Instance.Error(Locale.Active.UmikConnectionError);
                }
            }
        }

        /// <summary>
        /// Clean the text box upon showing the screen.
        /// </summary>
        internal override void OnSlideIn()
        {
            using (new Tracer.Function())
            {
                serialNumber.text = String.Empty;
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
