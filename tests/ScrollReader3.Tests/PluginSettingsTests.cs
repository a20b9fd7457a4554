/*
 * Round-trips PluginSettings through save and load, in a folder made for each test instance and
 * deleted by Dispose. Also checks that load falls back to the defaults on a missing or broken file
 * and logs only the broken case.
 */
namespace ScrollReader3.Tests
{
    using System;
    using System.IO;
    using Xunit;

    public class PluginSettingsTests : IDisposable
    {
        private string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public PluginSettingsTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        [Fact]
        public void ASavedFileLoadsBack()
        {
            PluginSettings settings = new PluginSettings();
            settings.filterAlways = true;
            settings.need8 = false;
            settings.save(this.folder + "/s.xml", this.folder + "/log.txt");
            PluginSettings loaded = PluginSettings.load(this.folder + "/s.xml", this.folder + "/log.txt");
            Assert.True(loaded.filterAlways);
            Assert.False(loaded.need8);
            // need7 was never set, so it must come back at its default, true, and a good load
            // writes no log.
            Assert.True(loaded.need7);
            Assert.False(File.Exists(this.folder + "/log.txt"));
        }

        [Fact]
        public void AMissingOrBrokenFileGivesTheDefaults()
        {
            Assert.True(PluginSettings.load(this.folder + "/none.xml", this.folder + "/log.txt").need8);
            Assert.False(File.Exists(this.folder + "/log.txt"));
            // The root element is left unclosed, so loading fails: the defaults come back and the
            // exception goes to the log.
            File.WriteAllText(this.folder + "/s.xml", "<PluginSettings><need8>no</need8>");
            PluginSettings loaded = PluginSettings.load(this.folder + "/s.xml", this.folder + "/log.txt");
            Assert.True(loaded.need8);
            Assert.False(loaded.filterAlways);
            Assert.Contains("Exception", File.ReadAllText(this.folder + "/log.txt"));
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }
    }
}
