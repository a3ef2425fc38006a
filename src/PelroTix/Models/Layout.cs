using Cavern.Channels;
using PelroTix.Language;

namespace PelroTix.Models
{
    /// <summary>
    /// A named speaker layout with its channels in measurement order.
    /// </summary>
    public class Layout
    {
        /// <summary>
        /// Display name of the layout, also saved as the selected layout's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The channels of the layout in measurement order.
        /// </summary>
        public ReferenceChannel[] Channels { get; }

        /// <summary>
        /// The preset layouts offered for selection.
        /// </summary>
        public static Layout[] Layouts { get; set; }

        /// <summary>
        /// The layout used when a saved layout name is not found.
        /// </summary>
        public static Layout DefaultLayout { get; set; }

        /// <summary>
        /// The locale the layout list was last built with.
        /// </summary>
        static ILocale lastLocale;

        /// <summary>
        /// The list is built before any locale is read.
        /// </summary>
        static Layout() => SetupLayouts(Locale.Active);

        /// <summary>
        /// Creates a named layout.
        /// </summary>
        public Layout(string name, ReferenceChannel[] channels)
        {
            Name = name;
            Channels = channels;
        }

        /// <summary>
        /// Builds the translated layout list, only when the locale differs from the last one, so a replaced list is kept.
        /// </summary>
        public static void SetupLayouts(ILocale locale)
        {
            if (locale == lastLocale)
                return;
            lastLocale = locale;

            ReferenceChannel[] front = { ReferenceChannel.TopFrontLeft, ReferenceChannel.TopFrontRight },
                side = { ReferenceChannel.TopSideLeft, ReferenceChannel.TopSideRight },
                rear = { ReferenceChannel.TopRearLeft, ReferenceChannel.TopRearRight },
                s51 = { ReferenceChannel.FrontLeft, ReferenceChannel.FrontRight, ReferenceChannel.FrontCenter,
                    ReferenceChannel.ScreenLFE, ReferenceChannel.SideLeft, ReferenceChannel.SideRight },
                s71 = [.. s51, ReferenceChannel.RearLeft, ReferenceChannel.RearRight],
                s91 = [.. s71, ReferenceChannel.WideLeft, ReferenceChannel.WideRight];
            Layouts = new[]
            {
                new Layout(locale.Stereo, new[] { ReferenceChannel.FrontLeft, ReferenceChannel.FrontRight }),
                new Layout(locale.Quadro, new[] { ReferenceChannel.FrontLeft, ReferenceChannel.FrontRight,
                    ReferenceChannel.SideLeft, ReferenceChannel.SideRight }),
                new Layout(locale.Surround51, s51),
                new Layout(locale.Surround512Front, [.. s51, .. front]),
                new Layout(locale.Surround512Side, [.. s51, .. side]),
                new Layout(locale.Surround514, [.. s51, .. front, .. rear]),
                new Layout(locale.Surround516, [.. s51, .. front, .. side, .. rear]),
                new Layout(locale.Surround71, s71),
                new Layout(locale.Surround712Front, [.. s71, .. front]),
                new Layout(locale.Surround712Side, [.. s71, .. side]),
                new Layout(locale.Surround714, [.. s71, .. front, .. rear]),
                new Layout(locale.Surround716, [.. s71, .. front, .. side, .. rear]),
                new Layout(locale.Surround91, s91),
                new Layout(locale.Surround912Front, [.. s91, .. front]),
                new Layout(locale.Surround912Side, [.. s91, .. side]),
                new Layout(locale.Surround914, [.. s91, .. front, .. rear]),
                new Layout(locale.Surround916, [.. s91, .. front, .. side, .. rear]),
            };
            DefaultLayout = Layouts[2];
        }

        /// <summary>
        /// Gets the layout dropdown's index for a saved layout name: 0 for custom, the layouts from 1, then 128 channels.
        /// Unknown names give the default layout's index.
        /// </summary>
        public static int GetLayoutIndexByName(string name)
        {
            if (name == "custom")
                return 0;
            if (name == "128ch")
                return Layouts.Length + 1;
            for (int i = 0; i < Layouts.Length; i++)
                if (Layouts[i].Name == name)
                    return i + 1;
            return System.Array.IndexOf(Layouts, DefaultLayout) + 1;
        }

        /// <summary>
        /// Gets the display name of a channel, or the ordinal of its position when the channel is unknown.
        /// </summary>
        /// <param name="channel">The channel to name.</param>
        /// <param name="index">Zero-based position of the channel in its layout.</param>
        /// <param name="locale">Language of the name.</param>
        public static string GetDisplayName(ReferenceChannel channel, int index, ILocale locale) => channel switch
        {
            ReferenceChannel.FrontLeft => locale.FrontLeft,
            ReferenceChannel.FrontRight => locale.FrontRight,
            ReferenceChannel.FrontCenter => locale.FrontCenter,
            ReferenceChannel.ScreenLFE => locale.ScreenLFE,
            ReferenceChannel.SideLeft => locale.SideLeft,
            ReferenceChannel.SideRight => locale.SideRight,
            ReferenceChannel.RearLeft => locale.RearLeft,
            ReferenceChannel.RearRight => locale.RearRight,
            ReferenceChannel.WideLeft => locale.WideLeft,
            ReferenceChannel.WideRight => locale.WideRight,
            ReferenceChannel.TopFrontLeft => locale.TopFrontLeft,
            ReferenceChannel.TopFrontRight => locale.TopFrontRight,
            ReferenceChannel.TopFrontCenter => locale.TopFrontCenter,
            ReferenceChannel.TopSideLeft => locale.TopSideLeft,
            ReferenceChannel.TopSideRight => locale.TopSideRight,
            ReferenceChannel.TopRearLeft => locale.TopRearLeft,
            ReferenceChannel.TopRearRight => locale.TopRearRight,
            ReferenceChannel.GodsVoice => locale.GodsVoice,
            _ => locale.Nth(index + 1)
        };
    }
}
