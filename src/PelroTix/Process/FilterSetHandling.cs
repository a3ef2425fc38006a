using PelroTix.CustomFilterSet;
using PelroTix.Language;
using PelroTix.UI.Helpers;

using Cavern.QuickEQ.Equalization;

using static PelroTix.Models.Layout;
using LorbeRen.Unity;

namespace PelroTix.Process
{
    /// <summary>
    /// Useful methods for generating custom filter sets.
    /// </summary>
    public class FilterSetHandling : FilterSetCreator
    {
        /// <summary>
        /// Creates a new filter set generator.
        /// </summary>
        /// <param name="roomCurves">Generators for response curves of the room.</param>
        /// <param name="saved">Output all intermediate filter sets, too.</param>
        /// <param name="proUser">Whether the user has paid for the pro command set and can use 3DMasterController.</param>
        /// <param name="forceAllTargets">Whether to force exporting all target format files.</param>
        public FilterSetHandling(TargetCurveGenerator[] roomCurves, bool saved, bool proUser,
            bool forceAllTargets) :
            base(roomCurves, saved, proUser, forceAllTargets)
        {
            // The tracer is not disposed here, unlike in the other methods.
            _ = new Tracer.Function(roomCurves, saved, proUser, forceAllTargets);
        }

        /// <summary>
        /// Generate the FIR filter and export the filter set.
        /// </summary>
        /// <param name="target">Generation mode for this target.</param>
        /// <param name="mode">Filter generation mode.</param>
        /// <param name="allowedPeak">First filter sample's permitted relative amplitude to channel alignment and gain calibration.</param>
        /// <param name="generic">Generic room EQ to apply if <see cref="useGenericRoomEQ"/>.</param>
        /// <param name="progress">Progress panel.</param>
        public string Export(TargetDevice target, FilterGenerationMode mode, double allowedPeak,
            PeakingEqualizer generic, ProgressPanel progress)
        {
            using var tracer = new Tracer.Function(target, mode, allowedPeak, generic, progress);

            // The progress callbacks must be attached before exporting, because the export raises
            // them.
            Setup(target, mode, progress);
            // Exports in the active language and returns the base class result.
            return Export(target, mode, allowedPeak, generic, Locale.Active, false);
        }

        /// <summary>
        /// Generate the FIR filter and export the filter set.
        /// </summary>
        /// <param name="path">Base path to export result to.</param>
        /// <param name="target">Generation mode for this target.</param>
        /// <param name="mode">Filter generation mode.</param>
        /// <param name="allowedPeak">First filter sample's permitted relative amplitude to channel alignment and gain calibration.</param>
        /// <param name="generic">Generic room EQ to apply if <see cref="useGenericRoomEQ"/>.</param>
        /// <param name="progress">Progress panel.</param>
        public void Export(string path, TargetDevice target, FilterGenerationMode mode, double allowedPeak,
            PeakingEqualizer generic, ProgressPanel progress)
        {
            using var tracer = new Tracer.Function(path, target, mode, allowedPeak, generic, progress);

            Setup(target, mode, progress);
            Export(path, target, mode, allowedPeak, generic, Locale.Active, false);
        }

        void Setup(TargetDevice target, FilterGenerationMode mode, ProgressPanel progress)
        {
            using var tracer = new Tracer.Function(target, mode, progress);

            progress.progressText = Locale.Active.GeneratingTargets;

            // Channel indices are zero-based, and one is added so the user sees counting from 1.
            OnChannelFilteringStarted = (channel, channels) =>
            {
                var name = GetDisplayName(roomCurves[channel].Channel, channel, Locale.Active);
                progress.progressText = string.Format(Locale.Active.FilteringChannel, channel + 1,
                    roomCurves.Length, name);
            };

            OnChannelAlignmentStarted = (channel, channels) =>
            {
                // For a self-calibrating target in global mix mode, the alignment is reported as
                // the global target instead of per speaker.
                var name = target.selfCalibrating && mode == FilterGenerationMode.trueGlobal ?
                    Locale.Active.GlobalTarget : GetDisplayName(roomCurves[channel].Channel,
                    channel, Locale.Active);
                progress.progressText = string.Format(Locale.Active.AligningChannel, channel + 1,
                    roomCurves.Length, name);
            };

            // Shown last, while the output files are written.
            OnFinalizing = () => progress.progressText = Locale.Active.WritingFiles;
        }
    }
}
