// Stand-in for the Unity engine: the player loop and its host entry (Host), Time, Input with KeyCode, and Debug.
// Host is not part of Unity: it is how the example program and the tests drive the engine.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>The host's entry into the engine: runs frames, presses keys, sets the data folder and the screen.</summary>
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static bool inFrame, quitRequested;
        static string dataPath;

        /// <summary>The last exception a message, coroutine or engine callback threw (logged to stderr and carried on).</summary>
        public static Exception LastException { get; set; }

        /// <summary>True once the application has quit (by <see cref="Quit"/> or <see cref="Application.Quit"/>); frames then do nothing.</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>The folder behind <see cref="Application.persistentDataPath"/>, created on use.</summary>
        public static string DataPath
        {
            get
            {
                dataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelroTix");
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set
            {
                dataPath = Path.GetFullPath(value);
                Directory.CreateDirectory(dataPath);
                PlayerPrefs.Forget();
            }
        }

        public static void SetScreenSize(int width, int height) => Screen.SetResolution(width, height, false);

        /// <summary>Makes <see cref="Input.GetKeyDown"/> and <see cref="Input.GetKey"/> true for the key during the next frame.</summary>
        public static void PressKey(KeyCode key) => pressed.Add(key);

        /// <summary>
        /// One frame: time advances, pending Starts run, then Update on every live behaviour in creation order,
        /// coroutines waiting a frame or for another coroutine resume, LateUpdate, then end-of-frame coroutines.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            if (HasQuit) return;
            inFrame = true;
            try
            {
                Time.Advance(Math.Max(0, deltaTime));
                down.Clear();
                down.UnionWith(pressed);
                pressed.Clear();
                objects.RemoveAll(o => o.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
                Behaviour[] frame = behaviours.ToArray();
                foreach (Behaviour b in frame) StartIfNeeded(b);
                foreach (Behaviour b in frame)
                {
                    StartIfNeeded(b);
                    if (b.live) b.Send("Update");
                }
                ResumeCoroutines(false);
                foreach (Behaviour b in frame)
                    if (b.live && b.started) b.Send("LateUpdate");
                ResumeCoroutines(true);
            }
            finally
            {
                down.Clear();
                inFrame = false;
            }
            if (quitRequested) Quit();
        }

        static void StartIfNeeded(Behaviour b)
        {
            if (b.live && !b.started)
            {
                b.started = true;
                b.Send("Start");
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray()) c.Resume(endOfFrame);
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Raises OnApplicationQuit, saves the PlayerPrefs, then disables and destroys every object.</summary>
        public static void Quit()
        {
            quitRequested = false;
            if (HasQuit) return;
            HasQuit = true;
            foreach (Behaviour b in behaviours.ToArray())
                if (!b.destroyed && b.gameObject.activeInHierarchy) b.Send("OnApplicationQuit");
            PlayerPrefs.Save();
            DestroyAll();
        }

        internal static void RequestQuit()
        {
            quitRequested = true;
            if (!inFrame) Quit();
        }

        /// <summary>Destroys every object and clears the PlayerPrefs cache (not its file), time, keys and the quit state.</summary>
        public static void Reset()
        {
            inFrame = quitRequested = false;
            DestroyAll();
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pressed.Clear();
            down.Clear();
            PlayerPrefs.Forget();
            Time.Advance(-1);
            HasQuit = false;
            LastException = null;
        }

        static void DestroyAll()
        {
            for (int pass = 0; pass < 10 && objects.Exists(o => !o.destroyed); pass++)
                foreach (GameObject o in objects.ToArray())
                    if (!o.destroyed && o.transform.parentTransform is null) o.DestroyNow();
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.Clear();
        }

        internal static void Report(Exception e)
        {
            LastException = e;
            Console.Error.WriteLine(e);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>A negative delta resets the clock.</summary>
        internal static void Advance(float delta)
        {
            if (delta < 0)
            {
                time = deltaTime = 0;
                frameCount = 0;
                return;
            }
            deltaTime = delta;
            time += delta;
            frameCount++;
        }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Host.down.Contains(key);
        public static bool GetKey(KeyCode key) => Host.down.Contains(key);
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, KeypadEnter,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    /// <summary>Logs to stderr.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }
}
