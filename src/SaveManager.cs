/*
 * Tracks entries under string keys, each holding a file name and a flag for unsaved changes, and
 * reports whether every tracked entry is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kit_Studio_2018
{
    public class SaveManager
    {
        public class FileEntry
        {
            public FileEntry()
            {
                this.FileName = "";
                this.NeedsSaving = false;
            }
            public FileEntry(string fileName, bool needsSaving)
            {
                this.FileName = fileName;
                this.NeedsSaving = needsSaving;
            }
            public string FileName { get; set; }
            public bool NeedsSaving { get; set; }
        }
        public Dictionary<String, FileEntry> FileEntries = new Dictionary<String, FileEntry>();
        public SaveManager()
        {
            FileEntries.Clear();
        }
        public bool IsEverythingSaved()
        {
            // An empty dictionary counts as fully saved, since All returns true when there are no
            // entries.
            return FileEntries.All(x => x.Value.NeedsSaving == false);
        }
    }
}
