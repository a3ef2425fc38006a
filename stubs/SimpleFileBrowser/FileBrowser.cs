// Stand-in for the Simple File Browser asset: a file dialog that stays open until the host
// answers it with a path or a cancel, which runs the callback the dialog was opened with.
using System;
using System.Linq;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        public enum PickMode { Files, Folders, FilesAndFolders }

        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;

            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = extensions;
            }

            public override string ToString() => $"{name} ({string.Join(", ", extensions)})";
        }

        /// <summary>A dialog is waiting for an answer.</summary>
        public static bool IsOpen => onSuccess != null;
        /// <summary>Title of the open dialog.</summary>
        public static string Title { get; private set; }
        /// <summary>File name the open dialog offers.</summary>
        public static string InitialFilename { get; private set; }
        /// <summary>Filters set for the dialogs.</summary>
        public static Filter[] Filters { get; private set; } = new Filter[0];

        static OnSuccess onSuccess;
        static OnCancel onCancel;
        static bool load;

        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters) => Filters = filters;

        public static void SetFilters(bool showAllFilesFilter, params string[] filters) =>
            Filters = filters.Select(x => new Filter(x, x)).ToArray();

        public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode = PickMode.Files,
            bool allowMultiSelection = false, string initialPath = null, string initialFilename = null,
            string title = "Save", string saveButtonText = "Save") => Show(onSuccess, onCancel, initialFilename, title, false);

        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode = PickMode.Files,
            bool allowMultiSelection = false, string initialPath = null, string initialFilename = null,
            string title = "Load", string loadButtonText = "Select") => Show(onSuccess, onCancel, initialFilename, title, true);

        static bool Show(OnSuccess success, OnCancel cancel, string initialFilename, string title, bool load)
        {
            if (IsOpen)
                return false;
            onSuccess = success;
            onCancel = cancel;
            FileBrowser.load = load;
            InitialFilename = initialFilename;
            Title = title;
            return true;
        }

        /// <summary>Host entry: the user picked <paramref name="path"/> in the open dialog. A load dialog only offers the
        /// files that one of its filters allows: false for another, and the dialog stays open.</summary>
        public static bool Answer(string path)
        {
            if (load && Filters.Length != 0 && !Filters.Any(f => f.extensions.Any(x => path.EndsWith(x, StringComparison.OrdinalIgnoreCase))))
                return false;
            OnSuccess success = onSuccess;
            Close();
            success?.Invoke(new[] { path });
            return true;
        }

        /// <summary>Host entry: the user cancelled the open dialog.</summary>
        public static void Cancel()
        {
            OnCancel cancel = onCancel;
            Close();
            cancel?.Invoke();
        }

        static void Close() => onSuccess = null;
    }
}
