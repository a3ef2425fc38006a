using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using PelroTix.Language;
using PelroTix.UI;
using PelroTix.UI.Helpers;
using UnityEngine;
using LorbeRen.Unity;
using static LorbeRen.Unity.Tracer;

namespace PelroTix.Persistence
{
    // Helper for share options
    /// <summary>
    /// Provides save/share helper functions.
    /// </summary>
    internal static class ShareHelper
    {
        // Modifies fileName to only return the name without an extension
        /// <summary>
        /// Removes extension from given file name.
        /// </summary>
        /// <param name="saveFilePath">Save file name to extract the measurement name from.</param>
        /// <param name="defaultFileName">Default measurement name to apply in case <paramref name="saveFilePath"/> is null.</param>
        /// <returns>Measurement name with no extension.</returns>
        public static string GetFileName(string saveFilePath, string defaultFileName = "")
        {
            // Function is entered as a using block, so it is disposed on every return path.
            using (new Function())
            {
                // A null path falls through to the default name. A non-null path never uses the
                // default, even when the file has no name part.
                if (saveFilePath != null)
                {
                    string fileNameExtended = Path.GetFileName(saveFilePath);
                    // Only the last dot counts, so "room.v2.mbm" gives "room.v2".
                    int extStart = fileNameExtended.LastIndexOf('.');

                    // A name with no dot is returned whole. A name like ".png" gives an empty
                    // string.
                    return extStart < 0 ? fileNameExtended : fileNameExtended.Substring(0, extStart);
                }

                // An empty default counts as missing, so the active locale's calibration result
                // name is used.
                return string.IsNullOrEmpty(defaultFileName) ? Locale.Active.CalResult : defaultFileName;
            }
        }

        // Opens save file browser with a default MBM file
        public static void OpenSaver(string fileName, SimpleFileBrowser.FileBrowser.OnSuccess onSuccess, SimpleFileBrowser.FileBrowser.OnCancel onCancel)
        {
            using (new Function(fileName))
            {
                // The filter comes from the last dot onward, so "My room curve.png" filters on
                // ".png".
                int extensionStart = fileName.LastIndexOf('.');

                // With no dot, no filter is set and the dialog keeps its current filters.
                if (extensionStart != -1)
                {
                    SimpleFileBrowser.FileBrowser.SetFilters(false, new string[] { fileName.Substring(extensionStart, fileName.Length - extensionStart) });
                }

                SimpleFileBrowser.FileBrowser.ShowSaveDialog(onSuccess, onCancel, SimpleFileBrowser.FileBrowser.PickMode.Files, false, null, fileName, "Save", "Save");
            }
        }

        // Share waits until file is saved to device
        public static void Share(string fileName)
        {
            // The file at fileName is moved to the chosen path, so it no longer exists at its old
            // place afterwards.
            SimpleFileBrowser.FileBrowser.ShowSaveDialog(x =>
            {
                // Only the first selected path is used.
                File.Move(fileName, x[0], true);
            },
                () =>
                {
                    // On cancel the prepared file is deleted, so it never stays behind.
                    File.Delete(fileName);
                },
                SimpleFileBrowser.FileBrowser.PickMode.Files, false, null, fileName, "Save", "Save");
        }

        public static IEnumerator ShareCurve(Curve roomCurve, string saveFilePath)
        {
            // Waiting for the end of the frame lets the curve finish rendering before it is
            // captured.
            yield return new WaitForEndOfFrame();

            using (new Function(roomCurve, saveFilePath))
            {
                string fileName = GetFileName(saveFilePath, "My room curve") + ".png";
                // The texture is destroyed on both the save path and the cancel path below.
                Texture2D texture = roomCurve.GetComponent<RectTransform>().ToTexture();

                ShareHelper.OpenSaver(fileName, x =>
                {
                    File.WriteAllBytes(x[0], texture.EncodeToPNG());
                    Slideshow.Instance.Error(string.Format(Locale.Active.Saved, Path.GetFileName(x[0])));
                    Object.Destroy(texture);
                },
                () =>
                {
                    Object.Destroy(texture);
                });
            }
        }

        // Share zip of given files
        public static void ZipAndShare(IEnumerable<string> files, string zipName)
        {
            // The folder name is taken before ".zip" is added, so the folder and the archive share
            // one base name.
            string tempDir = Path.Combine(Application.persistentDataPath, zipName);

            zipName += ".zip";

            string zipFileName = Path.Combine(Application.persistentDataPath, zipName);

            // Move files into the temporary directory
            Directory.CreateDirectory(tempDir);

            foreach (string file in files)
            {
                // Files are moved, not copied, so the callers' originals are gone after this. Two
                // inputs with the same file name make the second move fail.
                File.Move(file, Path.Combine(tempDir, Path.GetFileName(file)));
            }

            // Create zip
            if (File.Exists(zipFileName))
            {
                File.Delete(zipFileName);
            }

            // The archive must be fully written before the folder it was built from is deleted.
            ZipFile.CreateFromDirectory(tempDir, zipFileName);

            // Remove temporary directory
            Directory.Delete(tempDir, true);

            // Share and delete after
            Share(zipFileName);
        }
    }
}
