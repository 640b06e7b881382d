using System;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using Prinotix.Configuration.Update.UpdateModelsMeta;
using VelroRen.Core.Types;
using Xunit;

namespace Prinotix.Tests.Configuration
{
    /// <summary>The migration of the old .dsk sidecars into the catalogue and into the models.</summary>
    public class MetaMigrationTests
    {
        /// <summary>A .max scene: a compound file whose summary information holds the given comment.</summary>
        private static string MaxFile(string dir, string name, string comment)
        {
            var path = Path.Combine(dir, name);
            var fs = new POIFSFileSystem();
            var summary = PropertySetFactory.CreateSummaryInformation();
            summary.Comments = comment;
            summary.Write(fs.Root, SummaryInformation.DEFAULT_STREAM_NAME);
            using (var file = File.Create(path))
                fs.WriteFileSystem(file);
            return path;
        }

        private static string MaxComment(string path)
        {
            using (var file = File.OpenRead(path))
            using (var stream = new POIFSFileSystem(file).CreateDocumentInputStream(SummaryInformation.DEFAULT_STREAM_NAME))
                return new SummaryInformation(new PropertySet(stream)).Comments;
        }

        [Fact]
        public void SidecarBecomesTagsAndCommentInCatalogueAndModel()
        {
            var dir = TestFiles.NewFolder("dsk");
            var model = MaxFile(dir, "chair.max", "Chair");
            File.WriteAllText(model + ".dsk",
                "<root><Tags><![CDATA[Furniture;Wood]]></Tags><Comment><![CDATA[Oak]]></Comment></root>");
            var db = Database.CatalogueTests.New("sqlite", "dsk");
            // The run ends with a "Complete!" box unless it was stopped: stopping at Complete skips it.
            EventHandler stop = (s, e) => CommentsAndTags.Stop();
            CommentsAndTags.Complete += stop;
            try
            {
                CommentsAndTags.Run(new[] { dir }, db, "Imported");
            }
            finally
            {
                CommentsAndTags.Complete -= stop;
            }

            Assert.Equal("Chair" + Environment.NewLine + "Oak", MaxComment(model));
            var comment = db.DbConnector.GetTable($"SELECT {Column.UserComment} FROM {Tables.filedata}");
            Assert.Equal("Oak", comment.Rows.Cast<DataRow>().Single()[0]);
            Assert.Equal(new[] { "Furniture", "Wood" }, Tags(db, "Imported"));
        }

        /// <summary>The tags below <paramref name="parent"/> that hold a file.</summary>
        private static string[] Tags(VelroRen.Core.Services.DbService db, string parent) => db.DbConnector.GetTable(
                $"SELECT d.{Column.Path} FROM {Tables.directory} t JOIN {Tables.directorydata} d ON d.{Column.ID}=t.{Column.DirectoryDataId}" +
                $" JOIN {Tables.file} f ON f.{Column.ParentId}=t.{Column.ID}" +
                $" JOIN {Tables.directory} p ON p.{Column.ID}=t.{Column.ParentId} JOIN {Tables.directorydata} pd ON pd.{Column.ID}=p.{Column.DirectoryDataId}" +
                $" WHERE pd.{Column.Path}='{parent}' ORDER BY d.{Column.Path}").Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();

        [Fact]
        public void PluginStartAfterAnInstall_MovesTheSidecarsOfTheCatalogueModelFoldersIn()
        {
            const Product.Plugin plugin = Product.Plugin.ProjectManager_4;
            global::Host.Program.Install(plugin);
            var paths = new Shared.PluginPaths(plugin, MaxOps.MaxScript.MaxVersion);
            var dir = TestFiles.NewFolder("dsk-start");
            var model = MaxFile(dir, "lamp.max", "Lamp");
            File.WriteAllText(model + ".dsk", "<root><Tags><![CDATA[Lights]]></Tags><Comment><![CDATA[Brass]]></Comment></root>");
            // A models folder of the catalogue, and the installer's options for the next start.
            using (var catalogue = new VelroRen.Core.Services.SQLiteService(new VelroRen.Core.Connectors.SQLiteConnector(paths.DataBasePath)))
                catalogue.AddDirectory(DirectoryType.Directory, dir, null, 0, DbCategory.Models);
            File.WriteAllText(paths.CommonSettingsIniFile, "[install]\nupdate=true\n[DataBase]\nSQLType=Sqlite\n");

            Browser.Ui.Run(() =>
            {
                // The run ends with a "Complete!" box, answered as a user would.
                using var answer = Host.ApiTests.AnswerMessageBoxes(new System.Collections.Generic.List<string>());
                // The plug-in's start (PluginContext.Get makes one context a process: this one is made anew).
                var context = (Manager.PluginContext)Activator.CreateInstance(typeof(Manager.PluginContext),
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { plugin }, null);

                Assert.Equal("Lamp" + Environment.NewLine + "Brass", MaxComment(model));
                Assert.Equal(new[] { "Lights" }, Tags(context.DataBase.GetDbService(), "Tags"));
                // The catalogue keeps the comment for the model's path, as the list names it.
                var row = context.DataBase.GetDbService().GetDataItemID(model, Tables.filedata);
                Assert.Equal("Brass", context.DataBase.GetItemData<string>(row, Tables.filedata, Column.UserComment));
            });
        }

        [Fact]
        public void GfxCommentFieldIsRewrittenAndWriteTimeKept()
        {
            // 43214 header bytes, an empty comment field (length 2, 0), then 180 bytes ending in EE 70.
            var gfx = Path.Combine(TestFiles.NewFolder("gfx"), "tree.gfx");
            var bytes = new byte[43214 + 2 + 180];
            bytes[43214] = 2;
            bytes[bytes.Length - 2] = 0xEE;
            bytes[bytes.Length - 1] = 0x70;
            File.WriteAllBytes(gfx, bytes);
            var written = new DateTime(2020, 1, 2, 3, 4, 5);
            File.SetLastWriteTime(gfx, written);

            UpdateMeta.ModelComment.Update(gfx, "Oak");

            var result = File.ReadAllBytes(gfx);
            Assert.Equal(new byte[] { 8, 0 }, result.Skip(43214).Take(2));
            Assert.Equal("Oak", System.Text.Encoding.Unicode.GetString(result, 43216, 6));
            Assert.Equal(new byte[] { 0xEE, 0x70 }, result.Skip(43222 + 178).Take(2));
            Assert.Equal(written, File.GetLastWriteTime(gfx));

            // A shorter comment leaves no stale bytes after the field.
            UpdateMeta.ModelComment.Update(gfx, "A");
            Assert.Equal(43214 + 4 + 180, new FileInfo(gfx).Length);
        }
    }
}
