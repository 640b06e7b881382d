using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Manager;
using Prinotix.Manager.Forms;
using Prinotix.Shared;
using Prinotix.Tests.Browser;
using Prinotix.Tests.Database;
using VelroRen.Core.Types;
using Xunit;

namespace Prinotix.Tests.Dialogs
{
    public class RestoreDatabaseTests
    {
        [Fact]
        public void MariaDbCatalogueIsRestoredWholeFromItsBackup()
        {
            // A plug-in of its own, whose catalogue the installer's settings put on MariaDB.
            const Product.Plugin plugin = Product.Plugin.MaterialsManager_2;
            global::Host.Program.Install(plugin);
            File.WriteAllText(new PluginPaths(plugin, MaxOps.MaxScript.MaxVersion).CommonSettingsIniFile,
                $"[install]\nupdate=true\n[DataBase]\nSQLType=MySql\nHost={MariaDb.Host}\nPort={MariaDb.Port}\nUser={MariaDb.User}\nPassword={MariaDb.Password}\n");
            var chair = Path.Combine(TestFiles.NewFolder("restored"), "chair.max");
            var backups = TestFiles.NewFolder("backups");

            Ui.Run(() =>
            {
                using var answer = Host.ApiTests.AnswerMessageBoxes(new List<string>());
                var context = PluginContext.Get(plugin);
                var db = context.DataBase.GetDbService();
                var wood = db.AddDirectory(DirectoryType.Favorites, "Wood", null, 0, DbCategory.Models).Value;
                db.AddShortCuts(wood, new List<string> { chair });
                db.BackupDatabase(Path.Combine(backups, "saved"), inBackground: false);
                db.DbConnector.UpdateTable($"DELETE FROM {Tables.file}");

                using (var form = new RestoreDataBaseForm(backups, context))
                {
                    form.Show();
                    ConvertImagesTests.Find<ListView>(form, list => true).Items[0].Selected = true;
                    ConvertImagesTests.Click(form, Prinotix.Manager.Localization.Properties.Resources.Forms_RestoreDatabase);
                    Ui.Pump(30000, () => form.DialogResult == DialogResult.OK);
                }

                db.UpdateCache();
                Assert.Equal(new[] { chair }, db.GetItemsByCategories(new[] { wood }).ToArray());
            });
        }
    }
}
