/*
 * Edits the team kit colour table stored in UniColor.bin under the configured uniform root.
 * ReadUniColorFile parses the file into UniColorEntry objects bound to the team list; selecting a
 * team binds its kits, and selecting a kit fills the type, icon and colour editors. Editor changes
 * replace the selected KitEntry and mark the file entry in saveManager as needing saving, which
 * enables the Save command and triggers the exit prompt. WriteUniColorFile writes the entries back
 * to the path recorded at read time. Changing the uniform root in settings rereads the table,
 * optionally saving first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Kit_Studio_2018.Properties;

namespace Kit_Studio_2018 {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// Parsed team records in file order; replaced on every read and rewritten in this order on
        /// save.
        /// </summary>
        private List<UniColorEntry> uniColorEntries;
        private SaveManager saveManager = new SaveManager();
        /// <summary>
        /// True while lbKits_SelectionChanged pushes a kit into the editors, so the change events
        /// it raises are not treated as user edits that would overwrite the kit and mark the file
        /// dirty.
        /// </summary>
        private bool initialPopulation;

        public MainWindow () {
            InitializeComponent();

            // The kit type box lists each key with the first name in its value array, and it
            // selects by key.
            cbKitType.ItemsSource = StaticStructures.kitTypeNamePairs.Select(x => new KitTypeComboBoxPairs(x.Key, x.Value[0])).ToList();
            cbKitType.SelectedValuePath = "_Key";
            cbKitType.DisplayMemberPath = "_Value";

            // Icon types are the numbers 0 to 23, shown as themselves.
            cbIconType.ItemsSource = Enumerable.Range(0, 24).Select(x => new IconTypeComboBoxPairs(x, x)).ToList();
            cbIconType.SelectedValuePath = "_Key";
            cbIconType.DisplayMemberPath = "_Value";

            ReadUniColorFile();
        }

        /// <summary>
        /// Each 85-byte record holds a 4-byte team id, a kit count byte and ten 8-byte kit slots;
        /// bytes past the last whole record are ignored, so a 200-byte file yields two teams.
        /// </summary>
        private void ReadUniColorFile () {
            string uniColorFilePath = Path.Combine(Settings.Default.uniformRoot, "team", "UniColor.bin");

            // Clearing the file entries here also drops any pending NeedsSaving flag, so edits
            // must be saved first if they are to be kept, as btnSettings_Click offers.
            uniColorEntries = new List<UniColorEntry>();
            saveManager.FileEntries.Clear();

            if (File.Exists(uniColorFilePath)) {
                byte[] fileBytes = File.ReadAllBytes(uniColorFilePath);

                for (int i = 0 ; i < fileBytes.Length / 85 ; i++) {
                    byte[] teamBytes = fileBytes.Slice(i * 85, 85);
                    List<KitEntry> kitEntries = new List<KitEntry>();

                    for (int j = 0 ; j < 10 ; j++) {
                        // Kit j sits at offset 5 + 8j, giving slots at 5, 13, ..., 77; its bytes
                        // are kit type, icon type, then the RGB of each of the two colours.
                        byte[] kitBytes = teamBytes.Slice(5 + j * 8, 8);
                        kitEntries.Add(new KitEntry(kitBytes[0], kitBytes[1], Color.FromRgb(kitBytes[2], kitBytes[3], kitBytes[4]), Color.FromRgb(kitBytes[5], kitBytes[6], kitBytes[7])));
                    }
                    // The id is read with BitConverter in the machine's byte order; the second
                    // argument is the record index plus 100, and the name is left empty.
                    uniColorEntries.Add(new UniColorEntry((int) BitConverter.ToUInt32(teamBytes, 0), 100 + i, teamBytes[4], "", kitEntries));
                }
                // The full path is stored so a later save goes to this file even if the root
                // setting changes.
                saveManager.FileEntries["UniColor.bin"] = new SaveManager.FileEntry(uniColorFilePath, false);
                lblStatus.Content = String.Format("{0} teams read from {1} ...", uniColorEntries.Count, uniColorFilePath);
            } else {
                lblStatus.Content = String.Format("{0} not found, choose the uniform root folder in Settings ...", uniColorFilePath);
            }
            lbTeams.ItemsSource = uniColorEntries;
        }

        /// <summary>
        /// Requires the "UniColor.bin" entry that a successful read registers; without it the
        /// lookup throws.
        /// </summary>
        private void WriteUniColorFile () {
            SaveManager.FileEntry fileEntry = saveManager.FileEntries["UniColor.bin"];
            byte[] fileBytes = new byte[uniColorEntries.Count * 85];

            for (int i = 0 ; i < uniColorEntries.Count ; i++) {
                UniColorEntry uniColorEntry = uniColorEntries[i];
                // Sorting by KitTypeOrder changes the slot order both in the file and in memory;
                // the count then covers slots whose type is not 0xFF, so three used and seven 0xFF
                // slots write 3.
                uniColorEntry.KitEntries = uniColorEntry.KitEntries.OrderBy(x => x.KitTypeOrder).ToList();
                uniColorEntry.KitCount = (byte) uniColorEntry.KitEntries.Count(x => x.KitType != 0xFF);

                // The team id is written with the same BitConverter byte order used for reading.
                Buffer.BlockCopy(BitConverter.GetBytes((uint) uniColorEntry.TeamId), 0, fileBytes, i * 85, 4);
                fileBytes[i * 85 + 4] = uniColorEntry.KitCount;
                for (int j = 0 ; j < uniColorEntry.KitEntries.Count ; j++) {
                    KitEntry kit = uniColorEntry.KitEntries[j];
                    Buffer.BlockCopy(new[] { kit.KitType, kit.IconType, kit.Color1.R, kit.Color1.G, kit.Color1.B, kit.Color2.R, kit.Color2.G, kit.Color2.B }, 0, fileBytes, i * 85 + 5 + j * 8, 8);
                }
            }
            File.WriteAllBytes(fileEntry.FileName, fileBytes);
            fileEntry.NeedsSaving = false;

            // KitEntries was replaced by a new sorted list, so the kit list is rebound here;
            // otherwise it would keep showing the old list.
            lbTeams_SelectionChanged(lbTeams, null);
            lblStatus.Content = String.Format("{0} saved ...", fileEntry.FileName);
        }

        private void lbTeams_SelectionChanged (object sender, SelectionChangedEventArgs e) {
            UniColorEntry uniColorEntry = lbTeams.SelectedItem as UniColorEntry;
            // With no team selected, the kit list is cleared.
            lbKits.ItemsSource = (uniColorEntry != null) ? uniColorEntry.KitEntries : null;
        }

        private void lbKits_SelectionChanged (object sender, SelectionChangedEventArgs e) {
            KitEntry kit = lbKits.SelectedItem as KitEntry;
            if (kit != null) {
                initialPopulation = true;
                cbKitType.SelectedValue = (int) kit.KitType;
                cbIconType.SelectedValue = (int) kit.IconType;
                cpColor1.SelectedColor = kit.Color1;
                cpColor2.SelectedColor = kit.Color2;
                initialPopulation = false;
            }
        }

        /// <summary>
        /// Handler shared by all editors; it builds a new KitEntry from the current editor values
        /// instead of modifying the selected one.
        /// </summary>
        private void KitField_Changed (object sender, RoutedEventArgs e) {
            UniColorEntry uniColorEntry = lbTeams.SelectedItem as UniColorEntry;
            int kitIndex = lbKits.SelectedIndex;

            if (!initialPopulation && uniColorEntry != null && kitIndex >= 0) {
                uniColorEntry.KitEntries[kitIndex] = new KitEntry((byte) (int) cbKitType.SelectedValue, (byte) (int) cbIconType.SelectedValue,
                                                                  cpColor1.SelectedColor.Value, cpColor2.SelectedColor.Value);
                // Refresh redraws the replaced item, and the index is selected again so the same
                // slot stays in the editors.
                lbKits.Items.Refresh();
                lbKits.SelectedIndex = kitIndex;
                saveManager.FileEntries["UniColor.bin"].NeedsSaving = true;
            }
        }

        private void SaveCommandBinding_CanExecute (object sender, CanExecuteRoutedEventArgs e) {
            // Save stays disabled until some file entry needs saving.
            e.CanExecute = !saveManager.IsEverythingSaved();
        }

        private void SaveCommandBinding_Executed (object sender, ExecutedRoutedEventArgs e) {
            WriteUniColorFile();
        }

        private void Window_Closing (object sender, System.ComponentModel.CancelEventArgs e) {
            // Defaults to Yes so the window closes without asking when nothing is pending.
            MessageBoxResult mbr = MessageBoxResult.Yes;

            if (!saveManager.IsEverythingSaved()) {
                mbr = MessageBox.Show("You haven't saved your changes. Do you really want to exit?", "WARNING",
                                      MessageBoxButton.YesNo, MessageBoxImage.Warning);
            }
            if (mbr == MessageBoxResult.No) {
                e.Cancel = true;
            }
        }

        private void btnConfigureKit_Click (object sender, RoutedEventArgs e) {
            UniColorEntry uniColorEntry = lbTeams.SelectedItem as UniColorEntry;

            if (uniColorEntry == null) {
                lblStatus.Content = "Select a team first ...";
                return;
            }
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Title = "Choose kit config file";
            openDialog.Filter = "Kit config files (*.bin)|*.bin";
            // The dialog starts in the team's own folder, named by its numeric id.
            openDialog.InitialDirectory = Path.GetFullPath(Path.Combine(Settings.Default.uniformRoot, "team", uniColorEntry.TeamId.ToString()));
            if (openDialog.ShowDialog(this) == true) {
                KitConfigWindow kitConfigWindow = new KitConfigWindow(openDialog.SafeFileName, openDialog.FileName, uniColorEntry.TeamId, uniColorEntry.TeamName);
                kitConfigWindow.Owner = this;
                // The config file is read before the window is shown modally.
                kitConfigWindow.ReadKitConfigFile();
                kitConfigWindow.ShowDialog();
            }
        }

        private void btnSettings_Click (object sender, RoutedEventArgs e) {
            // The root is captured before the dialog so that a change can be detected afterwards.
            string uniformRoot = Settings.Default.uniformRoot;
            SettingsForm settingsForm = new SettingsForm();
            settingsForm.Owner = this;
            settingsForm.ShowDialog();

            if (Settings.Default.uniformRoot != uniformRoot) {
                if (!saveManager.IsEverythingSaved() && MessageBox.Show("You haven't saved your changes. Do you want to save them before the new uniform root folder is read?", "WARNING",
                                                                       MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes) {
                    // Saves to the path recorded at read time, which is the old root, before the
                    // new one is read.
                    WriteUniColorFile();
                }
                ReadUniColorFile();
            }
        }
    }
}
