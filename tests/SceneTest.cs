using System;
using System.IO;
using System.Threading;
using Cavern.Format;
using Cavern.Input;
using PelroTix.Example;
using PelroTix.Models;
using PelroTix.ServerStandIn;
using PelroTix.UI;
using SimpleFileBrowser;
using UnityEngine;
using Xunit;

namespace PelroTix.Tests
{
    /// <summary>
    /// Runs the app as the example builds it, with a microphone folder, a data folder and the server stand-in,
    /// driven by the example's own commands.
    /// </summary>
    [Collection("UserHandling")]
    public abstract class SceneTest : IDisposable
    {
        protected const string email = "user@example.com", password = "secret1", serial = "7001234";
        protected readonly string folder = Directory.CreateTempSubdirectory("pelrotix-scene").FullName;
        protected readonly string data, export;
        protected readonly Server server;
        protected Scene scene;
        protected readonly StringWriter output = new StringWriter();
        Commands commands;
        readonly bool stereoOnly;
        readonly Layout[] layouts = Layout.Layouts;
        readonly Layout defaultLayout = Layout.DefaultLayout;

        protected SceneTest(bool stereoOnly = false)
        {
            string accounts = Directory.CreateDirectory(Path.Combine(folder, "server", "umik")).Parent.FullName, mics = Path.Combine(folder, "mics");
            File.WriteAllText(Path.Combine(accounts, "accounts.txt"), $"{email} {password}\n");
            File.WriteAllText(Path.Combine(accounts, "umik", serial + ".txt"), "\"Sens Factor =-1.2dB, SERNO: 7001234\"\n20 -1.5\n1000 0\n20000 2.25\n");
            var random = new Random(1);
            float[] noise = new float[48000 * 2];
            double b0 = 0, b1 = 0, b2 = 0; // Pink noise: white noise through three low-pass stages
            for (int i = 0; i < noise.Length; i++)
            {
                double white = random.NextDouble() - .5;
                b0 = .99765 * b0 + white * .099046;
                b1 = .963 * b1 + white * .2965164;
                b2 = .57 * b2 + white * 1.0526913;
                noise[i] = (float)(b0 + b1 + b2 + white * .1848) * .1f;
            }
            Directory.CreateDirectory(mics);
            WaveFile.Write(Path.Combine(mics, "noise.wav"), noise, 1, 48000);
            export = Directory.CreateDirectory(Path.Combine(folder, "export")).FullName;
            data = Path.Combine(folder, "data");

            server = new Server(0, accounts);
            server.Start();
            Host.Reset();
            Host.DataPath = data;
            Host.SetScreenSize(1080, 1920);
            MultiplatformMicrophone.Folder = mics;
            this.stereoOnly = stereoOnly;
            Start();
        }

        void Start()
        {
            scene = Scene.Build(server.Root, stereoOnly);
            commands = new Commands(scene, output);
            commands.Frames(3);
        }

        /// <summary>
        /// Quits the app and starts it again on the same data folder.
        /// </summary>
        protected void Restart()
        {
            Run("quit");
            Host.Reset();
            Start();
        }

        public void Dispose()
        {
            if (FileBrowser.IsOpen)
                FileBrowser.Cancel();
            Host.Reset();
            server.Stop();
            Layout.Layouts = layouts;
            Layout.DefaultLayout = defaultLayout;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Runs commands, failing on a command the app refused or a fault.
        /// </summary>
        protected void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                int start = output.GetStringBuilder().Length;
                commands.Run(line);
                string printed = output.ToString()[start..];
                Assert.False(printed.Contains("error:") || printed.Contains("exception:"), line + ": " + printed);
            }
        }

        /// <summary>
        /// Runs frames until a condition holds, for 10 seconds at most, so the background work goes on.
        /// </summary>
        protected void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 5000 && !condition(); i++)
            {
                Host.Frame(1 / 30f);
                Thread.Sleep(2);
            }
            Assert.True(condition(), output.ToString());
        }

        /// <summary>
        /// The text of the open message dialog, or null.
        /// </summary>
        protected string Dialog => scene.Dialog.gameObject.activeSelf ? scene.Dialog.message.text : null;

        /// <summary>
        /// Goes back screen by screen to the welcome screen.
        /// </summary>
        protected void EscapeToWelcome()
        {
            for (int i = 0; i < 12 && scene.Current != scene.Welcome; i++)
                Run("key Escape");
            Assert.Same(scene.Welcome, scene.Current);
        }

        /// <summary>
        /// Logs in from the welcome screen and opens the layout selection.
        /// </summary>
        protected void LogIn()
        {
            Run("click WelcomeScreen.OnNext", $"set LoginScreen.username {email}", $"set LoginScreen.password {password}",
                "click LoginScreen.OnLogin");
            WaitFor(() => scene.Current == scene.GettingStarted);
            Run("click GettingStartedScreen.Continue");
        }

        /// <summary>
        /// Measures the step on show.
        /// </summary>
        protected void Measure()
        {
            Run("click MeasurementScreen.OnStartMeasurement");
            WaitFor(() => scene.Measurement.afterChannelPanel.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Measures every channel of the measurement screen without the delay and waits for the processed results.
        /// </summary>
        protected void MeasureAll()
        {
            Run("set MeasurementScreen.measurementDelay false");
            while (scene.Current == scene.Measurement)
            {
                Measure();
                Run("click MeasurementScreen.OnContinue");
                WaitFor(() => scene.Current != scene.Measurement || scene.Measurement.startMeasurement.activeInHierarchy);
            }
        }

        /// <summary>
        /// Logs in, measures a stereo system with the ACM-1 calibration and opens its results.
        /// </summary>
        protected void MeasureStereo()
        {
            LogIn();
            Run("set SelectLayoutScreen.layouts Stereo", "click SelectLayoutScreen.OnNext", "set SelectMicrophoneScreen.microphones noise",
                "click SelectMicrophoneScreen.LoadACMCalibration", "click SelectMicrophoneScreen.OnNextSlide");
            MeasureAll();
            Assert.Same(scene.Results, scene.Current);
        }
    }
}
