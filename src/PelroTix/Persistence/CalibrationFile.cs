using System.IO;

using UnityEngine;

using Cavern.QuickEQ.Equalization;

using LorbeRen.Unity;

namespace PelroTix.Persistence
{
    /// <summary>
    /// Save calibration files to the app's data folder.
    /// </summary>
    public static class CalibrationFile
    {
        const string calFileName = "cal.txt";

        /// <summary>
        /// Saved calibration exists in the app's data folder.
        /// </summary>
        public static bool CalibrationFileExists
        {
            get
            {
                using var tracer = new Tracer.Function();

                return File.Exists(Path.Combine(Application.persistentDataPath, calFileName));
            }
        }

        /// <summary>
        /// Load previously saved calibration files.
        /// </summary>
        public static (string, Equalizer) LoadCalibrationFile()
        {
            using var tracer = new Tracer.Function();

            string path = Path.Combine(Application.persistentDataPath, calFileName);

            // Every failure, including a missing file, gives the default tuple with a null name
            // and null equalizer, so callers check for null.
            if (!File.Exists(path)) return default;

            try
            {
                var lines = File.ReadAllLines(path);
                var file = EQGenerator.FromCalibration(lines);
                // The first line is returned as the microphone name. A file that parses to no
                // bands counts as absent.
                return file.Bands.Count == 0 ? default : (lines[0], file);
            }
            catch { return default; }
        }

        /// <summary>
        /// Save calibration file.
        /// </summary>
        /// <param name="name">Microphone name.</param>
        /// <param name="source">Source calibration curve.</param>
        public static void SaveCalibrationFile(string name, Equalizer source)
        {
            using var tracer = new Tracer.Function();

            // The name is written into the exported file, which is why the first line is read back
            // as the name on load.
            source.Export(Path.Combine(Application.persistentDataPath, calFileName), 0, name);
        }

        /// <summary>
        /// Delete saved calibration file.
        /// </summary>
        public static void DeleteCalibrationFile()
        {
            using var tracer = new Tracer.Function();

            string path = Path.Combine(Application.persistentDataPath, calFileName);

            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
