using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Cavern.Channels;
using Cavern.QuickEQ.Equalization;
using LorbeRen.Unity;

namespace PelroTix.Persistence
{
    /// <summary>
    /// Saves and loads whole measurements as plain text files.
    /// </summary>
    public static class MeasurementFile
    {
        /// <summary>
        /// Saves each channel's channel, flags and curves, and its filter when it has one.
        /// </summary>
        public static void Save(TargetCurveGenerator[] roomCurves, string path)
        {
            using var tracer = new Tracer.Function(path);

            // File layout: a channel count line, then for each channel a header line of "channel
            // calibrated upfiring hasFilter" with 0/1 flags. The near-field curve, the main
            // listening point curve and, only when the last flag is 1, the filter curve follow it.
            var result = new StringBuilder().AppendLine(roomCurves.Length.ToString());
            foreach (TargetCurveGenerator curves in roomCurves)
            {
                // The channel is written by its enum name and read back with Enum.Parse, so
                // renaming a ReferenceChannel member makes older files unreadable.
                result.AppendLine($"{curves.Channel} {(curves.Calibrated ? 1 : 0)} {(curves.Upfiring ? 1 : 0)} {(curves.Filter != null ? 1 : 0)}");
                Append(result, curves.NearField);
                Append(result, curves.MainListeningPoint);
                if (curves.Filter != null)
                    Append(result, curves.Filter);
            }
            File.WriteAllText(path, result.ToString());
        }

        /// <summary>
        /// Loads a measurement saved by <see cref="Save"/>.
        /// </summary>
        /// <exception cref="FormatException">The file is not a measurement.</exception>
        public static TargetCurveGenerator[] Read(string path)
        {
            using var tracer = new Tracer.Function(path);

            using var reader = new StreamReader(path);
            var roomCurves = new TargetCurveGenerator[int.Parse(reader.ReadLine())];
            for (int i = 0; i < roomCurves.Length; i++)
            {
                string[] header = reader.ReadLine().Split(' ');
                // C# evaluates arguments left to right, so the near-field curve is read before the
                // main listening point, matching the order Save writes them.
                roomCurves[i] = new TargetCurveGenerator(Enum.Parse<ReferenceChannel>(header[0]), ReadCurve(reader), ReadCurve(reader))
                {
                    Calibrated = header[1] == "1",
                    Upfiring = header[2] == "1",
                    Filter = header[3] == "1" ? ReadCurve(reader) : null
                };
            }
            return roomCurves;
        }

        static void Append(StringBuilder result, Equalizer curve)
        {
            // A curve an unfinished measurement doesn't have is saved with no bands
            IReadOnlyList<Band> bands = curve?.Bands ?? new Band[0];
            result.AppendLine(bands.Count.ToString());
            foreach (Band band in bands)
                result.AppendLine(band.Frequency.ToString(CultureInfo.InvariantCulture) + ' ' + band.Gain.ToString(CultureInfo.InvariantCulture));
        }

        static Equalizer ReadCurve(StreamReader reader)
        {
            var bands = new List<Band>(int.Parse(reader.ReadLine()));
            for (int i = bands.Capacity; i > 0; i--)
            {
                string[] band = reader.ReadLine().Split(' ');
                bands.Add(new Band(double.Parse(band[0], CultureInfo.InvariantCulture), double.Parse(band[1], CultureInfo.InvariantCulture)));
            }
            return new Equalizer(bands, true);
        }
    }
}
