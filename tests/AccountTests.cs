/*
 * Drives the example scene with text commands (click, set, yes, ok, wait) and checks three things:
 * which screen is current, what the message dialog says, and what ends up in the data and server
 * files. The tests cover login, password recovery, logout with remembered fields, password change,
 * a server refusal while measurements are processed, the UMIK calibration download, the pro-only
 * 128-channel layout and a stopped server. Message runs commands, waits for the dialog and closes
 * it with "ok", so the next step always starts with no dialog open. The scene, the test server,
 * the account credentials, the serial and the folders all come from SceneTest.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Cavern.QuickEQ.Equalization;
using PelroTix.Example;
using PelroTix.Language;
using PelroTix.UI;
using UnityEngine;
using Xunit;

namespace PelroTix.Tests
{
    /// <summary>
    /// The account jobs and the other server jobs, run from their screens through the example's commands.
    /// </summary>
    public class AccountTests : SceneTest
    {
        /// <summary>
        /// Runs commands, then frames until the message dialog opens, and returns its text after closing it.
        /// </summary>
        string Message(params string[] lines)
        {
            Run(lines);
            // The dialog can appear a few frames after the click, because the server replies are
            // awaited across frames, so checking right after Run could see no dialog.
            WaitFor(() => Dialog != null);
            string text = Dialog;
            // The text is read first because the "ok" command closes the dialog.
            Run("ok");
            return text;
        }

        /// <summary>
        /// Types the credentials and presses "Log in" on the open login screen.
        /// </summary>
        string[] Credentials(string name, string pass) =>
            new[] { $"set LoginScreen.username {name}", $"set LoginScreen.password {pass}", "click LoginScreen.OnLogin" };

        /// <summary>
        /// Logs in from the welcome screen and goes back to it, logged in.
        /// </summary>
        void LogInAndReturn()
        {
            Run("click WelcomeScreen.OnNext");
            Run(Credentials(email, password));
            // Login completes on a later frame, so the test waits before pressing Back; pressing
            // it earlier would act on the login screen instead.
            WaitFor(() => scene.Current == scene.GettingStarted);
            Run("click GettingStartedScreen.OnBack");
        }

        [Fact]
        public void LogInGivesEachErrorItsMessage()
        {
            Run("click WelcomeScreen.OnNext");
            Assert.Same(scene.Login, scene.Current);
            // With both fields empty, and then with only the username filled in, the result is
            // EmptyFields, so one empty field is enough to refuse the login.
            Assert.Equal(Locale.Active.EmptyFields, Message("click LoginScreen.OnLogin"));
            Assert.Equal(Locale.Active.EmptyFields, Message($"set LoginScreen.username {email}", "click LoginScreen.OnLogin"));
            Assert.Equal(Locale.Active.WrongPassword, Message(Credentials(email, "wrong")));
            // A well-formed but unknown address gives InvalidUsername rather than WrongPassword,
            // so the two server refusals stay distinct.
            Assert.Equal(Locale.Active.InvalidUsername, Message(Credentials("nobody@example.com", password)));
            Assert.Same(scene.Login, scene.Current);

            // The final successful login shows that the earlier refusals left no state that blocks
            // it.
            Run(Credentials(email, password));
            WaitFor(() => scene.Current == scene.GettingStarted);
        }

        [Fact]
        public void ForgotPasswordSendsTheMailForAKnownEmail()
        {
            Run("click WelcomeScreen.OnNext");
            // Forgot password with no username gives EmptyName, a different message from the
            // EmptyFields that login gives.
            Assert.Equal(Locale.Active.EmptyName, Message("click LoginScreen.OnForgotPassword"));
            Assert.Equal(Locale.Active.SentEmail, Message($"set LoginScreen.username {email}", "click LoginScreen.OnForgotPassword"));
            Assert.Same(scene.Login, scene.Current); // sending the mail doesn't log in
            Assert.Equal(Locale.Active.InvalidUsername, Message("set LoginScreen.username nobody@example.com", "click LoginScreen.OnForgotPassword"));
            Run(Credentials(email, password)); // a refused request leaves the next login alone
            WaitFor(() => scene.Current == scene.GettingStarted);
        }

        [Fact]
        public void LogOutAsksForLoginAgainWithTheRememberedFields()
        {
            LogInAndReturn();
            Run("click WelcomeScreen.OnChangePassword");
            // Once logged in, the change-password button opens the account screen directly; after
            // logout the same button goes to Login instead.
            Assert.Same(scene.UserHandling, scene.Current); // logged in: no login asked
            Run("click UserHandlingScreen.Logout");
            Assert.Same(scene.Welcome, scene.Current);

            Run("click WelcomeScreen.OnChangePassword");
            Assert.Same(scene.Login, scene.Current);
            // After logout the login fields still hold the last credentials, and they stay filled
            // after Restart too, as long as rememberLogin is ticked.
            Assert.Equal(email, scene.Login.username.text);
            Assert.Equal(password, scene.Login.password.text);

            Restart();
            Run("click WelcomeScreen.OnNext");
            Assert.Same(scene.Login, scene.Current);
            Assert.Equal(email, scene.Login.username.text);
            Assert.Equal(password, scene.Login.password.text);

            Run("set LoginScreen.rememberLogin false", "click LoginScreen.OnLogin");
            WaitFor(() => scene.Current == scene.GettingStarted);
            Restart();
            // Restart is needed so that the preferences are written to prefs.txt before the file
            // is read.
            Assert.DoesNotContain(password, File.ReadAllText(Path.Combine(data, "prefs.txt"))); // Unticking forgets the login
        }

        [Fact]
        public void ChangePasswordLogsOutAndTheNewPasswordWorks()
        {
            LogInAndReturn();
            Run("click WelcomeScreen.OnChangePassword", "click UserHandlingScreen.ChangePassword",
                $"set ChangePasswordScreen.oldPassword {password}", "set ChangePasswordScreen.newPassword changed1");
            // The old and new passwords are set but the repeat field is empty, which gives
            // EmptyAny.
            Assert.Equal(Locale.Active.EmptyAny, Message("click ChangePasswordScreen.Change"));
            // "Changed1" and "changed1" differ only in case and are refused as not matching, so
            // the comparison is case-sensitive.
            Assert.Equal(Locale.Active.PasswordsDontMatch, Message("set ChangePasswordScreen.newPasswordAgain Changed1", "click ChangePasswordScreen.Change"));
            Run("set ChangePasswordScreen.newPasswordAgain changed1", "click ChangePasswordScreen.Change");
            // A successful change returns to Welcome and ends the session.
            WaitFor(() => scene.Current == scene.Welcome);

            Run("click WelcomeScreen.OnChangePassword");
            Assert.Same(scene.Login, scene.Current); // logged out, the old password not filled in
            // The password field is empty here, unlike after a plain logout where it stays filled.
            Assert.Equal("", scene.Login.password.text);
            Assert.Equal(Locale.Active.WrongPassword, Message(Credentials(email, password)));
            Run(Credentials(email, "changed1"));
            // After logging in, the app goes on to UserHandling, the screen the change-password
            // button was heading for, not to GettingStarted.
            WaitFor(() => scene.Current == scene.UserHandling);
        }

        [Fact]
        public void ProcessingErrorShowsItsTextAndKeepsTheResultsClosed()
        {
            MeasureStereo();
            // The stereo measurement is first saved as "den", so it can be loaded later without
            // any server request.
            Run("yes", "set SaveMeasurementScreen.fileName den", "click SaveMeasurementScreen.OnSave");
            EscapeToWelcome();
            Run("click WelcomeScreen.OnNext", "click GettingStartedScreen.Continue", "click SelectLayoutScreen.OnNext",
                "click SelectMicrophoneScreen.OnNextSlide", "set MeasurementScreen.measurementDelay false");
            // Rewrites the test server's account file with a different entry for this email. The
            // credentials the app holds no longer match, so processing the new measurements fails
            // with WrongPassword.
            File.WriteAllText(Path.Combine(folder, "server", "accounts.txt"), $"{email} changed elsewhere\n");
            for (int i = 0; i < 4; i++) // nearfield and MLP of both channels
            {
                Measure();
                Run("click MeasurementScreen.OnContinue");
            }
            WaitFor(() => Dialog != null);
            Assert.Equal(Locale.Active.WrongPassword, Dialog);
            // "wait 1" lets a frame pass, so the check proves the app stays on Measurement instead
            // of opening the results.
            Run("ok", "wait 1");
            Assert.Same(scene.Measurement, scene.Current);

            EscapeToWelcome(); // The saved measurement has its filters: nothing is sent, and the old error doesn't stay
            Run("click WelcomeScreen.OnLoadMeasurement", "set LoadMeasurementScreen.fileNames den");
            WaitFor(() => scene.Current == scene.Results);
        }

        [Fact]
        public void UmikSerialBecomesTheActiveCalibration()
        {
            Run("click WelcomeScreen.OpenSelectMicrophoneScreen");
            WaitFor(() => scene.SelectMicrophone.calibrationSelectPanel.activeInHierarchy);
            Run("click SelectMicrophoneScreen.LoadUMIKCalibration");
            Assert.Same(scene.Umik, scene.Current);
            // "70O1234" contains a letter O, which is a format error. 7009999 is well-formed but
            // gives the connection error because it is not the test's serial.
            Assert.Equal(Locale.Active.UmikFormatError, Message("set UmikCalibrationScreen.serialNumber 70O1234", "click UmikCalibrationScreen.OnNext"));
            Assert.Equal(Locale.Active.UmikConnectionError, Message("set UmikCalibrationScreen.serialNumber 7009999", "click UmikCalibrationScreen.OnNext"));
            Assert.Same(scene.Umik, scene.Current);
            // Neither failure leaves a calibration file behind.
            Assert.False(File.Exists(Path.Combine(data, "cal.txt")));

            Run($"set UmikCalibrationScreen.serialNumber {serial}", "click UmikCalibrationScreen.OnNext");
            WaitFor(() => scene.Current == scene.SelectMicrophone && scene.SelectMicrophone.calibrationLoadedPanel.activeInHierarchy);
            Assert.Contains(serial, scene.SelectMicrophone.calibrationName.text);
            Equalizer saved = EQGenerator.FromCalibrationFile(Path.Combine(data, "cal.txt"));
            // The gains are checked both in the saved file and in the static
            // RTAScreen.calibration, which shows the download is saved and also made the active
            // calibration.
            Assert.Equal(new[] { -1.5, 0, 2.25 }, saved.Bands.Select(b => b.Gain));
            Assert.Equal(new[] { -1.5, 0, 2.25 }, RTAScreen.calibration.Bands.Select(b => b.Gain));
        }

        [Fact]
        public void OnlyProAccountsAreOfferedThe128ChannelLayout()
        {
            // The pro flag is set before LogIn, so the layout list built after login reflects it.
            server.SetPro(email, true);
            LogIn();
            Assert.Contains(Locale.Active.MassivelyMultichannel, scene.SelectLayout.layouts.options.Select(o => o.text));
            Run($"set SelectLayoutScreen.layouts {Locale.Active.MassivelyMultichannel}", "click SelectLayoutScreen.OnNext");
            Assert.Same(scene.Multichannel, scene.Current);

            Run("click MassivelyMultichannelScreen.OnBack", "click SelectLayoutScreen.OnBack", "click GettingStartedScreen.OnBack",
                "click WelcomeScreen.OnChangePassword", "click UserHandlingScreen.Logout");
            server.SetPro(email, false);
            LogIn();
            // After pro is switched off and the user logs in again, the 128-channel option is gone
            // from the list.
            Assert.DoesNotContain(Locale.Active.MassivelyMultichannel, scene.SelectLayout.layouts.options.Select(o => o.text));
            // Next must still work and reach SelectMicrophone even though 128 channels was the
            // last choice, so the app falls back to an option that is still listed.
            Run("click SelectLayoutScreen.OnNext"); // the 128 channels chosen last time are no longer reachable
            WaitFor(() => scene.Current == scene.SelectMicrophone);
        }

        [Fact]
        public void StoppedServerGivesTheConnectionError()
        {
            // With Timeout set to 2 and the server stopped, the login must fail with
            // ConnectionError within 4 seconds of the click rather than hang.
            PelroTix.UserHandling.Timeout = 2;
            server.Stop();
            Run("click WelcomeScreen.OnNext");
            Stopwatch watch = Stopwatch.StartNew();
            Assert.Equal(Locale.Active.ConnectionError, Message(Credentials(email, password)));
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 4);
            Assert.Same(scene.Login, scene.Current);

            Run("click LoginScreen.OnBack", "click WelcomeScreen.OpenSelectMicrophoneScreen");
            WaitFor(() => scene.SelectMicrophone.calibrationSelectPanel.activeInHierarchy);
            Run("click SelectMicrophoneScreen.LoadUMIKCalibration");
            // The UMIK download gives UmikConnectionError even with the test's valid serial,
            // because the server is stopped.
            Assert.Equal(Locale.Active.UmikConnectionError, Message($"set UmikCalibrationScreen.serialNumber {serial}", "click UmikCalibrationScreen.OnNext"));
        }
    }
}
