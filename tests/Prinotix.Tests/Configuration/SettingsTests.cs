using System;
using System.IO;
using Prinotix.Configuration;
using Prinotix.Update.Settings;
using Xunit;

namespace Prinotix.Tests.Configuration
{
    using MaterialMerge = Prinotix.Configuration.MaterialMerge;
    using Settings = Prinotix.Configuration.Settings;

    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsLoadBackEqual()
        {
            var file = Path.Combine(TestFiles.NewFolder("settings"), "Settings.xml");
            // A missing file loads as defaults.
            var settings = Settings.Load(file);
            settings.Explorer.Cache = @"D:\cache";
            settings.MergeOptions.MaterialMerge = MaterialMerge.KeepName;
            settings.Preferences.AddSetting(PrefNames.MakeLog, false);
            settings.Preferences.AddSetting(PrefNames.UserName, "Ann");
            settings.Save();

            var loaded = Settings.Load(file);

            Assert.Equal(@"D:\cache", loaded.Explorer.Cache);
            Assert.Equal(MaterialMerge.KeepName, loaded.MergeOptions.MaterialMerge);
            // Preferences keep their values in a SerializableDictionary<PrefNames, string>.
            Assert.Equal(settings.Preferences.Settings, loaded.Preferences.Settings);
            Assert.False(loaded.Preferences.GetSetting<bool>(PrefNames.MakeLog));
            Assert.Equal("Ann", loaded.Preferences.GetSetting<string>(PrefNames.UserName));
        }

        [Fact]
        public void UnreadableFileIsKeptAsBackupAndReplacedByDefaults()
        {
            var file = Path.Combine(TestFiles.NewFolder("settings"), "Settings.xml");
            // XML cut off mid-element, so it cannot be read.
            File.WriteAllText(file, "<Settings><Explorer>");

            var settings = Settings.Load(file);

            Assert.NotNull(settings.Explorer);
            // The unreadable original is kept beside it as .back, and the file is rewritten with
            // defaults.
            Assert.Equal("<Settings><Explorer>", File.ReadAllText(file + ".back"));
            Assert.Contains("<Settings", File.ReadAllText(file));
        }

        [Fact]
        public void MissingRenderSettingsFileGetsDefaultThumbnailSizes()
        {
            var file = Path.Combine(TestFiles.NewFolder("settings"), "RenderSettings.xml");

            var settings = RenderSettings.Load(file);

            Assert.Equal(512, settings.ThumbnailSize[AssetCategory.Models]);
            // Loading a missing file also writes the defaults to disk.
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void UpdaterCarriesVersion2IniIntoSettingsXml()
        {
            var dir = TestFiles.NewFolder("update");
            var ini = Path.Combine(dir, "Settings.ini");
            // Version 2 keys move to new places: ModelMerge 3 becomes AsSmartRefs,
            // SceneMaterialMerge 2 becomes KeepName, DisplayAsBox goes to MergeOptions and Cache
            // goes to Explorer.
            File.WriteAllText(ini,
                "[MergeOptions]\r\nExcludeHidden=true\r\nModelMerge=3\r\nSceneMaterialMerge=2\r\n" +
                "[NodePlaceOptions]\r\nDisplayAsBox=true\r\n" +
                "[Preferences]\r\nCache=D:\\old cache\r\nUseDarkTheme=false\r\nMakeLog=false\r\n");
            var xml = Path.Combine(dir, "Settings.xml");

            new Updater(xml, ini).UpdateConfigurations();

            var settings = Settings.Load(xml);
            Assert.True(settings.MergeOptions.Exclude.ExcludeHidden);
            Assert.Equal(Prinotix.Configuration.ModelMerge.AsSmartRefs, settings.MergeOptions.ModelMerge);
            Assert.Equal(MaterialMerge.KeepName, settings.MergeOptions.MaterialMerge);
            Assert.True(settings.MergeOptions.DisplayAsBox);
            Assert.Equal(@"D:\old cache", settings.Explorer.Cache);
            Assert.False(settings.Preferences.UseDarkTheme);
            Assert.False(settings.Preferences.GetSetting<bool>(PrefNames.MakeLog));
        }
    }

    public class FilterQueryTests
    {
        /// <summary>
        /// A fixed "now" keeps date terms from depending on the day the tests run.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2025, 6, 18, 12, 0, 0);

        [Fact]
        public void SizeAndModifiedTermsBecomeConditions()
        {
            // "size:>10mb" is strict and counts mb as 1024 × 1024, so 11 MiB matches and 10 MiB
            // does not. "modified:2024" covers that whole calendar year.
            var query = FilterQuery.Parse("chair size:>10mb modified:2024", Now, DayOfWeek.Monday);

            Assert.Equal("chair", query.Text.Trim());
            Assert.True(query.MatchesSize(11 * 1024 * 1024));
            Assert.False(query.MatchesSize(10 * 1024 * 1024));
            Assert.True(query.MatchesModified(new DateTime(2024, 12, 31, 23, 0, 0)));
            Assert.False(query.MatchesModified(new DateTime(2025, 1, 1)));
            Assert.False(query.MatchesModified(new DateTime(2023, 12, 31)));
        }

        [Fact]
        public void KeyInsideAWordIsPlainText()
        {
            // A key counts only at the start of a word, so "filesize:" stays in the text.
            var query = FilterQuery.Parse("filesize:10mb", Now, DayOfWeek.Monday);

            Assert.False(query.HasRanges);
            Assert.Equal("filesize:10mb", query.Text);
        }
    }
}
