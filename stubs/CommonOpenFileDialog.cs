// Stand-in for WindowsAPICodePack-Shell's CommonOpenFileDialog: the NuGet registry here does not serve that package.
using System;
using System.Windows;
using System.Windows.Interop;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string DefaultDirectory { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            // This stub always shows the Windows Forms folder browser, even when IsFolderPicker is
            // false, and ignores every setting but Title and InitialDirectory, unlike the Code
            // Pack dialog, which can also pick files.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = Title;
                dialog.SelectedPath = InitialDirectory;
                if (dialog.ShowDialog(new Owner(new WindowInteropHelper(ownerWindow).Handle)) != System.Windows.Forms.DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }

        private class Owner : System.Windows.Forms.IWin32Window
        {
            public Owner(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
