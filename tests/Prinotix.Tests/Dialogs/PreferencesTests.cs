using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Prinotix.Manager;
using Prinotix.Manager.Forms;
using Prinotix.MaxOps;
using Prinotix.Shared;
using Xunit;

namespace Prinotix.Tests.Dialogs
{
    public class PreferencesTests
    {
        [Fact]
        public void ChangedSettingIsSavedAndReadBack()
        {
            // The plug-in's own folders (PluginPaths keeps its root for the process, so it is not
            // pointed elsewhere for one test).
            ExceptionDispatchInfo failure = null;
            // The plug-in's context and the window live on a thread of their own, as in the host.
            var thread = new Thread(() =>
            {
                try
                {
                    // The installer's part: the shipped renderer files and the plug-in's settings folder.
                    var assets = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix", "data", "assets")).FullName;
                    foreach (var file in new[] { "Renderer.xml", "Material.xml" })
                        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "assets", file), Path.Combine(assets, file), true);
                    const Product.Plugin plugin = Product.Plugin.ProjectManager_4;
                    Directory.CreateDirectory(new PluginPaths(plugin, MaxScript.MaxVersion).Settings);

                    var context = PluginContext.Get(plugin);
                    var restoreLastFolder = !context.Config.Explorer.RestoreLastFolder;
                    using (var form = new PreferencesForm(plugin, context.Paths.Settings, context))
                    {
                        form.Show();
                        ConvertImagesTests.Find<System.Windows.Forms.CheckBox>(form, c => c.Name == "checkBoxRestoreLastFolder").Checked = restoreLastFolder;
                        form.Close();
                    }

                    Assert.Equal(restoreLastFolder, Prinotix.Configuration.Settings.Load(context.Paths.ConfigFile).Explorer.RestoreLastFolder);
                }
                catch (Exception e)
                {
                    failure = ExceptionDispatchInfo.Capture(e);
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            var ended = thread.Join(TimeSpan.FromSeconds(60));
            // The window loads the host's renderers, which the plug-in keeps for the process: they
            // are dropped again, with the files they came from, so that the other tests find the
            // plug-in as it starts.
            Host.HostTests.ForgetLoadedRenderers();
            foreach (var file in new[] { "Renderer.xml", "Material.xml" })
                File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix", "data", "assets", file));

            Assert.True(ended, "the preferences did not close");
            failure?.Throw();
        }
    }
}
