using System.IO;
using System.Linq;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;
using Cavern.Format.FilterSet;
using Cavern.QuickEQ.Equalization;
using Cavern.Utilities;
using static LorbeRen.Unity.Tracer;
using PelroTix.Consts;
using PelroTix.Language;
using PelroTix.Persistence;
using PelroTix.Process;
using PelroTix.UI.Helpers;
using PelroTix.UI.Subscreens;

namespace PelroTix.UI
{
    /// <summary>
    /// Manages to export to different formats.
    /// </summary>
    public class ResultsScreen : Slide
    {
        /// <summary>
        /// Mode selector to set up the prioritization method.
        /// </summary>
        public FilteringModeSelector mode;

        /// <summary>
        /// Returns the result path if the measurement was saved.
        /// </summary>
        public string SaveFilePath { get; set; }
        /// <summary>
        /// Screen to save the measurement to the internal storage for later use.
        /// </summary>
        [Tooltip("Screen to save the measurement to the internal storage for later use.")]
        public SaveMeasurementScreen saveMeasurementScreen;
        /// <summary>
        /// The measurement screen is used to fetch the results from there.
        /// </summary>
        [Tooltip("The measurement screen is used to fetch the results from there.")]
        public MeasurementScreen measurementScreen;
        /// <summary>
        /// The target format list drop-down.
        /// </summary>
        public Dropdown formats;
        /// <summary>
        /// The Generic export target can be configured on this screen to allow for exporting to arbitrary targets that support PEQ.
        /// </summary>
        [Tooltip("The Generic export target can be configured on this screen to allow for exporting to arbitrary targets that support PEQ.")]
        public GenericExportScreen genericExportScreen;
        /// <summary>
        /// The screen that opens when the user wants to check the instructions for export.
        /// </summary>
        [Tooltip("The screen that opens when the user wants to check the instructions for export.")]
        public GettingStartedScreen howToScreen;
        /// <summary>
        /// The canvas to use as a reference while drawing the curve to export.
        /// </summary>
        public Canvas canvas;
        /// <summary>
        /// The result curve.
        /// </summary>
        public Curve roomCurve;
        /// <summary>
        /// The save button that displays either Save or Delete based on the state.
        /// </summary>
        public Text saveButtonText;
        /// <summary>
        /// Display the result for targets where the values have to be manually entered instead of saving it to a file.
        /// </summary>
        [Tooltip("Display the result for targets where the values have to be manually entered instead of saving it to a file.")]
        public LongTextScreen singleFileResult;
        /// <summary>
        /// Panel used to disable the slide while there's a longer work in the background that's required before continuing.
        /// </summary>
        [Tooltip("Panel used to disable the slide while there's a longer work in the background that's required before continuing.")]
        public ProgressPanel progress;
        /// <summary>
        /// The generic RTA screen can also be used as a post-measurement alignment tool.
        /// </summary>
        [Tooltip("The generic RTA screen can also be used as a post-measurement alignment tool.")]
        public RTAScreen rtaScreen;

        /// <summary>
        /// The room average limited to the curve's frequency range; Update draws it every frame.
        /// </summary>
        private Equalizer drawnCurve;

        /// <summary>
        /// The results of the server calculation.
        /// </summary>
        private FilterSetHandling exporter;
        private SortedTargetDeviceList devices;

        /// <summary>
        /// formats.value indexes devices.Targets, which holds only because UpdateExportTargets
        /// builds both from the same list.
        /// </summary>
        private TargetDevice SelectedDevice => devices.Targets[formats.value].Item2;
        /// <summary>
        /// A Generic device counts as generic export only when no PelroTix target is attached.
        /// </summary>
        private bool GenericExport => SelectedDevice.device == FilterSetTarget.Generic && SelectedDevice.mbTarget == PelroTixTarget.None;

        /// <summary>
        /// Called when the user presses "Export"
        /// </summary>
        public void OnExport()
        {
            using Function f = new Function();
            // Generic export first opens its settings screen; every other target exports directly
            // with an allowed peak of 6.0.
            if (GenericExport)
                Slideshow.Instance.NextSlide(genericExportScreen);
            else PerformExport(6.0f);
        }

        /// <summary>
        /// Scale measurement result to know what the level matters.
        /// </summary>
        public void OnRTA()
        {
            using Function f = new Function();
            // Cloned so the level offset does not change the curve drawn on this screen.
            Equalizer result = (Equalizer)drawnCurve.Clone();
            // Level matching: average of the 200-2000 Hz region is what matters most for the average listener.
            double level = EQGenerator.AverageRMS(measurementScreen.roomCurves.GetBaseLayer().Select(x => x.MainListeningPoint).ToArray()).GetAverageLevel(200, 2000);
            // Shifted by the averaged 200–2000 Hz level of the listening-position curves, plus 10.
            result.Offset(level + 10);
            rtaScreen.Open(this, result);
        }

        /// <summary>
        /// Explain filter import for each target PelroTix supports.
        /// </summary>
        public void OnHowTo()
        {
            using Function f = new Function();
            Slideshow.Instance.NextSlide(howToScreen);
        }

        /// <summary>
        /// Create and save filters for the device chosen.
        /// </summary>
        public void PerformExport(float allowedPeak)
        {
            using Function f = new Function();
            // Generic settings are packed only for generic export; otherwise null is passed on.
            PeakingEqualizer generic = GenericExport ? genericExportScreen.PackSettings() : null;
            // Used here only for its FileExtension.
            FilterSet filterSet = FilterSet.Create(SelectedDevice.device, 0, 0);

            // Manual targets produce text, not files; LongTextScreen picks up preparedText in its
            // own Update.
            if (SelectedDevice.manual)
                progress.Do(() =>
                {
                    string result = exporter.Export(SelectedDevice, mode.mode, allowedPeak, generic, progress);
                    singleFileResult.preparedText = result;
                    Slideshow.Instance.slideTo = singleFileResult;
                });
            else
            {
                // Read here, before the dialog opens, because the dialog callback uses it.
                string persistence = Application.persistentDataPath;
                // This path needs a saved measurement, because SaveFilePath is combined with the
                // data path and the file is copied as is.
                if (SelectedDevice.mbTarget == PelroTixTarget.MobileMeasurement)
                {
                    FileBrowser.SetFilters(false, new FileBrowser.Filter(Locale.Active.MBM, ".mbm"));
                    // Copies with overwrite enabled, so an existing file at the chosen path is
                    // replaced.
                    FileBrowser.ShowSaveDialog((r) => File.Copy(Path.Combine(persistence, SaveFilePath), r[0], true), null,
                        FileBrowser.PickMode.Files, false, null, ShareHelper.GetFileName(SaveFilePath) + ".mbm", "Save", "Save");
                    return;
                }

                // For the two REW targets, the channel prefix is stripped from the file names
                // after export.
                bool clearPrefix = SelectedDevice.mbTarget == PelroTixTarget.AVR_REW || SelectedDevice.mbTarget == PelroTixTarget.AVR_REWOnline;
                ShareHelper.OpenSaver(ShareHelper.GetFileName(SaveFilePath) + "." + filterSet.FileExtension, (r) =>
                {
                    // Auto-clear target path
                    string targetFolder = r[0];
                    // The chosen file name, minus its extension, becomes the output folder:
                    // ".../Room.txt" becomes ".../Room".
                    string targetFolderName = Path.GetFileName(targetFolder);

                    // A name without a dot is used as the folder name unchanged.
                    int extensionIndex = targetFolderName.LastIndexOf('.');
                    if (extensionIndex != -1)
                        targetFolder = Path.Combine(Path.GetDirectoryName(targetFolder), targetFolderName[..extensionIndex]);
                    // The folder is created or reused, and every file directly inside it is
                    // deleted so results from an earlier export do not mix in.
                    Directory.CreateDirectory(targetFolder);
                    foreach (string file in Directory.GetFiles(targetFolder))
                        File.Delete(file);

                    // The exporter writes its main result under the channel prefix; the file is
                    // renamed right after.
                    string baseResult = Path.Combine(targetFolder, Locale.Active.ChannelFilePrefix + "." + filterSet.FileExtension);
                    progress.Do(() =>
                        {
                            exporter.Export(baseResult, SelectedDevice, mode.mode, allowedPeak, generic, progress);
                            if (File.Exists(baseResult))
                            {
                                // If that file is the only one in the folder it is the whole
                                // configuration; otherwise it is the levels file next to the
                                // per-channel files.
                                string levelsFileName = Directory.GetFiles(targetFolder).Length == 1 ? Locale.Active.ConfigFileName : Locale.Active.LevelsFileName;
                                File.Move(baseResult, Path.Combine(targetFolder, levelsFileName + "." + filterSet.FileExtension));
                            }
                            if (clearPrefix)
                            {
                                string[] targetFile = Directory.GetFiles(targetFolder);
                                // The + 1 also skips the one character after the prefix: a
                                // 7-character prefix gives start 8.
                                int start = Locale.Active.ChannelFilePrefix.Length + 1;
                                for (int i = 0; i < targetFile.Length; i++)
                                {
                                    string path = Path.GetFileName(targetFile[i]);
                                    if (path.StartsWith(Locale.Active.ChannelFilePrefix))
                                    {
                                        string newPath = Path.Combine(targetFolder, Path.GetFileName(path)[start..]);
                                        // File.Move throws when the destination already exists, so
                                        // any existing file is deleted first.
                                        if (File.Exists(newPath))
                                            File.Delete(newPath);
                                        File.Move(targetFile[i], newPath);
                                    }
                                }
                            }
                    }, () => Slideshow.Instance.Error(string.Format(Locale.Active.SavedTo, targetFolder)));
                }, null);
            }
        }

        /// <summary>
        /// Open the "Save Measurement" screen to enter the save file name.
        /// If the measurement was previously saved, it starts deleting it instead.
        /// </summary>
        public void OnSaveMeasurement()
        {
            using Function f = new Function();
            // A null path means the measurement has not been saved, so the save menu opens;
            // otherwise this button deletes the saved file.
            if (SaveFilePath == null) // Open menu to save
                Slideshow.Instance.NextSlide(saveMeasurementScreen);
            else // Delete saved measurement file
            {
                // SaveFilePath is relative to the persistent data folder.
                File.Delete(Path.Combine(Application.persistentDataPath, SaveFilePath));
                saveButtonText.text = Locale.Active.Save;
                SaveFilePath = null;
            }
        }

        /// <summary>
        /// Save the currently drawn curve to a picture.
        /// </summary>
        public void OnSaveCurveImage()
        {
            using Function f = new Function();
            StartCoroutine(ShareHelper.ShareCurve(roomCurve, SaveFilePath));
        }

        /// <summary>
        /// Update the list of devices according to the calibration and the license status.
        /// </summary>
        public void UpdateExportTargets(TargetCurveGenerator[] roomCurves)
        {
            using Function f = new Function();
            // The exporter depends on the saved state, the Pro status and the first curve's
            // calibration, so it has to be rebuilt whenever any of them changes.
            exporter = new FilterSetHandling(roomCurves, SaveFilePath != null, LoginScreen.Pro, roomCurves[0].Calibrated);
            devices = new SortedTargetDeviceList(exporter);
            // All options are replaced so the indices match devices.Targets.
            formats.ClearOptions();
            formats.AddOptions(devices.Targets.Select(x => new Dropdown.OptionData(x.Item1)).ToList());

            // Calibrated and uncalibrated measurements each remember their own choice, because the
            // target lists differ.
            formats.value = roomCurves[0].Calibrated ? PlayerPrefs.GetInt(PlayerPrefConsts.exportCalName, PlayerPrefConsts.exportCalDefault) : PlayerPrefs.GetInt(PlayerPrefConsts.exportUncalName, PlayerPrefConsts.exportUncalDefault);
        }

        /// <inheritdoc/>
        internal override void OnSlideIn()
        {
            using Function f = new Function();

            // The export targets and the curve are prepared before the save question can open
            // another slide.
            UpdateExportTargets(measurementScreen.roomCurves);
            GenerateRoomCurve();
            if (SaveFilePath == null)
                Slideshow.Instance.Question("Do you want to save this measurement?", OnSaveMeasurement);
            saveButtonText.text = SaveFilePath == null ? Locale.Active.Save : Locale.Active.Delete;

            mode.mode = (FilterGenerationMode)PlayerPrefs.GetInt(PlayerPrefConsts.filteringMode, PlayerPrefConsts.filteringModeDefault);
        }

        /// <inheritdoc/>
        internal override void OnSlideOut()
        {
            using Function f = new Function();
            // The non-short-circuit | makes sure the filtering mode is also stored when the format
            // choice changed; || would skip that update.
            if ((measurementScreen.roomCurves[0].Calibrated ? PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.exportCalName, formats.value, PlayerPrefConsts.exportCalDefault)
                 : PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.exportUncalName, formats.value, PlayerPrefConsts.exportUncalDefault)) | PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.filteringMode, (int)mode.mode, PlayerPrefConsts.filteringModeDefault))
                PlayerPrefs.Save();
        }

        /// <summary>
        /// These control the range of the "Final Smoothing" parameter.
        /// </summary>
        [Header("Screen")]
        public float finalSmoothingStart = 1.0f / 12.0f, finalSmoothingEnd = 1.0f / 3.0f;

        /// <summary>
        /// Must run before the first Update draw, since Update uses drawnCurve without checking it.
        /// </summary>
        private void GenerateRoomCurve()
        {
            using Function f = new Function();
            drawnCurve = measurementScreen.roomCurves.GetRoomAverage();
            drawnCurve.Limit(roomCurve.startFrequency, roomCurve.endFrequency);
        }

        /// <summary>
        /// Redrawn every frame from drawnCurve, which GenerateRoomCurve sets in OnSlideIn.
        /// </summary>
        private void Update() => roomCurve.Draw(0, drawnCurve);
    }
}
