using System;
using System.IO;
using System.Linq;
using Cavern.Channels;
using Cavern.Format.FilterSet;
using Cavern.QuickEQ.Equalization;
using PelroTix.Language;
using PelroTix.Process;
using static LorbeRen.Unity.Tracer;
using static PelroTix.Models.Layout;

namespace PelroTix.CustomFilterSet
{
    /// <summary>
    /// Creates the filter sets of the export targets from the processed channels of a measurement.
    /// </summary>
    public class FilterSetCreator
    {
        /// <summary>
        /// Sample rate of the exported filters.
        /// </summary>
        const int sampleRate = 48000;
        /// <summary>
        /// The range whose average level the channels are leveled and aligned by, and the LFE's own range.
        /// </summary>
        const double levelStart = 200, levelEnd = 2000, lfeStart = 40, lfeEnd = 120;
        /// <summary>
        /// Upfiring channels are left flat above this frequency, where their reflection is what is heard, fading from
        /// their correction from the other.
        /// </summary>
        const double upfiringFlat = 2000, upfiringFade = 1800;

        /// <summary>
        /// The measured channels with their corrections.
        /// </summary>
        protected readonly TargetCurveGenerator[] roomCurves;

        /// <summary>
        /// The targets this measurement can be exported to.
        /// </summary>
        public TargetDevice[] Targets { get; }

        /// <summary>
        /// Raised when the correction of a channel (first argument) of all channels (second argument) is made.
        /// </summary>
        public Action<int, int> OnChannelFilteringStarted;
        /// <summary>
        /// Raised when the level of a channel (first argument) of all channels (second argument) is aligned.
        /// </summary>
        public Action<int, int> OnChannelAlignmentStarted;
        /// <summary>
        /// Raised before the filter set is written.
        /// </summary>
        public Action OnFinalizing;

        /// <summary>
        /// Lists the targets available for a measurement.
        /// </summary>
        /// <param name="roomCurves">The processed channels of the measurement.</param>
        /// <param name="saved">The measurement was saved, so its file can be exported.</param>
        /// <param name="proUser">The user has paid for the pro targets.</param>
        /// <param name="forceAllTargets">Offer the targets that need a calibrated microphone.</param>
        public FilterSetCreator(TargetCurveGenerator[] roomCurves, bool saved, bool proUser, bool forceAllTargets)
        {
            using Function f = new Function(roomCurves, saved, proUser, forceAllTargets);
            this.roomCurves = roomCurves;
            static TargetDevice Row(FilterSetTarget device, PelroTixTarget mbTarget = PelroTixTarget.None) => new TargetDevice
            {
                device = device,
                mbTarget = mbTarget,
                manual = mbTarget == PelroTixTarget.Multiband10 || mbTarget == PelroTixTarget.None &&
                    device is FilterSetTarget.ParametricYPAO or FilterSetTarget.YPAO or FilterSetTarget.Multiband31,
                selfCalibrating = mbTarget == PelroTixTarget.Trinnov || mbTarget == PelroTixTarget.None &&
                    device is FilterSetTarget.StormAudio or FilterSetTarget.Dirac or FilterSetTarget.DiracDDRC88A or FilterSetTarget.DiracDDRC24
            };
            Targets = Enum.GetValues<FilterSetTarget>()
                .Where(x => x is not (FilterSetTarget.MultEQXController or FilterSetTarget.MultEQXControllerCurves))
                .Select(x => Row(x))
                .Append(Row(FilterSetTarget.Multiband31, PelroTixTarget.Multiband10)) // Exported on octave bands
                .Append(Row(FilterSetTarget.NBandVST, PelroTixTarget.Monolith)) // 16 peaking filters a channel
                .Append(Row(FilterSetTarget.Generic, PelroTixTarget.Trinnov)) // 20 peaking filters a channel
                .Append(Row(FilterSetTarget.MultEQXControllerCurves, PelroTixTarget.MeasurementData)) // Own text files
                .Append(Row(FilterSetTarget.MultEQXControllerCurves, PelroTixTarget.SpeakerResponse)) // Own text files
                .Append(Row(FilterSetTarget.Generic, PelroTixTarget.MobileMeasurement)) // Copied by the caller
                .Append(Row(FilterSetTarget.MultEQXController, PelroTixTarget.AVR_REW))
                .Append(Row(FilterSetTarget.MultEQXControllerCurves, PelroTixTarget.AVR_REWOnline))
                .Where(x => proUser || !(x.mbTarget is PelroTixTarget.Trinnov or PelroTixTarget.Monolith ||
                    x.mbTarget == PelroTixTarget.None && x.device == FilterSetTarget.StormAudio))
                .Where(x => forceAllTargets || x.mbTarget is not (PelroTixTarget.MeasurementData or PelroTixTarget.SpeakerResponse))
                .Where(x => saved || x.mbTarget != PelroTixTarget.MobileMeasurement)
                .ToArray();
        }

        /// <summary>
        /// Generates the filters of a manual target and returns them as the text to type in.
        /// </summary>
        /// <param name="target">Export target.</param>
        /// <param name="mode">How the channels' corrections relate to each other.</param>
        /// <param name="allowedPeak">Highest boost of a correction in decibels.</param>
        /// <param name="generic">Fitter settings of the Generic target, or null.</param>
        /// <param name="locale">Language of the channel names.</param>
        /// <param name="silent">Don't raise the progress callbacks.</param>
        public string Export(TargetDevice target, FilterGenerationMode mode, double allowedPeak, PeakingEqualizer generic,
            ILocale locale, bool silent)
        {
            using Function f = new Function(target, mode, allowedPeak, generic, locale, silent);
            return Create(target, mode, allowedPeak, generic, locale, silent, out _).ExportToText();
        }

        /// <summary>
        /// Generates the filters of a target and writes the root file to <paramref name="path"/> with one file a
        /// channel beside it, or the curve files of <see cref="PelroTixTarget.MeasurementData"/> and
        /// <see cref="PelroTixTarget.SpeakerResponse"/> in its folder.
        /// </summary>
        /// <param name="path">Path of the root file.</param>
        /// <param name="target">Export target.</param>
        /// <param name="mode">How the channels' corrections relate to each other.</param>
        /// <param name="allowedPeak">Highest boost of a correction in decibels.</param>
        /// <param name="generic">Fitter settings of the Generic target, or null.</param>
        /// <param name="locale">Language of the channel and file names.</param>
        /// <param name="silent">Don't raise the progress callbacks.</param>
        public void Export(string path, TargetDevice target, FilterGenerationMode mode, double allowedPeak,
            PeakingEqualizer generic, ILocale locale, bool silent)
        {
            using Function f = new Function(path, target, mode, allowedPeak, generic, locale, silent);
            FilterSet set = Create(target, mode, allowedPeak, generic, locale, silent, out Equalizer[] corrections);
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            void Write(int channel, string postfix, Equalizer curve)
            {
                string name = (channel == -1 ? locale.RoomAverage : GetDisplayName(roomCurves[channel].Channel, channel, locale)) + postfix;
                curve.Export(Path.Combine(folder, name + ".txt"), 0, $"* PelroTix: {name}\n* Freq(Hz) SPL(dB)");
            }

            if (target.mbTarget == PelroTixTarget.MeasurementData)
            {
                for (int i = 0; i < roomCurves.Length; i++)
                {
                    Equalizer roomCurve = (Equalizer)roomCurves[i].MainListeningPoint.Clone();
                    roomCurve.AddCurve(corrections[i]);
                    Write(i, locale.NearfieldPostfix, roomCurves[i].NearField);
                    Write(i, locale.MLPPostfix, roomCurves[i].MainListeningPoint);
                    Write(i, locale.RoomCurvePostfix, roomCurve);
                    Write(i, locale.CorrectionPostfix, corrections[i]);
                }
                Write(-1, string.Empty, roomCurves.GetRoomAverage());
            }
            else if (target.mbTarget == PelroTixTarget.SpeakerResponse)
            {
                for (int i = 0; i < roomCurves.Length; i++)
                {
                    Equalizer directivity = (Equalizer)roomCurves[i].MainListeningPoint.Clone();
                    directivity.Calibrate(roomCurves[i].NearField); // In-room minus on-axis
                    Write(i, locale.OnAxisPostfix, roomCurves[i].NearField);
                    Write(i, locale.InRoomPostfix, roomCurves[i].MainListeningPoint);
                    Write(i, locale.InRoomDIPostfix, directivity);
                }
            }
            else
                set.Export(path);
        }

        /// <summary>
        /// Makes the corrections by the <paramref name="mode"/> and the rules of the channels, then sets up the
        /// target's filter set with them and the channels' level alignment, raising the callbacks in order.
        /// </summary>
        FilterSet Create(TargetDevice target, FilterGenerationMode mode, double allowedPeak, PeakingEqualizer generic,
            ILocale locale, bool silent, out Equalizer[] corrections)
        {
            int channels = roomCurves.Length;
            Equalizer[] filters = corrections = new Equalizer[channels];
            for (int i = 0; i < channels; i++)
            {
                if (!silent)
                    OnChannelFilteringStarted?.Invoke(i, channels);
                filters[i] = (Equalizer)(roomCurves[i].Filter ?? new Equalizer()).Clone();
            }

            if (mode == FilterGenerationMode.trueGlobal)
            {
                Equalizer global = EQGenerator.AverageRMS(filters);
                for (int i = 0; i < channels; i++)
                    filters[i] = (Equalizer)global.Clone();
            }
            // The level of a channel at the listening position with its correction applied, in the leveling range
            // (the LFE doesn't play there: its own range is used)
            double roomLevel = EQGenerator.AverageRMS(roomCurves.GetBaseLayer().Select(x => x.MainListeningPoint).ToArray())
                .GetAverageLevel(levelStart, levelEnd);
            double Level(int channel)
            {
                (double start, double end) = roomCurves[channel].Channel == ReferenceChannel.ScreenLFE ? (lfeStart, lfeEnd) : (levelStart, levelEnd);
                return roomCurves[channel].MainListeningPoint.GetAverageLevel(start, end) + filters[channel].GetAverageLevel(start, end);
            }
            for (int i = 0; i < channels; i++)
            {
                if (mode == FilterGenerationMode.unifiedSoundField)
                    filters[i].Offset(roomLevel - Level(i));
                if (roomCurves[i].Upfiring)
                    filters[i] = new Equalizer(filters[i].Bands.Where(x => x.Frequency < upfiringFade)
                        .Append(new Band(upfiringFade, filters[i].GetGain(upfiringFade))).Append(new Band(upfiringFlat, 0))
                        .Concat(filters[i].Bands.Where(x => x.Frequency > upfiringFlat).Select(x => new Band(x.Frequency, 0)))
                        .ToList(), true);
                filters[i].ClampGains(double.NegativeInfinity, allowedPeak);
            }

            FilterSet result = target.mbTarget == PelroTixTarget.Multiband10 ?
                FilterSet.CreateBands(FilterSet.OctaveBands, channels, sampleRate) :
                FilterSet.Create(target.device, channels, sampleRate);
            result.Fitter = generic;
            for (int i = 0; i < channels; i++)
            {
                if (!silent)
                    OnChannelAlignmentStarted?.Invoke(i, channels);
                result.SetupChannel(i, GetDisplayName(roomCurves[i].Channel, i, locale), filters[i],
                    target.selfCalibrating ? 0 : roomLevel - Level(i));
            }
            if (!silent)
                OnFinalizing?.Invoke();
            return result;
        }
    }
}
