/*
 * Exercises FilterSetCreator on a small two-channel measurement whose numbers make each expected
 * result computable by hand. Curve builds equalizers from frequency and gain pairs, Measurement
 * gives FL a boost at 100 Hz and FR a flat cut with an optional upfiring top channel, and Row
 * picks one export target from the creator's table. Corrections and Levels read exports back: the
 * first through the per-channel correction files of the measurement data export, the second
 * through the "Level:" lines of the returned text. The tests cover which targets exist for each
 * combination of the three constructor flags, how each filter generation mode and the boost limit
 * shape the corrections, the order of the progress callbacks, and the files each export writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Cavern.Channels;
using Cavern.Format.FilterSet;
using Cavern.QuickEQ.Equalization;
using PelroTix.CustomFilterSet;
using PelroTix.Language;
using PelroTix.Process;
using Xunit;

namespace PelroTix.Tests
{
    /// <summary>
    /// FilterSetCreator: the target table, the filter rules and the exports.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Pairs are read as frequency then gain; an odd trailing value is dropped by the integer
        /// division.
        /// </summary>
        static Equalizer Curve(params double[] pairs) =>
            new Equalizer(Enumerable.Range(0, pairs.Length / 2).Select(i => new Band(pairs[2 * i], pairs[2 * i + 1])).ToList(), true);
        /// <summary>
        /// Two bands at 20 Hz and 20 kHz with the same gain give a flat curve between them.
        /// </summary>
        static Equalizer Flat(double gain) => Curve(20, gain, 20000, gain);

        /// <summary>FL is 3 dB louder than FR: FL is corrected by +2 dB with a 10 dB boost at 100 Hz, FR by -4 dB.</summary>
        static TargetCurveGenerator[] Measurement(bool upfiringTop = false)
        {
            // The second curve passed to TargetCurveGenerator is the main listening point, so FL
            // measures +3 dB and FR -3 dB there.
            var result = new List<TargetCurveGenerator>
            {
                new(ReferenceChannel.FrontLeft, Flat(0), Flat(3)) { Filter = Curve(20, 2, 60, 2, 100, 10, 160, 2, 20000, 2) },
                new(ReferenceChannel.FrontRight, Flat(1), Flat(-3)) { Filter = Flat(-4) }
            };
            if (upfiringTop)
                result.Add(new(ReferenceChannel.TopFrontLeft, Flat(0), Flat(0)) { Filter = Flat(-3), Upfiring = true });
            return result.ToArray();
        }

        /// <summary>
        /// Single throws unless exactly one target matches both the device and the PelroTix target,
        /// so a missing or duplicated row fails the calling test.
        /// </summary>
        static TargetDevice Row(FilterSetCreator creator, FilterSetTarget device, PelroTixTarget mbTarget = PelroTixTarget.None) =>
            creator.Targets.Single(x => x.device == device && x.mbTarget == mbTarget);

        /// <summary>
        /// A new folder per call keeps the files of consecutive exports apart.
        /// </summary>
        static string TempFolder() => Directory.CreateTempSubdirectory("pelrotix-export").FullName;

        /// <summary>The corrections as MeasurementData writes them.</summary>
        static Equalizer[] Corrections(TargetCurveGenerator[] curves, FilterGenerationMode mode, double allowedPeak = 20)
        {
            // Only the third flag is set, which is enough for the measurement data row looked up
            // below.
            var creator = new FilterSetCreator(curves, false, false, true);
            string folder = TempFolder();
            creator.Export(Path.Combine(folder, "x.txt"), Row(creator, FilterSetTarget.MultEQXControllerCurves, PelroTixTarget.MeasurementData),
                mode, allowedPeak, null, Locale.Active, true);
            // The display name for each channel index is the prefix of the written file, e.g.
            // "Front Left correction.txt" for index 0.
            return curves.Select((c, i) => EQGenerator.FromCalibrationFile(Path.Combine(folder,
                Models.Layout.GetDisplayName(c.Channel, i, Locale.Active) + " correction.txt"))).ToArray();
        }

        /// <summary>
        /// Keeps lines starting "Level: " and parses from the seventh character up to " dB" with
        /// the invariant culture, so "Level: -1.5 dB" gives -1.5.
        /// </summary>
        static double[] Levels(string text) => text.Split('\n').Where(x => x.StartsWith("Level: "))
            .Select(x => double.Parse(x[7..x.IndexOf(" dB")], CultureInfo.InvariantCulture)).ToArray();

        [Fact]
        public void TargetTable()
        {
            string Name(TargetDevice x) => FilterSetTargetToString.Convert(x.device, x.mbTarget);
            // The two extremes: every flag on and every flag off.
            TargetDevice[] all = new FilterSetCreator(Measurement(), true, true, true).Targets,
                none = new FilterSetCreator(Measurement(), false, false, false).Targets;
            Assert.Equal(27, all.Length);
            // Display names must be unique, so two rows of one device differ in their PelroTix
            // target.
            Assert.Equal(all.Length, all.Select(Name).Distinct().Count());
            // The MultEQ-X controller devices only appear paired with a PelroTix target.
            Assert.DoesNotContain(all, x => x.mbTarget == PelroTixTarget.None &&
                x.device is FilterSetTarget.MultEQXController or FilterSetTarget.MultEQXControllerCurves);
            Assert.Equal(new[] { "10-band", "31-band", "YPAO (GEQ)", "YPAO (PEQ)" }, all.Where(x => x.manual).Select(Name).Order(StringComparer.Ordinal));
            Assert.Equal(new[] { "Dirac Live", "Dirac Live Bass Control", "Dirac Live Bass Control (DDRC-88A)", "StormAudio", "Trinnov" },
                all.Where(x => x.selfCalibrating).Select(Name).Order(StringComparer.Ordinal));
            // Six names depend on the flags; the three asserts below split them 3, 2 and 1 between
            // the second, third and first flag.
            Assert.Equal(new[] { "Measurement Data (REW Compatible)", "Monolith HTP-1", "PelroTix Measurement", "Speaker Response (REW Compatible)",
                "StormAudio", "Trinnov" }, all.Select(Name).Except(none.Select(Name)).Order(StringComparer.Ordinal));
            // Each flag alone adds its rows back
            Assert.Equal(3, new FilterSetCreator(Measurement(), false, true, false).Targets.Length - none.Length);
            Assert.Equal(2, new FilterSetCreator(Measurement(), false, false, true).Targets.Length - none.Length);
            Assert.Equal(1, new FilterSetCreator(Measurement(), true, false, false).Targets.Length - none.Length);
            // The sorted list built for the interface from FilterSetHandling has as many rows as
            // the creator with every flag on.
            Assert.Equal(all.Length, new UI.Helpers.SortedTargetDeviceList(new FilterSetHandling(Measurement(), true, true, true)).Targets.Length);
        }

        [Fact]
        public void ModesBoostLimitAndUpfiring()
        {
            TargetCurveGenerator[] curves = Measurement(true);
            // Per channel, each correction is that channel's own filter: 10 dB at FL's 100 Hz
            // peak, -4 dB for FR.
            Equalizer[] perChannel = Corrections(curves, FilterGenerationMode.perChannel);
            Assert.Equal(10, perChannel[0].GetGain(100), 3);
            Assert.Equal(-4, perChannel[1].GetGain(1000), 3);

            // Unified: every channel plays at the room average's level in 200-2000 Hz
            double room = EQGenerator.AverageRMS(Flat(3), Flat(-3)).GetGain(1000);
            Equalizer[] unified = Corrections(curves, FilterGenerationMode.unifiedSoundField);
            // FL sits 3 dB above the room and FR 3 dB below, so their corrections average room - 3
            // and room + 3 over 200 Hz to 2 kHz.
            Assert.Equal(room - 3, unified[0].GetAverageLevel(200, 2000), 3);
            Assert.Equal(room + 3, unified[1].GetAverageLevel(200, 2000), 3);

            // Global: the RMS average of the corrections for every channel
            Equalizer[] global = Corrections(curves, FilterGenerationMode.trueGlobal);
            // The expected gain averages all three filters, the upfiring one included, while only
            // the first two corrections are checked against it.
            double average = EQGenerator.AverageRMS(curves.Select(x => x.Filter).ToArray()).GetGain(1000);
            Assert.All(global.Take(2), x => Assert.Equal(average, x.GetGain(1000), 3));

            // Boosts stop at the allowed peak, cuts stay
            Equalizer[] limited = Corrections(curves, FilterGenerationMode.perChannel, 6);
            // With allowedPeak at 6, FL's 10 dB boost becomes 6 dB, while FR's -4 dB cut is
            // unaffected.
            Assert.Equal(6, limited[0].GetGain(100), 3);
            Assert.Equal(-4, limited[1].GetGain(1000), 3);

            // The upfiring channel is corrected below 2 kHz only
            Assert.Equal(-3, perChannel[2].GetGain(1000), 3);
            // Above 2 kHz the upfiring correction reads 0 dB although its filter is -3 dB at every
            // frequency.
            Assert.All(new[] { 2001.0, 5000, 20000 }, f => Assert.Equal(0, perChannel[2].GetGain(f), 3));
        }

        [Fact]
        public void AlignmentAndCallbacks()
        {
            // Only the second flag is set; the parametric YPAO row exists with it.
            var creator = new FilterSetCreator(Measurement(), false, true, false);
            var events = new List<string>();
            creator.OnChannelFilteringStarted = (c, n) => events.Add($"F{c}/{n}");
            creator.OnChannelAlignmentStarted = (c, n) => events.Add($"A{c}/{n}");
            creator.OnFinalizing = () => events.Add("W");
            // The last argument false lets the callbacks fire; the returned text carries the
            // levels.
            double[] levels = Levels(creator.Export(Row(creator, FilterSetTarget.ParametricYPAO), FilterGenerationMode.perChannel,
                20, null, Locale.Active, false));
            // Every channel is filtered before any is aligned, each callback gets the zero-based
            // channel and the total of 2, and finalizing is raised once at the end.
            Assert.Equal(new[] { "F0/2", "F1/2", "A0/2", "A1/2", "W" }, events);
            double room = EQGenerator.AverageRMS(Flat(3), Flat(-3)).GetGain(1000);
            // A level is room minus the channel's MLP level minus its filter's average over 200 Hz
            // to 2 kHz: FR gets room - (-3) - (-4) = room + 7.
            Assert.Equal(room - 3 - Curve(20, 2, 60, 2, 100, 10, 160, 2, 20000, 2).GetAverageLevel(200, 2000), levels[0], 2);
            Assert.Equal(room + 3 + 4, levels[1], 2);

            // Self-calibrating targets get no level, silent exports raise nothing
            events.Clear();
            // Every self-calibrating row is exported with the last argument true, and each of its
            // Level lines must read 0.
            foreach (TargetDevice target in creator.Targets.Where(x => x.selfCalibrating))
                Assert.All(Levels(creator.Export(target, FilterGenerationMode.perChannel, 20, null, Locale.Active, true)), x => Assert.Equal(0, x));
            Assert.Empty(events);
        }

        [Fact]
        public void FileExports()
        {
            var creator = new FilterSetCreator(Measurement(), true, true, true);
            // Each export goes to its own folder with the boost limit at 6 dB, so the listed files
            // belong to that export only.
            string Export(FilterSetTarget device, PelroTixTarget mbTarget = PelroTixTarget.None, PeakingEqualizer generic = null)
            {
                string folder = TempFolder();
                creator.Export(Path.Combine(folder, "Filters for.x"), Row(creator, device, mbTarget), FilterGenerationMode.perChannel,
                    6, generic, Locale.Active, true);
                return folder;
            }
            // An ordinal sort gives a culture-independent order for the file name comparisons.
            string[] Files(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();

            // Root file with the levels and one file a channel
            Assert.Equal(new[] { "Filters for Front Left.wav", "Filters for Front Right.wav", "Filters for.x" }, Files(Export(FilterSetTarget.Convolution)));
            // Self-calibrating: no levels, so no root file
            Assert.Equal(new[] { "Filters for Front Left.wav", "Filters for Front Right.wav" }, Files(Export(FilterSetTarget.Dirac)));

            // Generic: fitted with the given settings and band count
            var generic = new PeakingEqualizer(new Equalizer(new Band[2].ToList(), true)) { MinGain = -3, MaxGain = 3 };
            string[] filters = File.ReadAllLines(Path.Combine(Export(FilterSetTarget.Generic, generic: generic), "Filters for Front Left.txt"));
            Assert.InRange(filters.Length, 1, 2);
            // Each line's gain is the number after " Gain "; every one must lie between 0 and the
            // 3 dB maximum.
            Assert.All(filters, x => Assert.InRange(double.Parse(x.Split(" Gain ")[1].Split(' ')[0], CultureInfo.InvariantCulture), 0, 3));

            string data = Export(FilterSetTarget.MultEQXControllerCurves, PelroTixTarget.MeasurementData);
            Assert.Equal(new[] { "Front Left MLP.txt", "Front Left correction.txt", "Front Left nearfield.txt", "Front Left room curve.txt",
                "Front Right MLP.txt", "Front Right correction.txt", "Front Right nearfield.txt", "Front Right room curve.txt", "Room average.txt" },
                Files(data));
            // The room average file's text begins with an asterisk.
            Assert.StartsWith("*", File.ReadAllText(Path.Combine(data, "Room average.txt")));
            // FR's room curve at 1 kHz is its MLP plus its filter: -3 + -4.
            Assert.Equal(-3 - 4, EQGenerator.FromCalibrationFile(Path.Combine(data, "Front Right room curve.txt")).GetGain(1000), 3);

            string response = Export(FilterSetTarget.MultEQXControllerCurves, PelroTixTarget.SpeakerResponse);
            // The speaker response export writes six files for the two channels.
            Assert.Equal(6, Directory.GetFiles(response).Length);
            // FR's in-room directivity index equals its -4 dB filter.
            Assert.Equal(-4, EQGenerator.FromCalibrationFile(Path.Combine(response, "Front Right in-room directivity index.txt")).GetGain(1000), 3);
        }

        [Fact]
        public void ManualTextExport()
        {
            var creator = new FilterSetCreator(Measurement(), false, false, false);
            // The 31-band device paired with the 10-band PelroTix target produces a 10-band text.
            string text = creator.Export(Row(creator, FilterSetTarget.Multiband31, PelroTixTarget.Multiband10), FilterGenerationMode.perChannel,
                6, null, Locale.Active, true);
            Assert.Contains("Front Right", text);
            // Ten band lines for each of the two channels give 20 lines with " Hz: ".
            Assert.Equal(20, text.Split('\n').Count(x => x.Contains(" Hz: ")));
            // FR's flat -4 dB cut appears at the 1 kHz band with one decimal.
            Assert.Contains("1000 Hz: -4.0 dB", text);
        }
    }
}
