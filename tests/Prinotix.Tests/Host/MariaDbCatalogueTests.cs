using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinotix.DataBase;
using Prinotix.Manager;
using Prinotix.Manager.ShellControls;
using Prinotix.Shared;
using Prinotix.Tests.Browser;
using Prinotix.Tests.Database;
using Xunit;

namespace Prinotix.Tests.Host
{
    /// <summary>The main window on a MariaDB catalogue, chosen by the settings the installer leaves for its first start.</summary>
    public class MariaDbCatalogueTests
    {
        [Fact]
        public void TheWindowStartsOnMariaDb_AndAFolderAddedAndAFileCommentedAreThereWhenItStartsAgain()
        {
            // A plug-in of its own: the other tests' windows keep their SQLite catalogues.
            const Product.Plugin plugin = Product.Plugin.ModelsManager_2;
            var folder = TestFiles.NewFolder("mariadb-catalogue");
            var chair = Path.Combine(folder, "chair.max");
            File.WriteAllText(chair, MainWindowFileTests.Chair);
            global::Host.Program.Install(plugin);
            File.WriteAllText(new PluginPaths(plugin, MaxOps.MaxScript.MaxVersion).CommonSettingsIniFile,
                $"[install]\nupdate=true\n[DataBase]\nSQLType=MySql\nHost={MariaDb.Host}\nPort={MariaDb.Port}\nUser={MariaDb.User}\nPassword={MariaDb.Password}\n");

            Ui.Run(() =>
            {
                // A warning at the start (an older MariaDB than the plug-in asks for) is answered as a user would.
                using var answer = ApiTests.AnswerMessageBoxes(new List<string>());

                using (var form = MainWindow.Open(plugin))
                {
                    Assert.Equal(SQLType.MySQL, form.PluginContext.SQLType);
                    Assert.IsType<VelroRen.Core.Connectors.MySqlConnector>(form.PluginContext.DataBase.GetDbService().DbConnector);
                    MainWindow.Drop(form.CurrentTreeView, folder);
                    Ui.Pump(10000, () => form.ExplorerFilesList.Items.Count > 0);
                    MainWindowFileTests.Comment(form, "chair.max", "Worn leather");
                }

                using (var form = MainWindow.Open(plugin))
                {
                    var found = form.CurrentTreeView.Nodes.Find(folder, false).Cast<FolderBase>();
                    Assert.True(Assert.Single(found).DbIndex > 0);
                    var catalogue = form.PluginContext.DataBase;
                    var row = catalogue.GetDbService().GetDataItemID(chair, VelroRen.Core.Types.Tables.filedata);
                    Assert.Equal("Worn leather", catalogue.GetItemData<string>(row, VelroRen.Core.Types.Tables.filedata, VelroRen.Core.Types.Column.UserComment));
                }
            });
        }
    }
}
