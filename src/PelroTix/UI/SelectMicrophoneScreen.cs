/*
 * Lets the user pick an input device and shows its live level, and manages the measurement
 * microphone's calibration curve. The dropdown holds a default entry followed by the device list;
 * Update fills it the first time and selects the saved device name, and OnSlideIn applies that
 * choice to the reader. A calibration can come from a chosen file, the built-in preset or the
 * other calibration screen; each is saved through CalibrationFile and published as
 * RTAScreen.calibration, which OnSlideIn reloads on later visits. OnSlideOut stops reading and
 * stores the device name, and micCheckOnly changes the buttons and back navigation.
 */
using System;
using System.Linq;
using Cavern.Input;
using Cavern.QuickEQ.Equalization;
using PelroTix.Consts;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;
using static LorbeRen.Unity.Tracer;
using PelroTix.Persistence;
using PelroTix.Language;
using System.IO;
using PelroTix.UI.Helpers;

namespace PelroTix.UI
{
    /// <summary>
    /// Screen reached when the app is first started, it asks for the microphone favored by user (other than virtual ones).
    /// </summary>
    public class SelectMicrophoneScreen : Slide
    {
        #region Unity inspector

        public UmikCalibrationScreen umikCalibrationScreen;

        public SelectLayoutScreen selectLayoutScreen;

        public MeasurementScreen measurementScreen;

        [Header("Screen")]
        [Tooltip("This will be the list of microphones, should already contain a \"System default\" option.")]
        public Dropdown microphones;

        public GainBar gainBar;

        public InputDeviceBlockReader reader;

        public GameObject calibrationSelectPanel, calibrationLoadedPanel, nextButton, progressDisplay;

        public Text calibrationName;
        #endregion

        /// <summary>
        /// Set by MCR if the screen is intended to be used to set the reference microphone.
        /// </summary>
        [NonSerialized]
        public bool micCheckOnly;

        #region Overrides
        /// <summary>
        /// When user selects a different microphone, a writer is set to write the instantaneous values onto the mixer display.
        /// </summary>
        /// <param name="index">Index of microphone in <see cref="Microphone.devices"/>, 0 is the system default microphone.</param>
        public void OnMicrophoneChanged(int index)
        {
            using (new Function())
            {
                try
                {
                    // The reader is switched off while its device name changes and back on
                    // afterwards, so the new name is set before it runs again.
                    reader.enabled = false;
                    // Option 0 is the default entry, so other indexes are shifted by one: index 2
                    // reads MultiplatformMicrophone.devices[1]. The empty name stands for the
                    // default device.
                    reader.deviceName = index == 0 ? string.Empty : MultiplatformMicrophone.devices[index - 1];
                    LogInfo("Microphone is changing to: {0}", reader.deviceName);
                    reader.enabled = true;
                }
                catch (Exception ex)
                {
                    // On any failure, such as an index past the end of a changed device list, the
                    // reader is left disabled rather than reading a stale device.
                    Debug.LogException(ex);
                    LogError("Microphone couldn't be changed: {0}", ex.Message);
                    reader.enabled = false;
                }
            }
        }

        /// <summary>
        /// Called by "Next" button.
        /// </summary>
        public void OnNextSlide()
        {
            using (new Function())
            {
                measurementScreen.channels = null;
                Slideshow.Instance.NextSlide(measurementScreen);
            }
        }

        /// <summary>
        /// Called when device was reached this screen from the next one and this screen was displayed again.
        /// </summary>
        public void OnPreviousSlide()
        {
            using (new Function())
            {
                // With micCheckOnly set, this screen was opened only for a mic check, so back
                // returns to the caller; otherwise the layout screen is shown instead.
                if (micCheckOnly) Slideshow.Instance.PreviousSlide();
                else Slideshow.Instance.NextSlide(selectLayoutScreen, true);
            }
        }

        public void LoadCalibrationFile()
        {
            using (new Function())
            {
                FileBrowser.SetFilters(false, new FileBrowser.Filter(Locale.Active.CalFiles, ".txt", ".frd"));
                // Multi-select is off and cancelling passes no handler, so only the first chosen
                // path is used and cancelling leaves the calibration as it was.
                FileBrowser.ShowLoadDialog(path => LoadCalibrationFrom(path[0]), null,
                    FileBrowser.PickMode.Files, false, null, null, "Load", "Select");
            }
        }

        public void LoadUMIKCalibration()
        {
            using (new Function())
            {
                Slideshow.Instance.NextSlide(umikCalibrationScreen);
            }
        }

        public void LoadACMCalibration()
        {
            using (new Function())
            {
                Equalizer eq = EQGenerator.FromCalibration(CalibrationPresets.acm1);
                // The preset is saved like a file-loaded curve, so OnSlideIn restores it under the
                // name ACM-1 on later visits.
                CalibrationFile.SaveCalibrationFile("ACM-1", eq);
                RTAScreen.calibration = eq;
                calibrationName.text = Locale.Active.ActiveCal + ": " + "ACM-1";
                calibrationSelectPanel.SetActive(false);
                calibrationLoadedPanel.SetActive(true);
            }
        }

        public void ClearCalibration()
        {
            using (new Function())
            {
                RTAScreen.calibration = null;
                // Both the in-memory curve and the saved file are cleared, so OnSlideIn finds
                // nothing and shows the selection panel.
                CalibrationFile.DeleteCalibrationFile();
                calibrationSelectPanel.SetActive(true);
                calibrationLoadedPanel.SetActive(false);
            }
        }

        #region Virtual members
        internal override void OnSlideIn()
        {
            using (new Function())
            {
                // Changing the mic to what the combo box is reporting
                OnMicrophoneChanged(microphones.value);

                (string loadedCalName, Equalizer loadedCal) = CalibrationFile.LoadCalibrationFile();
                RTAScreen.calibration = loadedCal;

                // The name label is only set when a curve exists; otherwise it sits on the hidden
                // loaded panel.
                if (loadedCal != null) calibrationName.text = Locale.Active.ActiveCal + ": " + loadedCalName;

                gainBar.enabled = true;
                // Next button is here for skipping (if mask is placed in between mic and user's ears) and for starting EQ calibration
                nextButton.SetActive(!micCheckOnly);
                progressDisplay.SetActive(!micCheckOnly);
                LogInfo("Setting up calibration panels for {0} state.", loadedCal == null ? "selection" : "loaded");
                // Exactly one of the two calibration panels is visible, chosen by whether a curve
                // was loaded.
                calibrationSelectPanel.SetActive(loadedCal == null);
                calibrationLoadedPanel.SetActive(loadedCal != null);
            }
        }

        internal override void OnSlideOut()
        {
            using (new Function())
            {
                gainBar.enabled = false;
                reader.enabled = false;
                // Preferences are written to disk only when the call reports true.
                if (PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.inputDeviceName, reader.deviceName, string.Empty)) PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Keeps the permission error to a single message, as Update retries the failing read every
        /// frame.
        /// </summary>
        private bool permissionErrorShown;

        private void Update()
        {
            // The dropdown is only empty before a successful fill. If reading the devices throws,
            // no options are added, so this runs again next frame.
            if (microphones.options.Count == 0) // Make sure initial settings are correct
            {
                try
                {
                    var options = MultiplatformMicrophone.devices.Prepend(Locale.Active.DefaultMic).ToList();
                    string current = PlayerPrefs.GetString(PlayerPrefConsts.inputDeviceName, string.Empty);
                    microphones.AddOptions(options);

                    // Selects the entry whose text equals the saved device name. If none match,
                    // the dropdown keeps its current value.
                    for (int i = 0, count = options.Count; i < count; ++i)
                    {
                        if (options[i].Equals(current))
                        {
                            microphones.value = i;
                            break;
                        }
                    }
                }
                catch // Mic permission is missing
                {
                    if (!permissionErrorShown)
                    {
                        permissionErrorShown = true;
                        Slideshow.Instance.Error(Locale.Active.PermissionError);
                    }
                }
            }
        }
        #endregion
        #endregion

        #region Methods
        void LoadCalibrationFrom(string path)
        {
            using (new Function())
            {
                Equalizer loadedCal;
                try
                {
                    // A file that can't be parsed is ignored, leaving the current calibration and
                    // panels unchanged.
                    loadedCal = EQGenerator.FromCalibrationFile(path);
                }
                catch { /*No need to error here.*/ return; }

                string name = Path.GetFileName(path);
                // Drops the extension to form the display and save name, so "room.frd" becomes
                // "room".
                name = name.Substring(0, name.LastIndexOf('.'));
                CalibrationFile.SaveCalibrationFile(name, loadedCal);
                RTAScreen.calibration = loadedCal;
                calibrationName.text = Locale.Active.ActiveCal + ": " + name;
                calibrationSelectPanel.SetActive(false);
                calibrationLoadedPanel.SetActive(true);
            }
        }

        #endregion
    }
}
