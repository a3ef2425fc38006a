using Cavern.QuickEQ.Equalization;

using LorbeRen.Unity;

namespace PelroTix.Persistence
{
    /// <summary>
    /// Downloads the calibration files of miniDSP UMIK microphones from the server.
    /// </summary>
    public static class UMIK
    {
        /// <summary>
        /// Downloads and parses the 0° calibration file of a UMIK microphone.
        /// Throws when the file can't be downloaded or has no bands.
        /// </summary>
        /// <param name="serial">The microphone's serial number.</param>
        public static Equalizer Get0DegCalibration(int serial)
        {
            using var tracer = new Tracer.Function(serial);

            Equalizer result = EQGenerator.FromCalibration(UserHandling.Get("umik.php?serial=" + serial));
            if (result.Bands.Count == 0)
                throw new System.IO.InvalidDataException($"The calibration file of serial {serial} has no bands.");
            return result;
        }
    }
}
