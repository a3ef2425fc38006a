using Cavern.Format.FilterSet;

namespace PelroTix.Process
{
    /// <summary>
    /// An export target with how its filters are handed to the user.
    /// </summary>
    public class TargetDevice
    {
        /// <summary>
        /// The filter set format of the target.
        /// </summary>
        public FilterSetTarget device;
        /// <summary>
        /// The target of this app, or <see cref="PelroTixTarget.None"/> when <see cref="device"/> alone is the target.
        /// </summary>
        public PelroTixTarget mbTarget;
        /// <summary>
        /// The filters are typed in by hand, so they are shown as text instead of saved.
        /// </summary>
        public bool manual;
        /// <summary>
        /// The target aligns the channels' levels itself.
        /// </summary>
        public bool selfCalibrating;
    }
}
