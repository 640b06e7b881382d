using System.Drawing;
using System.IO;
using Prinotix.DataBase;
using Prinotix.ImageStorage;
using Xunit;

namespace Prinotix.Tests.Database
{
    public class ImageStorageTests
    {
        [Fact]
        public void ThumbnailIsStoredAndReadBack()
        {
            var dir = TestFiles.NewFolder("thumbs");
            SQLiteImageStore.Initialize(Path.Combine(dir, "thumbs.db"));
            var store = SQLiteImageStore.Instance;
            try
            {
                var path = Path.Combine(dir, "chair.max");
                using (var picture = new Bitmap(300, 200))
                {
                    using (var g = Graphics.FromImage(picture)) g.Clear(Color.Red);
                    store.AddThumbs(new[] { new ImageData { Path = path, Image = picture } }, autoResize: true, dispose: false);
                }

                var found = store.GetThumbs(new[] { path, Path.Combine(dir, "missing.max") }, 256);

                var thumb = Assert.Single(found, d => d?.Image != null);
                Assert.Equal(path, thumb.Path);
                Assert.Equal(256, System.Math.Max(thumb.Image.Width, thumb.Image.Height));
                var pixel = ((Bitmap)thumb.Image).GetPixel(10, 10);
                Assert.True(pixel.R > 200 && pixel.G < 60 && pixel.B < 60);
            }
            finally
            {
                store.Dispose();
            }
        }

        [Fact]
        public void ReferenceImageIsStoredAndReadBack()
        {
            var dir = TestFiles.NewFolder("refsets");
            using (var store = new ReferenceSetStore(Path.Combine(dir, "reference_sets.db")))
            {
                var setId = store.EnsureSet("Chairs");
                var imageId = store.AddImage(setId, new ReferenceImageRecord { Name = "a", Ext = ".png", Data = new byte[] { 1, 2, 3 } });
                store.UpdateImageAnalysis(imageId, "red", "chair", new byte[] { 9 });

                var image = Assert.Single(store.GetImages(setId));
                Assert.Equal(new byte[] { 1, 2, 3 }, image.Data);
                Assert.Equal("chair", image.Categories);
                Assert.Equal(setId, store.EnsureSet("Chairs"));
            }
        }

        [Fact]
        public void SceneThumbnailIsFoundBesideTheScene()
        {
            var dir = TestFiles.NewFolder("scene-thumb");
            var scene = Path.Combine(dir, "chair.max");
            File.WriteAllText(scene, "scene");
            var preview = TestFiles.Png(dir, "chair.jpg", Color.Red);

            Assert.Equal(preview, ThumbHelper.GetThumbFilePath(scene));
        }

        [Fact]
        public void LegacySqliteConnectorReadsAndUpdatesATable()
        {
            var dir = TestFiles.NewFolder("legacy");
            ISQLConnector connector = new SqlLiteConnector(Path.Combine(dir, "legacy.db"));
            connector.UpdateTable("CREATE TABLE node (id INTEGER PRIMARY KEY, path TEXT);");
            connector.UpdateTable(new System.Collections.Generic.List<string> { "INSERT INTO node (path) VALUES ('C:\\a')", "UPDATE node SET path = 'C:\\b'" });

            using (var table = connector.GetTable("SELECT path FROM node"))
                Assert.Equal("C:\\b", Assert.Single(table.Select())["path"]);

            var backup = Path.Combine(dir, "copy");
            connector.BackupDatabase(backup);
            using (var table = new SqlLiteConnector(backup + ".db").GetTable("SELECT COUNT(*) FROM node"))
                Assert.Equal(1L, table.Rows[0][0]);
        }
    }
}
