/*
 * Checks that two entries of the Help menu, Activation and Support request, and the place-objects
 * entry of the Tools menu open their windows through the host's macros. A local Click helper
 * raises the strip's item-clicked handler as a real click would. It then takes the MaxScript calls
 * that click added and turns them into a form with Host.Macros.Open. The test shows that form,
 * checks its type and disposes it.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ManagedServices;
using Prinotix.IO;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Forms;
using Prinotix.Tests.Browser;
using Xunit;

namespace Prinotix.Tests.Host
{
    /// <summary>The main window's entries whose macros and scripts open the plug-in's other windows, as the host example runs them.</summary>
    public class HostMacrosTests
    {
        /// <summary>
        /// Reads a private instance field by name; a misspelt name makes GetField return null and
        /// the call throw.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        [Fact]
        public void HelpAndToolsEntries_OpenTheRegistrationSupportRequestAndPlaceObjectsWindows()
        {
            Ui.Run(() =>
            {
                using var main = MainWindow.Open();
                var tools = Field<ToolsContextMenu>(main, "toolsContextMenu");
                Form Click(ToolStrip menu, object owner, string item)
                {
                    // The count before the click lets Skip look only at the scripts this click
                    // sends.
                    var sent = MaxscriptSDK.Executed.Count;
                    // What a click on the item raises (Mono's PerformClick raises the item's Click only).
                    typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(Field<ToolStripItem>(owner, item)) });
                    // Exactly one of the new scripts must open a window; none or two make Single
                    // throw.
                    var window = MaxscriptSDK.Executed.Skip(sent).Select(script => global::Host.Macros.Open((int)main.Plugin, script)).Single(opened => opened != null);
                    window.Show();
                    return window;
                }
                var help = Field<ToolStrip>(main, "Menu_Item_Help");

                using (var registration = Click(help, main, "ActivateMenuItem"))
                {
                    Assert.IsType<RegistrationForm>(registration);
                    registration.Close();
                }
                // Once closed, Activation opens it again.
                using (var again = Click(help, main, "ActivateMenuItem"))
                    Assert.IsType<RegistrationForm>(again);
                using (var support = Click(help, main, "SupportRequestMenuItem"))
                    Assert.IsType<SupportRequest>(support);
                // The place-objects window must read SceneObjectsPlace.ini from the folder of the
                // plug-in's config file, checked through its private _iniFile field.
                using (var place = Click(tools.Menu, tools, "placeObjectTool"))
                    Assert.Equal(AssetPath.Combine(AssetPath.GetDirectoryName(main.PluginContext.Paths.ConfigFile), "SceneObjectsPlace.ini"),
                        Field<string>(Assert.IsType<ObjectPlaceDialogForm>(place), "_iniFile"));
            });
        }
    }
}
