/*
 * Checks the image stores: the SQLite thumbnail store with its compact copy made during install
 * maintenance, ReferenceSetStore, ThumbHelper's search for a preview beside a scene, and the
 * legacy SqlLiteConnector. SQLiteImageStore is set up by Initialize with a file path and reached
 * through the static Instance. Each test disposes that instance before it calls Initialize again.
 */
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
            // Initialize must run before Instance is read.
            SQLiteImageStore.Initialize(Path.Combine(dir, "thumbs.db"));
            var store = SQLiteImageStore.Instance;
            try
            {
                var path = Path.Combine(dir, "chair.max");
                using (var picture = new Bitmap(300, 200))
                {
                    using (var g = Graphics.FromImage(picture)) g.Clear(Color.Red);
                    // The 300x200 picture is stored with autoResize while the caller keeps
                    // ownership, so the using block disposes it.
                    store.AddThumbs(new[] { new ImageData { Path = path, Image = picture } }, autoResize: true, dispose: false);
                }

                // One path was stored and one never was; the result may hold an entry for each.
                var found = store.GetThumbs(new[] { path, Path.Combine(dir, "missing.max") }, 256);

                // The predicate lets the entry for the path never stored be null or hold no image.
                var thumb = Assert.Single(found, d => d?.Image != null);
                Assert.Equal(path, thumb.Path);
                // At size 256 the longer side, 300, becomes 256, so the 200 side becomes about
                // 171.
                Assert.Equal(256, System.Math.Max(thumb.Image.Width, thumb.Image.Height));
                var pixel = ((Bitmap)thumb.Image).GetPixel(10, 10);
                // The colour test leaves room for resampling rather than asking for pure red.
                Assert.True(pixel.R > 200 && pixel.G < 60 && pixel.B < 60);
            }
            finally
            {
                store.Dispose();
            }
        }

        [Fact]
        public void InstallCompactCopyReplacesTheStoreOnlyWhenNothingWasWrittenAfterIt()
        {
            // The scenario runs twice: once with nothing written after the compact copy, and once
            // with one thumbnail written after it.
            foreach (bool addAfterCopy in new[] { false, true })
            {
                var dir = TestFiles.NewFolder("thumbs-compact");
                var db = Path.Combine(dir, "thumbs.db");
                // Each call opens its own SQLite connection to the file, apart from the store, and
                // returns the first column of the first row.
                System.Func<string, object> query = sql =>
                {
                    using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + db))
                    using (var cmd = c.CreateCommand())
                    {
                        c.Open();
                        cmd.CommandText = sql;
                        return cmd.ExecuteScalar();
                    }
                };
                // Initialize then Dispose creates the file with its thumbs table and leaves it
                // closed for the raw writes below.
                SQLiteImageStore.Initialize(db);
                SQLiteImageStore.Instance.Dispose();
                // A 1 GiB store, new to this install, with 101 thumbnails unread for 30 days.
                query("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 101) " +
                      "INSERT INTO thumbs (PathHash, Path, LastSeenUtc, LastAccessUtc) SELECT 'old' || i, 'old' || i, 0, 0 FROM n");
                // The file is padded to 1 GiB (1 << 30 bytes).
                using (var file = new FileStream(db, FileMode.Open)) file.SetLength(1L << 30);

                SQLiteImageStore.Initialize(db);
                var store = SQLiteImageStore.Instance;
                // The install maintenance prepares its compact copy, then stores the install stamp.
                for (int i = 0; i < 300 && (System.Convert.ToInt64(query("SELECT COUNT(*) FROM sqlite_master WHERE name = 'store_info'")) == 0
                    || System.Convert.ToInt64(query("SELECT COUNT(*) FROM store_info WHERE Key = 'InstallStamp'")) == 0); i++)
                    System.Threading.Thread.Sleep(100);
                // After waiting at most 300 × 100 ms, the marker file db + ".compact.ready" must
                // exist.
                Assert.True(File.Exists(db + ".compact.ready"));
                var path = Path.Combine(dir, "chair.max");
                // This thumbnail is written after the copy was made, so the copy does not hold it.
                if (addAfterCopy)
                    using (var picture = new Bitmap(64, 64))
                        store.AddThumbs(new[] { new ImageData { Path = path, Image = picture } }, autoResize: true, dispose: false);
                store.Dispose();

                // Reopening applies or drops the copy. Either way the ".compact" file is gone.
                // With no later write the store shrinks below 1 MiB (1 << 20); with one, the new
                // thumbnail is still there.
                SQLiteImageStore.Initialize(db);
                store = SQLiteImageStore.Instance;
                try
                {
                    Assert.False(File.Exists(db + ".compact"));
                    if (addAfterCopy)
                        Assert.Contains(store.GetThumbs(new[] { path }, 256), d => d?.Image != null);
                    else
                        Assert.True(new FileInfo(db).Length < 1L << 20, "the compact copy was not applied");
                }
                finally
                {
                    store.Dispose();
                }
            }
        }

        [Fact]
        public void ReferenceImageIsStoredAndReadBack()
        {
            var dir = TestFiles.NewFolder("refsets");
            using (var store = new ReferenceSetStore(Path.Combine(dir, "reference_sets.db")))
            {
                // EnsureSet returns the same id when the name already exists, as the last
                // assertion checks.
                var setId = store.EnsureSet("Chairs");
                var imageId = store.AddImage(setId, new ReferenceImageRecord { Name = "a", Ext = ".png", Data = new byte[] { 1, 2, 3 } });
                // The image data stays as added, while the analysis call sets Categories to
                // "chair".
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

            // A PNG named chair.jpg sits beside chair.max, and the lookup must return that preview
            // path.
            Assert.Equal(preview, ThumbHelper.GetThumbFilePath(scene));
        }

        [Fact]
        public void LegacySqliteConnectorReadsAndUpdatesATable()
        {
            var dir = TestFiles.NewFolder("legacy");
            ISQLConnector connector = new SqlLiteConnector(Path.Combine(dir, "legacy.db"));
            connector.UpdateTable("CREATE TABLE node (id INTEGER PRIMARY KEY, path TEXT);");
            // The statements run in list order, so the UPDATE sees the inserted row.
            connector.UpdateTable(new System.Collections.Generic.List<string> { "INSERT INTO node (path) VALUES ('C:\\a')", "UPDATE node SET path = 'C:\\b'" });

            using (var table = connector.GetTable("SELECT path FROM node"))
                Assert.Equal("C:\\b", Assert.Single(table.Select())["path"]);

            var backup = Path.Combine(dir, "copy");
            // BackupDatabase adds ".db" to the name it is given, and the copy must hold the one
            // row.
            connector.BackupDatabase(backup);
            using (var table = new SqlLiteConnector(backup + ".db").GetTable("SELECT COUNT(*) FROM node"))
                Assert.Equal(1L, table.Rows[0][0]);
        }
    }
}
