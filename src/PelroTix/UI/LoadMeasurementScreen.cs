using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cavern.Channels;
using PelroTix.Consts;
using PelroTix.Language;
using PelroTix.Persistence;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;
using LorbeRen.Unity;

namespace PelroTix.UI
{
    /// <summary>
    /// Lets users switch between saved measurements and contains procedures to share logs and backups.
    /// </summary>
    public class LoadMeasurementScreen : Slide
    {
        /// <summary>
        /// Source of measurement data.
        /// </summary>
        public MeasurementScreen measurementScreen;
        /// <summary>
        /// Where the results are to be displayed.
        /// </summary>
        public ResultsScreen resultsScreen;
        /// <summary>
        /// Selection of locally saved measurements.
        /// </summary>
        [Header("Screen")]
        [Tooltip("Selection of locally saved measurements.")]
        public Dropdown fileNames;

        /// <summary>
        /// Called when the user selects a file.
        /// </summary>
        /// <param name="index">Index of the file to open in <see cref="fileNames"/></param>
        public void OnLoad(int index)
        {
            using (var _ = new Tracer.Function(index))
                // "Load file" option
                if (index == files.Count - 1)
                {
                    FileBrowser.SetFilters(false, new FileBrowser.Filter(Locale.Active.MBM, ".mbm"));
                    // Only the first selected path is read. An outside file gets no save path, so
                    // results are not written back over it.
                    FileBrowser.ShowLoadDialog(x => LoadFromFile(x[0], null),
                        () => fileNames.value = 0, title: "Load", loadButtonText: "Select");
                    return;
                }
                else if (index != 0)
                    LoadFromFile(Path.Combine(Application.persistentDataPath, files[index] + ".mbm"), files[index] + ".mbm");
        }

        /// <summary>
        /// Creates a share file from the state the program was left.
        /// </summary>
        public void BackupRecovery()
        {
            using var _ = new Tracer.Function();
            ReferenceChannel[] channels = PlayerPrefs.GetString(PlayerPrefConsts.layoutName, string.Empty).GetLayoutByName().Channels;
            var recovery = new RecoverableMeasurement(channels.Length, true);
            var generators = recovery.GetGenerators(channels, CalibrationFile.CalibrationFileExists);
            string saveFilePath = Path.Combine(Application.persistentDataPath, "backup.mbm");
            MeasurementFile.Save(generators, saveFilePath);
            ShareHelper.Share(saveFilePath);
        }

        internal override void OnSlideIn()
        {
            using var _ = new Tracer.Function();
            fileNames.ClearOptions();
            string[] files = Directory.GetFiles(Application.persistentDataPath);
            // The dropdown list is stored in the files field so indexes can be turned back into
            // names; the 4 characters cut off are ".mbm".
            fileNames.AddOptions(this.files = files.Where(x => x.EndsWith(".mbm")).Select(x =>
            {
                string name = Path.GetFileName(x);
                return name.Substring(0, name.Length - 4);
            }).Prepend(Locale.Active.SelectMeasurement).Append(Locale.Active.ExternalMBM).ToList());

            var logs = new List<string>();
            for (int i = 0; i < files.Length; i++)
                if (files[i].EndsWith(".log"))
                    logs.Add(files[i]);
            if (logs.Count > 0)
                Slideshow.Instance.Question(Locale.Active.TracesFound, () =>
                {
                    // Tracing stops before zipping so the current log is closed and complete.
                    Tracer.Stop();
                    ShareHelper.ZipAndShare(logs, "traces");
                });
        }

        internal override void OnSlideOut()
        {
            using var _ = new Tracer.Function();
            // Logs are deleted when the screen is left, whether or not they were shared.
            string[] files = Directory.GetFiles(Application.persistentDataPath, "*.log");
            for (int i = 0; i < files.Length; i++)
                try
                {
                    File.Delete(files[i]);
                }
                catch { }
        }

        private List<string> files;

        private void LoadFromFile(string path, string saveFilePath)
        {
            try
            {
                measurementScreen.roomCurves = MeasurementFile.Read(path);
            }
            catch (Exception e)
            {
                ErrorHandling.DumpException(e);
                Slideshow.Instance.Error(Locale.Active.ProcessError);
                return;
            }
            resultsScreen.SaveFilePath = saveFilePath;
            measurementScreen.ShowResults();
        }
    }
}
