using System;
using System.Linq;

using PelroTix.Process;

using Locale = PelroTix.Language.Locale;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// Target device list with target choices sorted by their names.
    /// </summary>
    public class SortedTargetDeviceList
    {
        /// <summary>
        /// All the targets. Item1 is the text and Item2 is the target.
        /// </summary>
        public readonly (string, TargetDevice)[] Targets;

        /// <summary>
        /// Creates a list of all targets.
        /// </summary>
        /// <param name="handler">Source for the targets.</param>
        public SortedTargetDeviceList(FilterSetHandling handler)
        {
            // Pairs each target with its localized display name so the tuples sort by that text.
            Targets = (from x in
                          handler.Targets
                      let representation = Language.FilterSetTargetToString.Convert(x.device, x.mbTarget)
                      select (representation, x)).ToArray();

            // Tuples compare by their first item, the display name, first. Equal names fall back
            // to comparing the TargetDevice.
            Array.Sort(Targets);
        }
    }
}
