/*
 * Shows a settings window for the uniform root folder. The text box is filled from the stored
 * setting when the window opens. Picking a folder writes it to the settings and saves them at
 * once. Escape, Cancel and OK only close the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Media;
using Kit_Studio_2018.Properties;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Kit_Studio_2018
{
    public partial class SettingsForm : Window
    {
        public SettingsForm()
        {
            InitializeComponent();
            // PreviewKeyDown tunnels from the window down, so Escape reaches this handler before a
            // focused control such as the text box can handle it.
            this.PreviewKeyDown += new KeyEventHandler(HandleEsc);
            txtUniformRootFolder.Text = Settings.Default.uniformRoot;
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Escape))
            {
                Close();
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnChooseUniformRootFolder_Click(object sender, RoutedEventArgs e)
        {
            string searchPath = Settings.Default.uniformRoot;
            CommonOpenFileDialog openDialog = new CommonOpenFileDialog();
            openDialog.Title = "Choose uniform root folder";
            openDialog.IsFolderPicker = true;
            // The picker opens in the currently stored folder.
            openDialog.InitialDirectory = searchPath;
            openDialog.AddToMostRecentlyUsedList = false;
            openDialog.AllowNonFileSystemItems = false;
            openDialog.DefaultDirectory = searchPath;
            openDialog.EnsurePathExists = true;
            openDialog.EnsureReadOnly = true;
            openDialog.EnsureValidNames = true;
            openDialog.Multiselect = false;
            openDialog.ShowPlacesList = true;
            // Only an Ok result changes anything; a cancelled dialog leaves the setting and the
            // text box as they were.
            if (openDialog.ShowDialog(this) == CommonFileDialogResult.Ok)
            {
                string chosenFile = openDialog.FileName;
                // The choice is saved right away, so it remains even if the window is then closed
                // with Cancel or Escape.
                Settings.Default.uniformRoot= chosenFile;
                Settings.Default.Save();
                txtUniformRootFolder.Text = Settings.Default.uniformRoot;
            }
        }
    }
}
