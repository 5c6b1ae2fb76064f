/*
 * An empty SaveManager reports everything saved, and registering clean entries keeps it so.
 * Setting NeedsSaving on any one entry makes IsEverythingSaved false, which is what enables Save
 * and the exit prompt.
 */
using Xunit;

namespace Kit_Studio_2018.Tests
{
    public class SaveManagerTests
    {
        [Fact]
        public void EverythingIsSavedUntilOneFileNeedsSaving()
        {
            SaveManager saveManager = new SaveManager();
            Assert.True(saveManager.IsEverythingSaved());

            saveManager.FileEntries["UniColor.bin"] = new SaveManager.FileEntry("UniColor.bin", false);
            saveManager.FileEntries["u0101p1.bin"] = new SaveManager.FileEntry("u0101p1.bin", false);
            Assert.True(saveManager.IsEverythingSaved());

            saveManager.FileEntries["UniColor.bin"].NeedsSaving = true;
            Assert.False(saveManager.IsEverythingSaved());
        }
    }
}
