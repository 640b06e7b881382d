/*
 * Checks DbService catalogue jobs on both engines. Each theory runs once per value in Engines,
 * builds a new catalogue through New, fills it through the service's own add methods, and reads it
 * back through its search, tag, gallery, move, rename, delete, backup and embedding calls. The
 * helpers share the fixed paths Chair and Lamp under a temp "assets" root. These paths are only
 * stored as catalogue strings; the tests never write files there. Two facts run on MariaDB alone,
 * and two check PostgresDumpConverter turning a Postgres dump into a SQLite file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroRen.Core.Connectors;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using Xunit;

namespace Prinotix.Tests.Database
{
    /// <summary>
    /// The catalogue jobs of DbService, each on a SQLite catalogue and on a MariaDB one that the
    /// test makes through the code's own create path.
    /// </summary>
    public class CatalogueTests
    {
        /// <summary>
        /// Feeds every theory in this class; New treats any value other than "sqlite" as MariaDB.
        /// </summary>
        public static TheoryData<string> Engines => new TheoryData<string> { "sqlite", "mariadb" };

        /// <summary>
        /// The name goes to TestFiles.NewFolder for a SQLite file called catalogue.db, or to
        /// MariaDb.NewDatabaseName for a MariaDB database, so each test names its own catalogue.
        /// </summary>
        internal static DbService New(string engine, string name) => engine == "sqlite"
            ? new SQLiteService(new SQLiteConnector(Path.Combine(TestFiles.NewFolder(name), "catalogue.db")))
            : new MySqlService(new VelroRen.Core.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password,
                MariaDb.NewDatabaseName(name), silent: true));

        /// <summary>
        /// Chair resolves to &lt;temp&gt;/assets/furniture/chair.max and Lamp to
        /// &lt;temp&gt;/assets/lights/lamp.max, so the two files sit in different folders of one
        /// root.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "assets");
        private static readonly string Chair = Path.Combine(Root, "furniture", "chair.max");
        private static readonly string Lamp = Path.Combine(Root, "lights", "lamp.max");

        /// <summary>A name search over the whole catalogue, as the finder builds it.</summary>
        private static DbService.SearchSettings ByName(string pattern) =>
            new DbService.SearchSettings(pattern, new[] { pattern }, new List<DbService.SQLQuery>(),
                SearchFlags.Regex | SearchFlags.EverywhereDatabase) { Columns = new[] { Column.FileName } };

        /// <summary>
        /// Reads one column of one directory row with raw SQL. Rows[0] throws when the id has no
        /// row, so callers pass ids they have just added.
        /// </summary>
        private static object NodeValue(DbService db, long id, Column column) =>
            db.DbConnector.GetTable($"SELECT {column} FROM {Tables.directory} WHERE {Column.ID}={id}").Rows[0][0];

        /// <summary>
        /// Adds the folder as a Directory node at the top level, with a null parent and index 0, in
        /// the given category tree, then adds each file under the new folder id.
        /// </summary>
        private static long AddFolderWithFiles(DbService db, string folder, DbCategory tree, params string[] files)
        {
            // AddDirectory returns a nullable id, and .Value throws when the add is refused.
            var id = db.AddDirectory(DirectoryType.Directory, folder, null, 0, tree).Value;
            foreach (var file in files) db.AddFile(file, id);
            return id;
        }

        [Theory, MemberData(nameof(Engines))]
        public void CreatePathMakesACatalogueAtTheCurrentVersion(string engine)
        {
            var db = New(engine, "create");

            Assert.Equal(DbService.PluginDbVersion, db.DbVersion);
            // Tables is combined as flags here: the mask lets the changelog table be absent, while
            // every other table must exist.
            Assert.Equal(Tables.None, db.GetMissingTableNames() & ~Tables.changelog);
        }

        [Theory, MemberData(nameof(Engines))]
        public void TableWhoseForeignKeysAreLeftAtNoActionIsCreated(string engine)
        {
            // Sets every foreign key of the file table definition to NO_ACTION for both delete and
            // update, drops the table, then recreates it from that definition; the connector's
            // last error becomes the failure message.
            var db = New(engine, "noaction");
            var file = db.GetDbTable(Tables.file);
            foreach (var key in file.ForeignKeys) key.OnDelete = key.OnUpdate = DeleteUpdateAction.NO_ACTION;
            db.DropTables(Tables.file);

            Assert.True(db.DbConnector.UpdateTable(file.GetCreationQuery()), db.DbConnector.LastError?.Message);
        }

        [Theory, MemberData(nameof(Engines))]
        public void AddedFilesAreFoundByName(string engine)
        {
            var db = New(engine, "byname");
            // Chair gets a folder in the Models tree, while Lamp is added with AddFiles and no
            // folder; the name search must still find both.
            AddFolderWithFiles(db, Path.GetDirectoryName(Chair), DbCategory.Models, Chair);
            db.AddFiles(new List<string> { Lamp });

            Assert.Equal(new[] { Chair }, db.FindFilesInSubFolders(ByName("chair")));
            Assert.Equal(new[] { Lamp }, db.FindFilesInSubFolders(ByName("lamp")));
        }

        [Theory, MemberData(nameof(Engines))]
        public void FilesAreFoundByTheirFoldersName(string engine)
        {
            var db = New(engine, "byfolder");
            AddFolderWithFiles(db, Path.GetDirectoryName(Chair), DbCategory.Models, Chair);
            // This search matches "furn" against directory names with no file columns, so Chair is
            // found only through its folder "furniture"; the CTE and non-CTE search paths must
            // agree.
            DbService.SearchSettings ByFolder() => new DbService.SearchSettings("furn", new[] { "furn" }, new List<DbService.SQLQuery>(),
                SearchFlags.Regex | SearchFlags.DirectoryName | SearchFlags.EverywhereDatabase) { Columns = new Column[0] };

            Assert.Equal(new[] { Chair }, db.FindFilesInSubFoldersCTE(ByFolder()));
            Assert.Equal(new[] { Chair }, db.FindFilesInSubFolders(ByFolder()));
        }

        [Theory, MemberData(nameof(Engines))]
        public void RatedFilesAreFoundWithNoColumnsToMatch(string engine)
        {
            var db = New(engine, "rating");
            db.AddFiles(new List<string> { Chair, Lamp });
            // Only Chair gets a rating of 3 on its filedata row. The search below has the pattern
            // ".*", no terms and no columns, so the Rating filter alone leaves out Lamp.
            db.AddItemData(db.GetDataItemID(Chair), Tables.filedata, Column.Rating, 3L);
            DbService.SearchSettings Rated() => new DbService.SearchSettings(".*", new string[0], new List<DbService.SQLQuery>(),
                SearchFlags.EverywhereDatabase) { Columns = new Column[0], Rating = 3 };

            Assert.Equal(new[] { Chair }, db.FindFilesInSubFoldersCTE(Rated()));
            Assert.Equal(new[] { Chair }, db.FindFilesInSubFolders(Rated()));
        }

        [Theory, MemberData(nameof(Engines))]
        public void FilesAreFoundByCategory(string engine)
        {
            var db = New(engine, "bycategory");
            AddFolderWithFiles(db, Path.GetDirectoryName(Chair), DbCategory.Models, Chair);
            AddFolderWithFiles(db, Path.GetDirectoryName(Lamp), DbCategory.Textures, Lamp);

            // As a regex, ".max" matches both file names, so only the category filter tells Chair
            // in Models from Lamp in Textures.
            Assert.Equal(new[] { Chair }, db.FindFilesByCategories(ByName(".max"), DbCategory.Models));
            Assert.Equal(new[] { Lamp }, db.FindFilesByCategories(ByName(".max"), DbCategory.Textures));
        }

        [Theory, MemberData(nameof(Engines))]
        public void FilesAreFoundByTag(string engine)
        {
            var db = New(engine, "bytag");
            db.AddFiles(new List<string> { Chair, Lamp });
            // A Favorites directory acts as the tag, and its shortcuts are the tagged files.
            var tag = db.AddDirectory(DirectoryType.Favorites, "Wood", null, 0, DbCategory.Models).Value;

            Assert.True(db.AddShortCuts(tag, new List<string> { Chair }));

            Assert.Equal(new[] { Chair }, db.GetItemsByCategories(new[] { tag }).ToArray());
        }

        [Theory, MemberData(nameof(Engines))]
        public void FilesWhoseNamesDifferOnlyInNonAsciiLettersKeepTheirOwnIds(string engine)
        {
            var db = New(engine, "nonascii");
            var table = Path.Combine(Root, "furniture", "стіл.max");
            var chair = Path.Combine(Root, "furniture", "стул.max");
            // The two names differ only in a Cyrillic letter, so each must get its own row, and
            // each lookup must return the id made for it.
            var ids = new[] { db.AddFile(table, null), db.AddFile(chair, null) };

            Assert.NotEqual(ids[0], ids[1]);
            Assert.Equal(ids, new[] { db.GetDataItemID(table), db.GetDataItemID(chair) });
        }

        [Theory, MemberData(nameof(Engines))]
        public void GalleryPreviewsAreAttachedReorderedAndReadBack(string engine)
        {
            var db = New(engine, "gallery");
            var chair = db.AddFile(Chair, null).Value;
            // Path.ChangeExtension swaps ".max", giving <temp>/assets/furniture/chair.front.jpg,
            // and likewise chair.side.jpg on the next line.
            var front = Path.ChangeExtension(Chair, ".front.jpg");
            var side = Path.ChangeExtension(Chair, ".side.jpg");

            // The gallery is read back in the order it was attached.
            Assert.True(db.AddAttachShortCuts(chair, new List<string> { front, side }));
            Assert.Equal(new[] { front, side }, db.GetGalleryShortCuts(chair));

            var ids = db.GetDataItemIDs(new[] { front, side }).ToDictionary(item => item.path, item => item.id);
            // The map sends each shortcut id to a new position: side to 1 and front to 2. The read
            // is asked with useCache false, and it must show the flipped order.
            db.ReorderShortCuts(chair, new Dictionary<long, int> { [ids[front]] = 2, [ids[side]] = 1 });
            Assert.Equal(new[] { side, front }, db.GetGalleryShortCuts(chair, useCache: false));
        }

        [Theory, MemberData(nameof(Engines))]
        public void OrphanClearingKeepsAFileThatOnlyOwnsAGallery(string engine)
        {
            var db = New(engine, "orphans");
            var chair = db.AddFile(Chair, null).Value;
            var front = Path.ChangeExtension(Chair, ".front.jpg");
            db.AddAttachShortCuts(chair, new List<string> { front });

            // Chair sits in no folder and has no data but its gallery; clearing orphans must keep
            // that gallery.
            db.ClearOrphanedFiledata();

            Assert.Equal(new[] { front }, db.GetGalleryShortCuts(chair, useCache: false));
        }

        [Theory, MemberData(nameof(Engines))]
        public void ItemDataNamesTheFileAndTakesItsFirstGalleryPictureAsThumbnail(string engine)
        {
            var db = New(engine, "itemdata");
            var chair = db.AddFile(Chair, null).Value;
            var lamp = db.AddFile(Lamp, null).Value;
            var front = Path.ChangeExtension(Chair, ".front.jpg");
            db.AddAttachShortCuts(chair, new List<string> { front });

            var items = db.GetFilesItemData(new List<long> { chair, lamp });

            // Items come back in the order of the ids passed. Lamp has no gallery, so its
            // Thumbnail is null.
            Assert.Equal(new[] { (Chair, front), (Lamp, (string)null) }, items.Select(item => (item.Name, item.Thumbnail)));
        }

        [Theory, MemberData(nameof(Engines))]
        public void TagShortcutsAreCopiedMovedAndRemoved(string engine)
        {
            var db = New(engine, "shortcuts");
            var wood = db.AddDirectory(DirectoryType.Favorites, "Wood", null, 0, DbCategory.Models).Value;
            var oak = db.AddDirectory(DirectoryType.Favorites, "Oak", null, 0, DbCategory.Models).Value;
            var old = db.AddDirectory(DirectoryType.Favorites, "Old", null, 0, DbCategory.Models).Value;
            db.AddShortCuts(wood, new List<string> { Chair, Lamp });

            // Traced: wood starts as {Chair, Lamp}. Copying puts Chair in oak, and moving with old
            // as the first argument takes Lamp from wood into old. Removing Chair then leaves wood
            // empty.
            db.CopyShortCuts(wood, oak, new List<string> { Chair });
            db.MoveShortCuts(old, wood, new List<string> { Lamp });
            db.RemoveShortCuts(new List<string> { Chair }, wood);

            Assert.Empty(db.GetItemsByCategories(new[] { wood }));
            Assert.Equal(new[] { Chair }, db.GetItemsByCategories(new[] { oak }).ToArray());
            Assert.Equal(new[] { Lamp }, db.GetItemsByCategories(new[] { old }).ToArray());
        }

        [Theory, MemberData(nameof(Engines))]
        public void DirectoryIsMovedUnderAnotherOne(string engine)
        {
            var db = New(engine, "move");
            // The target is the empty root folder in Textures; the moved node is furniture, in
            // Models, holding Chair.
            var target = AddFolderWithFiles(db, Root, DbCategory.Textures);
            var moved = AddFolderWithFiles(db, Path.GetDirectoryName(Chair), DbCategory.Models, Chair);

            // After the move, Chair is found under Textures and no longer under Models, and the
            // moved node still lists it.
            db.MoveNode(moved, target, DbCategory.Textures, 0);

            Assert.Equal(new[] { Chair }, db.FindFilesByCategories(ByName("chair"), DbCategory.Textures));
            Assert.Empty(db.FindFilesByCategories(ByName("chair"), DbCategory.Models));
            Assert.Equal(new[] { Chair }, db.GetItemsByCategories(new[] { moved }).ToArray());
        }

        [Theory, MemberData(nameof(Engines))]
        public void DirectoryAddedFirstAtTheRootMovesItsSiblingsDown(string engine)
        {
            var db = New(engine, "rootindex");
            // Both folders are added at index 0 at the top level, lights first. furniture then
            // takes 0 and lights is pushed to 1; Convert.ToInt64 evens out whatever integer type
            // each engine returns.
            var lights = AddFolderWithFiles(db, Path.GetDirectoryName(Lamp), DbCategory.Models);
            var furniture = AddFolderWithFiles(db, Path.GetDirectoryName(Chair), DbCategory.Models);

            Assert.Equal(new long[] { 0, 1 }, new[] { furniture, lights }.Select(id => System.Convert.ToInt64(NodeValue(db, id, Column.ListIndex))));
        }

        /// <summary>On MariaDB; the SQLite connections here leave the foreign keys unchecked.</summary>
        [Fact]
        public void DirectoryUnderAParentThatIsGoneIsNotAdded()
        {
            // The parent id is taken before the node is deleted, so the next add points at a row
            // that no longer exists, and AddDirectory must return null.
            var db = New("mariadb", "goneparent");
            var furniture = AddFolderWithFiles(db, Path.GetDirectoryName(Chair), DbCategory.Models);
            db.DeleteNode(Path.GetDirectoryName(Chair));

            Assert.Null(db.AddDirectory(DirectoryType.Directory, Path.GetDirectoryName(Lamp), furniture, 0, DbCategory.Models));
        }

        [Theory, MemberData(nameof(Engines))]
        public void RenamedDirectoryTakesItsNewNameIntoTheSearchIndex(string engine)
        {
            var db = New(engine, "rename");
            var furniture = AddFolderWithFiles(db, Path.GetDirectoryName(Chair), DbCategory.Models, Chair);
            var seating = Path.Combine(Root, "seating");

            // The arguments are the node id, the new path and the old path; the row's SearchIndex
            // must then equal the index built from the new path.
            db.UpdateNodeRename(furniture, seating, Path.GetDirectoryName(Chair));

            Assert.Equal(DbService.BuildSearchIndex(seating), NodeValue(db, furniture, Column.SearchIndex));
        }

        [Theory, MemberData(nameof(Engines))]
        public void DeletedDirectoryTakesItsFilesAlong(string engine)
        {
            var db = New(engine, "delete");
            AddFolderWithFiles(db, Path.GetDirectoryName(Chair), DbCategory.Models, Chair);
            AddFolderWithFiles(db, Path.GetDirectoryName(Lamp), DbCategory.Models, Lamp);

            db.DeleteNode(Path.GetDirectoryName(Chair));

            // Tables.directorydata makes the lookup search folder rows. The folder and its file
            // are both gone, while Lamp's folder stays searchable.
            Assert.Null(db.GetDataItemID(Path.GetDirectoryName(Chair), Tables.directorydata));
            Assert.Null(db.GetDataItemID(Chair));
            Assert.Equal(new[] { Lamp }, db.FindFilesInSubFolders(ByName(".max")));
        }

        [Fact]
        public void EmbeddingMirrorOfTheServerCatalogueFindsTheNearestFile()
        {
            var db = New("mariadb", "mirror");
            var files = new List<string> { Chair, Lamp, Path.Combine(Root, "rug.max") };
            db.AddFiles(files);
            var ids = db.GetDataItemIDs(files).Select(item => item.id).ToArray();
            // Unit vectors stored as little-endian half floats: (1,0,0,0), (0,1,0,0), (.5,.5,.5,.5).
            var halves = new[] { new ushort[] { 0x3C00, 0, 0, 0 }, new ushort[] { 0, 0x3C00, 0, 0 }, new ushort[] { 0x3800, 0x3800, 0x3800, 0x3800 } };
            // Each four-half vector becomes 8 bytes through BitConverter and is inserted as the
            // Embedding blob of one file, in the order of ids.
            for (var i = 0; i < ids.Length; i++)
                db.DbConnector.UpdateTable($"INSERT INTO {Tables.filedata_embedding} ({Column.FileDataId}, {Column.Embedding}) VALUES ({ids[i]}, @e)",
                    new[] { db.DbConnector.GetDbParameter("@e", halves[i].SelectMany(System.BitConverter.GetBytes).ToArray()) });
            var mirror = Path.Combine(TestFiles.NewFolder("mirror"), "embeddings.db");

            // warmVectorCache is false, and all three stored embeddings must be copied into the
            // mirror file.
            Assert.True(db.RebuildEmbeddingMirror(mirror, out var copied, warmVectorCache: false));

            Assert.Equal(3, copied);
            // For the query (1, 0.1, 0, 0) the dot products are 1 with ids[0], 0.1 with ids[1] and
            // 0.55 with ids[2], so the two nearest are ids[0] then ids[2].
            Assert.Equal(new[] { ids[0], ids[2] }, db.FindSimilarInEmbeddingMirror(mirror, new[] { 1f, 0.1f, 0f, 0f }, topK: 2).Select(item => item.FileDataId));
        }

        [Theory, MemberData(nameof(Engines))]
        public void BackupIsWrittenAndRestored(string engine)
        {
            var db = New(engine, "catalogue-backup");
            AddFolderWithFiles(db, Path.GetDirectoryName(Chair), DbCategory.Models, Chair);
            var backup = Path.Combine(TestFiles.NewFolder("catalogue-backup"), "saved");

            // The backup runs in the foreground, so the file is finished before the folder is
            // deleted. The restore file then ends in .db for SQLite and .sql for MariaDB.
            db.BackupDatabase(backup, inBackground: false);
            db.DeleteNode(Path.GetDirectoryName(Chair));
            Assert.True(db.DbConnector.ImportDatabase(backup + (engine == "sqlite" ? ".db" : ".sql")));

            // The service cache is refreshed after the import, before the restored Chair is
            // searched for.
            db.UpdateCache();
            Assert.Equal(new[] { Chair }, db.FindFilesInSubFolders(ByName("chair")));
        }

        [Fact]
        public void ConnecterDumpKeepsItsValuesAndColumnNames()
        {
            var folder = TestFiles.NewFolder("dump");
            // The dump holds a CREATE TABLE with a jsonb column, a sequence default set by ALTER,
            // and an INSERT whose path holds backslashes and a double dash. The converted row must
            // keep both values exactly, under the same column names.
            File.WriteAllText(Path.Combine(folder, "connecter.sql"), "CREATE TABLE public.items (\n    id integer NOT NULL,\n    fullpath text,\n    json_data jsonb\n);\n" +
                "ALTER TABLE ONLY public.items ALTER COLUMN id SET DEFAULT nextval('public.items_id_seq'::regclass);\n" +
                "INSERT INTO public.items (id, fullpath, json_data) VALUES (1, 'D:\\Textures\\wood--old.jpg', 'boolean');\n");

            new PostgresDumpConverter(Path.Combine(folder, "connecter.sql"), Path.Combine(folder, "connecter.db")).Convert();

            var row = new SQLiteConnector(Path.Combine(folder, "connecter.db")).GetTable("SELECT fullpath, json_data FROM items").Rows[0];
            Assert.Equal(new object[] { "D:\\Textures\\wood--old.jpg", "boolean" }, row.ItemArray);
        }

        [Fact]
        public void ConnecterDumpInCopyFormKeepsItsNulls()
        {
            var folder = TestFiles.NewFolder("dump");
            // This is Postgres COPY text form: the row is tab separated, \N marks a null, and \.
            // ends the data, so description must come out as DBNull.
            File.WriteAllText(Path.Combine(folder, "connecter.sql"), "CREATE TABLE public.items (\n    id integer NOT NULL,\n    description text\n);\n" +
                "COPY public.items (id, description) FROM stdin;\n1\t\\N\n\\.\n");

            new PostgresDumpConverter(Path.Combine(folder, "connecter.sql"), Path.Combine(folder, "connecter.db")).Convert();

            Assert.Equal(System.DBNull.Value, new SQLiteConnector(Path.Combine(folder, "connecter.db")).GetTable("SELECT description FROM items").Rows[0][0]);
        }
    }
}
