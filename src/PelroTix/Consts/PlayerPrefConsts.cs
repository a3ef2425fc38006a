using UnityEngine;

namespace PelroTix.Consts
{
    /// <summary>
    /// Provides string IDs and default values for player preferences.
    /// </summary>
    public static class PlayerPrefConsts
    {
        #region Legacy strings
        /// <summary>
        /// [str] Saved layout name selected from a list, or custom selected.
        /// </summary>
        public const string layoutName = "layout";

        /// <summary>
        /// [str] Chosen input source name.
        /// </summary>
        public const string inputDeviceName = "mic";
        #endregion

        #region App settings
        /// <summary>
        /// [int] Delay before measurements start after initiating.
        /// </summary>
        public const string measurementDelayName = "s001";

        /// <summary> Default value of <see cref="measurementDelayName"/>. </summary>
        public const int measurementDelayDefault = 1;
        #endregion

        #region Filter export parameters
        /// <summary>
        /// [float] Maximum boost allowed for generic filters, in dB.
        /// </summary>
        public const string genericEQMaxBoostName = "s002";

        /// <summary> Default value of <see cref="genericEQMaxBoostName"/>. </summary>
        public const float genericEQMaxBoostDefault = 2;

        /// <summary>
        /// [float] Maximum cut allowed for generic filters, in dB.
        /// </summary>
        public const string genericEQMaxCutName = "s003";

        /// <summary> Default value of <see cref="genericEQMaxCutName"/>. </summary>
        public const float genericEQMaxCutDefault = 4;

        /// <summary>
        /// [float] Peak EQ gain rounding in dB for generic filter export.
        /// </summary>
        public const string genericEQGainRoundingName = "s004";

        /// <summary> Default value of <see cref="genericEQGainRoundingName"/>. </summary>
        public const float genericEQGainRoundingDefault = 5;

        /// <summary>
        /// [float] Number of filter bands to export.
        /// </summary>
        public const string genericEQNumBandsName = "s005";

        /// <summary> Default value of <see cref="genericEQNumBandsName"/>. </summary>
        public const float genericEQNumBandsDefault = 10;

        /// <summary>
        /// [float] Maximum peak EQ 'Q' factor to export.
        /// </summary>
        public const string genericEQMaxQName = "s006";

        /// <summary> Default value of <see cref="genericEQMaxQName"/>. </summary>
        public const float genericEQMaxQDefault = 20;

        /// <summary>
        /// [int] Should the files export unfiltered correction filter set?
        /// </summary>
        public const string exportUncalName = "s007";

        /// <summary> Default value of <see cref="exportUncalName"/>. </summary>
        public const int exportUncalDefault = 0;

        /// <summary>
        /// [int] Should the files export filter sets that have been processed with PelroTix?
        /// </summary>
        public const string exportCalName = "s008";

        /// <summary> Default value of <see cref="exportCalName"/>. </summary>
        public const int exportCalDefault = 0;

        /// <summary>
        /// [int] Should the export support upfiring (Atmos, Auro, etc) channels?
        /// </summary>
        public const string upfiringChannelsName = "s009";

        /// <summary> Default value of <see cref="upfiringChannelsName"/>. </summary>
        public const int upfiringChannelsDefault = 0;

        /// <summary>
        /// [int] Should the GUI remember the account credentials between sessions?
        /// </summary>
        public const string rememberLogin = "s010";

        /// <summary> Default value of <see cref="rememberLogin"/>. </summary>
        public const int rememberLoginDefault = 1;

        /// <summary>
        /// [string] Username to use when loading the GUI.
        /// </summary>
        public const string username = "s011";

        /// <summary>
        /// [string] Password to use when loading the GUI.
        /// </summary>
        public const string password = "s012";

        /// <summary>
        /// [int] Default filtering mode.
        /// </summary>
        public const string filteringMode = "s013";

        /// <summary> Default value of <see cref="filteringMode"/>. </summary>
        public const int filteringModeDefault = 2;
        #endregion

        #region Update methods
        /// <summary>
        /// Updates PlayerPrefs' <paramref name="key"/> pair with new <paramref name="value"/> only when the <paramref name="value"/> has changed.
        /// </summary>
        /// <param name="key"><see cref="PlayerPrefs"/>' key to update.</param>
        /// <param name="value">Value to set.</param>
        /// <param name="defaultValue">Default value to use when no <paramref name="key"/> has been originally saved.</param>
        /// <returns>Whether a modification was made. When false, no change was made since <paramref name="value"/> matches the saved value.</returns>
        public static bool UpdateIfChanged(string key, int value, int defaultValue)
        {
            // An unset key reads back as the default, so passing the default writes nothing and
            // leaves the key absent.
            if (value != PlayerPrefs.GetInt(key, defaultValue))
            {
                // Nothing here calls PlayerPrefs.Save. Persisting the change is left to Unity or
                // the caller.
                PlayerPrefs.SetInt(key, value);
                // The return value tells callers whether the stored setting actually changed.
                return true;
            }

            return false;
        }

        /// <param name="key">See <see cref="UpdateIfChanged(string, int, int)"/>.</param>
        /// <param name="value">See <see cref="UpdateIfChanged(string, int, int)"/>.</param>
        /// <param name="defaultValue">See <see cref="UpdateIfChanged(string, int, int)"/>.</param>
        /// <returns>See <see cref="UpdateIfChanged(string, int, int)"/>.</returns>
        public static bool UpdateIfChanged(string key, float value, float defaultValue)
        {
            // Floats are compared exactly, so 0.1f and a stored value computed from a different
            // expression may still count as a change.
            if (value != PlayerPrefs.GetFloat(key, defaultValue))
            {
                // The value is written only when it differs from what is stored, or from the
                // default when nothing is stored.
                PlayerPrefs.SetFloat(key, value);
                return true;
            }

            return false;
        }

        /// <param name="key">See <see cref="UpdateIfChanged(string, int, int)"/>.</param>
        /// <param name="value">See <see cref="UpdateIfChanged(string, int, int)"/>.</param>
        /// <param name="defaultValue">See <see cref="UpdateIfChanged(string, int, int)"/>.</param>
        /// <returns>See <see cref="UpdateIfChanged(string, int, int)"/>.</returns>
        public static bool UpdateIfChanged(string key, string value, string defaultValue)
        {
            // The string != operator compares contents ordinally, so a change in letter case
            // counts as a change.
            if (value != PlayerPrefs.GetString(key, defaultValue))
            {
                // When the key is unset and the value equals the default, nothing is written.
                PlayerPrefs.SetString(key, value);
                return true;
            }

            return false;
        }
        #endregion
    }
}
