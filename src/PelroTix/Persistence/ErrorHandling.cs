using System;
using System.IO;

using UnityEngine;

using LorbeRen.Unity;

namespace PelroTix.Persistence
{
    /// <summary>
    /// Utilities for keeping error log.
    /// </summary>
    public static class ErrorHandling
    {
        /// <summary>
        /// Write the exception's crucial information to the error log.
        /// </summary>
        /// <param name="e">Exception to dump.</param>
        public static void DumpException(Exception e)
        {
            using var tracer = new Tracer.Function();

            // Appends, so the log grows across sessions. Each entry is time, message and stack
            // trace, followed by a blank line.
            File.AppendAllText(Path.Combine(Application.persistentDataPath, "error.txt"),
                $"{DateTime.Now}: {e.Message}{Environment.NewLine}{e.StackTrace}" +
                $"{Environment.NewLine}{Environment.NewLine}");
        }
    }
}
