// Stand-in for the Unity engine: Application (a Linux player whose permissions are granted), Screen,
// PlayerPrefs (kept in prefs.txt in the data folder) and AsyncOperation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsEditor, WindowsPlayer, OSXEditor, OSXPlayer, LinuxEditor, LinuxPlayer, IPhonePlayer, Android }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        public static string persistentDataPath => Host.DataPath;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string version => "1.0";

        /// <summary>Quits at the end of the current frame (at once between frames): see <see cref="Host.Quit"/>.</summary>
        public static void Quit() => Host.RequestQuit();

        /// <summary>The permission is granted at once.</summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new AsyncOperation();
        public static bool HasUserAuthorization(UserAuthorization mode) => true;
    }

    /// <summary>An operation that is already done: a completed handler runs as soon as it is added.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public float progress => 1;

        public event Action<AsyncOperation> completed
        {
            add => value?.Invoke(this);
            remove { }
        }
    }

    public struct Resolution
    {
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        /// <summary>The display's size, which resizing the window leaves alone.</summary>
        public static Resolution currentResolution => new Resolution { height = 1080 };

        /// <summary>Resizes the window at once.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width <= 0 || height <= 0) throw new ArgumentOutOfRangeException(nameof(width), "The screen size must be positive.");
            Screen.width = width;
            Screen.height = height;
        }
    }

    /// <summary>
    /// Preferences cached in memory, loaded lazily from prefs.txt in <see cref="Application.persistentDataPath"/>
    /// and written there by <see cref="Save"/> and on quit. Lines are "type key value" separated by tabs.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static readonly object sync = new object();

        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values is not null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length != 3) continue;
                        string key = Unescape(parts[1]), value = Unescape(parts[2]);
                        values[key] = parts[0] switch
                        {
                            "int" => int.Parse(value, CultureInfo.InvariantCulture),
                            "float" => float.Parse(value, CultureInfo.InvariantCulture),
                            _ => value
                        };
                    }
                return values;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (sync)
                return Values.TryGetValue(key, out object value) && value is T typed ? typed : defaultValue;
        }

        static void Set(string key, object value)
        {
            lock (sync)
                Values[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);

        public static bool HasKey(string key)
        {
            lock (sync)
                return Values.ContainsKey(key);
        }

        public static void Save()
        {
            var text = new StringBuilder();
            lock (sync)
            {
                if (values is null) return; // Nothing was read or changed
                foreach (KeyValuePair<string, object> pair in values)
                {
                    string type = pair.Value switch { int => "int", float => "float", _ => "string" };
                    string value = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) :
                        Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                    text.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
                }
            }
            File.WriteAllText(FilePath, text.ToString());
        }

        /// <summary>Drops the cache, so the next read loads the file again.</summary>
        internal static void Forget()
        {
            lock (sync)
                values = null;
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var result = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length)
                {
                    result.Append(s[i]);
                    continue;
                }
                char c = s[++i];
                result.Append(c switch { 't' => '\t', 'n' => '\n', 'r' => '\r', _ => c });
            }
            return result.ToString();
        }
    }
}
