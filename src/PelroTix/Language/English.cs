/*
 * Supplies the English text for every string the Locale base requires, each as a fixed
 * expression-bodied property, plus an ordinal-number formatter. A second static class turns a
 * filter target and a PelroTix target into a display label. Locale.Active creates this class when
 * no locale has been set, so these are the strings shown by default. Several strings are format
 * patterns or fragments meant to be joined to other text, so their placeholders, leading spaces
 * and articles have to be kept by anyone editing them.
 */
using PelroTix.Process;

namespace PelroTix.Language
{
    /// <summary>
    /// Provides support for English.
    /// </summary>
    public class English : Locale
    {
        public override string DefaultMic { get => "System default"; }

        /// <summary>
        /// Generic failure messages: SlideInError for a screen that failed to set up, ProcessError
        /// for a failed operation. Both are complete sentences with no format items, so callers can
        /// show them as they are.
        /// </summary>
        public override string SlideInError { get => "An error has happened while initializing this screen. The application might not work as expected."; }
        public override string ProcessError { get => "An error has happened while performing this operation."; }

        /// <summary>
        /// FilterSetTargetToString also returns this text for the MobileMeasurement target, so
        /// changing it renames that export option too.
        /// </summary>
        public override string MBM { get => "PelroTix Measurement"; }

        /// <summary>
        /// Starts with the percent sign and no space, so the caller has to put the number directly
        /// in front of it.
        /// </summary>
        public override string ProgressPercentage { get => "% Complete"; }

        /// <summary>
        /// Layout names. Locale.Active passes the active locale to Layout.SetupLayouts on every
        /// read, which is how these strings reach the layout list; Custom is the entry for a layout
        /// not taken from the presets.
        /// </summary>
        public override string Custom { get => "Custom"; }
        public override string MassivelyMultichannel { get => "128 Channels"; }
        public override string Stereo { get => "Stereo"; }
        public override string Quadro { get => "Quadro"; }
        public override string Surround51 { get => "5.1"; }
        public override string Surround512Front { get => "5.1.2 Front Height"; }
        public override string Surround512Side { get => "5.1.2 Middle Height"; }
        public override string Surround514 { get => "5.1.4"; }
        public override string Surround516 { get => "5.1.6"; }
        public override string Surround71 { get => "7.1"; }
        public override string Surround712Front { get => "7.1.2 Front Height"; }
        public override string Surround712Side { get => "7.1.2 Middle Height"; }
        public override string Surround714 { get => "7.1.4"; }
        public override string Surround716 { get => "7.1.6"; }
        public override string Surround91 { get => "9.1"; }
        public override string Surround912Front { get => "9.1.2 Front Height"; }
        public override string Surround912Side { get => "9.1.2 Side Height"; }
        public override string Surround914 { get => "9.1.4"; }
        public override string Surround916 { get => "9.1.6"; }
        /// <summary>
        /// Speaker position names; overhead positions use Height in their names, and GodsVoice is
        /// shown as Top Surround.
        /// </summary>
        public override string FrontLeft { get => "Front Left"; }
        public override string FrontRight { get => "Front Right"; }
        public override string FrontCenter { get => "Center"; }
        public override string ScreenLFE { get => "LFE"; }
        public override string WideLeft { get => "Front Wide Left"; }
        public override string WideRight { get => "Front Wide Right"; }
        public override string SideLeft { get => "Surround Left"; }
        public override string SideRight { get => "Surround Right"; }
        public override string RearLeft { get => "Surround Back Left"; }
        public override string RearRight { get => "Surround Back Right"; }
        public override string TopFrontLeft { get => "Front Height Left"; }
        public override string TopFrontRight { get => "Front Height Right"; }
        public override string TopSideLeft { get => "Middle Height Left"; }
        public override string TopSideRight { get => "Middle Height Right"; }
        public override string TopRearLeft { get => "Rear Height Left"; }
        public override string TopRearRight { get => "Rear Height Right"; }
        public override string TopFrontCenter { get => "Center Height"; }
        public override string GodsVoice { get => "Top Surround"; }

        /// <summary>
        /// SingularChannel already spells out one channel, while PluralChannels needs the count in
        /// its {0} item, so a caller has to choose between them by count; NoChannels asks for at
        /// least one.
        /// </summary>
        public override string NoChannels { get => "Please select at least one channel."; }
        public override string SingularChannel { get => "1 channel"; }
        public override string PluralChannels { get => "{0} channels"; }

        public override string ActiveCal { get => "Calibration"; }
        public override string CalFiles { get => "Calibration files"; }
        public override string PermissionError { get => "Please give Microphone permissions to this app."; }
        public override string ActiveMic { get => "Active microphone"; }

        /// <summary>
        /// Account messages: the Empty ones report unfilled input fields, and the rest report
        /// login, server, connection and password reset outcomes.
        /// </summary>
        public override string Authenticating { get => "Authenticating..."; }
        public override string EmptyName { get => "Please fill the email field."; }
        public override string EmptyFields { get => "Please fill both the email and the password fields."; }
        public override string InvalidUsername { get => "The email you entered does not exist."; }
        public override string WrongPassword { get => "The password you entered is invalid."; }
        public override string ServerError { get => "An error has happened on the server."; }
        public override string ConnectionError { get => "An error has happened while trying to reach the server."; }
        public override string SendingEmail { get => "Sending the password reset email..."; }
        public override string SentEmail { get => "A password reset email has been sent to your mailbox."; }
        public override string EmptyAny { get => "Please fill all fields."; }
        public override string PasswordsDontMatch { get => "The new passwords don't match."; }

        public override string SelectMeasurement { get => "Select a measurement..."; }
        public override string ExternalMBM { get => "Open from file..."; }

        /// <summary>
        /// UmikFormatError covers a serial number that fails the format check, and
        /// UmikConnectionError a failed server lookup, which points the user to loading calibration
        /// files by hand.
        /// </summary>
        public override string TracesFound { get => "Manually created log files were found. Do you want to send them?"; }
        public override string UmikFormatError { get => "The serial number entered is invalid."; }
        public override string UmikConnectionError { get => "There was an error connecting to the server. Please try again or load the calibration files manually."; }

        /// <summary>
        /// Takes two format items: {0} says which channel to play on, and {1} the kind of
        /// measurement. NearField and MainListeningPosition carry their own article so either one
        /// reads as a sentence in that slot; a translation must keep both items.
        /// </summary>
        public override string NextChannel { get => "Play pink noise on the {0} channel and take {1} measurement."; }
        public override string MeasurementDone { get => "Continue to the next measurement or redo the prior measurment."; }
        public override string NearField { get => "a nearfield"; }
        public override string MainListeningPosition { get => "an MLP"; }
        public override string NearFieldProgress { get => "Nearfield Measurement"; }
        public override string MainListeningPositionProgress { get => "MLP Measurement"; }
        public override string StopMeasuring { get => "Stop Measuring"; }

        /// <summary>
        /// Texts returned by Locale.GetEndpointError for the matching server results; the 12 hour
        /// wait in RateLimit is part of the text itself, not a computed value.
        /// </summary>
        public override string LoginError { get => "The login credentials have became invalid since you've entered them. Please restart the application."; }
        public override string DataError { get => "The data sent to the server was corrupt. This might have been a network error, please try again."; }
        public override string ResultError { get => "The data received from the server was corrupt. This might have been a network error, please try again."; }
        public override string OldVersion { get => "You are using an old version that is not supported anymore by the server. Please update the application."; }
        public override string RateLimit { get => "This account has performed too many measurements. The servers need a little rest, please retry in 12 hours."; }
        public override string Banned { get => "This account is banned for multiple rate limit violations."; }

        /// <summary>
        /// Messages for restoring an interrupted measurement: one for a successful restore, and two
        /// for the cases where the saved state can't be reused, a changed channel layout or
        /// corrupted files.
        /// </summary>
        public override string Recovery { get => "The previous measurement was unexpectedly stopped and now it's recovered. You can continue where you left off, or press Back until the measurement is reset."; }
        public override string ChannelMismatch { get => "The previous measurement was unexpectedly stopped, but can't be recovered because the channel layout is now different."; }
        public override string Corruption { get => "The previous measurement was unexpectedly stopped, but can't be recovered because the files are corrupted."; }

        /// <summary>
        /// Fragments used by FilterSetTargetToString: Generic, Convolution and the Multiband labels
        /// stand alone, while Full and Half are lower case because they go inside parentheses after
        /// a MiniDSP model name.
        /// </summary>
        public override string Generic { get => "Generic"; }
        public override string Convolution { get => "Convolution WAV"; }
        public override string Multiband10 { get => "10-band"; }
        public override string Multiband31 { get => "31-band"; }
        public override string Full { get => "full"; }
        public override string Half { get => "half"; }

        /// <summary>
        /// Each postfix starts with a space so it can be appended straight to another name;
        /// RoomAverage and GlobalTarget are whole names instead.
        /// </summary>
        public override string CorrectionPostfix { get => " correction"; }
        public override string NearfieldPostfix { get => " nearfield"; }
        public override string MLPPostfix { get => " MLP"; }
        public override string RoomCurvePostfix { get => " room curve"; }
        public override string RoomAverage { get => "Room average"; }
        public override string OnAxisPostfix { get => " on-axis"; }
        public override string InRoomPostfix { get => " in-room"; }
        public override string InRoomDIPostfix { get => " in-room directivity index"; }
        public override string GlobalTarget { get => "Global Target"; }

        /// <summary>
        /// Filters and Curves go inside the MultEQ-X labels built by FilterSetTargetToString,
        /// giving MultEQ-X (EQ) and MultEQ-X (Curves); StormAudio, Trinnov, MeasurementData and
        /// SpeakerResponse are returned there as they are.
        /// </summary>
        public override string Filters { get => "EQ"; }
        public override string Curves { get => "Curves"; }
        public override string StormAudio { get => "StormAudio"; }
        public override string Trinnov { get => "Trinnov"; }
        public override string MeasurementData { get => "Measurement Data (REW Compatible)"; }
        public override string SpeakerResponse { get => "Speaker Response (REW Compatible)"; }

        /// <summary>
        /// Saved and SavedTo take a name or a place in {0}; ShareHelper fills Saved with the file
        /// name of the chosen path after writing a room curve image.
        /// </summary>
        public override string Save { get => "Save this Calibration"; }
        public override string Delete { get => "Delete this Calibration"; }
        public override string Saved { get => "Saved as {0}."; }
        public override string SavedTo { get => "Saved to {0}."; }

        /// <summary>
        /// Also the name ShareHelper.GetFileName falls back on when there is no save path and no
        /// non-empty default name.
        /// </summary>
        public override string CalResult { get => "Calibration result"; }
        /// <summary>
        /// FilteringChannel and AligningChannel take three items: the current channel number, the
        /// channel count, and a third value shown in parentheses.
        /// </summary>
        public override string GeneratingTargets { get => "Generating target room curves..."; }
        public override string FilteringChannel { get => "Generating Filters for Channel {0} of {1} ({2})..."; }
        public override string AligningChannel { get => "Aligning Channel {0} of {1} ({2})..."; }
        public override string WritingFiles { get => "Writing files..."; }

        /// <summary>
        /// Name parts for exported files: a prefix for per-channel filter files, and base names for
        /// the configuration and speaker level files.
        /// </summary>
        public override string ChannelFilePrefix { get => "Filters for"; }
        public override string ConfigFileName { get => "Configuration File"; }
        public override string LevelsFileName { get => "Speaker Levels"; }

        /// <summary>
        /// Returns n followed by its English ordinal suffix, checking the last two digits first and
        /// then the last digit.
        /// </summary>
        public override string Nth(int n)
        {
            // Teens take th whatever their last digit, so the last two digits must be checked
            // first; otherwise 11, 12 and 13 would become 11st, 12nd and 13rd.
            int nth = n % 100;

            // Covers remainders 11 through 19; for n = 112 the remainder is 12, giving 112th. A
            // remainder of 10 is not included, so 10 goes on to the last-digit check and still
            // ends in th.
            if (nth > 10 && nth < 20)
            {
                return $"{n}th";
            }

            // Outside the teens only the final digit matters: 21 gives 1 and 21st, 42 gives 2 and
            // 42nd, 103 gives 3 and 103rd.
            nth = n % 10;

            // Zero and the digits 4 to 9 fall to th, e.g. 0th, 10th and 45th. C# remainders keep
            // the sign of n, so a negative n also lands here, e.g. -1 gives -1th.
            return nth switch
            {
                1 => $"{n}st",
                2 => $"{n}nd",
                3 => $"{n}rd",
                _ => $"{n}th"
            };
        }
    }

    /// <summary>
    /// Converts <see cref="Cavern.Format.FilterSet.FilterSetTarget"/> to a localized string.
    /// </summary>
    public static class FilterSetTargetToString
    {
        /// <summary>
        /// Converts supported <paramref name="target"/> and <paramref name="mbTarget"/> combinations to a ready string description.
        /// </summary>
        /// <param name="target">Filter target.</param>
        /// <param name="mbTarget">Measurement target, for extended PelroTix only properties.</param>
        /// <returns>Localized string description of <paramref name="target"/>.</returns>
        /// <exception cref="System.NotImplementedException"><paramref name="target"/> is not supported.</exception>
        public static string Convert(Cavern.Format.FilterSet.FilterSetTarget target, PelroTixTarget mbTarget)
        {
            // The PelroTix target is checked first and wins over the filter target. The filter
            // target is only used when mbTarget matches none of the listed cases.
            return mbTarget switch
            {
                PelroTixTarget.Multiband10 => Locale.Active.Multiband10,
                PelroTixTarget.Monolith => "Monolith HTP-1",
                PelroTixTarget.Trinnov => Locale.Active.Trinnov,
                PelroTixTarget.MeasurementData => Locale.Active.MeasurementData,
                PelroTixTarget.SpeakerResponse => Locale.Active.SpeakerResponse,
                PelroTixTarget.MobileMeasurement => Locale.Active.MBM,
                _ => target switch
                {
                    Cavern.Format.FilterSet.FilterSetTarget.Generic => Locale.Active.Generic,
                    Cavern.Format.FilterSet.FilterSetTarget.Convolution => Locale.Active.Convolution,
                    Cavern.Format.FilterSet.FilterSetTarget.EqualizerAPO => "Equalizer APO",
                    Cavern.Format.FilterSet.FilterSetTarget.CamillaDSP => "CamillaDSP",
                    Cavern.Format.FilterSet.FilterSetTarget.NBandVST => "AU N-Band EQ",
                    Cavern.Format.FilterSet.FilterSetTarget.MiniDSPAdvanced => $"MiniDSP 2x4 Adv. ({Locale.Active.Full})",
                    Cavern.Format.FilterSet.FilterSetTarget.MiniDSPAdvancedHalf => $"MiniDSP 2x4 Adv. ({Locale.Active.Half})",
                    Cavern.Format.FilterSet.FilterSetTarget.MiniDSPHD => $"MiniDSP 2x4 HD ({Locale.Active.Full})",
                    Cavern.Format.FilterSet.FilterSetTarget.MiniDSPHDHalf => $"MiniDSP 2x4 HD ({Locale.Active.Half})",
                    Cavern.Format.FilterSet.FilterSetTarget.MiniDSPDDRC88A => "MiniDSP DDRC-88A",
                    Cavern.Format.FilterSet.FilterSetTarget.Emotiva => "Emotiva",
                    Cavern.Format.FilterSet.FilterSetTarget.StormAudio => Locale.Active.StormAudio,
                    Cavern.Format.FilterSet.FilterSetTarget.Behringer => "Behringer NX series",
                    Cavern.Format.FilterSet.FilterSetTarget.Dirac => "Dirac Live",
                    Cavern.Format.FilterSet.FilterSetTarget.DiracDDRC88A => "Dirac Live Bass Control (DDRC-88A)",
                    Cavern.Format.FilterSet.FilterSetTarget.DiracDDRC24 => "Dirac Live Bass Control",
                    Cavern.Format.FilterSet.FilterSetTarget.MultEQXController => $"MultEQ-X ({Locale.Active.Filters})",
                    Cavern.Format.FilterSet.FilterSetTarget.MultEQXControllerCurves => $"MultEQ-X ({Locale.Active.Curves})",
                    Cavern.Format.FilterSet.FilterSetTarget.ParametricYPAO => "YPAO (PEQ)",
                    Cavern.Format.FilterSet.FilterSetTarget.YPAO => "YPAO (GEQ)",
                    Cavern.Format.FilterSet.FilterSetTarget.Multiband31 => Locale.Active.Multiband31,
                    _ => throw new System.NotImplementedException()
                },
            };
        }
    }
}
