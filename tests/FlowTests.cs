/*
 * Runs the app's jobs end to end through the example's text commands and checks what each screen
 * shows and what it saves to PlayerPrefs and the data folder. Commands name a screen and one of
 * its members, pick or cancel in a file dialog, or answer an open message, and the SceneTest base
 * supplies the scene, Run, the LogIn, Measure, MeasureAll, WaitFor and Restart helpers, and the
 * data and export folders. Most tests follow one path: log in, choose a layout and microphone,
 * then measure step by step, where each channel has a nearfield step and an MLP step except the
 * LFE, which only has the MLP step. Tests that call Restart check that the recovery state and
 * trace logs of the earlier run are still found.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Cavern.Format;
using PelroTix.Consts;
using PelroTix.Example;
using PelroTix.Persistence;
using PelroTix.UI;
using UnityEngine;
using Xunit;
using static Cavern.Channels.ReferenceChannel;

namespace PelroTix.Tests
{
    /// <summary>
    /// The app's jobs, each run from the welcome screen through the example's commands as a new user would.
    /// </summary>
    public class FlowTests : SceneTest
    {
        /// <summary>
        /// The title parts Step ends with for the two positions a channel is measured at.
        /// </summary>
        const string nearfield = " Nearfield Measurement", mlp = " MLP Measurement";

        /// <summary>The step the measurement screen asks for: the channel and the position.</summary>
        string Step => scene.Measurement.channelName.text + " " + scene.Measurement.title.text;

        /// <summary>Logs in, picks a layout and the default microphone, and opens the measurement without the delay.</summary>
        void OpenMeasurement(string layout, bool delay = false)
        {
            LogIn();
            // After the microphone screen the current slide must be the measurement, or later
            // commands would act on the wrong screen.
            Run($"set SelectLayoutScreen.layouts {layout}", "click SelectLayoutScreen.OnNext", "click SelectMicrophoneScreen.OnNextSlide");
            Assert.Same(scene.Measurement, scene.Current);
            // With delay true, the toggle keeps the value the screen gave it.
            if (!delay)
                Run("set MeasurementScreen.measurementDelay false");
        }

        /// <summary>Runs frames for a while at game time.</summary>
        static void Pass(float seconds)
        {
            // Steps of 1/30 s, so one second is about 30 frames; float accumulation can add one
            // more.
            for (float t = 0; t < seconds; t += 1 / 30f)
                Host.Frame(1 / 30f);
            // Fails the test if any frame left an exception in Host.LastException.
            Assert.Null(Host.LastException);
        }

        /// <summary>Logs in from a welcome screen button and waits for the screen it leads to.</summary>
        void LogInTo(string button, Slide next)
        {
            // The same credentials are typed whichever welcome button led to the login screen.
            Run($"click WelcomeScreen.{button}", $"set LoginScreen.username {email}", $"set LoginScreen.password {password}",
                "click LoginScreen.OnLogin");
            // The next screen is waited for over frames instead of asserted right after the login
            // click.
            WaitFor(() => scene.Current == next);
        }

        [Fact]
        public void PresetLayoutWalksItsChannels()
        {
            OpenMeasurement("5.1");
            // The chosen layout name is stored in PlayerPrefs.
            Assert.Equal("5.1", PlayerPrefs.GetString(PlayerPrefConsts.layoutName));
            Assert.Equal(new[] { FrontLeft, FrontRight, FrontCenter, ScreenLFE, SideLeft, SideRight }, scene.Measurement.channels);
            Assert.Equal("Front Left" + nearfield, Step);
            for (int i = 0; i < 6; i++) // Both steps of Front Left, Front Right and Center
            {
                Measure();
                // The sixth measurement, Center's MLP, gets no Continue, so the Retry below
                // repeats it.
                if (i < 5)
                    Run("click MeasurementScreen.OnContinue");
            }
            Run("click MeasurementScreen.OnRetry"); // The LFE has no nearfield step: Center's MLP step is measured again
            Assert.Equal("Center" + mlp, Step);
            // The panel shown after a channel comes back only once the repeated measurement has
            // finished.
            WaitFor(() => scene.Measurement.afterChannelPanel.gameObject.activeInHierarchy);
            Run("click MeasurementScreen.OnContinue");
            // Continue from Center leads straight to the LFE's MLP step.
            Assert.Equal("LFE" + mlp, Step);
            // Back from the LFE returns to Center's MLP, not to its nearfield.
            Run("click MeasurementScreen.OnBack");
            Assert.Equal("Center" + mlp, Step);
        }

        [Fact]
        public void RecoveryContinuesPastTheLFE()
        {
            OpenMeasurement("5.1");
            for (int i = 0; i < 8; i++) // Both steps of Front Left, Front Right and Center, the LFE's MLP and Surround Left's nearfield
            {
                Measure();
                Run("click MeasurementScreen.OnContinue");
            }
            // Eight measured steps leave the cursor on Surround Left's MLP when the app is
            // restarted.
            Assert.Equal("Surround Left" + mlp, Step);
            Restart();
            // On this second run the delay toggle is left alone; the dialog must mention the
            // recovery and the step must be where the first run stopped.
            OpenMeasurement("5.1", true);
            Assert.Contains("recovered", Dialog);
            Assert.Equal("Surround Left" + mlp, Step);
        }

        [Fact]
        public void CustomLayoutSavesItsMaskAndChannels()
        {
            LogIn();
            Run("set SelectLayoutScreen.layouts Custom", "click SelectLayoutScreen.OnNext");
            var c = scene.CustomLayout;
            Assert.True(c.fronts.isOn && !c.center.isOn); // The first visit offers the fronts
            Run("set CustomLayoutScreen.topSidesUpfiring true"); // Upfiring needs its base...
            Assert.True(c.topSides.isOn);
            Run("set CustomLayoutScreen.topSides false"); // ...and goes with it
            Assert.False(c.topSidesUpfiring.isOn);
            // Turning the fronts off leaves no channel selected, so Next must refuse.
            Run("set CustomLayoutScreen.fronts false", "click CustomLayoutScreen.OnNext");
            Assert.Equal("Please select at least one channel.", Dialog);
            // Nothing is saved to PlayerPrefs while the layout is refused.
            Assert.False(PlayerPrefs.HasKey("custom"));
            // "ok" closes the warning before the center, the LFE and the upfiring top fronts are
            // chosen.
            Run("ok", "set CustomLayoutScreen.center true", "set CustomLayoutScreen.lfe true", "set CustomLayoutScreen.topFrontsUpfiring true",
                "click CustomLayoutScreen.OnNext");
            // The mask is stored under "custom" and the upfiring choice under its own key.
            Assert.Equal(1 + 32 + 256, PlayerPrefs.GetInt("custom"));
            Assert.Equal(32, PlayerPrefs.GetInt(PlayerPrefConsts.upfiringChannelsName));
            Run("click SelectMicrophoneScreen.OnNextSlide");
            // The center and the LFE come before the top fronts in the channel order.
            Assert.Equal(new[] { FrontCenter, ScreenLFE, TopFrontLeft, TopFrontRight }, scene.Measurement.channels);
            var steps = new List<string> { Step };
            // Two steps, Center's nearfield and MLP, after which Step shows the LFE's MLP.
            for (int i = 0; i < 2; i++)
            {
                Measure();
                Run("click MeasurementScreen.OnContinue");
                steps.Add(Step);
            }
            Assert.Equal(new[] { "Center" + nearfield, "Center" + mlp, "LFE" + mlp }, steps); // The LFE has no nearfield step
        }

        [Fact]
        public void MicrophoneAndCalibration()
        {
            // 4800 silent samples at 48 kHz, 0.1 s, in the mics folder; the file name "quiet" is
            // what the microphone list offers.
            WaveFile.Write(Path.Combine(folder, "mics", "quiet.wav"), new float[4800], 1, 48000);
            string file = Path.Combine(export, "my mic.txt"), saved = Path.Combine(data, "cal.txt");
            // Three lines of frequency and gain.
            File.WriteAllText(file, "20 -3\n1000 0\n20000 4\n");
            var s = scene.SelectMicrophone;
            OpenMeasurement("Stereo");
            // Back from the measurement reaches the microphone screen, where the test microphone
            // is chosen before the calibration picker opens.
            Run("click MeasurementScreen.OnBack", "set SelectMicrophoneScreen.microphones quiet", "click SelectMicrophoneScreen.LoadCalibrationFile");
            Assert.Equal("quiet", s.reader.deviceName);
            Run($"pick {file}");
            // The name shown and saved is the picked file's name without its extension.
            Assert.Equal("Calibration: my mic", s.calibrationName.text);
            Assert.True(s.calibrationLoadedPanel.activeSelf && !s.calibrationSelectPanel.activeSelf);
            Assert.Equal("my mic", CalibrationFile.LoadCalibrationFile().Item1);
            Run("click SelectMicrophoneScreen.OnNextSlide", "click MeasurementScreen.OnBack"); // Both are kept when the screen comes back
            Assert.Equal("quiet", PlayerPrefs.GetString(PlayerPrefConsts.inputDeviceName));
            Assert.Equal("Calibration: my mic", s.calibrationName.text);
            Run("click SelectMicrophoneScreen.ClearCalibration");
            // Clearing deletes the saved calibration file from the data folder.
            Assert.False(File.Exists(saved));
            // The ACM-1 calibration loads without a file pick and is saved like a picked one.
            Run("click SelectMicrophoneScreen.LoadACMCalibration");
            Assert.Equal("Calibration: ACM-1", s.calibrationName.text);
            Assert.Equal("ACM-1", CalibrationFile.LoadCalibrationFile().Item1);
            Run("click SelectMicrophoneScreen.ClearCalibration");
            Assert.False(File.Exists(saved));
            // After the second clear the select panel is shown again and the loaded panel hidden.
            Assert.True(s.calibrationSelectPanel.activeSelf && !s.calibrationLoadedPanel.activeSelf);
        }

        [Fact]
        public void RtaShowsTheMicrophone()
        {
            var rta = scene.Rta;
            // The peak stays at 0 until the RTA screen is open and frames have run.
            Assert.Equal(0, rta.result.peak);
            Run("click WelcomeScreen.OpenRTAScreen");
            Assert.Same(rta, scene.Current);
            Assert.Equal("Active microphone: System default", rta.description.text);
            Pass(1);
            // After one second of frames the peak is a finite, non-zero reading; its value is the
            // failure message.
            Assert.True(float.IsFinite(rta.result.peak) && rta.result.peak != 0, rta.result.peak.ToString());
            Assert.EndsWith(" dB", rta.result.gainMarkers[0].text);
        }

        [Fact]
        public void MeasurementRetryAndBack()
        {
            OpenMeasurement("Stereo");
            Measure();
            Run("click MeasurementScreen.OnStopMeasurement"); // Nothing is running to stop
            Run("click MeasurementScreen.OnRetry"); // Measures the same step again at once
            // The panel is hidden as soon as the retry starts.
            Assert.False(scene.Measurement.afterChannelPanel.gameObject.activeSelf);
            Assert.Equal("Front Left" + nearfield, Step);
            WaitFor(() => scene.Measurement.afterChannelPanel.gameObject.activeInHierarchy);
            Run("click MeasurementScreen.OnContinue");
            Assert.Equal("Front Left" + mlp, Step);
            Measure();
            Run("click MeasurementScreen.OnContinue");
            Assert.Equal("Front Right" + nearfield, Step);
            // Back from Front Right's nearfield returns to Front Left's MLP.
            Run("click MeasurementScreen.OnBack");
            Assert.Equal("Front Left" + mlp, Step);
            // Front Left's MLP again, then Front Right's two steps; the last Continue leads to the
            // results.
            for (int i = 0; i < 3; i++)
            {
                Measure();
                Run("click MeasurementScreen.OnContinue");
            }
            WaitFor(() => scene.Current == scene.Results);
            // One room curve per channel, in layout order.
            Assert.Equal(new[] { FrontLeft, FrontRight }, scene.Measurement.roomCurves.Select(x => x.Channel));
        }

        [Fact]
        public void DelayCountsDownUnlessSettingsTurnItOff()
        {
            var m = scene.Measurement;
            // The measurement screen shows the delay toggle on by default.
            OpenMeasurement("Stereo", true);
            Assert.True(m.measurementDelay.isOn);
            Run("click MeasurementScreen.OnStartMeasurement");
            Assert.True(m.startsIn.activeSelf);
            // The countdown starts at 5.
            Assert.Equal("5", m.countdown.text);
            // After 4.6 s the display shows 1 and no measurement has begun.
            Pass(4.6f);
            Assert.Equal("1", m.countdown.text);
            Assert.Equal(string.Empty, m.timer.text); // Not measuring yet
            // The remaining 0.4 s completes the five seconds: the countdown hides and the timer
            // starts.
            Pass(.4f);
            Assert.False(m.startsIn.activeSelf);
            Assert.NotEqual(string.Empty, m.timer.text);

            Run("click MeasurementScreen.OnBack"); // Stops the measurement
            EscapeToWelcome();
            Run("click WelcomeScreen.settings");
            // Settings also show the delay on before any change.
            Assert.True(scene.Settings.measurementDelay.isOn);
            Run("set SettingsScreen.measurementDelay false", "click SettingsScreen.OnSave");
            Assert.Same(scene.Welcome, scene.Current);
            // Saving stores 0 under the delay key and returns to the welcome screen.
            Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefConsts.measurementDelayName, PlayerPrefConsts.measurementDelayDefault));
            // This path has no login step, and the layout screen is passed with its current
            // choice.
            Run("click WelcomeScreen.OnNext", "click GettingStartedScreen.Continue", "click SelectLayoutScreen.OnNext",
                "click SelectMicrophoneScreen.OnNextSlide");
            // The measurement screen takes the saved setting, so starting shows the timer at once.
            Assert.False(m.measurementDelay.isOn);
            Run("click MeasurementScreen.OnStartMeasurement");
            Assert.False(m.startsIn.activeSelf);
            Assert.NotEqual(string.Empty, m.timer.text);
        }

        [Fact]
        public void SavedMeasurementsAreListedAndLoaded()
        {
            LogIn();
            Run("set SelectLayoutScreen.layouts Custom", "click SelectLayoutScreen.OnNext", "set CustomLayoutScreen.fronts false",
                "set CustomLayoutScreen.center true", "click CustomLayoutScreen.OnNext", "click SelectMicrophoneScreen.OnNextSlide"); // One channel
            // Measures every step of the one channel, ending on the results screen.
            MeasureAll();
            Assert.Same(scene.Results, scene.Current);
            // "yes" accepts the save, and the file name gets the .mbm extension.
            Run("yes", "set SaveMeasurementScreen.fileName den", "click SaveMeasurementScreen.OnSave");
            Assert.Equal("den.mbm", scene.Results.SaveFilePath);
            // This copy outside the data folder is loaded through the file picker later.
            File.Copy(Path.Combine(data, "den.mbm"), Path.Combine(export, "outside.mbm"));
            EscapeToWelcome();

            var l = scene.LoadMeasurement;
            Run("click WelcomeScreen.OnLoadMeasurement");
            // The list holds a prompt, each saved file without its extension, and an entry that
            // opens the picker.
            Assert.Equal(new[] { "Select a measurement...", "den", "Open from file..." }, l.fileNames.options.Select(x => x.text));
            // Cancelling the picker puts the selection back on the prompt.
            Run("set LoadMeasurementScreen.fileNames Open from file...", "cancel");
            Assert.Equal(0, l.fileNames.value);
            Run("set LoadMeasurementScreen.fileNames Open from file...", $"pick {export}/outside.mbm");
            WaitFor(() => scene.Current == scene.Results);
            // A measurement loaded from outside the data folder has no save path.
            Assert.Null(scene.Results.SaveFilePath);
            // Answers the results screen's dialog with "no" before leaving.
            Run("no");
            EscapeToWelcome();
            Run("click WelcomeScreen.OnLoadMeasurement", "set LoadMeasurementScreen.fileNames den");
            WaitFor(() => scene.Current == scene.Results);
            // Loading by name restores the save path and the single Center room curve.
            Assert.Equal("den.mbm", scene.Results.SaveFilePath);
            Assert.Equal(FrontCenter, scene.Measurement.roomCurves.Single().Channel);
        }

        [Fact]
        public void RecoveryBackupIsAReadableMeasurement()
        {
            OpenMeasurement("Stereo");
            Measure();
            Run("click MeasurementScreen.OnContinue");
            Measure();
            Restart(); // The app stops halfway through the measurement, which leaves its recovery; started again, it backs it up
            // Login is clicked without filling the fields again.
            Run("click WelcomeScreen.OnLoadMeasurement", "click LoginScreen.OnLogin");
            WaitFor(() => scene.Current == scene.LoadMeasurement);
            // The backup is written to the picked path in the export folder.
            Run("click LoadMeasurementScreen.BackupRecovery", $"pick {export}/backup.mbm");
            TargetCurveGenerator[] backup = MeasurementFile.Read(Path.Combine(export, "backup.mbm"));
            // Both layout channels are in the backup, and Front Left holds both measured curves.
            Assert.Equal(new[] { FrontLeft, FrontRight }, backup.Select(x => x.Channel));
            Assert.NotEmpty(backup[0].NearField.Bands);
            Assert.NotEmpty(backup[0].MainListeningPoint.Bands);
        }

        [Fact]
        public void TraceLogsAreShared()
        {
            // Trace logs are the .log files in the data folder.
            string[] Logs() => Directory.GetFiles(data, "*.log");
            // Seven taps are one short of starting a trace.
            for (int i = 0; i < 7; i++)
                Run("click WelcomeScreen.logo");
            Assert.Empty(Logs());
            Run("click WelcomeScreen.logo"); // The 8th tap within 2 s starts tracing
            Assert.Single(Logs());
            // The first login after tracing offers to send the logs.
            LogInTo("OnLoadMeasurement", scene.LoadMeasurement);
            Assert.Equal("Manually created log files were found. Do you want to send them?", Dialog);
            // The zip holds the single log, whose content names the screen visited, and the logs
            // are gone once sent.
            Run("yes", $"pick {export}/traces.zip");
            using ZipArchive zip = ZipFile.OpenRead(Path.Combine(export, "traces.zip"));
            ZipArchiveEntry log = Assert.Single(zip.Entries);
            Assert.EndsWith(".log", log.Name);
            Assert.Contains("LoadMeasurementScreen", new StreamReader(log.Open()).ReadToEnd());
            Assert.Empty(Logs());
        }

        [Fact]
        public void TraceLogsOfAnEarlierRunAreShared()
        {
            // Eight taps start a trace before the restart.
            for (int i = 0; i < 8; i++)
                Run("click WelcomeScreen.logo");
            Restart();
            // The offer to send appears at the first login of the new run.
            LogInTo("OnLoadMeasurement", scene.LoadMeasurement);
            Run("yes", $"pick {export}/traces.zip");
            using ZipArchive zip = ZipFile.OpenRead(Path.Combine(export, "traces.zip"));
            Assert.EndsWith(".log", Assert.Single(zip.Entries).Name);
        }

        [Fact]
        public void ChoosingAVideoPlaysIt()
        {
            // The first screen plays the getting started clip.
            var video = scene.GettingStarted.video;
            LogInTo("OnNext", scene.GettingStarted);
            Assert.Equal("Getting started", video.clip.name);
            // Choosing index 1 switches the clip and starts playback.
            Run("set GettingStartedScreen.videos.list 1");
            Assert.Equal("Placing the microphone", video.clip.name);
            Assert.True(video.isPlaying);
        }

        [Fact]
        public void EscapeAndTabKeys()
        {
            // Tab moves focus from the username field to the password field.
            Run("click WelcomeScreen.OnNext", $"set LoginScreen.username {email}", "key Tab");
            Assert.Same(scene.Login.password.gameObject, scene.EventSystem.currentSelectedGameObject);
            // Return submits the login from the password field.
            Run($"set LoginScreen.password {password}", "key Return");
            WaitFor(() => scene.Current == scene.GettingStarted);
            // Escape returns to the welcome screen from both the getting started and the RTA
            // screens.
            Run("key Escape");
            Assert.Same(scene.Welcome, scene.Current);
            Run("click WelcomeScreen.OpenRTAScreen", "key Escape");
            Assert.Same(scene.Welcome, scene.Current);
            Run("key Escape"); // The first screen has nothing before it: the app quits
            Assert.True(Host.HasQuit);
        }

        public class StereoOnly : SceneTest
        {
            /// <summary>
            /// Passing true builds the scene in its stereo-only form, in which the test below
            /// checks the layout screen is skipped.
            /// </summary>
            public StereoOnly() : base(true) { }

            [Fact]
            public void LayoutScreenIsSkippedBothWays()
            {
                Run("click WelcomeScreen.OnNext", $"set LoginScreen.username {email}", $"set LoginScreen.password {password}",
                    "click LoginScreen.OnLogin");
                WaitFor(() => scene.Current == scene.GettingStarted);
                Run("click GettingStartedScreen.Continue");
                // Continue from getting started lands on the microphone screen, and Previous goes
                // back past the layout screen as well.
                Assert.Same(scene.SelectMicrophone, scene.Current);
                Run("click SelectMicrophoneScreen.OnPreviousSlide");
                Assert.Same(scene.GettingStarted, scene.Current);
                Run("click GettingStartedScreen.Continue", "click SelectMicrophoneScreen.OnNextSlide");
                // The only layout offers Front Left and Front Right.
                Assert.Equal(new[] { FrontLeft, FrontRight }, scene.Measurement.channels);
                MeasureAll();
                Assert.Equal(new[] { FrontLeft, FrontRight }, scene.Measurement.roomCurves.Select(x => x.Channel));
            }
        }
    }
}
