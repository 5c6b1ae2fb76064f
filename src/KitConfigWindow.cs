/*
 * Edits one kit's binary configuration file in a WPF form. ReadKitConfigFile loads the file into a
 * 120-byte buffer and decodes each field with KitConfigOffsetMap into the KCS object.
 * SetKitConfigFormFields then binds the option lists and selects the decoded values. On save,
 * GetKitConfigFormFields copies the controls back into KCS, and WriteKitConfigFile re-reads the
 * file, replaces only the mapped fields and writes the 120 bytes back. Change handlers mark the
 * form dirty only after loading clears initialPopulation; the dirty flag enables Save and triggers
 * the unsaved-changes prompt. Option lists are bound only while loading, so ReadKitConfigFile must
 * run before editing or saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace Kit_Studio_2018 {
    /// <summary>
    /// Interaction logic for KitConfigWindow.xaml
    /// </summary>
    public partial class KitConfigWindow : Window {
        /// <summary>
        /// The single decoded configuration for this window. Loading fills it, the form is
        /// populated from it, and GetKitConfigFormFields overwrites it in place before a save.
        /// </summary>
        public KitConfigStruct KCS;
        /// <summary>
        /// Set only by Save, right before it closes the window, so Window_Closing skips its prompt
        /// for a saved form.
        /// </summary>
        private bool isSaved;
        /// <summary>
        /// Set by the change handlers once loading is over. It enables the Save command and, while
        /// isSaved is false, makes closing ask for confirmation. It is never cleared once set.
        /// </summary>
        private bool changesMade;

        /// <summary>
        /// Mutable holder with one property per entry of KitConfigOffsetMap. It is a class, so
        /// every method that copies KCS into a local variable writes straight through to the
        /// window's instance.
        /// </summary>
        public class KitConfigStruct {
            /// <summary>
            /// Byte properties hold the field value after bit extraction, not the raw file byte.
            /// For example, ShirtPattern is 0 to 7, taken from bits 5 to 7 of offset 0x24.
            /// </summary>
            public byte ShirtModel { get; set; }
            public byte Collar { get; set; }
            public byte TightKit { get; set; }
            public byte ShirtPattern { get; set; }
            public byte WinterCollar { get; set; }
            public byte ShortsModel { get; set; }
            public byte Name { get; set; }
            public byte NameShape { get; set; }
            public byte NameY { get; set; }
            public byte NameSize { get; set; }
            public byte BackNumberY { get; set; }
            public byte BackNumberSize { get; set; }
            public byte BackNumberSpacing { get; set; }
            public byte ChestNumberX { get; set; }
            public byte ChestNumberY { get; set; }
            public byte ChestNumberSize { get; set; }
            public byte ShortsNumberSide { get; set; }
            public byte ShortsNumberX { get; set; }
            public byte ShortsNumberY { get; set; }
            public byte ShortsNumberSize { get; set; }
            /// <summary>
            /// File names, each stored as a 16-byte ASCII block in the file, with the trailing NUL
            /// padding removed on load.
            /// </summary>
            public string KitFile { get; set; }
            public string BackNumbersFile { get; set; }
            public string ChestNumbersFile { get; set; }
            public string LegNumbersFile { get; set; }
            public string NameFontFile { get; set; }
            /// <summary>
            /// Colors decoded from three RGB bytes; alpha is set to 255 on load and is not stored
            /// in the file.
            /// </summary>
            public Color ShirtColor1 { get; set; }
            public Color ShirtColor2 { get; set; }
            public Color UndershirtColor { get; set; }
            public Color ShortsColor { get; set; }
            public Color SocksColor { get; set; }
            /// <summary>
            /// Sleeve positions: every X is a 4-bit field (0 to 15) and every Y a 5-bit field (0 to
            /// 31) in the file.
            /// </summary>
            public byte SBP_RightShortX { get; set; }
            public byte SBP_RightShortY { get; set; }
            public byte SBP_RightLongX { get; set; }
            public byte SBP_RightLongY { get; set; }
            public byte SBP_LeftShortX { get; set; }
            public byte SBP_LeftShortY { get; set; }
            public byte SBP_LeftLongX { get; set; }
            public byte SBP_LeftLongY { get; set; }
            /// <summary>
            /// Whole byte at offset 0x02; the form offers 62 and 187 as choices.
            /// </summary>
            public byte LongSleevesType { get; set; }

            /// <summary>
            /// Leaves bytes at 0, strings null and colors at default(Color) until ReadKitConfigFile
            /// fills the instance.
            /// </summary>
            public KitConfigStruct () {
            }

            /// <summary>
            /// Builds an instance from a dictionary keyed by the lower-camel field names, taking
            /// element 0 of each array. Every listed key must be present. Each boxed value must
            /// already be the property's exact type (byte, string or Color), because an unboxing
            /// cast does not convert between numeric types; a boxed int in a byte slot throws
            /// InvalidCastException.
            /// </summary>
            public KitConfigStruct (SortedDictionary<string, object[]> kitConfigStruct) {
                ShirtModel = (byte) kitConfigStruct["shirtModel"][0];
                Collar = (byte) kitConfigStruct["collar"][0];
                TightKit = (byte) kitConfigStruct["tightKit"][0];
                ShirtPattern = (byte) kitConfigStruct["shirtPattern"][0];
                WinterCollar = (byte) kitConfigStruct["winterCollar"][0];
                ShortsModel = (byte) kitConfigStruct["shortsModel"][0];
                Name = (byte) kitConfigStruct["name"][0];
                NameShape = (byte) kitConfigStruct["nameShape"][0];
                NameY = (byte) kitConfigStruct["nameY"][0];
                NameSize = (byte) kitConfigStruct["nameSize"][0];
                BackNumberY = (byte) kitConfigStruct["backNumberY"][0];
                BackNumberSize = (byte) kitConfigStruct["backNumberSize"][0];
                BackNumberSpacing = (byte) kitConfigStruct["backNumberSpacing"][0];
                ChestNumberX = (byte) kitConfigStruct["chestNumberX"][0];
                ChestNumberY = (byte) kitConfigStruct["chestNumberY"][0];
                ChestNumberSize = (byte) kitConfigStruct["chestNumberSize"][0];
                ShortsNumberSide = (byte) kitConfigStruct["shortsNumberSide"][0];
                ShortsNumberX = (byte) kitConfigStruct["shortsNumberX"][0];
                ShortsNumberY = (byte) kitConfigStruct["shortsNumberY"][0];
                ShortsNumberSize = (byte) kitConfigStruct["shortsNumberSize"][0];
                KitFile = (string) kitConfigStruct["kitFile"][0];
                BackNumbersFile = (string) kitConfigStruct["backNumbersFile"][0];
                ChestNumbersFile = (string) kitConfigStruct["chestNumbersFile"][0];
                LegNumbersFile = (string) kitConfigStruct["legNumbersFile"][0];
                NameFontFile = (string) kitConfigStruct["nameFontFile"][0];
                ShirtColor1 = (Color) kitConfigStruct["shirtColor1"][0];
                ShirtColor2 = (Color) kitConfigStruct["shirtColor2"][0];
                UndershirtColor = (Color) kitConfigStruct["undershirtColor"][0];
                ShortsColor = (Color) kitConfigStruct["shortsColor"][0];
                SocksColor = (Color) kitConfigStruct["socksColor"][0];
                SBP_RightShortX = (byte) kitConfigStruct["sbp_RightShortX"][0];
                SBP_RightShortY = (byte) kitConfigStruct["sbp_RightShortY"][0];
                SBP_RightLongX = (byte) kitConfigStruct["sbp_RightLongX"][0];
                SBP_RightLongY = (byte) kitConfigStruct["sbp_RightLongY"][0];
                SBP_LeftShortX = (byte) kitConfigStruct["sbp_LeftShortX"][0];
                SBP_LeftShortY = (byte) kitConfigStruct["sbp_LeftShortY"][0];
                SBP_LeftLongX = (byte) kitConfigStruct["sbp_LeftLongX"][0];
                SBP_LeftLongY = (byte) kitConfigStruct["sbp_LeftLongY"][0];
                LongSleevesType = (byte) kitConfigStruct["longSleevesType"][0];
            }
            /// <summary>
            /// Per-field fallback values keyed like the offset map; numbers are boxed ints and the
            /// five colors are opaque black.
            /// </summary>
            public static readonly SortedDictionary<string, object> kitConfigStruct_default = new SortedDictionary<string, object> {
                { "shirtModel", 144 },
                { "collar", 1 },
                { "tightKit", 1 },
                { "shirtPattern", 0 },
                { "winterCollar", 1 },
                { "shortsModel", 1 },
                { "name", 1 },
                { "nameShape", 0 },
                { "nameY", 7 },
                { "nameSize", 10 },
                { "backNumberY", 15 },
                { "backNumberSize", 7 },
                { "backNumberSpacing", 1 },
                { "chestNumberX", 7 },
                { "chestNumberY", 3 },
                { "chestNumberSize", 8 },
                { "shortsNumberSide", 0 },
                { "shortsNumberX", 7 },
                { "shortsNumberY", 7 },
                { "shortsNumberSize", 6 },
                { "kitFile", "" },
                { "backNumbersFile", "" },
                { "chestNumbersFile", "" },
                { "legNumbersFile", "" },
                { "nameFontFile", "" },
                { "shirtColor1", new Color { R = 0, G = 0, B = 0, A = 255 } },
                { "shirtColor2", new Color { R = 0, G = 0, B = 0, A = 255 } },
                { "undershirtColor", new Color { R = 0, G = 0, B = 0, A = 255 } },
                { "shortsColor", new Color { R = 0, G = 0, B = 0, A = 255 } },
                { "socksColor", new Color { R = 0, G = 0, B = 0, A = 255 } },
                { "sbp_RightShortX", 7 },
                { "sbp_RightShortY", 14 },
                { "sbp_RightLongX", 7 },
                { "sbp_RightLongY", 14 },
                { "sbp_LeftShortX", 7 },
                { "sbp_LeftShortY", 14 },
                { "sbp_LeftLongX", 7 },
                { "sbp_LeftLongY", 14 },
                { "longSleevesType", 62 }
            };
        } // End KitConfigStruct

        /*
        name:
            [0] = file offset
            [1] = data size (1 = byte, 2 = ushort, 3 = rgb, 16 = ascii string)
            [2] = start bit to be decoded from the byte(s) from file (off is -1, then the whole value is used)
            [3] = end bit (inclusive) to be decoded from the byte(s) from file (off is -1, then the whole value is used)
            [4] = default value, or the list of key/value pairs offered for selection.
        */
        public static readonly SortedDictionary<string, object[]> KitConfigOffsetMap = new SortedDictionary<string, object[]>() {
            { "shirtModel",         new object[] { 0x01, 1, -1, -1, Enumerable.Zip(new[] { 144, 160, 176 }, new[] { "144", "160", "176 (Legacy)" }, (key, value) => new KeyValuePair<int,string>(key,value)) } },
            { "collar",             new object[] { 0x14, 1, -1, -1, Enumerable.Zip(Enumerable.Range(1, 116).ToArray(), Enumerable.Range(1, 116).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "tightKit",           new object[] { 0x1B, 1, 7, 7, Enumerable.Zip(new[] { 0, 1 }, new[] { "Off", "On" }, (key, value) => new KeyValuePair<int, string>(key,value)) } },
            { "shirtPattern",       new object[] { 0x24, 1, 5, 7, Enumerable.Zip(Enumerable.Range(0, 7).ToArray(), Enumerable.Range(0, 7).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "winterCollar",       new object[] { 0x15, 1, -1, -1, Enumerable.Zip(Enumerable.Range(1, 116).ToArray(), Enumerable.Range(1, 116).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "shortsModel",        new object[] { 0x03, 1, -1, -1, Enumerable.Zip(Enumerable.Range(0, 18).ToArray(), Enumerable.Range(0, 18).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "name",               new object[] { 0x1E, 1, 0, 0, Enumerable.Zip(new[] { 0, 1 }, new[] {"On", "Off" }, (key, value) => new KeyValuePair<int, string>(key, value)) } },
            { "nameShape",          new object[] { 0x1D, 1, 6, 7, Enumerable.Zip(new[] { 0, 1, 2, 3 }, new[] {"Straight", "Light curve", "Medium curve", "Extreme curve" }, (key, value) => new KeyValuePair<int, string>(key, value)) } },
            { "nameY",              new object[] { 0x1C, 2, 4, 8, Enumerable.Zip(Enumerable.Range(0, 18).ToArray(), Enumerable.Range(0, 18).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "nameSize",           new object[] { 0x1D, 1, 1, 5, Enumerable.Zip(Enumerable.Range(0, 32).ToArray(), Enumerable.Range(0, 32).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "backNumberY",        new object[] { 0x18, 1, 0, 4, Enumerable.Zip(Enumerable.Range(0, 30).ToArray(), Enumerable.Range(0, 30).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "backNumberSize",     new object[] { 0x18, 2, 6, 9, Enumerable.Zip(Enumerable.Range(0, 15).ToArray(), Enumerable.Range(0, 15).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "backNumberSpacing",  new object[] { 0x19, 1, 4, 5, Enumerable.Zip(Enumerable.Range(0, 4).ToArray(), Enumerable.Range(0, 4).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "chestNumberX",       new object[] { 0x1A, 1, 4, 7, Enumerable.Zip(Enumerable.Range(0, 15).ToArray(), Enumerable.Range(0, 15).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "chestNumberY",       new object[] { 0x1A, 1, 0, 2, Enumerable.Zip(Enumerable.Range(0, 8).ToArray(), Enumerable.Range(0, 8).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "chestNumberSize",    new object[] { 0x1B, 1, 0, 3, Enumerable.Zip(Enumerable.Range(0, 16).ToArray(), Enumerable.Range(0, 16).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "shortsNumberSide",   new object[] { 0x17, 1, 7, 7, Enumerable.Zip(new[] { 0, 1 }, new[] { "Left", "Right" }, (key, value) => new KeyValuePair<int, string>(key, value)) } },
            { "shortsNumberX",      new object[] { 0x16, 2, 6, 9, Enumerable.Zip(Enumerable.Range(0, 15).ToArray(), Enumerable.Range(0, 15).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "shortsNumberY",      new object[] { 0x16, 1, 1, 4, Enumerable.Zip(Enumerable.Range(0, 16).ToArray(), Enumerable.Range(0, 16).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "shortsNumberSize",   new object[] { 0x17, 1, 3, 6, Enumerable.Zip(Enumerable.Range(0, 16).ToArray(), Enumerable.Range(0, 16).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "kitFile",            new object[] { 0x28, 16, -1, -1, "" } },
            { "backNumbersFile",    new object[] { 0x38, 16, -1, -1, "" } },
            { "chestNumbersFile",   new object[] { 0x48, 16, -1, -1, "" } },
            { "legNumbersFile",     new object[] { 0x58, 16, -1, -1, "" } },
            { "nameFontFile",       new object[] { 0x68, 16, -1, -1, "" } },
            { "shirtColor1",        new object[] { 0x04, 3, -1, -1, new Color { R = 0, G = 0, B = 0, A = 255} } },
            { "shirtColor2",        new object[] { 0x07, 3, -1, -1, new Color { R = 0, G = 0, B = 0, A = 255} } },
            { "undershirtColor",    new object[] { 0x10, 3, -1, -1, new Color { R = 0, G = 0, B = 0, A = 255} } },
            { "shortsColor",        new object[] { 0x0A, 3, -1, -1, new Color { R = 0, G = 0, B = 0, A = 255} } },
            { "socksColor",         new object[] { 0x0D, 3, -1, -1, new Color { R = 0, G = 0, B = 0, A = 255} } },
            { "sbp_RightShortX",    new object[] { 0x1F, 1, 4, 7, Enumerable.Zip(Enumerable.Range(0, 16).ToArray(), Enumerable.Range(0, 16).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "sbp_RightShortY",    new object[] { 0x20, 1, 0, 4, Enumerable.Zip(Enumerable.Range(0, 32).ToArray(), Enumerable.Range(0, 32).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "sbp_RightLongX",     new object[] { 0x22, 1, 0, 3, Enumerable.Zip(Enumerable.Range(0, 16).ToArray(), Enumerable.Range(0, 16).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "sbp_RightLongY",     new object[] { 0x22, 2, 4, 8, Enumerable.Zip(Enumerable.Range(0, 32).ToArray(), Enumerable.Range(0, 32).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "sbp_LeftShortX",     new object[] { 0x1E, 1, 2, 5, Enumerable.Zip(Enumerable.Range(0, 16).ToArray(), Enumerable.Range(0, 16).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "sbp_LeftShortY",     new object[] { 0x1E, 2, 6, 10, Enumerable.Zip(Enumerable.Range(0, 32).ToArray(), Enumerable.Range(0, 32).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "sbp_LeftLongX",      new object[] { 0x20, 2, 6, 9, Enumerable.Zip(Enumerable.Range(0, 16).ToArray(), Enumerable.Range(0, 16).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "sbp_LeftLongY",      new object[] { 0x21, 1, 2, 6, Enumerable.Zip(Enumerable.Range(0, 32).ToArray(), Enumerable.Range(0, 32).ToArray(), (key, value) => new KeyValuePair<int, int>(key, value)) } },
            { "longSleevesType",    new object[] { 0x02, 1, -1, -1, Enumerable.Zip(new[] { 62, 187 }, new[] { "Normal & U-Shirt", "Only Undershirt" }, (key, value) => new KeyValuePair<int, string>(key, value)) } },
        };

        /// <summary>
        /// Shown in the window title and in the owner's status message after saving.
        /// </summary>
        private string BinFileName { get; set; }
        /// <summary>
        /// Path opened both for reading and for rewriting the configuration bytes.
        /// </summary>
        private string BinFilePath { get; set; }
        /// <summary>
        /// Used by the team-ID button, which writes it into the file-name boxes as at least four
        /// digits.
        /// </summary>
        private int TeamID { get; set; }
        private string TeamName { get; set; }

        /// <summary>
        /// Optional arguments default to empty or zero. The form holds no file data until
        /// ReadKitConfigFile runs.
        /// </summary>
        public KitConfigWindow (string binFileName = "", string binFilePath = "", int teamID = 0, string teamName = "") {
            InitializeComponent();
            // PreviewKeyDown tunnels from the window down, so Escape reaches this handler even
            // while a child control has focus.
            PreviewKeyDown += HandleEsc;
            BinFileName = binFileName;
            BinFilePath = binFilePath;
            TeamID = teamID;
            TeamName = teamName;
            // A fresh instance that ReadKitConfigFile later fills in place.
            KCS = new KitConfigStruct();
            // Keeps the change handlers from marking the form dirty while ReadKitConfigFile fills
            // the controls; that method clears the flag when done.
            initialPopulation = true;

            // With an empty team name the title ends in a bare separator.
            this.Title = String.Format("Configuring kit {0} - {1}", BinFileName, (teamName.Length > 0) ? teamName : "");
        }

        /// <summary>
        /// Escape goes through Close, so the unsaved-changes check in Window_Closing still applies.
        /// </summary>
        private void HandleEsc (object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                Close();
            }
        }

        /// <summary>
        /// Takes the same path as Escape, so closing is subject to the unsaved-changes prompt.
        /// </summary>
        private void btnCancel_Click (object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Runs for every close, including the one Save triggers. The prompt appears only when
        /// something changed and was not saved. Answering No cancels the close; every other path
        /// lets it proceed.
        /// </summary>
        private void Window_Closing (object sender, System.ComponentModel.CancelEventArgs e) {
            MessageBoxResult mbr = MessageBoxResult.Yes;

            if (changesMade && !isSaved) {
                mbr = MessageBox.Show("You haven't saved your changes. Do you really want to exit?", "WARNING",
                                      MessageBoxButton.YesNo, MessageBoxImage.Warning);
            }
            if (mbr == MessageBoxResult.No) {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Save becomes available only after a user edit. Loading alone never enables it, because
        /// initialPopulation suppresses the handlers.
        /// </summary>
        private void SaveCommandBinding_CanExecute (object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = changesMade;
        }

        private void SaveCommandBinding_Executed (object sender, ExecutedRoutedEventArgs e) {
            Save();
        }

        /// <summary>
        /// Writes the file, records success, reports to the owner and closes. Owner is cast
        /// directly, so it must be the MainWindow that exposes lblStatus. If writing throws,
        /// isSaved stays false and Close is not reached.
        /// </summary>
        private void Save () {
            WriteKitConfigFile();
            // Must come before Close; otherwise Window_Closing would still see unsaved changes and
            // ask again.
            isSaved = true;
            ((MainWindow) Owner).lblStatus.Content = String.Format("Configuration of kit {0} saved ...", BinFileName);
            Close();
        }

        /// <summary>
        /// Reads the current file so that bits outside the mapped fields keep their values. It then
        /// patches each mapped field from the form and truncates and rewrites the file with the
        /// whole buffer. GetKitConfigFormFields updates KCS in place, so KCS afterwards matches
        /// what was written.
        /// </summary>
        public void WriteKitConfigFile () {
            KitConfigStruct kcs = GetKitConfigFormFields();
            // 120 bytes reach exactly to the end of the last mapped field: nameFontFile starts at
            // 0x68 (104) and spans 16 bytes, ending at 120.
            byte[] fileBytes = new byte[120];

            using (FileStream fileStream = new FileStream(BinFilePath, FileMode.Open)) {
                // The count passed is the file length, so the file is expected to be at most 120
                // bytes long. A shorter file leaves the tail as zeros, and those zeros are written
                // out too.
                fileStream.Read(fileBytes, 0, (int) fileStream.Length);
            }

            SortedDictionary<String, object[]> kcom = KitConfigOffsetMap;

            // Bit-field writes change only their own bits, so fields that share a byte can be
            // encoded in any order. For example, nameShape (bits 6 to 7) and nameSize (bits 1 to
            // 5) share 0x1D.
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["shirtModel"][0], kcom, "shirtModel", kcs.ShirtModel);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["collar"][0], kcom, "collar", kcs.Collar);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["tightKit"][0], kcom, "tightKit", kcs.TightKit);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["shirtPattern"][0], kcom, "shirtPattern", kcs.ShirtPattern);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["winterCollar"][0], kcom, "winterCollar", kcs.WinterCollar);

            fileBytes = EncodeByteValue(fileBytes, (int) kcom["name"][0], kcom, "name", kcs.Name);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["nameShape"][0], kcom, "nameShape", kcs.NameShape);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["nameY"][0], kcom, "nameY", kcs.NameY);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["nameSize"][0], kcom, "nameSize", kcs.NameSize);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["backNumberY"][0], kcom, "backNumberY", kcs.BackNumberY);

            fileBytes = EncodeByteValue(fileBytes, (int) kcom["backNumberSize"][0], kcom, "backNumberSize", kcs.BackNumberSize);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["backNumberSpacing"][0], kcom, "backNumberSpacing", kcs.BackNumberSpacing);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["chestNumberX"][0], kcom, "chestNumberX", kcs.ChestNumberX);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["chestNumberY"][0], kcom, "chestNumberY", kcs.ChestNumberY);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["chestNumberSize"][0], kcom, "chestNumberSize", kcs.ChestNumberSize);

            fileBytes = EncodeByteValue(fileBytes, (int) kcom["shortsModel"][0], kcom, "shortsModel", kcs.ShortsModel);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["shortsNumberSide"][0], kcom, "shortsNumberSide", kcs.ShortsNumberSide);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["shortsNumberX"][0], kcom, "shortsNumberX", kcs.ShortsNumberX);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["shortsNumberY"][0], kcom, "shortsNumberY", kcs.ShortsNumberY);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["shortsNumberSize"][0], kcom, "shortsNumberSize", kcs.ShortsNumberSize);

            // Each name occupies 16 bytes, at 0x28, 0x38, 0x48, 0x58 and 0x68, so the blocks sit
            // back to back without overlap.
            fileBytes = EncodeStringValue(fileBytes, (int) kcom["kitFile"][0], kcom, "kitFile", kcs.KitFile);
            fileBytes = EncodeStringValue(fileBytes, (int) kcom["backNumbersFile"][0], kcom, "backNumbersFile", kcs.BackNumbersFile);
            fileBytes = EncodeStringValue(fileBytes, (int) kcom["chestNumbersFile"][0], kcom, "chestNumbersFile", kcs.ChestNumbersFile);
            fileBytes = EncodeStringValue(fileBytes, (int) kcom["legNumbersFile"][0], kcom, "legNumbersFile", kcs.LegNumbersFile);
            fileBytes = EncodeStringValue(fileBytes, (int) kcom["nameFontFile"][0], kcom, "nameFontFile", kcs.NameFontFile);

            // Three-byte RGB triples at 0x04, 0x07, 0x0A, 0x0D and 0x10, also adjacent.
            fileBytes = EncodeRGBColorValue(fileBytes, (int) kcom["shirtColor1"][0], kcom, "shirtColor1", kcs.ShirtColor1);
            fileBytes = EncodeRGBColorValue(fileBytes, (int) kcom["shirtColor2"][0], kcom, "shirtColor2", kcs.ShirtColor2);
            fileBytes = EncodeRGBColorValue(fileBytes, (int) kcom["undershirtColor"][0], kcom, "undershirtColor", kcs.UndershirtColor);
            fileBytes = EncodeRGBColorValue(fileBytes, (int) kcom["shortsColor"][0], kcom, "shortsColor", kcs.ShortsColor);
            fileBytes = EncodeRGBColorValue(fileBytes, (int) kcom["socksColor"][0], kcom, "socksColor", kcs.SocksColor);

            // Sleeve positions are packed across 0x1E to 0x23, and 16-bit fields here spill into
            // the next byte. On little-endian hardware, sbp_RightLongY (bits 4 to 8 at 0x22)
            // covers the top nibble of 0x22 and bit 0 of 0x23, while sbp_RightLongX keeps the low
            // nibble of 0x22.
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["sbp_RightShortX"][0], kcom, "sbp_RightShortX", kcs.SBP_RightShortX);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["sbp_RightShortY"][0], kcom, "sbp_RightShortY", kcs.SBP_RightShortY);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["sbp_RightLongX"][0], kcom, "sbp_RightLongX", kcs.SBP_RightLongX);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["sbp_RightLongY"][0], kcom, "sbp_RightLongY", kcs.SBP_RightLongY);

            fileBytes = EncodeByteValue(fileBytes, (int) kcom["sbp_LeftShortX"][0], kcom, "sbp_LeftShortX", kcs.SBP_LeftShortX);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["sbp_LeftShortY"][0], kcom, "sbp_LeftShortY", kcs.SBP_LeftShortY);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["sbp_LeftLongX"][0], kcom, "sbp_LeftLongX", kcs.SBP_LeftLongX);
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["sbp_LeftLongY"][0], kcom, "sbp_LeftLongY", kcs.SBP_LeftLongY);

            // Whole byte, written as is.
            fileBytes = EncodeByteValue(fileBytes, (int) kcom["longSleevesType"][0], kcom, "longSleevesType", kcs.LongSleevesType);

            // FileMode.Create truncates, so the file always ends up exactly 120 bytes long.
            using (FileStream fileStream = new FileStream(BinFilePath, FileMode.Create, FileAccess.Write, FileShare.None)) {
                fileStream.Write(fileBytes, 0, fileBytes.Length);
            }
        }

        /// <summary>
        /// Writes R, G and B into three consecutive bytes at aStart, in that order; alpha is not
        /// stored.
        /// </summary>
        private byte[] EncodeRGBColorValue (byte[] aBytes, int aStart, SortedDictionary<String, object[]> kcom, string key, Color newColor) {
            newColor.A = 255;
            Buffer.BlockCopy(new[] { newColor.R, newColor.G, newColor.B }, 0, aBytes, aStart, 3);
            return aBytes;
        }

        /// <summary>
        /// Stores newText as a fixed 16-byte block. Shorter text is padded with NUL characters, and
        /// only the first 16 bytes of longer text are copied. Under Encoding.ASCII, characters
        /// outside ASCII become '?'.
        /// </summary>
        private byte[] EncodeStringValue (byte[] aBytes, int aStart, SortedDictionary<String, object[]> kcom, string key, string newText) {
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(newText.PadRight(16, '\x00')), 0, aBytes, aStart, 16);
            return aBytes;
        }

        /// <summary>
        /// Writes one numeric field back using the size and bit range stored for key in the map. A
        /// -1/-1 range replaces whole bytes. Otherwise the field's bits are cleared and newVal is
        /// shifted into place, keeping every other bit. newVal is ORed in unmasked, so it has to
        /// fit in bitEnd - bitStart + 1 bits; every option list in the map stays within its field's
        /// width.
        /// </summary>
        private byte[] EncodeByteValue (byte[] aBytes, int aStart, SortedDictionary<String, object[]> kcom, string key, byte newVal) {
            int size = (int) kcom[key][1];
            int bitStart = (int) kcom[key][2];
            int bitEnd = (int) kcom[key][3];

            if (size == 1) {
                if (bitStart == -1 && bitEnd == -1) {
                    aBytes[aStart] = newVal;
                } else {
                    int bitLen = bitEnd - bitStart + 1;
                    // A run of bitLen ones moved up to bitStart. For bits 1 to 5, that is 31 << 1
                    // = 0x3E.
                    int intMask = (((int) Math.Pow(2, bitLen)) - 1) << bitStart;

                    // XOR with 0xff inverts the mask so the other bits are kept. For nameSize at
                    // 0x1D, with the byte 0xC4 and newVal 10: 0xC4 & 0xC1 = 0xC0, then 0xC0 | (10
                    // << 1) = 0xD4, leaving nameShape's bits 6 to 7 unchanged.
                    aBytes[aStart] = (byte) ((aBytes[aStart] & (intMask ^ 0xff)) | (newVal << bitStart));
                }
            } else if (size == 2) {
                if (bitStart == -1 && bitEnd == -1) {
                    Buffer.BlockCopy(BitConverter.GetBytes(UInt16.Parse(newVal.ToString())), 0, aBytes, aStart, 2);
                } else {
                   int bitLen = bitEnd - bitStart + 1;
                    int intMask = (((int) Math.Pow(2, bitLen)) - 1) << bitStart;

                    // Same masking on a 16-bit value read at aStart, so a field may cross into the
                    // next byte. For backNumberSize (bits 6 to 9 at 0x18) the mask is 0x3C0. On
                    // little-endian hardware, bits 6 and 7 lie in 0x18 and bits 8 and 9 in 0x19,
                    // and backNumberY's bits 0 to 4 in 0x18 survive.
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16) ((BitConverter.ToUInt16(aBytes, aStart) & (intMask ^ 0xffff)) | (newVal << bitStart))), 0, aBytes, aStart, 2);
                }
            }
            return aBytes;
        }

        /// <summary>
        /// Copies the control values into KCS and returns that same object. Combos read with ??
        /// fall back to the value decoded from the file when nothing is selected, for instance when
        /// SelectComboValue found no matching option. The other combos and the color pickers need a
        /// selection, because ToString or Value on null throws.
        /// </summary>
        private KitConfigStruct GetKitConfigFormFields () {
            KitConfigStruct kitConfigStruct = KCS;

            // For example, a shirt model byte other than 144, 160 or 176 leaves cbShirtModel
            // empty, so the original byte is written back unchanged.
            kitConfigStruct.ShirtModel = Byte.Parse((cbShirtModel.SelectedValue ?? kitConfigStruct.ShirtModel).ToString());
            kitConfigStruct.Collar = Byte.Parse((cbCollar.SelectedValue ?? kitConfigStruct.Collar).ToString());
            kitConfigStruct.TightKit = Byte.Parse(cbTightKit.SelectedValue.ToString());
            kitConfigStruct.ShirtPattern = Byte.Parse((cbShirtPattern.SelectedValue ?? kitConfigStruct.ShirtPattern).ToString());
            kitConfigStruct.WinterCollar = Byte.Parse((cbWinterCollar.SelectedValue ?? kitConfigStruct.WinterCollar).ToString());

            // Reads the Key of the selected pair directly. For name, key 0 is displayed as On and
            // key 1 as Off.
            kitConfigStruct.Name = Byte.Parse(((KeyValuePair<int, string>) cbName.SelectedItem).Key.ToString());
            kitConfigStruct.NameShape = Byte.Parse(((KeyValuePair<int, string>) cbNameShape.SelectedItem).Key.ToString());
            kitConfigStruct.NameY = Byte.Parse((cbNameY.SelectedValue ?? kitConfigStruct.NameY).ToString());
            kitConfigStruct.NameSize = Byte.Parse(cbNameSize.SelectedValue.ToString());
            kitConfigStruct.BackNumberY = Byte.Parse((cbBackNumberY.SelectedValue ?? kitConfigStruct.BackNumberY).ToString());

            kitConfigStruct.BackNumberSize = Byte.Parse((cbBackNumberSize.SelectedValue ?? kitConfigStruct.BackNumberSize).ToString());
            kitConfigStruct.BackNumberSpacing = Byte.Parse(cbBackNumberSpacing.SelectedValue.ToString());
            kitConfigStruct.ChestNumberX = Byte.Parse((cbChestNumberX.SelectedValue ?? kitConfigStruct.ChestNumberX).ToString());
            kitConfigStruct.ChestNumberY = Byte.Parse(cbChestNumberY.SelectedValue.ToString());
            kitConfigStruct.ChestNumberSize = Byte.Parse(cbChestNumberSize.SelectedValue.ToString());

            kitConfigStruct.ShortsModel = Byte.Parse((cbShortsModel.SelectedValue ?? kitConfigStruct.ShortsModel).ToString());
            kitConfigStruct.ShortsNumberSide = Byte.Parse(((KeyValuePair<int, string>) cbShortsNumberSide.SelectedItem).Key.ToString());
            kitConfigStruct.ShortsNumberX = Byte.Parse((cbShortsNumberX.SelectedValue ?? kitConfigStruct.ShortsNumberX).ToString());
            kitConfigStruct.ShortsNumberY = Byte.Parse(cbShortsNumberY.SelectedValue.ToString());
            kitConfigStruct.ShortsNumberSize = Byte.Parse(cbShortsNumberSize.SelectedValue.ToString());

            // Text is copied verbatim; limiting it to 16 bytes happens only when encoding.
            kitConfigStruct.KitFile = txtKitFile.Text;
            kitConfigStruct.BackNumbersFile = txtBackNumbersFile.Text;
            kitConfigStruct.ChestNumbersFile = txtChestNumbersFile.Text;
            kitConfigStruct.LegNumbersFile = txtLegNumbersFile.Text;
            kitConfigStruct.NameFontFile = txtNameFontFile.Text;

            // Whatever alpha the picker holds is dropped later, since encoding stores only RGB.
            kitConfigStruct.ShirtColor1 = cpShirtColor1.SelectedColor.Value;
            kitConfigStruct.ShirtColor2 = cpShirtColor2.SelectedColor.Value;
            kitConfigStruct.UndershirtColor = cpUndershirtColor.SelectedColor.Value;
            kitConfigStruct.ShortsColor = cpShortsColor.SelectedColor.Value;
            kitConfigStruct.SocksColor = cpSocksColor.SelectedColor.Value;

            // IsEnabled is not consulted, so values in disabled sleeve combos are still read and
            // written.
            kitConfigStruct.SBP_RightShortX = Byte.Parse(cbSBP_RightShortX.SelectedValue.ToString());
            kitConfigStruct.SBP_RightShortY = Byte.Parse(cbSBP_RightShortY.SelectedValue.ToString());
            kitConfigStruct.SBP_RightLongX = Byte.Parse(cbSBP_RightLongX.SelectedValue.ToString());
            kitConfigStruct.SBP_RightLongY = Byte.Parse(cbSBP_RightLongY.SelectedValue.ToString());

            kitConfigStruct.SBP_LeftShortX = Byte.Parse(cbSBP_LeftShortX.SelectedValue.ToString());
            kitConfigStruct.SBP_LeftShortY = Byte.Parse(cbSBP_LeftShortY.SelectedValue.ToString());
            kitConfigStruct.SBP_LeftLongX = Byte.Parse(cbSBP_LeftLongX.SelectedValue.ToString());
            kitConfigStruct.SBP_LeftLongY = Byte.Parse(cbSBP_LeftLongY.SelectedValue.ToString());

            kitConfigStruct.LongSleevesType = Byte.Parse((cbLongSleevesType.SelectedValue ?? kitConfigStruct.LongSleevesType).ToString());

            return kitConfigStruct;
        }

        /// <summary>
        /// Binds every combo to the option list at index 4 of its map entry, with Key as the stored
        /// value and Value as the displayed text. It then selects the values held in KCS and fills
        /// the text boxes and color pickers. Items must be in place before SelectComboValue, since
        /// selecting by value searches the bound items. This runs while initialPopulation is still
        /// true, so the resulting change events are not counted as edits.
        /// </summary>
        private void SetKitConfigFormFields () {
            KitConfigStruct kitConfigStruct = KCS;

            SortedDictionary<String, object[]> kcom = KitConfigOffsetMap;

            // Each index-4 entry is a deferred Zip query, so every binding enumerates it afresh
            // and builds new KeyValuePair items.
            cbShirtModel.ItemsSource = (IEnumerable<KeyValuePair<int, string>>) kcom["shirtModel"][4];
            cbShirtModel.SelectedValuePath = "Key";
            cbShirtModel.DisplayMemberPath = "Value";

            cbCollar.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["collar"][4];
            cbCollar.SelectedValuePath = "Key";
            cbCollar.DisplayMemberPath = "Value";

            cbTightKit.ItemsSource = (IEnumerable<KeyValuePair<int, string>>) kcom["tightKit"][4];
            cbTightKit.SelectedValuePath = "Key";
            cbTightKit.DisplayMemberPath = "Value";

            cbShirtPattern.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["shirtPattern"][4];
            cbShirtPattern.SelectedValuePath = "Key";
            cbShirtPattern.DisplayMemberPath = "Value";

            cbWinterCollar.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["winterCollar"][4];
            cbWinterCollar.SelectedValuePath = "Key";
            cbWinterCollar.DisplayMemberPath = "Value";

            cbShortsModel.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["shortsModel"][4];
            cbShortsModel.SelectedValuePath = "Key";
            cbShortsModel.DisplayMemberPath = "Value";

            cbName.ItemsSource = (IEnumerable<KeyValuePair<int, string>>) kcom["name"][4];
            cbName.SelectedValuePath = "Key";
            cbName.DisplayMemberPath = "Value";

            cbNameShape.ItemsSource = (IEnumerable<KeyValuePair<int, string>>) kcom["nameShape"][4];
            cbNameShape.SelectedValuePath = "Key";
            cbNameShape.DisplayMemberPath = "Value";

            cbNameY.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["nameY"][4];
            cbNameY.SelectedValuePath = "Key";
            cbNameY.DisplayMemberPath = "Value";

            cbNameSize.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["nameSize"][4];
            cbNameSize.SelectedValuePath = "Key";
            cbNameSize.DisplayMemberPath = "Value";

            cbBackNumberY.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["backNumberY"][4];
            cbBackNumberY.SelectedValuePath = "Key";
            cbBackNumberY.DisplayMemberPath = "Value";

            cbBackNumberSize.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["backNumberSize"][4];
            cbBackNumberSize.SelectedValuePath = "Key";
            cbBackNumberSize.DisplayMemberPath = "Value";

            cbBackNumberSpacing.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["backNumberSpacing"][4];
            cbBackNumberSpacing.SelectedValuePath = "Key";
            cbBackNumberSpacing.DisplayMemberPath = "Value";

            cbChestNumberX.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["chestNumberX"][4];
            cbChestNumberX.SelectedValuePath = "Key";
            cbChestNumberX.DisplayMemberPath = "Value";

            cbChestNumberY.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["chestNumberY"][4];
            cbChestNumberY.SelectedValuePath = "Key";
            cbChestNumberY.DisplayMemberPath = "Value";

            cbChestNumberSize.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["chestNumberSize"][4];
            cbChestNumberSize.SelectedValuePath = "Key";
            cbChestNumberSize.DisplayMemberPath = "Value";

            cbShortsNumberSide.ItemsSource = (IEnumerable<KeyValuePair<int, string>>) kcom["shortsNumberSide"][4];
            cbShortsNumberSide.SelectedValuePath = "Key";
            cbShortsNumberSide.DisplayMemberPath = "Value";

            cbShortsNumberX.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["shortsNumberX"][4];
            cbShortsNumberX.SelectedValuePath = "Key";
            cbShortsNumberX.DisplayMemberPath = "Value";

            cbShortsNumberY.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["shortsNumberY"][4];
            cbShortsNumberY.SelectedValuePath = "Key";
            cbShortsNumberY.DisplayMemberPath = "Value";

            cbShortsNumberSize.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["shortsNumberSize"][4];
            cbShortsNumberSize.SelectedValuePath = "Key";
            cbShortsNumberSize.DisplayMemberPath = "Value";

            // Text boxes first receive the map's default strings; they are overwritten with the
            // decoded file names further down.
            txtKitFile.Text = (String) kcom["kitFile"][4];
            txtBackNumbersFile.Text = (String) kcom["backNumbersFile"][4];
            txtChestNumbersFile.Text = (String) kcom["chestNumbersFile"][4];
            txtLegNumbersFile.Text = (String) kcom["legNumbersFile"][4];
            txtNameFontFile.Text = (String) kcom["nameFontFile"][4];

            cbSBP_RightShortX.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["sbp_RightShortX"][4];
            cbSBP_RightShortX.SelectedValuePath = "Key";
            cbSBP_RightShortX.DisplayMemberPath = "Value";

            cbSBP_RightShortY.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["sbp_RightShortY"][4];
            cbSBP_RightShortY.SelectedValuePath = "Key";
            cbSBP_RightShortY.DisplayMemberPath = "Value";

            cbSBP_RightLongX.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["sbp_RightLongX"][4];
            cbSBP_RightLongX.SelectedValuePath = "Key";
            cbSBP_RightLongX.DisplayMemberPath = "Value";

            cbSBP_RightLongY.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["sbp_RightLongY"][4];
            cbSBP_RightLongY.SelectedValuePath = "Key";
            cbSBP_RightLongY.DisplayMemberPath = "Value";

            cbSBP_LeftShortX.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["sbp_LeftShortX"][4];
            cbSBP_LeftShortX.SelectedValuePath = "Key";
            cbSBP_LeftShortX.DisplayMemberPath = "Value";

            cbSBP_LeftShortY.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["sbp_LeftShortY"][4];
            cbSBP_LeftShortY.SelectedValuePath = "Key";
            cbSBP_LeftShortY.DisplayMemberPath = "Value";

            cbSBP_LeftLongX.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["sbp_LeftLongX"][4];
            cbSBP_LeftLongX.SelectedValuePath = "Key";
            cbSBP_LeftLongX.DisplayMemberPath = "Value";

            cbSBP_LeftLongY.ItemsSource = (IEnumerable<KeyValuePair<int, int>>) kcom["sbp_LeftLongY"][4];
            cbSBP_LeftLongY.SelectedValuePath = "Key";
            cbSBP_LeftLongY.DisplayMemberPath = "Value";

            cbLongSleevesType.ItemsSource = (IEnumerable<KeyValuePair<int, string>>) kcom["longSleevesType"][4];
            cbLongSleevesType.SelectedValuePath = "Key";
            cbLongSleevesType.DisplayMemberPath = "Value";

            // A value missing from a combo's list leaves that combo empty and tints its WrapPanel
            // red.
            SelectComboValue(cbShirtModel, kitConfigStruct.ShirtModel);
            SelectComboValue(cbCollar, kitConfigStruct.Collar);
            SelectComboValue(cbTightKit, kitConfigStruct.TightKit);
            SelectComboValue(cbShirtPattern, kitConfigStruct.ShirtPattern);
            SelectComboValue(cbWinterCollar, kitConfigStruct.WinterCollar);

            SelectComboValue(cbShortsModel, kitConfigStruct.ShortsModel);

            SelectComboValue(cbName, kitConfigStruct.Name);
            SelectComboValue(cbNameShape, kitConfigStruct.NameShape);
            SelectComboValue(cbNameY, kitConfigStruct.NameY);
            SelectComboValue(cbNameSize, kitConfigStruct.NameSize);
            SelectComboValue(cbBackNumberY, kitConfigStruct.BackNumberY);

            SelectComboValue(cbBackNumberSize, kitConfigStruct.BackNumberSize);
            SelectComboValue(cbBackNumberSpacing, kitConfigStruct.BackNumberSpacing);
            SelectComboValue(cbChestNumberX, kitConfigStruct.ChestNumberX);
            SelectComboValue(cbChestNumberY, kitConfigStruct.ChestNumberY);
            SelectComboValue(cbChestNumberSize, kitConfigStruct.ChestNumberSize);

            SelectComboValue(cbShortsNumberSide, kitConfigStruct.ShortsNumberSide);
            SelectComboValue(cbShortsNumberX, kitConfigStruct.ShortsNumberX);
            SelectComboValue(cbShortsNumberY, kitConfigStruct.ShortsNumberY);
            SelectComboValue(cbShortsNumberSize, kitConfigStruct.ShortsNumberSize);

            txtKitFile.Text = kitConfigStruct.KitFile;
            txtBackNumbersFile.Text = kitConfigStruct.BackNumbersFile;
            txtChestNumbersFile.Text = kitConfigStruct.ChestNumbersFile;
            txtLegNumbersFile.Text = kitConfigStruct.LegNumbersFile;
            txtNameFontFile.Text = kitConfigStruct.NameFontFile;

            cpShirtColor1.SelectedColor = kitConfigStruct.ShirtColor1;
            cpShirtColor2.SelectedColor = kitConfigStruct.ShirtColor2;
            cpUndershirtColor.SelectedColor = kitConfigStruct.UndershirtColor;
            cpShortsColor.SelectedColor = kitConfigStruct.ShortsColor;
            cpSocksColor.SelectedColor = kitConfigStruct.SocksColor;

            SelectComboValue(cbSBP_RightShortX, kitConfigStruct.SBP_RightShortX);
            SelectComboValue(cbSBP_RightShortY, kitConfigStruct.SBP_RightShortY);
            SelectComboValue(cbSBP_RightLongX, kitConfigStruct.SBP_RightLongX);
            SelectComboValue(cbSBP_RightLongY, kitConfigStruct.SBP_RightLongY);

            SelectComboValue(cbSBP_LeftShortX, kitConfigStruct.SBP_LeftShortX);
            SelectComboValue(cbSBP_LeftShortY, kitConfigStruct.SBP_LeftShortY);
            SelectComboValue(cbSBP_LeftLongX, kitConfigStruct.SBP_LeftLongX);
            SelectComboValue(cbSBP_LeftLongY, kitConfigStruct.SBP_LeftLongY);

            SelectComboValue(cbLongSleevesType, kitConfigStruct.LongSleevesType);
        }

        /// <summary>
        /// Selects the item whose Key equals val. When none matches, SelectedValue stays null and a
        /// WrapPanel parent turns red (237, 67, 55) to flag a value the option list lacks.
        /// Master_ComboBox_SelectionChanged restores the window background once an item is chosen.
        /// Because val is an int, each byte is passed with the same type as the option keys.
        /// </summary>
        private void SelectComboValue (ComboBox cb, int val) {
            cb.SelectedValue = val;
            if (cb.SelectedValue == null) {
                if (VisualTreeHelper.GetParent(cb) is UIElement) {
                    if (VisualTreeHelper.GetParent(cb) is WrapPanel) {
                        (VisualTreeHelper.GetParent(cb) as WrapPanel).Background = new SolidColorBrush(Color.FromRgb(237, 67, 55));
                    }
                }
            }
        }

        /// <summary>
        /// Loads the file at BinFilePath, decodes every mapped field into KCS, then fills the form.
        /// This is the only place initialPopulation is cleared, so edits count as changes only
        /// after it returns.
        /// </summary>
        public void ReadKitConfigFile () {
            KitConfigStruct kitConfigStruct = KCS;
            // Sized like the buffer in WriteKitConfigFile; if the file is shorter than 120 bytes,
            // the missing tail decodes as zeros.
            byte[] fileBytes = new byte[120];

            using (FileStream fileStream = new FileStream(BinFilePath, FileMode.Open)) {
                fileStream.Read(fileBytes, 0, (int) fileStream.Length);
            }

            SortedDictionary<String, object[]> kcom = KitConfigOffsetMap; //Refactor for simplicity

            // Each decoder gets the slice at the entry's offset (index 0), sized by index 1, and
            // looks up its bit range from the map by key.
            kitConfigStruct.ShirtModel = DecodeByteValue(fileBytes.Slice((int) kcom["shirtModel"][0], (int) kcom["shirtModel"][1]), kcom, "shirtModel");
            kitConfigStruct.Collar = DecodeByteValue(fileBytes.Slice((int) kcom["collar"][0], (int) kcom["collar"][1]), kcom, "collar");
            kitConfigStruct.TightKit = DecodeByteValue(fileBytes.Slice((int) kcom["tightKit"][0], (int) kcom["tightKit"][1]), kcom, "tightKit");
            kitConfigStruct.ShirtPattern = DecodeByteValue(fileBytes.Slice((int) kcom["shirtPattern"][0], (int) kcom["shirtPattern"][1]), kcom, "shirtPattern");
            kitConfigStruct.WinterCollar = DecodeByteValue(fileBytes.Slice((int) kcom["winterCollar"][0], (int) kcom["winterCollar"][1]), kcom, "winterCollar");
            kitConfigStruct.ShortsModel = DecodeByteValue(fileBytes.Slice((int) kcom["shortsModel"][0], (int) kcom["shortsModel"][1]), kcom, "shortsModel");

            kitConfigStruct.Name = DecodeByteValue(fileBytes.Slice((int) kcom["name"][0], (int) kcom["name"][1]), kcom, "name");
            kitConfigStruct.NameShape = DecodeByteValue(fileBytes.Slice((int) kcom["nameShape"][0], (int) kcom["nameShape"][1]), kcom, "nameShape");
            kitConfigStruct.NameY = DecodeByteValue(fileBytes.Slice((int) kcom["nameY"][0], (int) kcom["nameY"][1]), kcom, "nameY");
            kitConfigStruct.NameSize = DecodeByteValue(fileBytes.Slice((int) kcom["nameSize"][0], (int) kcom["nameSize"][1]), kcom, "nameSize");
            kitConfigStruct.BackNumberY = DecodeByteValue(fileBytes.Slice((int) kcom["backNumberY"][0], (int) kcom["backNumberY"][1]), kcom, "backNumberY");

            kitConfigStruct.BackNumberSize = DecodeByteValue(fileBytes.Slice((int) kcom["backNumberSize"][0], (int) kcom["backNumberSize"][1]), kcom, "backNumberSize");
            kitConfigStruct.BackNumberSpacing = DecodeByteValue(fileBytes.Slice((int) kcom["backNumberSpacing"][0], (int) kcom["backNumberSpacing"][1]), kcom, "backNumberSpacing");
            kitConfigStruct.ChestNumberX = DecodeByteValue(fileBytes.Slice((int) kcom["chestNumberX"][0], (int) kcom["chestNumberX"][1]), kcom, "chestNumberX");
            kitConfigStruct.ChestNumberY = DecodeByteValue(fileBytes.Slice((int) kcom["chestNumberY"][0], (int) kcom["chestNumberY"][1]), kcom, "chestNumberY");
            kitConfigStruct.ChestNumberSize = DecodeByteValue(fileBytes.Slice((int) kcom["chestNumberSize"][0], (int) kcom["chestNumberSize"][1]), kcom, "chestNumberSize");

            kitConfigStruct.ShortsNumberSide = DecodeByteValue(fileBytes.Slice((int) kcom["shortsNumberSide"][0], (int) kcom["shortsNumberSide"][1]), kcom, "shortsNumberSide");
            kitConfigStruct.ShortsNumberX = DecodeByteValue(fileBytes.Slice((int) kcom["shortsNumberX"][0], (int) kcom["shortsNumberX"][1]), kcom, "shortsNumberX");
            kitConfigStruct.ShortsNumberY = DecodeByteValue(fileBytes.Slice((int) kcom["shortsNumberY"][0], (int) kcom["shortsNumberY"][1]), kcom, "shortsNumberY");
            kitConfigStruct.ShortsNumberSize = DecodeByteValue(fileBytes.Slice((int) kcom["shortsNumberSize"][0], (int) kcom["shortsNumberSize"][1]), kcom, "shortsNumberSize");

            // Name slots are 16-byte ASCII blocks; trailing NULs are stripped on decode.
            kitConfigStruct.KitFile = DecodeStringValue(fileBytes.Slice((int) kcom["kitFile"][0], (int) kcom["kitFile"][1]), kcom, "kitFile");
            kitConfigStruct.BackNumbersFile = DecodeStringValue(fileBytes.Slice((int) kcom["backNumbersFile"][0], (int) kcom["backNumbersFile"][1]), kcom, "backNumbersFile");
            kitConfigStruct.ChestNumbersFile = DecodeStringValue(fileBytes.Slice((int) kcom["chestNumbersFile"][0], (int) kcom["chestNumbersFile"][1]), kcom, "chestNumbersFile");
            kitConfigStruct.LegNumbersFile = DecodeStringValue(fileBytes.Slice((int) kcom["legNumbersFile"][0], (int) kcom["legNumbersFile"][1]), kcom, "legNumbersFile");
            kitConfigStruct.NameFontFile = DecodeStringValue(fileBytes.Slice((int) kcom["nameFontFile"][0], (int) kcom["nameFontFile"][1]), kcom, "nameFontFile");

            // Each color is three bytes in R, G, B order.
            kitConfigStruct.ShirtColor1 = DecodeRGBColorValue(fileBytes.Slice((int) kcom["shirtColor1"][0], (int) kcom["shirtColor1"][1]), kcom, "shirtColor1");
            kitConfigStruct.ShirtColor2 = DecodeRGBColorValue(fileBytes.Slice((int) kcom["shirtColor2"][0], (int) kcom["shirtColor2"][1]), kcom, "shirtColor2");
            kitConfigStruct.UndershirtColor = DecodeRGBColorValue(fileBytes.Slice((int) kcom["undershirtColor"][0], (int) kcom["undershirtColor"][1]), kcom, "undershirtColor");
            kitConfigStruct.ShortsColor = DecodeRGBColorValue(fileBytes.Slice((int) kcom["shortsColor"][0], (int) kcom["shortsColor"][1]), kcom, "shortsColor");
            kitConfigStruct.SocksColor = DecodeRGBColorValue(fileBytes.Slice((int) kcom["socksColor"][0], (int) kcom["socksColor"][1]), kcom, "socksColor");

            kitConfigStruct.SBP_RightShortX = DecodeByteValue(fileBytes.Slice((int) kcom["sbp_RightShortX"][0], (int) kcom["sbp_RightShortX"][1]), kcom, "sbp_RightShortX");
            kitConfigStruct.SBP_RightShortY = DecodeByteValue(fileBytes.Slice((int) kcom["sbp_RightShortY"][0], (int) kcom["sbp_RightShortY"][1]), kcom, "sbp_RightShortY");
            kitConfigStruct.SBP_RightLongX = DecodeByteValue(fileBytes.Slice((int) kcom["sbp_RightLongX"][0], (int) kcom["sbp_RightLongX"][1]), kcom, "sbp_RightLongX");
            kitConfigStruct.SBP_RightLongY = DecodeByteValue(fileBytes.Slice((int) kcom["sbp_RightLongY"][0], (int) kcom["sbp_RightLongY"][1]), kcom, "sbp_RightLongY");

            kitConfigStruct.SBP_LeftShortX = DecodeByteValue(fileBytes.Slice((int) kcom["sbp_LeftShortX"][0], (int) kcom["sbp_LeftShortX"][1]), kcom, "sbp_LeftShortX");
            kitConfigStruct.SBP_LeftShortY = DecodeByteValue(fileBytes.Slice((int) kcom["sbp_LeftShortY"][0], (int) kcom["sbp_LeftShortY"][1]), kcom, "sbp_LeftShortY");
            kitConfigStruct.SBP_LeftLongX = DecodeByteValue(fileBytes.Slice((int) kcom["sbp_LeftLongX"][0], (int) kcom["sbp_LeftLongX"][1]), kcom, "sbp_LeftLongX");
            kitConfigStruct.SBP_LeftLongY = DecodeByteValue(fileBytes.Slice((int) kcom["sbp_LeftLongY"][0], (int) kcom["sbp_LeftLongY"][1]), kcom, "sbp_LeftLongY");

            kitConfigStruct.LongSleevesType = DecodeByteValue(fileBytes.Slice((int) kcom["longSleevesType"][0], (int) kcom["longSleevesType"][1]), kcom, "longSleevesType");

            // Filling the controls raises selection, text and color events. The flag below stays
            // true until after this call, so none of those events counts as an edit.
            SetKitConfigFormFields();
            initialPopulation = false;
        }

        /// <summary>
        /// A size other than 3 yields default(Color), with every channel including alpha at zero.
        /// Every color entry in the map has size 3, so a decoded color is fully opaque.
        /// </summary>
        private Color DecodeRGBColorValue (byte[] aBytes, SortedDictionary<String, object[]> kcom, string key) {
            Color dataVal = new Color();
            if ((int) kcom[key][1] == 3) {
                dataVal.A = 255;
                dataVal.R = aBytes[0];
                dataVal.G = aBytes[1];
                dataVal.B = aBytes[2];
            }
            return dataVal;
        }

        /// <summary>
        /// Decodes only 16-byte entries; other sizes return an empty string. TrimEnd removes the
        /// NUL padding that EncodeStringValue adds, so ASCII names of up to 16 characters survive a
        /// round trip.
        /// </summary>
        private string DecodeStringValue (byte[] aBytes, SortedDictionary<String, object[]> kcom, string key) {
            String dataVal = "";
            int size = (int) kcom[key][1];

            if (size == 16) {
                dataVal = Encoding.ASCII.GetString(aBytes, 0, size).TrimEnd('\0');
            }
            return dataVal;
        }

        /// <summary>
        /// Extracts one numeric field using the size and bit range stored for key in the map. A
        /// -1/-1 range takes the whole byte. Otherwise the bits from bitStart to bitEnd are masked
        /// and shifted down to start at 0. Sizes other than 1 and 2 return 0.
        /// </summary>
        private byte DecodeByteValue (byte[] aBytes, SortedDictionary<String, object[]> kcom, string key) {
            int dataVal = 0;
            int size = (int) kcom[key][1];
            int bitStart = (int) kcom[key][2];
            int bitEnd = (int) kcom[key][3];

            if (size == 1) {
                if (bitStart == -1 && bitEnd == -1) {
                    dataVal = aBytes[0];
                } else {
                    int bitLen = bitEnd - bitStart + 1;
                    // A run of bitLen ones shifted to bitStart. For shirtPattern (bits 5 to 7)
                    // this is 7 << 5 = 0xE0.
                    int intMask = (((int) Math.Pow(2, bitLen)) - 1) << bitStart;

                    // For example, the byte 0xA3 gives 0xA3 & 0xE0 = 0xA0, and shifting right by 5
                    // gives 5.
                    dataVal = (aBytes[0] & intMask) >> bitStart;
                }
            } else if (size == 2) {
                if (bitStart == -1 && bitEnd == -1) {
                    dataVal = BitConverter.ToUInt16(aBytes, 0);
                } else {
                    // The two bytes are combined in BitConverter's machine order, low byte first
                    // on little-endian hardware, so a field can span the byte boundary.
                    ushort num = BitConverter.ToUInt16(aBytes, 0);

                    int bitLen = bitEnd - bitStart + 1;
                    int intMask = (((int) Math.Pow(2, bitLen)) - 1) << bitStart;

                    // For backNumberSize (bits 6 to 9 at 0x18) with bytes 0xC0 and 0x02: num is
                    // 0x02C0, masking with 0x3C0 keeps 0x2C0, and shifting right by 6 gives 11.
                    dataVal = (num & intMask) >> bitStart;
                }
            }
            // The cast keeps the low 8 bits. Every bit range in the map spans at most 5 bits, so
            // masked fields lose nothing.
            return (byte) dataVal;
        }

        /// <summary>
        /// Rewrites the team number inside each non-empty file-name box. The first run of three or
        /// more digits is replaced by TeamID, left-padded with zeros to four digits. With TeamID
        /// 42, kit123a becomes kit0042a. A box without such a run is left alone, and IDs longer
        /// than four digits are inserted in full.
        /// </summary>
        private void btnFixTeamId_Click (object sender, RoutedEventArgs e) {
            Regex rxTeamId = new Regex(@"[0-9]{3,}");
            String newTeamID = TeamID.ToString().PadLeft(4, '0');

            if (txtKitFile.Text.Length > 0 && rxTeamId.IsMatch(txtKitFile.Text)) {
                // A count of 1 limits the replacement to the first match, so later digit runs stay
                // as they are.
                txtKitFile.Text = rxTeamId.Replace(txtKitFile.Text, newTeamID, 1);
            }
            if (txtBackNumbersFile.Text.Length > 0 && rxTeamId.IsMatch(txtBackNumbersFile.Text)) {
                txtBackNumbersFile.Text = rxTeamId.Replace(txtBackNumbersFile.Text, newTeamID, 1);
            }
            if (txtChestNumbersFile.Text.Length > 0 && rxTeamId.IsMatch(txtChestNumbersFile.Text)) {
                txtChestNumbersFile.Text = rxTeamId.Replace(txtChestNumbersFile.Text, newTeamID, 1);
            }
            if (txtLegNumbersFile.Text.Length > 0 && rxTeamId.IsMatch(txtLegNumbersFile.Text)) {
                txtLegNumbersFile.Text = rxTeamId.Replace(txtLegNumbersFile.Text, newTeamID, 1);
            }
            if (txtNameFontFile.Text.Length > 0 && rxTeamId.IsMatch(txtNameFontFile.Text)) {
                txtNameFontFile.Text = rxTeamId.Replace(txtNameFontFile.Text, newTeamID, 1);
            }
        }

        /// <summary>
        /// Starts true and is set true again by the constructor; ReadKitConfigFile clears it once
        /// the form is filled.
        /// </summary>
        public bool initialPopulation = true;

        /// <summary>
        /// Marks the form dirty for a color change made after loading.
        /// </summary>
        private void Master_ColorPicker_SelectedColorChanged (object sender, RoutedPropertyChangedEventArgs<Color?> e) {
            if (!initialPopulation) {
                // Skips events in which the color did not actually change.
                if (e.OldValue != e.NewValue) {
                    changesMade = true;
                    btnSave.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Marks the form dirty for a text edit after loading.
        /// </summary>
        private void Master_TextBox_TextChanged (object sender, TextChangedEventArgs e) {
            var source = e.Source as DependencyObject;
            // An event that reaches here with a ColorPicker as its Source is ignored, so only real
            // text boxes mark the form dirty through this handler.
            if (!(source is Xceed.Wpf.Toolkit.ColorPicker)) {
                if (!initialPopulation) {
                    changesMade = true;
                    btnSave.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Marks the form dirty once loading is over, and clears the red highlight that
        /// SelectComboValue may have set.
        /// </summary>
        private void Master_ComboBox_SelectionChanged (object sender, SelectionChangedEventArgs e) {
            if (!initialPopulation) {
                changesMade = true;
                btnSave.IsEnabled = true;
            }

            DependencyObject source = e.Source as DependencyObject;
            // AddedItems is non-empty only when an item became selected, so clearing a selection
            // leaves the highlight in place.
            if (e.AddedItems.Count != 0 && source is ComboBox) {
                if (VisualTreeHelper.GetParent(source) is UIElement) {
                    if (VisualTreeHelper.GetParent(source) is WrapPanel) {
                        (VisualTreeHelper.GetParent(source) as WrapPanel).Background = SystemColors.WindowBrush;
                    }
                }
            }
        }

        /// <summary>
        /// The cast assumes int-string pairs, which is the item type of the shirt model list.
        /// Choosing another model unlocks tightKit without changing its value.
        /// </summary>
        private void cbShirtModel_SelectionChanged (object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems.Count > 0) {
                if (((KeyValuePair<int, string>) e.AddedItems[0]).Key == 176) { //If 176 set tight kit to zero and disable it
                    cbTightKit.SelectedValue = 0;
                    cbTightKit.IsEnabled = false;
                } else {
                    cbTightKit.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Key 1 is the entry displayed as Off. The disabled name-layout combos keep their
        /// selection and are still written on save.
        /// </summary>
        private void cbName_SelectionChanged (object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems.Count > 0) {
                if (((KeyValuePair<int, string>) e.AddedItems[0]).Key == 1) { //If Off, disable unneeded ones
                    cbNameShape.IsEnabled = false;
                    cbNameSize.IsEnabled = false;
                    cbNameY.IsEnabled = false;
                } else {
                    cbNameShape.IsEnabled = true;
                    cbNameSize.IsEnabled = true;
                    cbNameY.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Key 187 is the entry displayed as Only Undershirt. The disabled long-sleeve position
        /// combos keep their values and are still read and saved.
        /// </summary>
        private void cbLongSleevesType_SelectionChanged (object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems.Count > 0) {
                if (((KeyValuePair<int, string>) e.AddedItems[0]).Key == 187) { //Only U-Shirt, disable unneeded ones
                    cbSBP_RightLongX.IsEnabled = false;
                    cbSBP_RightLongY.IsEnabled = false;
                    cbSBP_LeftLongX.IsEnabled = false;
                    cbSBP_LeftLongY.IsEnabled = false;
                } else {
                    cbSBP_RightLongX.IsEnabled = true;
                    cbSBP_RightLongY.IsEnabled = true;
                    cbSBP_LeftLongX.IsEnabled = true;
                    cbSBP_LeftLongY.IsEnabled = true;
                }
            }
        }
    }
}
