namespace PelroTix.Process
{
    /// <summary>
    /// How the channels' corrections relate to each other.
    /// </summary>
    public enum FilterGenerationMode
    {
        /// <summary>
        /// Each channel gets its own correction.
        /// </summary>
        perChannel,
        /// <summary>
        /// Each correction is leveled to the room average.
        /// </summary>
        unifiedSoundField,
        /// <summary>
        /// Every channel gets the average of the corrections.
        /// </summary>
        trueGlobal
    }
}
