/*
 * Checks the core model types against fixed expectations: the layout table and its name lookups,
 * channel display names and ordinals, endpoint error texts, the recoverable measurement's step
 * order and its resumption from disk, and the calibration and measurement file formats. Each test
 * gets a reset Host whose data path is its own temporary folder, so a recovery file written in a
 * test is only found by later constructions within that same test. The layout table and default
 * layout are static and one test replaces them, so the fields capture them before the test runs
 * and Dispose puts them back.
 */
using System;
using System.IO;
using System.Linq;
using Cavern.Channels;
using Cavern.QuickEQ.Equalization;
using PelroTix;
using PelroTix.Language;
using PelroTix.Models;
using PelroTix.Persistence;
using UnityEngine;
using Xunit;
using static Cavern.Channels.ReferenceChannel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelroTix.Tests
{
    /// <summary>
    /// Layouts, channel names, measurement recovery and the saved files.
    /// </summary>
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// A new GUID-named folder per test instance keeps saved calibration, recovery and
        /// measurement files apart between tests.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "pelrotix-" + Guid.NewGuid());
        readonly Layout[] layouts = Layout.Layouts;
        readonly Layout defaultLayout = Layout.DefaultLayout;

        public CoreTests()
        {
            // The host is reset first and only then given this test's data path; the recovery file
            // the tests overwrite is looked up under that path.
            Host.Reset();
            Host.DataPath = folder;
        }

        public void Dispose()
        {
            // Restores the static layout table, which StereoOnlyListSurvivesLocaleReads shrinks to
            // a single entry; the field initializers captured it before the constructor ran.
            Layout.Layouts = layouts;
            Layout.DefaultLayout = defaultLayout;
            // Deletes recursively, removing every file the test saved there.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Three bands at 100 Hz, 1 kHz and 10 kHz with gain + f / 10000, so Curve(1) has 1.01, 1.1
        /// and 2 dB; a different gain per call lets the assertions tell which stored curve came
        /// back.
        /// </summary>
        static Equalizer Curve(double gain) => new Equalizer(new[] { 100.0, 1000, 10000 }.Select(f => new Band(f, gain + f / 10000)).ToList(), true);

        [Fact]
        public void LayoutsAreFoundByNameAndIndex()
        {
            // The index from the name lookup is not a position in this array: "128ch" maps to 18
            // while there are 17 entries.
            Assert.Equal(17, Layout.Layouts.Length);
            Assert.Equal("5.1", Layout.DefaultLayout.Name);
            Assert.Equal(0, Layout.GetLayoutIndexByName("custom"));
            Assert.Equal(8, Layout.GetLayoutIndexByName("7.1"));
            Assert.Equal(18, Layout.GetLayoutIndexByName("128ch"));
            // "none" has an index of its own, yet resolving it by name returns the default layout
            // instance itself, as the Assert.Same below checks.
            Assert.Equal(3, Layout.GetLayoutIndexByName("none"));
            Assert.Equal(new[] { FrontLeft, FrontRight, FrontCenter, ScreenLFE, SideLeft, SideRight, RearLeft, RearRight, TopFrontLeft, TopFrontRight, TopRearLeft, TopRearRight },
                "7.1.4".GetLayoutByName().Channels);
            Assert.Same(Layout.DefaultLayout, "none".GetLayoutByName());

            // The custom and 128ch layouts take their contents from PlayerPrefs when looked up:
            // the custom value acts as a channel mask, the 128ch value as a count, giving three
            // Unknown channels.
            PlayerPrefs.SetInt("custom", 1 + 2 + 256);
            PlayerPrefs.SetInt("128ch", 3);
            Assert.Equal(new[] { FrontLeft, FrontRight, FrontCenter, ScreenLFE }, "custom".GetLayoutByName().Channels);
            Assert.Equal(new[] { Unknown, Unknown, Unknown }, "128ch".GetLayoutByName().Channels);
        }

        [Fact]
        public void StereoOnlyListSurvivesLocaleReads()
        {
            // The component is added while the object is inactive and the object is activated
            // afterwards, so the stereo-only version is already set when Unity runs the
            // component's activation code.
            var variation = new GameObject();
            variation.SetActive(false);
            variation.AddComponent<VariationPoints>().version = VariationPoints.MainVersion.StereoOnly;
            variation.SetActive(true);
            // Reading a locale string is the trigger under test; afterwards the layout list must
            // still hold only the stereo layout.
            _ = Locale.Active.Stereo;
            Assert.Single(Layout.Layouts);
            Assert.Equal(new[] { FrontLeft, FrontRight }, Layout.DefaultLayout.Channels);
        }

        [Fact]
        public void CustomMasksUnpackInChannelOrder()
        {
            // Mask 2047 yields 18 channels, more than its 11 set bits, because a bit can stand for
            // a pair: the second assert shows bit 8 alone giving SideLeft and SideRight.
            Assert.Equal(new[] { FrontLeft, FrontRight, FrontCenter, ScreenLFE, SideLeft, SideRight, RearLeft, RearRight, WideLeft, WideRight,
                TopFrontLeft, TopFrontRight, TopFrontCenter, TopSideLeft, TopSideRight, TopRearLeft, TopRearRight, GodsVoice },
                CustomLayoutElementExtensions.UnpackReferenceChannels(2047));
            Assert.Equal(new[] { SideLeft, SideRight, GodsVoice }, CustomLayoutElementExtensions.UnpackReferenceChannels(8 + 1024));
        }

        [Fact]
        public void DisplayNamesAndOrdinals()
        {
            // A known channel gets its fixed name whatever the index; Unknown falls back to the
            // 1-based ordinal of the 0-based index, so index 2 gives "3rd".
            Assert.Equal("Surround Back Left", Layout.GetDisplayName(RearLeft, 6, Locale.Active));
            Assert.Equal("3rd", Layout.GetDisplayName(Unknown, 2, Locale.Active));
            // 11, 12 and 13 take "th" although they end in 1, 2 and 3, while 22, 103 and 112
            // follow their last digits as the expected strings show.
            Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "12th", "13th", "22nd", "103rd", "112th" },
                new[] { 1, 2, 3, 4, 11, 12, 13, 22, 103, 112 }.Select(Locale.Active.Nth));
        }

        [Fact]
        public void EndpointErrorsHaveTheirTexts()
        {
            // Each result is compared with the active locale's own string, so the test does not
            // depend on the language.
            Assert.Equal(Locale.Active.WrongPassword, Locale.GetEndpointError(UserHandlingResult.WrongPassword));
            Assert.Equal(Locale.Active.Banned, Locale.GetEndpointError(UserHandlingResult.Ban));
            Assert.Equal(Locale.Active.ResultError, Locale.GetEndpointError(UserHandlingResult.ResultCorruption));
            Assert.Equal(Locale.Active.ConnectionError, Locale.GetEndpointError(UserHandlingResult.ConnectionError));
        }

        [Fact]
        public void MeasurementIsRecovered()
        {
            // The second channel is the LFE, which has no nearfield step, so the steps run FL
            // nearfield, FL MLP, LFE MLP.
            ReferenceChannel[] channels = { FrontLeft, ScreenLFE };
            // No recovery file exists yet in this test's folder, so the measurement starts clean.
            var measurement = new RecoverableMeasurement(2, false);
            Assert.Equal(RecoverableMeasurement.RecoveryStatus.NoRecovery, measurement.Status);
            measurement.Store(Curve(1), channels);
            measurement.Store(Curve(2), channels);
            Assert.Equal((1, false), (measurement.Channel, measurement.NearField)); // The LFE is only measured at the listening point
            // Forget removes the last stored step, FL's MLP Curve(2), and reports success; the
            // cursor returns to FL's MLP while FL's nearfield Curve(1) stays.
            Assert.True(measurement.Forget(channels));
            Assert.Equal((0, false), (measurement.Channel, measurement.NearField));
            measurement.Store(Curve(2), channels);
            measurement.Store(Curve(3), channels);
            // Done after the kept Curve(1) and two more stores: FL MLP Curve(2) and LFE MLP
            // Curve(3).
            Assert.True(measurement.Done);
            TargetCurveGenerator[] generators = measurement.GetGenerators(channels, true);
            Assert.Equal(Curve(3).Bands, generators[1].MainListeningPoint.Bands);
            // FL's Curve(1) is the only other nearfield, so the LFE's derived nearfield equals it.
            Assert.Equal(Curve(1).Bands, generators[1].NearField.Bands); // Average of the other channels

            // The first measurement left its progress in the data folder, so a second one with the
            // same channel count resumes at channel 1.
            var recovered = new RecoverableMeasurement(2, false);
            Assert.Equal(RecoverableMeasurement.RecoveryStatus.Recovery, recovered.Status);
            Assert.Equal(Locale.Active.Recovery, recovered.StatusText);
            Assert.Equal(1, recovered.Channel);
            // Remeasure rewinds to FrontLeft's nearfield step and can rewrite channels through the
            // ref argument; two more stores finish it again.
            recovered.Remeasure(generators, ref channels, FrontLeft);
            Assert.Equal((0, true), (recovered.Channel, recovered.NearField));
            recovered.Store(Curve(4), channels);
            recovered.Store(Curve(5), channels);
            Assert.True(recovered.Done);
        }

        [Fact]
        public void RecoveryIsRefusedForOtherLayoutsAndCorruptFiles()
        {
            // Stores one step of a two-channel measurement, which leaves a recovery file behind.
            new RecoverableMeasurement(2, false).Store(Curve(1), new[] { FrontLeft, FrontRight });
            // A three-channel measurement finds that file but refuses to resume it.
            Assert.Equal(RecoverableMeasurement.RecoveryStatus.ChannelMismatch, new RecoverableMeasurement(3, false).Status);
            // Overwrites the stored channel list with text that is not a channel count.
            File.WriteAllText(Path.Combine(folder, "recovery_channels.txt"), "two");
            var corrupt = new RecoverableMeasurement(2, false);
            Assert.Equal(Locale.Active.Corruption, corrupt.StatusText);
            // Once the corrupt file has been reported, the next construction finds no recovery at
            // all.
            Assert.Equal(RecoverableMeasurement.RecoveryStatus.NoRecovery, new RecoverableMeasurement(2, false).Status);
        }

        [Fact]
        public void CalibrationFileRoundTrip()
        {
            // The fresh data folder has no calibration yet.
            Assert.False(CalibrationFile.CalibrationFileExists);
            CalibrationFile.SaveCalibrationFile("UMIK 1234", Curve(-1));
            (string name, Equalizer curve) = CalibrationFile.LoadCalibrationFile();
            Assert.Contains("UMIK 1234", name);
            // The loaded gains are rounded to four decimals before comparing, so small differences
            // from the file's text form do not fail the test.
            Assert.Equal(Curve(-1).Bands.Select(x => x.Gain), curve.Bands.Select(x => Math.Round(x.Gain, 4)));
            CalibrationFile.DeleteCalibrationFile();
            // After deletion, loading gives a null curve instead of throwing.
            Assert.Null(CalibrationFile.LoadCalibrationFile().Item2);
        }

        [Fact]
        public void MeasurementFileRoundTrip()
        {
            string path = Path.Combine(folder, "room.mbm");
            // The two generators differ in every saved property: one calibrated with a filter, one
            // upfiring without a filter.
            MeasurementFile.Save(new[]
            {
                new TargetCurveGenerator(FrontLeft, Curve(1), Curve(2)) { Calibrated = true, Filter = Curve(-3) },
                new TargetCurveGenerator(TopFrontLeft, Curve(4), Curve(5)) { Upfiring = true },
            }, path);
            TargetCurveGenerator[] read = MeasurementFile.Read(path);
            Assert.Equal((FrontLeft, true, false), (read[0].Channel, read[0].Calibrated, read[0].Upfiring));
            Assert.Equal(Curve(-3).Bands, read[0].Filter.Bands);
            // A generator saved without a filter reads back with a null Filter.
            Assert.Equal((TopFrontLeft, false, true, null), (read[1].Channel, read[1].Calibrated, read[1].Upfiring, read[1].Filter));
            Assert.Equal(Curve(5).Bands, read[1].MainListeningPoint.Bands);

            // Text that ends early must make Read throw; any exception type passes.
            File.WriteAllText(path, "2\nFrontLeft 1 0 0\n3\n");
            Assert.ThrowsAny<Exception>(() => MeasurementFile.Read(path));
        }
    }
}
