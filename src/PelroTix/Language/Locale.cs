/*
 * Defines the contract every translation must meet: one abstract string property per piece of
 * user-facing text, plus an ordinal formatter. It also holds the active locale for the whole
 * process. Locale.Active builds an English instance on first read, and on every read passes the
 * locale to Layout.SetupLayouts so that layout names follow the language. GetEndpointError maps
 * server results to messages through Active, so it triggers that refresh as well. A property added
 * here has to be implemented by every subclass, English included, before the project compiles.
 */
using System;
using PelroTix.Models;

namespace PelroTix.Language
{
    /// <summary>
    /// Base class of all locales.
    /// </summary>
    public abstract class Locale : ILocale
    {
        /// <summary> Currently active locale. This object must not be changed </summary>
        private static Locale active;

        /// <summary> Currently active locale. </summary>
        public static Locale Active
        {
            // Creates the default lazily on first access; within this class active is only
            // assigned here, so each later read returns that same English object.
            get
            {
                // Defaults to English
                if (active == null)
                {
                    active = new English();
                }

                // Refresh layout list so translated names are shown
                Layout.SetupLayouts(active);
                // Layout.SetupLayouts has already run on every read, not only the first, so code
                // that reads Active several times in one call, as FilterSetTargetToString and
                // GetEndpointError do, runs the layout setup each time.
                return active;
            }
        }

        /// <summary>
        /// Every string a translation must supply; because they are abstract, a subclass that
        /// leaves one out fails to compile, so no locale can be missing an entry.
        /// </summary>
        public abstract string DefaultMic { get; }

        public abstract string SlideInError { get; }
        public abstract string ProcessError { get; }

        public abstract string MBM { get; }

        public abstract string ProgressPercentage { get; }

        /// <summary>
        /// Layout names, which reach the layout list through the Layout.SetupLayouts call in
        /// Active.
        /// </summary>
        public abstract string Custom { get; }
        public abstract string MassivelyMultichannel { get; }
        public abstract string Stereo { get; }
        public abstract string Quadro { get; }
        public abstract string Surround51 { get; }
        public abstract string Surround512Front { get; }
        public abstract string Surround512Side { get; }
        public abstract string Surround514 { get; }
        public abstract string Surround516 { get; }
        public abstract string Surround71 { get; }
        public abstract string Surround712Front { get; }
        public abstract string Surround712Side { get; }
        public abstract string Surround714 { get; }
        public abstract string Surround716 { get; }
        public abstract string Surround91 { get; }
        public abstract string Surround912Front { get; }
        public abstract string Surround912Side { get; }
        public abstract string Surround914 { get; }
        public abstract string Surround916 { get; }
        public abstract string FrontLeft { get; }
        public abstract string FrontRight { get; }
        public abstract string FrontCenter { get; }
        public abstract string ScreenLFE { get; }
        public abstract string WideLeft { get; }
        public abstract string WideRight { get; }
        public abstract string SideLeft { get; }
        public abstract string SideRight { get; }
        public abstract string RearLeft { get; }
        public abstract string RearRight { get; }
        public abstract string TopFrontLeft { get; }
        public abstract string TopFrontRight { get; }
        public abstract string TopSideLeft { get; }
        public abstract string TopSideRight { get; }
        public abstract string TopRearLeft { get; }
        public abstract string TopRearRight { get; }
        public abstract string TopFrontCenter { get; }
        public abstract string GodsVoice { get; }

        /// <summary>
        /// Several of these are format patterns, so each implementation has to keep the same
        /// numbered items as English for callers formatting them to work.
        /// </summary>
        public abstract string NoChannels { get; }
        public abstract string SingularChannel { get; }
        public abstract string PluralChannels { get; }

        public abstract string ActiveCal { get; }
        public abstract string CalFiles { get; }
        public abstract string PermissionError { get; }
        public abstract string ActiveMic { get; }

        public abstract string Authenticating { get; }
        public abstract string EmptyName { get; }
        public abstract string EmptyFields { get; }
        public abstract string InvalidUsername { get; }
        public abstract string WrongPassword { get; }
        public abstract string ServerError { get; }
        public abstract string ConnectionError { get; }
        public abstract string SendingEmail { get; }
        public abstract string SentEmail { get; }
        public abstract string EmptyAny { get; }
        public abstract string PasswordsDontMatch { get; }

        public abstract string SelectMeasurement { get; }
        public abstract string ExternalMBM { get; }

        public abstract string TracesFound { get; }
        public abstract string UmikFormatError { get; }
        public abstract string UmikConnectionError { get; }

        public abstract string NextChannel { get; }
        public abstract string MeasurementDone { get; }
        public abstract string NearField { get; }
        public abstract string MainListeningPosition { get; }
        public abstract string NearFieldProgress { get; }
        public abstract string MainListeningPositionProgress { get; }
        public abstract string StopMeasuring { get; }

        /// <summary>
        /// Server result messages picked by GetEndpointError below.
        /// </summary>
        public abstract string LoginError { get; }
        public abstract string DataError { get; }
        public abstract string ResultError { get; }
        public abstract string OldVersion { get; }
        public abstract string RateLimit { get; }
        public abstract string Banned { get; }

        public abstract string Recovery { get; }
        public abstract string ChannelMismatch { get; }
        public abstract string Corruption { get; }

        /// <summary>
        /// Export target labels read by FilterSetTargetToString.
        /// </summary>
        public abstract string Generic { get; }
        public abstract string Convolution { get; }
        public abstract string Multiband10 { get; }
        public abstract string Multiband31 { get; }
        public abstract string Full { get; }
        public abstract string Half { get; }

        public abstract string CorrectionPostfix { get; }
        public abstract string NearfieldPostfix { get; }
        public abstract string MLPPostfix { get; }
        public abstract string RoomCurvePostfix { get; }
        public abstract string RoomAverage { get; }
        public abstract string OnAxisPostfix { get; }
        public abstract string InRoomPostfix { get; }
        public abstract string InRoomDIPostfix { get; }
        public abstract string GlobalTarget { get; }

        public abstract string Filters { get; }
        public abstract string Curves { get; }
        public abstract string StormAudio { get; }
        public abstract string Trinnov { get; }
        public abstract string MeasurementData { get; }
        public abstract string SpeakerResponse { get; }

        public abstract string Save { get; }
        public abstract string Delete { get; }
        public abstract string Saved { get; }
        public abstract string SavedTo { get; }

        public abstract string CalResult { get; }
        public abstract string GeneratingTargets { get; }
        public abstract string FilteringChannel { get; }
        public abstract string AligningChannel { get; }
        public abstract string WritingFiles { get; }

        public abstract string ChannelFilePrefix { get; }
        public abstract string ConfigFileName { get; }
        public abstract string LevelsFileName { get; }
        /// <summary>
        /// Formats n as an ordinal, such as 1st or 22nd in English; each language supplies its own
        /// suffix rules.
        /// </summary>
        public abstract string Nth(int n);

        /// <summary>
        /// Gets error string based on <paramref name="error"/> type.
        /// </summary>
        public static string GetEndpointError(UserHandlingResult error)
        {
            // Each named server result maps to its own message, and every value not listed falls
            // to ConnectionError. For example, WrongPassword yields the WrongPassword text of the
            // active locale. Each arm reads Active, so the call also refreshes the layout list.
            return error switch
            {
                UserHandlingResult.NameDoesNotExist => Active.InvalidUsername,
                UserHandlingResult.WrongPassword => Active.WrongPassword,
                UserHandlingResult.AccountDataCorruption => Active.LoginError,
                UserHandlingResult.DataCorruption => Active.DataError,
                UserHandlingResult.ResultCorruption => Active.ResultError,
                UserHandlingResult.InternalServerError => Active.ServerError,
                UserHandlingResult.VersionMismatch => Active.OldVersion,
                UserHandlingResult.RateLimit => Active.RateLimit,
                UserHandlingResult.Ban => Active.Banned,
                _ => Active.ConnectionError
            };
        }
    }
}
