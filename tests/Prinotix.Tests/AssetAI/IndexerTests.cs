using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Prinotix.Shared;
using Prinotix.Tests.Database;
using VelroRen.Core.Types;
using Xunit;

namespace Prinotix.Tests.AssetAI
{
    /// <summary>
    /// The AI indexer as its own process on a plug-in catalogue: its scan, its command line,
    /// and what the plug-in's side (AssetAIQuery) sends and asks over the named pipes.
    /// </summary>
    public class IndexerTests
    {
        private static long Classification(Indexer indexer, string file) =>
            indexer.Query($"SELECT HasClassification FROM filedata WHERE Path LIKE '%/{file}'").Select(r => Convert.ToInt64(r[0])).FirstOrDefault();

        private const string Colours = "SELECT L, A, B, Percent FROM imageColors JOIN filedata ON filedata.ID = imageColors.FileDataId WHERE Path LIKE ";

        [Fact]
        public void ScanWritesClassificationColoursAndCategoriesIntoTheCatalogueAndExitEndsIt()
        {
            using (var indexer = new Indexer("ai-scan"))
            {
                // A file list as the plug-in hands it on: its picture and a file that no longer exists.
                string list = System.IO.Path.Combine(indexer.Home, "files.txt");
                System.IO.File.WriteAllLines(list, new[] { "red_chair.png", "gone_chair.png" }.Select(f => System.IO.Path.Combine(indexer.Assets, "furniture", f)));
                indexer.Start($"--filelist \"{list}\"");
                // The catalogue gets a file's row with its classification before its colours: the
                // scan is through once the colours are there too.
                Indexer.Until(() => new[] { "red_chair.png", "lamp.obj", "table.obj" }.All(f => Classification(indexer, f) != 0)
                    && new[] { "red_chair.png", "lamp.obj" }.All(f => indexer.Query(Colours + $"'%/{f}'").Count > 0), "the scan wrote nothing");

                // The classifier stand-in finds no classes, so a picture keeps its colours and is
                // linked to the categories whose keywords its name holds; a model without preview is marked.
                Assert.Equal((long)VelroRen.Core.Types.Classification.ModelWithoutPreview, Classification(indexer, "table.obj"));
                var red = indexer.Query(Colours + "'%/red_chair.png'").Single();
                Assert.InRange(Convert.ToInt64(red[0]), 50, 56);
                Assert.InRange(Convert.ToInt64(red[1]), 75, 85);
                Assert.Equal(100L, Convert.ToInt64(red[3]));
                Assert.Equal(new[] { "Furniture\\Chairs" }, indexer.Query(
                    "SELECT directorydata.HashData FROM file JOIN filedata ON filedata.ID = file.FileDataId JOIN directory ON directory.ID = file.ParentId " +
                    "JOIN directorydata ON directorydata.ID = directory.DirectoryDataId WHERE filedata.Path LIKE '%/red_chair.png'").Select(r => (string)r[0]));
                // The model's preview picture beside it was analysed for it.
                Assert.Single(indexer.Query(Colours + "'%/lamp.obj'"));
                // The listed file that does not exist gets no row.
                Assert.Equal(0L, Classification(indexer, "gone_chair.png"));

                Prinotix.Shared.AssetAI.SendArgumentsToRunningInstance(new[] { "--action", "Exit" });
                Assert.True(indexer.Process.WaitForExit(30000), "Exit did not end the indexer");
            }
        }

        [Fact]
        public void ImportedCategoriesGetTheIconsTheCategoriesFileNames()
        {
            using (var indexer = new Indexer("ai-icons"))
            {
                // The plug-in's icon table (beside its catalogue) holds an icon that two categories name.
                string icons = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(indexer.Catalogue), "TreeNodesData-SQLite.db");
                var provider = new Manager.ColorProvider.ColorProvider(new Manager.ColorProvider.Connectors.SQLiteConnector(icons), 2);
                Assert.True(provider.StoreSvgToDatabase("Shapes", "test", new List<Manager.ColorProvider.IconsLoader.IconData>
                    { new Manager.ColorProvider.IconsLoader.IconData { Name = "star", Data = "<svg/>" } }));
                long star = Convert.ToInt64(indexer.Query("SELECT ID FROM NodeIconData WHERE Name = 'star'", icons).Single()[0]);
                System.IO.File.WriteAllText(System.IO.Path.Combine(indexer.Config, "categories-data.json"),
                    "{ \"Furniture\": { \"Icon\": \"star\", \"Chairs\": [\"chair\"], \"Tables\": [\"table\"] }, \"Lighting\": { \"Lamps\": { \"Icon\": \"star, moon\", \"Items\": [\"lamp\"] } } }");
                indexer.Start();

                // Each category that names the icon is marked with it; the others get no marking.
                const string Marks = "SELECT Path, ImageKey FROM NodeColorData ORDER BY Path";
                Indexer.Until(() => indexer.Query(Marks, icons).Count == 2 || indexer.ReadLog().Contains("import failed"), "the categories were not imported");
                Assert.Equal(new[] { "Furniture=" + star, "Lighting\\Lamps=" + star }, indexer.Query(Marks, icons).Select(r => r[0] + "=" + r[1]));
            }
        }

        [Fact]
        public void WithSharedColoursOnAMariaDbCatalogue_TheCategoriesIconsGoIntoTheCataloguesDatabase()
        {
            using (var indexer = new Indexer("ai-shared"))
            {
                // The installation's catalogue on MariaDB, made by the window, with shared colours: the icon is the catalogue's.
                string configFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(indexer.Catalogue), "ProjectManager_3.config");
                var settings = Prinotix.Configuration.Settings.Load(configFile);
                settings.DataBase.SQLType = "MySql";
                (settings.DataBase.Host, settings.DataBase.Port, settings.DataBase.User, settings.DataBase.Password) = (MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password);
                settings.Explorer.UseSharedColorsIcons = true;
                settings.Save(configFile);
                // The database is named after the plug-in: one that an earlier run left would already hold the categories.
                string name = Product.GetDatabaseName(Product.Plugin.ProjectManager_3);
                new Manager.ColorProvider.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, null, silent: true).UpdateTable($"DROP DATABASE IF EXISTS `{name}`");
                new VelroRen.Core.Services.MySqlService(new VelroRen.Core.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name, silent: true));
                var colors = new Manager.ColorProvider.ColorProvider(new Manager.ColorProvider.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name, silent: true), 2);
                Assert.True(colors.StoreSvgToDatabase("Shapes", "test", new List<Manager.ColorProvider.IconsLoader.IconData>
                    { new Manager.ColorProvider.IconsLoader.IconData { Name = "star", Data = "<svg/>" } }));
                long star = Convert.ToInt64(colors.LoadIcons("star").Rows[0]["ID"]);
                System.IO.File.WriteAllText(System.IO.Path.Combine(indexer.Config, "categories-data.json"),
                    "{ \"Furniture\": { \"Icon\": \"star\", \"Chairs\": [\"chair\"] }, \"Lighting\": { \"Lamps\": [\"lamp\"] } }");
                indexer.Start();

                Func<IEnumerable<string>> marks = () => colors.Connector.GetTable("SELECT Path, ImageKey FROM NodeColorData").Rows.Cast<DataRow>().Select(r => r[0] + "=" + r[1]);
                Indexer.Until(() => marks().Any(), "the categories' icons did not reach the catalogue's database");
                Assert.Equal(new[] { "Furniture=" + star }, marks());
            }
        }

        [Fact]
        public void ATexturesFolderShownInTheMainWindowGetsItsPicturesColours()
        {
            using (var indexer = new Indexer("ai-textures"))
            {
                // A folder of the Textures tab, and the list the main window sends when it shows it.
                string textures = System.IO.Path.Combine(indexer.Assets, "textures");
                System.IO.Directory.CreateDirectory(textures);
                string bricks = TestFiles.Png(textures, "bricks.png", System.Drawing.Color.Red);
                using (var db = new VelroRen.Core.Services.SQLiteService(new VelroRen.Core.Connectors.SQLiteConnector(indexer.Catalogue)))
                    db.AddDirectory(DirectoryType.Directory, textures, null, 0, DbCategory.Textures);
                string list = System.IO.Path.Combine(indexer.Home, "files.txt");
                System.IO.File.WriteAllLines(list, new[] { bricks });
                indexer.Start($"--filelist \"{list}\" --assetType Textures --analyzeMode Colors");
                Indexer.Until(() => indexer.Query(Colours + "'%/bricks.png'").Count > 0, "the picture's colours were not written");
                Assert.InRange(Convert.ToInt64(indexer.Query(Colours + "'%/bricks.png'").Single()[1]), 75, 85);
            }
        }

        [Fact]
        public void ThePlugInsQueriesAreAnsweredAndPauseReachesTheIndexer()
        {
            using (var indexer = new Indexer("ai-query"))
            {
                indexer.Start();

                // The indexer opens its query pipe beside the command pipe, on a thread of its own.
                Indexer.Until(AssetAIQuery.IsServiceRunning, "the indexer does not answer queries");
                // Under Mono the probe's connection may still be closing on the indexer's side: a query then meets a
                // broken pipe (no answer) until the pipe listens again.
                AssetAIQuery.TextQueryResult text = null;
                Indexer.Until(() => (text = AssetAIQuery.QueryTextSearch("red chair", "en", "en")) != null, "the query pipe does not answer");
                Assert.True(text.Success, text.Error);
                Assert.Equal(8, text.Embedding.Length);
                var image = AssetAIQuery.QueryAnalyzeImages(new[] { System.IO.Path.Combine(indexer.Assets, "furniture", "red_chair.png") }).Single();
                Assert.True(image.Success);
                Assert.InRange(image.Colors.Single().A, 75, 85);
                Assert.Equal("NO_MODEL", AssetAIQuery.QueryTranslateNames(new[] { "Stuhl" }, "deu_Latn", "eng_Latn").Error);

                Prinotix.Shared.AssetAI.SendArgumentsToRunningInstance(new[] { "--action", "Pause" });
                Indexer.Until(() => indexer.ReadLog().Contains("Action: Pause"), "Pause did not reach the indexer");
                // Under Mono a command sent before the command pipe listens again is lost (README): Exit waits until it
                // listens after the last command it read (an earlier test's window may have sent it files too).
                Indexer.Until(() => indexer.Listens("Received arguments"), "the indexer did not listen again");
                Prinotix.Shared.AssetAI.SendArgumentsToRunningInstance(new[] { "--action", "Exit" });
                Assert.True(indexer.Process.WaitForExit(30000));
            }
        }

        /// <summary>The indexer's store of scanned files in the profile, syncing into the catalogue.</summary>
        private static Prinotix.AssetAI.Database Store(Indexer indexer)
        {
            var store = new Prinotix.AssetAI.Database(indexer.Home, DbCategory.Models);
            store.SetDatabases(new List<Prinotix.AssetAI.DatabaseTarget> { new Prinotix.AssetAI.DatabaseTarget
                { Service = new VelroRen.Core.Services.SQLiteService(new VelroRen.Core.Connectors.SQLiteConnector(indexer.Catalogue)) } });
            return store;
        }

        [Fact]
        public void AModelsPreviewStaysLinkedWhenTheScannedFilesFillMoreThanOneSync()
        {
            using (var indexer = new Indexer("ai-chunks"))
            {
                var store = Store(indexer);
                string lights = System.IO.Path.Combine(indexer.Assets, "lights");
                // The scan met the picture first, 2000 other files next, and last the model whose preview it is.
                using (var temp = new System.Data.SQLite.SQLiteConnection($"Data Source={System.IO.Path.Combine(indexer.Home, "database.db")};Version=3;"))
                {
                    temp.Open();
                    using (var transaction = temp.BeginTransaction())
                    {
                        Prinotix.AssetAI.Database.InsertOrGetFileData(temp, System.IO.Path.Combine(lights, "lamp.png"), null);
                        for (int i = 0; i < 2000; i++)
                            Prinotix.AssetAI.Database.InsertOrGetFileData(temp, System.IO.Path.Combine(lights, $"lamp{i}.obj"), null);
                        Prinotix.AssetAI.Database.InsertOrGetFileData(temp, System.IO.Path.Combine(lights, "lamp.obj"), System.IO.Path.Combine(lights, "lamp.png"));
                        transaction.Commit();
                    }
                }
                while (store.SyncToMainDatabase() > 0) { }

                Assert.Equal(2002L, Convert.ToInt64(indexer.Query("SELECT COUNT(*) FROM filedata").Single()[0]));
                Assert.EndsWith("/lamp.png", (string)indexer.Query("SELECT preview.Path FROM filedata JOIN filedata preview ON preview.ID = filedata.AIPreviewID " +
                    "WHERE filedata.Path LIKE '%/lamp.obj'").Single()[0]);
                store.Dispose();
            }
        }

        [Fact]
        public void KeywordsThatDifferOnlyByCaseStillGiveTheKeywordMap()
        {
            using (var indexer = new Indexer("ai-keywords"))
            {
                // SQLite's NOCASE folds only ASCII letters, so the catalogue keeps both names.
                indexer.Query("INSERT INTO keywords (Keyword) VALUES ('Stühle'), ('STÜHLE')");
                var store = Store(indexer);
                var keywords = store.GetKeywords(new[] { "Chairs" });
                store.Dispose();
                Assert.Equal(new[] { "Chairs", "Stühle" }, keywords.Keys.OrderBy(k => k));
            }
        }

        [Fact]
        public void TheCommandLineModesAnswer()
        {
            using (var indexer = new Indexer("ai-cli"))
            {
                string textQuery = indexer.Run("-textquery \"red chair\" en");
                Assert.Contains("[textquery] models present: True", textQuery);
                Assert.Contains("embedding[8], L2-norm = 1.0000", textQuery);
                Assert.Contains("Furniture\\Chairs", textQuery);

                Assert.Contains("error=NO_MODEL", indexer.Run("-translatenames deu_Latn eng_Latn Stuhl"));
                Assert.Contains("Florence-2 model is not installed", indexer.Run("-florence red_chair.png"));
            }
        }
    }
}
