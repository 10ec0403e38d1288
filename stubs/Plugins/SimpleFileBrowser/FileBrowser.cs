// Stand-in for the SimpleFileBrowser package: a dialog is shown by printing its title and
// folder, and it waits for the host's answer (the Player's `file` command).
using System;
using System.IO;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        private static OnSuccess _onSuccess;
        private static OnCancel _onCancel;

        public delegate void OnSuccess(string[] paths);

        public delegate void OnCancel();

        public enum PickMode
        {
            Files,
            Folders,
            FilesAndFolders
        }

        public class Filter
        {
            /// <summary>
            /// The name and extensions are dropped, and SetFilters keeps nothing, so no filter
            /// limits what the host may answer; SimpleFileBrowser lists only files that match the
            /// chosen filter.
            /// </summary>
            public Filter(string name, params string[] extensions)
            {
            }
        }

        public static bool IsOpen => _onSuccess != null;

        public static bool SetFilters(bool showAllFilesFilter, params Filter[] filters) => true;

        public static bool SetDefaultFilter(string defaultFilter) => true;

        public static void SetExcludedExtensions(params string[] excludedExtensions)
        {
        }

        public static bool AddQuickLink(string name, string path, UnityEngine.Sprite icon = null) => true;

        /// <summary>
        /// pickMode, allowMultiSelection, initialFilename and the button text are ignored; Answer
        /// passes exactly one path.
        /// </summary>
        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode = PickMode.Files,
            bool allowMultiSelection = false, string initialPath = null, string initialFilename = null,
            string title = "Load", string loadButtonText = "Select")
            => Show(onSuccess, onCancel, title, initialPath);

        public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode = PickMode.Files,
            bool allowMultiSelection = false, string initialPath = null, string initialFilename = null,
            string title = "Save", string saveButtonText = "Save")
            => Show(onSuccess, onCancel, title, initialPath);

        private static bool Show(OnSuccess onSuccess, OnCancel onCancel, string title, string initialPath)
        {
            if (IsOpen)
            {
                return false;
            }
            _onSuccess = onSuccess;
            _onCancel = onCancel;
            Console.Out.WriteLine($"[FileBrowser] {title} ({initialPath})");
            return true;
        }

        /// <summary>The host's answer to the open dialog: a path (relative to the working directory), or null to cancel.</summary>
        internal static void Answer(string path)
        {
            var onSuccess = _onSuccess;
            var onCancel = _onCancel;
            _onSuccess = null;
            _onCancel = null;
            if (onSuccess == null)
            {
                Console.Out.WriteLine("[FileBrowser] no dialog is open");
            }
            else if (path == null)
            {
                onCancel?.Invoke();
            }
            else
            {
                onSuccess(new[] { Path.GetFullPath(path) });
            }
        }
    }
}
