using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager;
using Prinotix.Manager.ShellControls;
using Prinotix.Tests.Database;
using Xunit;

namespace Prinotix.Tests.Host
{
    /// <summary>The main window on a MariaDB catalogue, chosen by the settings the installer leaves for its first start.</summary>
    public class MariaDbCatalogueTests
    {
        private static IEnumerable<Control> AllControls(Control control) =>
            control.Controls.Cast<Control>().SelectMany(child => AllControls(child).Prepend(child));

        private static TreeviewAsset ModelsFolderTree(MainForm form) =>
            AllControls(form).OfType<TreeviewAsset>().First(tree => tree is not TreeviewCategory && tree.Type == AssetCategory.Models);

        [Fact]
        public void TheWindowStartsOnMariaDb_AndAFolderAddedToItsCatalogueIsThereWhenItStartsAgain()
        {
            // A plug-in of its own: the others' windows in this test run keep their SQLite catalogues.
            const Product.Plugin plugin = Product.Plugin.ModelsManager_2;
            var folder = TestFiles.NewFolder("mariadb-catalogue");
            var settings = $"[install]\nupdate=true\n[DataBase]\nSQLType=MySql\nHost={MariaDb.Host}\nPort={MariaDb.Port}\nUser={MariaDb.User}\nPassword={MariaDb.Password}\n";

            using (var window = new MainWindow(plugin, paths => File.WriteAllText(paths.CommonSettingsIniFile, settings)))
            {
                window.Run(form =>
                {
                    Assert.Equal(SQLType.MySql, form.PluginContext.SQLType);
                    Assert.IsType<VelroRen.Core.Connectors.MySqlConnector>(form.PluginContext.DataBase.GetDbService().DbConnector);
                    // The folder is dropped on the folder tree, as from the system's file manager.
                    var drop = new DataObject(DataFormats.FileDrop, new[] { folder });
                    return DragDropHandler.GetDragDropHandler(ModelsFolderTree(form), null).HandleDrop(drop);
                });
            }

            using (var window = new MainWindow(plugin))
            {
                var found = window.Run(form => ModelsFolderTree(form).Nodes.Find(folder, false).Cast<FolderBase>().ToArray());
                Assert.True(Assert.Single(found).DbIndex > 0);
            }
        }
    }
}
