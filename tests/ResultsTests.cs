/*
 * Drives the results screen through the example's text commands after a stereo measurement. It
 * checks what each export target writes, the text a manual target shows, and the generic export
 * settings and how they are stored. It also covers saving, copying and deleting the measurement,
 * the curve image and cancelled dialogs, and the stored mode and target choices. Export and Saved
 * share one path: a file picked in the file browser turns into a folder of the same name, and its
 * contents are returned in sorted order.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PelroTix.Consts;
using PelroTix.Process;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PelroTix.Tests
{
    /// <summary>
    /// The results screen's jobs, each run from the screen through the example's commands.
    /// </summary>
    public class ResultsTests : SceneTest
    {
        /// <summary>
        /// The save prompt that is open when the results screen first shows; Saved waits past it
        /// and some tests assert it.
        /// </summary>
        const string question = "Do you want to save this measurement?";

        /// <summary>
        /// Chooses a target, exports it to export/name.txt and returns the sorted file names of the folder written.
        /// </summary>
        string[] Export(string target, string name)
        {
            // Picks a .txt path in the file browser, but Saved reads the folder export/name, so
            // the picked name without its extension becomes the folder.
            Run($"set ResultsScreen.formats {target}", "click ResultsScreen.OnExport", $"pick {export}/{name}.txt");
            return Saved(name);
        }

        string[] Saved(string name)
        {
            string folder = Path.Combine(export, name);
            // Frames keep running until a dialog other than the save question appears, so the
            // background export can finish before the folder is read.
            WaitFor(() => Dialog != null && Dialog != question);
            Assert.Equal($"Saved to {folder}.", Dialog);
            Run("ok");
            // Sorting makes the assertions independent of the order in which the file system lists
            // files.
            return Directory.GetFiles(folder).Select(Path.GetFileName).Order().ToArray();
        }

        /// <summary>
        /// Every file and folder directly under export, so empty means a cancelled or manual export
        /// wrote nothing.
        /// </summary>
        string[] Exported => Directory.GetFileSystemEntries(export);

        [Fact]
        public void ExportsToAFolder()
        {
            MeasureStereo();
            // Declines the save question that the measurement leaves open.
            Run("no");
            // A single-file target: the root file is renamed to the configuration file
            Assert.Equal(new[] { "Configuration File.txt" }, Export("Equalizer APO", "apo"));
            // A stray file in the folder, which the second export must remove.
            File.WriteAllText(Path.Combine(export, "apo", "old.txt"), "");
            Assert.Equal(new[] { "Configuration File.txt" }, Export("Equalizer APO", "apo")); // Exporting again clears the folder
            // A file a channel: the root file holds the levels
            Assert.Equal(new[] { "Filters for Front Left.txt", "Filters for Front Right.txt", "Speaker Levels.txt" },
                Export("AU N-Band EQ", "nband"));
            // MultEQ-X targets: the channel files lose the "Filters for " prefix
            string[] avr = { "Front Left.txt", "Front Right.txt", "Speaker Levels.txt" };
            // Both MultEQ-X targets give the same three file names.
            Assert.Equal(avr, Export("MultEQ-X (EQ)", "avr"));
            Assert.Equal(avr, Export("MultEQ-X (Curves)", "avrOnline"));
            // Checks the channel file's content format as well as its name.
            Assert.StartsWith("Filter 1: ON PK Fc", File.ReadAllText(Path.Combine(export, "avr", "Front Left.txt")));
        }

        [Fact]
        public void ShowsAManualTargetsTextAndOpensTheRTA()
        {
            MeasureStereo();
            // The 10-band target opens no file browser and shows its filters as text.
            Run("no", "set ResultsScreen.formats 10-band", "click ResultsScreen.OnExport");
            // Waits for the text as well as the screen, because the screen can show before its
            // text is filled.
            WaitFor(() => scene.Current == scene.SingleResult && scene.SingleResult.text.text.Length != 0);
            string text = scene.SingleResult.text.text;
            // Line endings are made uniform so the channel header is found on any platform.
            Assert.Contains("Front Left\nLevel: ", text.ReplaceLineEndings("\n"));
            Assert.Contains("Front Right\nLevel: ", text.ReplaceLineEndings("\n"));
            // With Multiline, each line that starts with a number, Hz and a gain in dB counts
            // once: 2 channels × 10 bands = 20.
            Assert.Equal(20, Regex.Matches(text, @"^\d[\d.]* Hz: -?[\d.]+ dB", RegexOptions.Multiline).Count); // 10 octave bands a channel
            Assert.Contains("31.5 Hz: ", text);
            // The manual target writes nothing into export.
            Assert.Empty(Exported);

            // The RTA opens with the room curve as its second curve and goes back to the results
            Run("click SingleResultScreen.OnBack", "no", "click ResultsScreen.OnRTA");
            Assert.Same(scene.Rta, scene.Current);
            // Two curves in the RTA result.
            Assert.Equal(2, scene.Rta.result.curves);
            Assert.True(scene.Rta.subLeveling.gameObject.activeSelf); // only offered with a reference curve
            Run("click RTAScreen.OnBack");
            // Back from the RTA lands on the results screen, not the screen before it.
            Assert.Same(scene.Results, scene.Current);
        }

        [Fact]
        public void GenericExportUsesAndRemembersItsSettings()
        {
            // Stored before the app reads it, so the screen must show 7 as its band count.
            PlayerPrefs.SetFloat(PlayerPrefConsts.genericEQNumBandsName, 7); // A band count chosen in an earlier session
            MeasureStereo();
            Run("no", "set ResultsScreen.formats Generic", "click ResultsScreen.OnExport");
            var g = scene.GenericExport;
            Assert.Same(g, scene.Current);
            // Only the band count comes from the stored value; the other four are the values the
            // screen opens with.
            Assert.Equal(new[] { 2f, 4, 5, 7, 20 }, new[] { g.maxBoost.value, g.maxCut.value, g.gainRounding.value, g.numberOfBands.value, g.maxQ.value });

            Run("set GenericExportScreen.maxBoost 3", "set GenericExportScreen.maxCut 6", "set GenericExportScreen.gainRounding 10",
                "set GenericExportScreen.numberOfBands 4", "set GenericExportScreen.maxQ 8", "click GenericExportScreen.OnExport",
                $"pick {export}/generic.txt");
            // Saved waits for the save message and returns the folder's names.
            Assert.Contains("Filters for Front Left.txt", Saved("generic"));
            // Each setting used for the export is stored as a float under its own key.
            Assert.Equal(new[] { 3f, 6, 10, 4, 8 }, new[] { PlayerPrefConsts.genericEQMaxBoostName, PlayerPrefConsts.genericEQMaxCutName, PlayerPrefConsts.genericEQGainRoundingName,
                PlayerPrefConsts.genericEQNumBandsName, PlayerPrefConsts.genericEQMaxQName }.Select(x => PlayerPrefs.GetFloat(x)));
            // 4 filters, gains rounded to 1 dB, within the 6 dB cut and 3 dB boost
            double[] gains = File.ReadAllLines(Path.Combine(export, "generic", "Filters for Front Left.txt"))
                .Select(x => double.Parse(Regex.Match(x, @"Gain (\S+) dB").Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
            // One line per filter, matching the band count of 4.
            Assert.Equal(4, gains.Length);
            // Each gain must be a whole number within −6 and +3 dB; the value is the failure
            // message.
            Assert.All(gains, x => Assert.True(x >= -6 && x <= 3 && x == System.Math.Round(x), x.ToString()));

            // Opening the generic export again.
            Run("click ResultsScreen.OnExport");
            // The screen shows the values just used, not the ones it first opened with.
            Assert.Equal(new[] { 3f, 6, 10, 4, 8 }, new[] { g.maxBoost.value, g.maxCut.value, g.gainRounding.value, g.numberOfBands.value, g.maxQ.value });
        }

        [Fact]
        public void SavesCopiesAndDeletesTheMeasurement()
        {
            MeasureStereo();
            // The measurement ends with the save question open.
            Assert.Equal(question, Dialog);
            // The name contains a space, and it becomes the file name.
            Run("yes", "set SaveMeasurementScreen.fileName living room", "click SaveMeasurementScreen.OnSave");
            // Saved measurements go into the data folder with the .mbm extension.
            string saved = Path.Combine(data, "living room.mbm");
            Assert.Same(scene.Results, scene.Current);
            Assert.True(File.Exists(saved));
            Assert.Null(Dialog); // not asked again
            // After saving, the same button offers deletion.
            Assert.Equal("Delete this Calibration", scene.Results.saveButtonText.text);

            // The MobileMeasurement target copies the saved file
            Run("set ResultsScreen.formats PelroTix Measurement", "click ResultsScreen.OnExport", $"pick {export}/copy.mbm");
            // The exported copy must match the saved file byte for byte.
            Assert.Equal(File.ReadAllBytes(saved), File.ReadAllBytes(Path.Combine(export, "copy.mbm")));

            // A second press of the save button deletes the file and resets its label.
            Run("click ResultsScreen.OnSaveMeasurement");
            Assert.False(File.Exists(saved));
            Assert.Equal("Save this Calibration", scene.Results.saveButtonText.text);
        }

        [Fact]
        public void SavesTheCurveImageAndCancelledDialogsWriteNothing()
        {
            MeasureStereo();
            // Cancels both file browsers, once for the export and once for the curve image.
            Run("no", "set ResultsScreen.formats AU N-Band EQ", "click ResultsScreen.OnExport", "cancel", "click ResultsScreen.OnSaveCurveImage", "cancel");
            // A set with no value empties the name after it held x.
            Run("click ResultsScreen.OnSaveMeasurement", "set SaveMeasurementScreen.fileName x", "set SaveMeasurementScreen.fileName");
            Assert.False(scene.SaveMeasurement.saveButton.interactable); // an empty name can't be saved
            Run("click SaveMeasurementScreen.OnBack", "no");
            // No export, image or measurement file may exist after the cancels.
            Assert.Empty(Exported);
            Assert.Empty(Directory.GetFiles(data, "*.mbm"));
            Assert.Equal("Save this Calibration", scene.Results.saveButtonText.text);
            // Without a saved measurement, the copy target is not offered.
            Assert.DoesNotContain(scene.Results.formats.options, x => x.text == "PelroTix Measurement");

            Run("wait 1"); // let the screen finish sliding in: the curve capture throws while it slides (reported fault)
            Image[] points = scene.CurveCanvas.GetComponentsInChildren<Image>();
            // One image per curve point.
            Assert.Equal(512, points.Length);
            Assert.DoesNotContain(points, x => x.rectTransform.localPosition.y >= 0); // the leveled room curve isn't held at the top edge
            Run("click ResultsScreen.OnSaveCurveImage", $"pick {export}/curve.png");
            // The message names only the file, not its folder.
            Assert.Equal("Saved as curve.png.", Dialog);
            // The file must begin with the expected eight header bytes.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, File.ReadAllBytes(Path.Combine(export, "curve.png")).Take(8));
        }

        [Fact]
        public void RemembersTheModeAndTheCalibratedTarget()
        {
            // The mode and both target indexes are stored before the app starts measuring, so the
            // screen must load them.
            PlayerPrefs.SetInt(PlayerPrefConsts.filteringMode, (int)FilterGenerationMode.unifiedSoundField);
            // Separate stored indexes for uncalibrated and calibrated measurements; MeasureStereo
            // loads a calibration, so 10 applies.
            PlayerPrefs.SetInt(PlayerPrefConsts.exportUncalName, 4);
            PlayerPrefs.SetInt(PlayerPrefConsts.exportCalName, 10);
            MeasureStereo();
            Run("no");
            var mode = scene.Results.mode;
            Assert.Equal(FilterGenerationMode.unifiedSoundField, mode.mode);
            Assert.True(mode.unifiedSoundFieldPressed.gameObject.activeSelf);
            Assert.Equal(10, scene.Results.formats.value); // the calibrated list's choice

            // Switches the mode and the target so both stored values can be checked to change.
            Run("click ResultsScreen.mode.OnPerChannel", "set ResultsScreen.formats 6");
            Assert.Equal(FilterGenerationMode.perChannel, mode.mode);
            Assert.True(mode.perChannelPressed.gameObject.activeSelf);
            Assert.False(mode.unifiedSoundFieldPressed.gameObject.activeSelf);
            // The stored values are checked after leaving for the how-to screen.
            Run("click ResultsScreen.OnHowTo");
            Assert.Equal((int)FilterGenerationMode.perChannel, PlayerPrefs.GetInt(PlayerPrefConsts.filteringMode));
            Assert.Equal(6, PlayerPrefs.GetInt(PlayerPrefConsts.exportCalName));
            // The uncalibrated index is left as stored.
            Assert.Equal(4, PlayerPrefs.GetInt(PlayerPrefConsts.exportUncalName));
        }

        [Fact]
        public void RemembersTheUncalibratedTargetApart()
        {
            PlayerPrefs.SetInt(PlayerPrefConsts.exportUncalName, 4);
            PlayerPrefs.SetInt(PlayerPrefConsts.exportCalName, 10);
            LogIn();
            // Same as MeasureStereo, but no calibration is loaded, so the measurement is
            // uncalibrated.
            Run("set SelectLayoutScreen.layouts Stereo", "click SelectLayoutScreen.OnNext", "set SelectMicrophoneScreen.microphones noise",
                "click SelectMicrophoneScreen.OnNextSlide");
            MeasureAll();
            Run("no");
            Assert.Equal(4, scene.Results.formats.value); // the uncalibrated list's choice

            Run("set ResultsScreen.formats 6", "click ResultsScreen.OnHowTo");
            // Only the uncalibrated index changes.
            Assert.Equal(6, PlayerPrefs.GetInt(PlayerPrefConsts.exportUncalName));
            Assert.Equal(10, PlayerPrefs.GetInt(PlayerPrefConsts.exportCalName));
            Run("click HowToScreen.OnBack", "no");
            // Returning to the results keeps the new choice.
            Assert.Equal(6, scene.Results.formats.value);
        }
    }
}
