/*
 * Supplies the texts of one language: Layout.SetupLayouts names its preset layouts with the
 * Surround properties, Layout.GetDisplayName names channels and falls back to Nth with a one-based
 * position, and FilterSetCreator builds export file names from channel names and postfixes. Layout
 * rebuilds its list only when a different ILocale instance is given.
 */
namespace PelroTix.Language
{
    /// <summary>
    /// The translated texts that layouts and filter exports use.
    /// </summary>
    public interface ILocale
    {
        /// <summary>
        /// Layout names become each preset's Name, so GetLayoutIndexByName finds a saved name only
        /// under the language it was saved in, and otherwise gives the default layout's index.
        /// </summary>
        string Stereo { get; }
        string Quadro { get; }
        string Surround51 { get; }
        string Surround512Front { get; }
        string Surround512Side { get; }
        string Surround514 { get; }
        string Surround516 { get; }
        string Surround71 { get; }
        string Surround712Front { get; }
        string Surround712Side { get; }
        string Surround714 { get; }
        string Surround716 { get; }
        string Surround91 { get; }
        string Surround912Front { get; }
        string Surround912Side { get; }
        string Surround914 { get; }
        string Surround916 { get; }
        /// <summary>
        /// Channel names also begin the .txt file names that FilterSetCreator writes.
        /// </summary>
        string FrontLeft { get; }
        string FrontRight { get; }
        string FrontCenter { get; }
        string ScreenLFE { get; }
        string WideLeft { get; }
        string WideRight { get; }
        string SideLeft { get; }
        string SideRight { get; }
        string RearLeft { get; }
        string RearRight { get; }
        string TopFrontLeft { get; }
        string TopFrontRight { get; }
        string TopSideLeft { get; }
        string TopSideRight { get; }
        string TopRearLeft { get; }
        string TopRearRight { get; }
        string TopFrontCenter { get; }
        string GodsVoice { get; }

        /// <summary>
        /// Postfixes are appended to a channel name with no separator, as FrontLeft plus
        /// CorrectionPostfix plus ".txt"; RoomAverage names the room average file alone.
        /// </summary>
        string CorrectionPostfix { get; }
        string NearfieldPostfix { get; }
        string MLPPostfix { get; }
        string RoomCurvePostfix { get; }
        string RoomAverage { get; }
        string OnAxisPostfix { get; }
        string InRoomPostfix { get; }
        string InRoomDIPostfix { get; }
        string GlobalTarget { get; }

        /// <summary>
        /// The ordinal of <paramref name="n"/>.
        /// </summary>
        string Nth(int n);
    }
}
