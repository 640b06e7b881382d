/*
 * Renders thumbnails for the selected IES, model and material items by handing each category in
 * turn to MaxScript.OnStartRender, then sends the returned script text back to 3ds Max. Execute
 * wraps the work in OnBeforeRender and OnAfterRender. While rendering, it pauses Max
 * notifications, switches on quiet mode and disables the main form, and restores them afterwards.
 * A cancel at any stage skips the categories after it. UpdateState relies on IsRenderableItem to
 * decide whether any selected item can be rendered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Prinotix;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.MaxBindings;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxLayers;
using Prinotix.Manager.Assets;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using ManagedServices;
#pragma warning disable 618

namespace Prinotix.Manager.Commands
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    using static Prinotix.Manager.Assets.Properties;
    /// <summary>
    /// Define render thumbnail command.
    /// </summary>
    internal class RenderThumbnail : ShellListItemCommand
    {
        /// <summary>
        /// Initializes a new instance of the RenderThumbnail class.
        /// </summary>
        /// <param name="plugin">Current plugin.</param>
        /// <param name="listView">List view to which the command target to.</param>
        public RenderThumbnail(Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
            this.Name = CommandNames.RenderThumbnail;
            this.Caption = Resources.Commands_RenderThumbnails;
        }

        #region / / / / / / / / Executions / / / / / / / / /

        public override void Execute()
        {
            // State is recomputed so that a stale Enabled cannot start a render with nothing
            // renderable selected.
            this.UpdateState(false);
            if (this.Enabled == false || this.MainForm == null || this.MainForm.IsDisposed || this.ListView?.TreeView == null)
            {
                return;
            }

            //  Clear the selection
            if (AppSDK.IsSelectionLocked())
            {
                // When the scene selection is locked, this script toggles the lock off and clears
                // the selection before rendering starts.
                MaxLayers.Maxscript.ExecuteMaxscriptCommand("max spacebar;clearSelection();");
            }

            // A true result cancels the whole render block, but the refresh and OnAfterRender at
            // the end still run.
            var canceled = MaxScript.OnBeforeRender(this.MainForm);

            if (canceled == false)
            {
                MaxNotifications.Instance.Pause();
                // The previous quiet-mode value is kept so it can be restored afterwards rather
                // than forced off.
                var isMaxQuiet = MaxScript.SetQuietMode(true);
                this.MainForm.Enabled = false;

                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                System.Windows.Forms.Cursor.Show();

                List<string> images = new List<string>();
                List<string> models = new List<string>();
                List<ListViewItem> materials = new List<ListViewItem>();
                StringBuilder iesScripts = new StringBuilder(), modelScripts = new StringBuilder(), materialScripts = new StringBuilder();

                // Items are sorted by the filters; an item matching IES is not also tested as a
                // model, and items matching neither are left for the material pass.
                foreach (int selectedItem in this.ListView.SelectedIndices)
                {
                    var item = this.ListView.Items[selectedItem] as ListItemBase;
                    if (item == null)
                    {
                        continue;
                    }

                    if (ItemsFilter.FilterItem(AssetCategory.IES, item))
                    {
                        images.Add(item.Name);
                    }
                    else if (ItemsFilter.FilterItem(AssetCategory.Model, item))
                    {
                        models.Add(item.Name);
                    }
                }

                // Each OnStartRender call appends its script text to the StringBuilder passed by
                // ref; a cancel from the IES pass skips both the model pass and the material pass.
                canceled = MaxScript.OnStartRender(this.MainForm, this.ListView, AssetCategory.IES, images, ref iesScripts,
                    true);
                images.Clear();
                if (canceled == false)
                {
                    canceled = MaxScript.OnStartRender(this.MainForm, this.ListView, AssetCategory.Model, models, ref modelScripts,
                        true);
                    models.Clear();
                }

                // Materials render only in material trees and only for items flagged Material or
                // Gallery.
                if (canceled == false && this.ListView.TreeView.Type == AssetCategory.Materials)
                {
                    foreach (var selectedItem in this.ListView.SelectedIndices)
                    {
                        // Items that are not MaterialListItem are skipped by the as cast rather
                        // than throwing.
                        var item = this.ListView.Items[(int)selectedItem] as MaterialListItem;
                        if (item != null &&
                            item.MaterialInfo.SuperClass.HasAnyEnum(MaterialSuperClass.Material, MaterialSuperClass.Gallery))
                        {
                            materials.Add(item);
                        }
                    }

                    canceled = MaxScript.OnStartRender(this.MainForm, this.ListView, AssetCategory.Materials, materials, ref materialScripts, true);
                }

                // Each non-empty buffer is escaped and wrapped in a MAXScript format call that
                // prints the text followed by two line breaks. Backslashes are escaped first, so
                // the backslashes added for quotes are not doubled again; for example C:\a "b"
                // becomes C:\\a \"b\".
                var scripts = new StringBuilder();
                if (iesScripts.Length > 0)
                {
                    scripts.AppendFormat("(format \"%\n\n\" \"{0}\");", iesScripts.ToString().Replace("\\", "\\\\").Replace("\"", "\\\""));
                }

                if (modelScripts.Length > 0)
                {
                    scripts.AppendFormat("(format \"%\n\n\" \"{0}\");", modelScripts.ToString().Replace("\\", "\\\\").Replace("\"", "\\\""));
                }

                if (materialScripts.Length > 0)
                {
                    scripts.AppendFormat("(format \"%\n\n\" \"{0}\");", materialScripts.ToString().Replace("\\", "\\\\").Replace("\"", "\\\""));
                }

                // Nothing is sent to 3ds Max when all three passes produced no text.
                if (scripts.Length > 0)
                {
                    Maxscript.ExecuteMaxscriptCommand(scripts.ToString());
                }

                scripts.Clear();
                iesScripts.Clear();
                modelScripts.Clear();
                materialScripts.Clear();

                // The form is re-enabled and notifications resumed only when the form still
                // exists, while quiet mode is restored either way.
                if (this.MainForm != null && this.MainForm.IsDisposed == false)
                {
                    this.MainForm.Enabled = true;
                    MaxNotifications.Instance.Resume();
                }

                MaxScript.SetQuietMode(isMaxQuiet);
            }

            // The sleeps around DoEvents let pending window messages be processed before the list
            // is invalidated and repainted.
            Thread.Sleep(100);
            Application.DoEvents();
            Thread.Sleep(100);
            this.ListView.Invalidate();
            this.ListView.Refresh();

            // Runs on every path past the first guard, including a cancel at OnBeforeRender.
            MaxScript.OnAfterRender(this.MainForm);
        }

        /// <summary>
        /// Checks if item is considered renderable.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>Is renderable.</returns>
        internal static bool IsRenderableItem(ListItemBase item)
        {
            if (item == null)
            {
                return false;
            }
            
            // A model counts as renderable when no proxy class is registered for its name or when
            // its proxy class is renderable. A model with a non-renderable proxy falls through to
            // the MaterialListItem test.
            if (ItemsFilter.FilterItem(AssetCategory.Model, item))
            {
                var proxy = PluginManager.Proxy.GetProxyClass(item.Name);
                if (proxy == null || PluginManager.Proxy.IsRenderable(proxy))
                {
                    return true;
                }
            }

            return item is MaterialListItem;
        }

        #endregion Executions

        /// <summary>
        /// Update the menu item state.
        /// </summary>
        /// <param name="fastLook">[Optional] Apply reduced checking.</param>
        public override void UpdateState(bool fastLook = false)
        {
            if (this.ListView == null)
            {
                this.Enabled = false;
                return;
            }

            // An empty selection, or a current node that is a SceneMaterialFolder, disables the
            // command before any item is inspected.
            if (this.ListView.SelectedIndices.Count == 0 || this.ListView.CurrentNode is SceneMaterialFolder)
            {
                this.Enabled = false;
                return;
            }

            // The command is enabled as soon as one selected item is renderable; the remaining
            // items are not checked.
            this.Enabled = this.ListView.SelectedShellItems.FirstOrDefault(itm => IsRenderableItem(itm)) != null;
        }
    }
}
