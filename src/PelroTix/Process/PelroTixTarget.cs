namespace PelroTix.Process
{
    /// <summary>
    /// Export targets of this app beside the filter set targets.
    /// </summary>
    public enum PelroTixTarget
    {
        /// <summary>
        /// The target is the filter set target alone.
        /// </summary>
        None,
        Multiband10,
        Monolith,
        Trinnov,
        MeasurementData,
        SpeakerResponse,
        /// <summary>
        /// The saved measurement file.
        /// </summary>
        MobileMeasurement,
        AVR_REW,
        AVR_REWOnline
    }
}
