using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace LorbeRen.Unity
{
    /// <summary>
    /// Saves and logs what the program is doing.
    /// </summary>
    public class Tracer : MonoBehaviour
    {
        /// <summary>
        /// The base file where the trace will be written to.
        /// </summary>
        [Tooltip("The base file where the trace will be written to.")]
        public string fileName = "execution_{0}.log";

        /// <summary>
        /// Stops the debug log.
        /// </summary>
        public static void Stop()
        {
            // With no trace started in this run, there is nothing to close.
            trace?.Close();
            trace?.Dispose();
            // Clearing the field makes every log call and every Function entry skip its work from
            // now on.
            trace = null;
        }

        /// <summary>
        /// Logs an informative message.
        /// </summary>
        /// <param name="message">Message to write into the log</param>
        public static void LogInfo(string message)
        {
            // Every public log method checks the stream first, so logging before OnEnable or after
            // Stop does nothing.
            if (trace is FileStream)
                Log("Info", message);
        }

        /// <summary>
        /// Logs an informative message.
        /// </summary>
        /// <param name="message">Message to write into the log</param>
        public static void LogInfo(string message, params object[] parameters)
        {
            // The format runs only while a trace is open, which saves the string work when logging
            // is off.
            if (trace is FileStream)
                LogInfo(string.Format(message, parameters));
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="message">Message to write into the log</param>
        public static void LogError(string message)
        {
            if (trace is FileStream)
                Log("Error", message);
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="message">Message to write into the log</param>
        public static void LogError(string message, params object[] parameters)
        {
            if (trace is FileStream)
                LogError(string.Format(message, parameters));
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="message">Message to write into the log</param>
        /// <param name="e">Exception to log</param>
        public static void LogException(string message, Exception e)
        {
            if (trace is FileStream)
                LogError(message + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace);
        }

        private static FileStream trace;

        /// <summary>
        /// The level is padded to eight characters so messages line up, for example "[Info]"
        /// followed by four spaces.
        /// </summary>
        private static void Log(string level, string message)
        {
            // The lock keeps lines written from other threads from interleaving; it needs a trace
            // that is not null.
            lock (trace)
                trace.Write(Encoding.UTF8.GetBytes($"[{level}]{new string(' ', 8 - level.Length)}{message}{Environment.NewLine}"));
        }

        private void OnEnable()
        {
            // The launch time goes into the name, so each run writes its own log file.
            trace = File.OpenWrite(Path.Combine(Application.persistentDataPath,
                string.Format(fileName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"))));
        }

        private void OnDisable()
        {
            if (trace is FileStream)
                Stop();
        }

        /// <summary>
        /// Can be disposed to automatically log the entry to this function, and the exit from it.
        /// </summary>
        public class Function : IDisposable
        {
            /// <summary>
            /// Logs the entry to a function, which will be reported as closed as the function ends.
            /// </summary>
            /// <param name="parameters">Parameters the function received</param>
            public Function(params object[] parameters)
            {
                if (trace == null)
                    return; // Don't even calculate the log's name, since it won't be used anyway
                // Frame 1 is the method that built this object, so its name can be logged without
                // being passed in.
                MethodBase method = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod();
                creator = method.DeclaringType.FullName + "." + method.Name;
                if (parameters.Length > 0)
                    Log("Entry", creator + '(' + string.Join(", ", parameters) + ')');
                else
                    Log("Entry", creator);
            }

            private readonly string creator;

            /// <summary>
            /// Dumps the function exit.
            /// </summary>
            public void Dispose()
            {
                // Exit is logged only while tracing is on, so an entry made before Stop may have
                // no matching exit.
                if (trace is FileStream)
                    Log("Exit", creator);
            }
        }
    }
}
