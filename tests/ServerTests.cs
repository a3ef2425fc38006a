using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Cavern.Channels;
using Cavern.QuickEQ.Equalization;
using PelroTix.Persistence;
using PelroTix.ServerStandIn;
using Xunit;

namespace PelroTix.Tests
{
    /// <summary>
    /// The client side of the server (UserHandling, UMIK, TargetCurveGenerator.ProcessOnServer) against the server
    /// stand-in started in this process. UserHandling is static: tests that set it join this collection.
    /// </summary>
    [Collection("UserHandling")]
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// Listed in the accounts file with the password secret.
        /// </summary>
        const string email = "user@example.com";
        readonly string data = Directory.CreateTempSubdirectory("pelrotix-server").FullName;
        readonly Server server;

        public ServerTests()
        {
            // One account per line, as an email and a password separated by a space.
            File.WriteAllText(Path.Combine(data, "accounts.txt"), $"other@example.com other\n{email} secret\n");
            Directory.CreateDirectory(Path.Combine(data, "umik"));
            // Named by the microphone serial: a quoted header line, then frequency and gain pairs.
            File.WriteAllText(Path.Combine(data, "umik", "7001234.txt"),
                "\"Sens Factor =-1.2dB, SERNO: 7001234\"\n20 -1.5\n1000 0\n20000 2.25\n");
            server = new Server(0, data);
            server.Start();
            // Without the trailing slash here; the Accounts test then sets the path with the
            // slash, so both forms are covered.
            UserHandling.UserHandlingPath = server.Root.TrimEnd('/');
            // In seconds, as the time-out check below shows.
            UserHandling.Timeout = 5;
        }

        public void Dispose()
        {
            server.Stop();
            // Removes the accounts and calibration files with the folder.
            Directory.Delete(data, true);
        }

        [Fact]
        public void Accounts()
        {
            Assert.Equal(UserHandlingResult.OK, UserHandling.CheckCredentials(email, "secret"));
            Assert.Equal(UserHandlingResult.WrongPassword, UserHandling.CheckCredentials(email, "Secret"));
            Assert.Equal(UserHandlingResult.NameDoesNotExist, UserHandling.CheckCredentials("nobody@example.com", "secret"));
            // Marking the account as pro changes a correct login's result to OKProFeatures.
            server.SetPro(email, true);
            Assert.Equal(UserHandlingResult.OKProFeatures, UserHandling.CheckCredentials(email, "secret"));
            // Pro is switched off again so the later checks expect plain OK.
            server.SetPro(email, false);

            Assert.Equal(UserHandlingResult.NameDoesNotExist, UserHandling.ForgotPassword("nobody@example.com"));
            Assert.Equal(UserHandlingResult.OK, UserHandling.ForgotPassword(email));

            UserHandling.UserHandlingPath = server.Root; // with the trailing slash too
            Assert.Equal(UserHandlingResult.WrongPassword, UserHandling.ChangePassword(email, "wrong", "new pass"));
            Assert.Equal(UserHandlingResult.Success, UserHandling.ChangePassword(email, "secret", "new pass"));
            // The new password works and the old one fails.
            Assert.Equal(UserHandlingResult.OK, UserHandling.CheckCredentials(email, "new pass"));
            Assert.Equal(UserHandlingResult.WrongPassword, UserHandling.CheckCredentials(email, "secret"));
            // Changing one account leaves the other account's password as it was.
            Assert.Equal(UserHandlingResult.OK, UserHandling.CheckCredentials("other@example.com", "other"));
        }

        [Fact]
        public void ProcessGivesTheLimitedInverseAboutTheMidrange()
        {
            // A flat near-field curve, so only the listening-position curve shapes the filter.
            Equalizer nearField = EQGenerator.FromCalibration("20 0\n1000 0\n20000 0");
            // The 200-2000 Hz level is the mean of 2, 4 and 6: 4 dB.
            Equalizer mlp = EQGenerator.FromCalibration("50 -20\n200 2\n1000 4\n2000 6\n5000 1\n10000 30");
            TargetCurveGenerator curves = new TargetCurveGenerator(ReferenceChannel.FrontLeft, nearField, mlp);

            // A wrong password leaves no filter behind.
            Assert.Equal(UserHandlingResult.WrongPassword, curves.ProcessOnServer(email, "wrong"));
            Assert.Null(curves.Filter);

            Assert.Equal(UserHandlingResult.OK, curves.ProcessOnServer(email, "secret"));
            Assert.Equal(new[] { 50, 200, 1000, 2000, 5000, 10000.0 }, curves.Filter.Bands.Select(b => b.Frequency));
            // Each gain is 4 dB minus the curve's gain, limited to +6 and −12: 50 Hz gives 4 −
            // (−20) = 24, limited to 6; 10000 Hz gives 4 − 30 = −26, limited to −12; 5000 Hz gives
            // 4 − 1 = 3.
            Assert.Equal(new[] { 6, 2, 0, -2, 3, -12.0 }, curves.Filter.Bands.Select(b => b.Gain));
        }

        [Fact]
        public void UnreadableOrMissingAnswers()
        {
            UserHandling.UserHandlingPath = server.Root + "nowhere/"; // answers a 404 page
            // A page that is not a valid answer gives ResultCorruption, not a connection error.
            Assert.Equal(UserHandlingResult.ResultCorruption, UserHandling.CheckCredentials(email, "secret"));

            // A short time-out, so the wait on the silent listener stays brief.
            UserHandling.Timeout = 1;
            TcpListener mute = new TcpListener(IPAddress.Loopback, 0); // takes connections, never answers
            mute.Start();
            try
            {
                // Uses the port the listener was given.
                UserHandling.UserHandlingPath = $"http://127.0.0.1:{((IPEndPoint)mute.LocalEndpoint).Port}/";
                Stopwatch watch = Stopwatch.StartNew();
                Assert.Equal(UserHandlingResult.ConnectionError, UserHandling.CheckCredentials(email, "secret"));
                Assert.InRange(watch.Elapsed.TotalSeconds, 0.5, 15); // after the 1 s time-out, not the default 20 s
            }
            finally { mute.Stop(); }

            UserHandling.UserHandlingPath = server.Root;
            // With the server stopped, any request gets a connection error.
            server.Stop();
            Assert.Equal(UserHandlingResult.ConnectionError, UserHandling.ChangePassword(email, "secret", "new"));
            // Server processing of target curves reports the same connection error.
            Assert.Equal(UserHandlingResult.ConnectionError,
                new TargetCurveGenerator(ReferenceChannel.FrontLeft, EQGenerator.FromCalibration("20 0"),
                    EQGenerator.FromCalibration("1000 0")).ProcessOnServer(email, "secret"));
        }

        [Fact]
        public void UmikCalibrationBySerial()
        {
            Equalizer calibration = UMIK.Get0DegCalibration(7001234);
            Assert.Equal(new[] { 20, 1000, 20000.0 }, calibration.Bands.Select(b => b.Frequency));
            // The header line gives no band; only the three frequency and gain pairs do.
            Assert.Equal(new[] { -1.5, 0, 2.25 }, calibration.Bands.Select(b => b.Gain));
            // A serial with no file on the server throws instead of returning an empty
            // calibration.
            Assert.ThrowsAny<Exception>(() => UMIK.Get0DegCalibration(7009999));
        }
    }
}
