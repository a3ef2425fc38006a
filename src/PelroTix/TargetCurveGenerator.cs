using System.Collections.Generic;
using System.Linq;
using Cavern.Channels;
using Cavern.QuickEQ.Equalization;
using static LorbeRen.Unity.Tracer;

namespace PelroTix
{
    /// <summary>
    /// The measured curves of a channel and the correction the server made from them.
    /// </summary>
    public class TargetCurveGenerator
    {
        /// <summary>
        /// The measured channel.
        /// </summary>
        public ReferenceChannel Channel { get; }

        /// <summary>
        /// The curve measured close to the speaker.
        /// </summary>
        public Equalizer NearField { get; }

        /// <summary>
        /// The curve measured at the main listening point.
        /// </summary>
        public Equalizer MainListeningPoint { get; }

        /// <summary>
        /// The microphone was calibrated for the measurement.
        /// </summary>
        public bool Calibrated { get; set; }

        /// <summary>
        /// The speaker is an upfiring height speaker.
        /// </summary>
        public bool Upfiring { get; set; }

        /// <summary>
        /// The correction of the channel, null until it was processed.
        /// </summary>
        public Equalizer Filter { get; set; }

        /// <summary>
        /// Holds the measured curves of a channel.
        /// </summary>
        public TargetCurveGenerator(ReferenceChannel channel, Equalizer nearField, Equalizer mainListeningPoint)
        {
            Channel = channel;
            NearField = nearField;
            MainListeningPoint = mainListeningPoint;
        }

        /// <summary>
        /// Sends the curves to the server and sets <see cref="Filter"/> from its answer.
        /// </summary>
        public UserHandlingResult ProcessOnServer(string username, string password)
        {
            using Function f = new Function(Channel);
            UserHandlingResult result = UserHandling.Request("process.php", new Dictionary<string, string>
            {
                ["email"] = username,
                ["password"] = password,
                ["channel"] = Channel.ToString(),
                ["nearField"] = NearField.ExportToText(),
                ["mainListeningPoint"] = MainListeningPoint.ExportToText()
            }, out string answer);
            if (result != UserHandlingResult.OK)
                return result;
            // The answer after the result line is the correction as "freq gain" lines.
            Equalizer filter = EQGenerator.FromCalibration(answer);
            if (filter.Bands.Count == 0)
                return UserHandlingResult.ResultCorruption;
            Filter = filter;
            return result;
        }
    }

    /// <summary>
    /// Operations on a whole measurement.
    /// </summary>
    public static class TargetCurveGeneratorExtensions
    {
        /// <summary>
        /// Marks the height channels upfiring by the mask bits 32 (top fronts), 64 (top sides) and 128 (top rears).
        /// </summary>
        public static void SetUpfirings(this TargetCurveGenerator[] roomCurves, int mask)
        {
            for (int i = 0; i < roomCurves.Length; i++)
            {
                roomCurves[i].Upfiring = roomCurves[i].Channel switch
                {
                    ReferenceChannel.TopFrontLeft or ReferenceChannel.TopFrontRight => (mask & 32) != 0,
                    ReferenceChannel.TopSideLeft or ReferenceChannel.TopSideRight => (mask & 64) != 0,
                    ReferenceChannel.TopRearLeft or ReferenceChannel.TopRearRight => (mask & 128) != 0,
                    _ => false
                };
            }
        }

        /// <summary>
        /// The channels that are neither height channels nor the LFE.
        /// </summary>
        public static TargetCurveGenerator[] GetBaseLayer(this TargetCurveGenerator[] roomCurves) =>
            roomCurves.Where(x => x.Channel switch
            {
                ReferenceChannel.ScreenLFE or ReferenceChannel.TopFrontLeft or ReferenceChannel.TopFrontRight or
                ReferenceChannel.TopFrontCenter or ReferenceChannel.TopSideLeft or ReferenceChannel.TopSideRight or
                ReferenceChannel.TopRearLeft or ReferenceChannel.TopRearRight or ReferenceChannel.GodsVoice => false,
                _ => true
            }).ToArray();

        /// <summary>
        /// The RMS average of the base layer's curves at the main listening point, leveled to 0 dB in 200–2000 Hz.
        /// </summary>
        public static Equalizer GetRoomAverage(this TargetCurveGenerator[] roomCurves)
        {
            Equalizer average = EQGenerator.AverageRMS(roomCurves.GetBaseLayer().Select(x => x.MainListeningPoint).ToArray());
            average.Offset(-average.GetAverageLevel(200, 2000));
            return average;
        }
    }
}
