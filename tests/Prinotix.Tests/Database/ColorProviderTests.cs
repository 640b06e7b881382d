using System.IO;
using System.Linq;
using Prinotix.Configuration;
using Prinotix.Manager.ColorProvider.Connectors;
using Prinotix.Manager.ColorProvider.Models.Dto;
using VelroRen.Core;
using VelroRen.Core.Services;
using Xunit;

namespace Prinotix.Tests.Database
{
    public class ColorProviderTests
    {
        public static TheoryData<string> Engines => CatalogueTests.Engines;

        private static SQLAbsConnector NewConnector(string engine) => engine == "sqlite"
            ? new SQLiteConnector(Path.Combine(TestFiles.NewFolder("colors"), "colors.db"))
            : new Manager.ColorProvider.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, MariaDb.NewDatabaseName("colors"), silent: true);

        [Theory, MemberData(nameof(Engines))]
        public void ColourTagIsStoredAndReadBackWithItsSubfolders(string engine)
        {
            var colors = new Manager.ColorProvider.ColorProvider(NewConnector(engine), 2);
            var folder = Path.Combine(Path.GetTempPath(), "assets", "furniture");

            Assert.True(colors.Add(new NodeColorDataDto { Path = folder, DbIndex = 7, ColorIndex = 3, AreFilesInSubDirs = true, TreeType = AssetCategory.Models }));
            // A subfolder's path is joined with the trees' separator, a backslash.
            Assert.True(colors.Add(new NodeColorDataDto { Path = folder + "\\chairs", DbIndex = 7, ColorIndex = 5, TreeType = AssetCategory.Models }));

            var tag = colors.GetByPath(folder + Path.DirectorySeparatorChar, 7);
            Assert.Equal(3, tag.ColorIndex);
            Assert.True(tag.AreFilesInSubDirs);
            Assert.Equal(AssetCategory.Models, tag.TreeType);
            Assert.Null(colors.GetByPath(folder, 8));
            Assert.Equal(new long[] { 5 }, colors.GetSubdirs(folder, 7, (int)AssetCategory.Models).Select(d => d.ColorIndex));
        }

        [Theory, MemberData(nameof(Engines))]
        public void ClearingAFoldersColourKeepsTheIconsMarkedElsewhere(string engine)
        {
            var colors = new Manager.ColorProvider.ColorProvider(NewConnector(engine), 2);
            var folder = Path.Combine(Path.GetTempPath(), "assets", "furniture");
            var lights = Path.Combine(Path.GetTempPath(), "assets", "lights");
            Assert.True(colors.Add(new NodeColorDataDto { Path = folder, DbIndex = 7, ColorIndex = 3, ImageKey = -1, TreeType = AssetCategory.Models }));
            Assert.True(colors.Add(new NodeColorDataDto { Path = lights, DbIndex = 7, ImageKey = 4, TreeType = AssetCategory.Models }));

            colors.OverrideColors(folder, 7, 0);

            Assert.Null(colors.GetByPath(folder, 7));
            Assert.Equal(4, colors.GetByPath(lights, 7).ImageKey);
        }

        [Fact]
        public void SharedOnTheCataloguesMariaDb_TheColoursKeepTheirVersionApartFromTheCatalogues()
        {
            // "Use shared colors" puts the colour tables into the catalogue's own database, beside its options.
            var name = MariaDb.NewDatabaseName("shared-colors");
            var catalogue = new MySqlService(new VelroRen.Core.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name, silent: true));
            var colors = new Manager.ColorProvider.ColorProvider(new Manager.ColorProvider.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name, silent: true), 2);

            Assert.Equal(DbService.PluginDbVersion.ToString(), catalogue.GetOption<string>(OptionId.version));
            Assert.Equal(2, colors.DbVersion);
        }
    }
}
