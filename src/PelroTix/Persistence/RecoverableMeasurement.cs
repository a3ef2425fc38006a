using System;
using System.IO;
using System.Linq;

using UnityEngine;

using Cavern.Channels;
using Cavern.QuickEQ.Equalization;

using Locale = PelroTix.Language.Locale;
using LorbeRen.Unity;

namespace PelroTix.Persistence
{
    /// <summary>
    /// Measurement information that can be restored in case of a crash.
    /// </summary>
    public class RecoverableMeasurement
    {
        /// <summary>
        /// Status of the recovery file's retrieval.
        /// </summary>
        public enum RecoveryStatus
        {
            /// <summary>
            /// No recovery file is present; a new measurement may begin.
            /// </summary>
            NoRecovery,

            /// <summary>
            /// Recovery file is present; measurements have been recovered.
            /// </summary>
            Recovery,

            /// <summary>
            /// Recovery file is present but the channel count did not match.
            /// </summary>
            ChannelMismatch,

            /// <summary>
            /// Recovery file is corrupted and cannot be used.
            /// </summary>
            Corruption
        }

        /// <summary>
        /// Status of the recovery file's retrieval.
        /// </summary>
        public RecoveryStatus Status { get; private set; }

        /// <summary>
        /// Zero-based channel to be calibrated.
        /// </summary>
        public int Channel { get; private set; }

        /// <summary>
        /// All the channels have been measured.
        /// </summary>
        public bool Done { get; private set; }

        /// <summary>
        /// A measurement is being carried out in a near field position.
        /// </summary>
        public bool NearField { get; private set; } = true;

        /// <summary>
        /// Additional text containing the state of the system's recovery.
        /// </summary>
        public string StatusText
        {
            get
            {
                return Status switch
                {
                    RecoveryStatus.Recovery => Locale.Active.Recovery,
                    RecoveryStatus.ChannelMismatch => Locale.Active.ChannelMismatch,
                    RecoveryStatus.Corruption => Locale.Active.Corruption,
                    _ => null,
                };
            }
        }

        /// <summary>
        /// Saved curves in the near field position.
        /// </summary>
        Equalizer[] nearField;

        /// <summary>
        /// Saved curves in the main listening point.
        /// </summary>
        Equalizer[] mainListeningPoint;

        bool remeasuring;

        /// <summary>
        /// Stores the channel count of the measurement in progress; a recovery is only valid for
        /// the same count.
        /// </summary>
        const string channelCountFile = "recovery_channels.txt";
        /// <summary>
        /// Near-field curves use indices 0..n-1 and listening-point curves use n..2n-1, as built in
        /// GetFilePath.
        /// </summary>
        const string channelFile = "recovery_{0}.txt";

        /// <summary>
        /// Initialize an object for a measurement set.
        /// </summary>
        /// <param name="channelCount">Channels to be measured.</param>
        /// <param name="loading">Loading a previous measurement set instead of a fresh one.</param>
        public RecoverableMeasurement(int channelCount, bool loading)
        {
            // Only the channel count is traced, not the loading flag.
            using var tracer = new Tracer.Function(channelCount);

            nearField = new Equalizer[channelCount];
            mainListeningPoint = new Equalizer[channelCount];
            string channelCountFileName = Path.Combine(Application.persistentDataPath, channelCountFile);

            if (!File.Exists(channelCountFileName))
            {
                // With no count file, a fresh session starts and records its channel count for
                // later recovery.
                File.WriteAllText(channelCountFileName, channelCount.ToString());
                Status = RecoveryStatus.NoRecovery;
                return;
            }

            if (!int.TryParse(File.ReadAllText(channelCountFileName), out int readChannelCount))
            {
                Status = RecoveryStatus.Corruption;
                // A count that cannot be parsed makes the whole set unusable, so all recovery
                // files are deleted.
                Cleanup();
                return;
            }

            if (channelCount != readChannelCount)
            {
                // Files are kept on a mismatch, so the existing session is not lost.
                Status = RecoveryStatus.ChannelMismatch;
                return;
            }

            try
            {
                for (int i = 0; i < channelCount; ++i)
                {
                    // Reads in measuring order: near field, then listening point. The first
                    // missing file throws and stops the loop, leaving Channel and NearField at the
                    // next unmeasured step. A missing near-field file with its listening-point file
                    // present is a screen LFE's step that Store skips, not the end of the recovery.
                    if (File.Exists(GetFilePath(i, true)) || !File.Exists(GetFilePath(i, false)))
                        nearField[i] = EQGenerator.FromCalibrationFile(GetFilePath(i, true));
                    // Advanced in the middle of the loop so a throw on the listening-point read
                    // leaves NearField false, meaning only that position remains.
                    NearField = false;
                    mainListeningPoint[i] = EQGenerator.FromCalibrationFile(GetFilePath(i, false));
                    NearField = true;
                    ++Channel;
                }

                Done = true;
            }
            catch { } // Exception caught: Available data has been read.

            // A complete set that is recovered for a new measurement rather than loaded reopens
            // the final listening-point step, so Store can write again.
            if (Channel == nearField.Length && !loading)
            {
                --Channel;
                NearField = false;
                Done = false;
            }

            // Counts as a recovery only if at least the first near-field curve was read.
            Status = nearField[0] != null ? RecoveryStatus.Recovery : RecoveryStatus.NoRecovery;
        }

        /// <summary>
        /// Delete a file if it exists.
        /// </summary>
        /// <param name="path">File to delete.</param>
        static void DeleteIfExists(string path)
        {
            using var tracer = new Tracer.Function(path);

            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// Store a measurement to potentially recover in case of an app crash.
        /// </summary>
        public void Store(Equalizer result, ReferenceChannel[] channels)
        {
            using var tracer = new Tracer.Function(result);

            // Written to disk before the state advances, so a crash never skips an unsaved step.
            result.Export(GetFilePath(Channel, NearField), 0);

            if (NearField)
                nearField[Channel] = result;
            else
                mainListeningPoint[Channel] = result;

            // Each channel is measured near field first and then at the listening point.
            if (NearField)
                NearField = false;
            else
            {
                NearField = true;
                ++Channel;
                // While remeasuring, one finished channel completes the session.
                Done = remeasuring || Channel == nearField.Length;

                // A screen LFE channel skips the near-field step, unless it is the only channel or
                // the last one has been passed.
                if (channels.Length != 1 && Channel != channels.Length && channels[Channel] == ReferenceChannel.ScreenLFE)
                    NearField = false;
            }
        }

        /// <summary>
        /// Go back to the last unmeasured channel.
        /// </summary>
        /// <param name="channels">All available reference channels.</param>
        /// <returns>Rewind is possible.</returns>
        public bool Forget(ReferenceChannel[] channels)
        {
            using var tracer = new Tracer.Function();

            // At the very first step there is nothing to rewind.
            if (Channel == 0 && NearField)
                return false;

            if (NearField)
            {
                --Channel;
                // Goes back to the listening-point step of the previous channel.
                NearField = false;
            }
            else if (channels[Channel] == ReferenceChannel.ScreenLFE && Channel != 0)
                --Channel;
            else
                NearField = true;

            Done = false;
            return true;
        }

        /// <summary>
        /// Get the final calibration data.
        /// </summary>
        /// <param name="channels">All available reference channels.</param>
        /// <param name="calibrationState">Allow equalization offset correction.</param>
        public TargetCurveGenerator[] GetGenerators(ReferenceChannel[] channels, bool calibrationState)
        {
            using var tracer = new Tracer.Function(channels, calibrationState);

            var roomCurves = new TargetCurveGenerator[nearField.Length];

            for (int i = 0; i < nearField.Length; ++i)
            {
                Equalizer nearField = this.nearField[i];

                // A channel without a near-field curve, such as a skipped screen LFE, gets the RMS
                // average of the near-field curves of all non-LFE channels.
                if (nearField == null)
                {
                    nearField = EQGenerator.AverageRMS(this.nearField
                        .Where((x, index) => channels[index] != ReferenceChannel.ScreenLFE).ToArray());
                }

                roomCurves[i] = new TargetCurveGenerator(channels[i], nearField, mainListeningPoint[i])
                {
                    Calibrated = calibrationState
                };
            }

            return roomCurves;
        }

        /// <summary>
        /// Destroy the recovery files if they exist.
        /// </summary>
        public void Cleanup()
        {
            using var tracer = new Tracer.Function();

            DeleteIfExists(Path.Combine(Application.persistentDataPath, channelCountFile));

            for (int i = 0; i < nearField.Length; ++i)
            {
                DeleteIfExists(GetFilePath(i, true));
                DeleteIfExists(GetFilePath(i, false));
            }
        }

        /// <summary>
        /// Remeasure a channel in the recovered state.
        /// </summary>
        /// <param name="roomCurves">Calibration enumerators.</param>
        /// <param name="channels">Measured reference channels.</param>
        /// <param name="channel">Channel to re-record.</param>
        public void Remeasure(TargetCurveGenerator[] roomCurves, ref ReferenceChannel[] channels,
            ReferenceChannel channel)
        {
            // Reloads the curves from the generators so that a remeasurement replaces only one
            // channel's data.
            nearField = (from x in roomCurves select x.NearField).ToArray();
            mainListeningPoint = (from x in roomCurves select x.MainListeningPoint).ToArray();
            // Screen LFE starts at the listening point, unless it is the only channel.
            NearField = channel != ReferenceChannel.ScreenLFE ||
                        (channels.Length <= 1 && channels[0] == ReferenceChannel.ScreenLFE);
            Done = false;
            Status = RecoveryStatus.NoRecovery;

            for (int i = 0; i < channels.Length; ++i)
            {
                if (channels[i] == channel)
                {
                    // If the channel is already in the set, only its index is remeasured, and
                    // Store then ends the session.
                    Channel = i;
                    remeasuring = true;
                    return;
                }
            }

            // If the channel is new, it is appended and the curve arrays grow to match, passing
            // the longer channel list back through ref.
            Channel = channels.Length;
            Array.Resize(ref channels, Channel + 1);
            channels[Channel] = channel;
            Array.Resize(ref nearField, channels.Length);
            Array.Resize(ref mainListeningPoint, channels.Length);
        }

        string GetFilePath(int channel, bool nearField)
        {
            using var tracer = new Tracer.Function(channel, nearField);

            // Depends on the current length of nearField, so file names move if the arrays are
            // resized.
            return Path.Combine(Application.persistentDataPath, string.Format(channelFile,
                nearField ? channel : channel + this.nearField.Length));
        }
    }
}
