/*
 * Renders thumbnails for the items selected in a shell list, on top of a small base that ties
 * EditCommand to a ShellListView. Execute calls a before-render hook and, unless that hook reports
 * the work as done, pauses notifications, sets the thumbnail-creating flag, and disables the form.
 * It then renders max files, other filtered items and material libraries in turn, stopping once a
 * pass reports it has already run. Non-empty results are printed with a MaxScript format call,
 * then the form, notifications and flag are restored, and the after-render hook always runs.
 */
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Classes.Extensions;
using Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Plugins.Render;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Assets.Properties;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Forms;
    using Prinotix.MaxBindings;
    using Prinotix.MaxBindings.Plugin;
    using Prinotix.MaxOps;
    using Prinotix.Resources.Forms.MessageBox;

    using ManagedServices;

    internal class RenderThumbnail : ShellListItemCommand
    {
        public RenderThumbnail(Prinotix.Product.Plugin plugin, ShellListView listView):base(plugin, listView)
        {
        }

        public override void Execute()
        {
            UpdateState();
            // Nothing happens without an enabled state, a live form and a tree behind the list.
            if (!Enabled || MainForm == null || MainForm.IsDisposed || ListView == null || ListView.TreeView == null)
            {
                return;
            }

            // Unlocks a locked selection and clears it before rendering.
            if (AppSDK.IsSelectionLocked())
            {
                MaxscriptSDK.ExecuteMaxscriptCommand("max spacebar;clearSelection();");
            }
            
            // True from the before-render hook skips the whole block below, but OnAfterRender
            // still runs.
            var isAlreadyExecuted = MaxScript.OnBeforeRender(MainForm);

            if (!isAlreadyExecuted)
            {
                MaxNotifications.Instance.Pause();
                // The previous value of the isThumbnailCreating flag is kept in isOk and written
                // back once rendering ends.
                var isOk = MaxScript.OnMaxScriptCommand<bool>(MainForm, MaxOps.MaxScriptCommands.isThumbnailCreating, true);
                MainForm.Enabled = false;
                
                Cursor.Current = Cursors.WaitCursor;
                Cursor.Show();

                var fileIds = new List<string>();
                var selectedIds = new List<string>();
                var listViewItems = new List<ListViewItem>();

                var fileResult = new StringBuilder();
                var selectedResult = new StringBuilder();
                var materialResult = new StringBuilder();

                foreach (int index in ListView.SelectedIndices)
                {
                    var shellListItem = ListView.Items[index] as ListItemBase;
                    if (shellListItem == null)
                    {
                        continue;
                    }

                    // The MaxObjects filter is tried first, so an item matching both filters goes
                    // only to fileIds; items matching neither are skipped.
                    if (ItemsFilter.FilterItem(FilterType.MaxObjects, shellListItem))
                    {
                        fileIds.Add(shellListItem.Name);
                    }
                    else if (ItemsFilter.FilterItem(FilterType.None, shellListItem))
                    {
                        selectedIds.Add(shellListItem.Name);
                    }
                }

                // Max file
                isAlreadyExecuted = MaxScript.OnStartRender(MainForm, ListView, 
                    TreeViewType.MaxObjects, fileIds, ref fileResult, false);
                fileIds.Clear();

                // Selected Items
                if (!isAlreadyExecuted)
                {
                    isAlreadyExecuted = MaxScript.OnStartRender(MainForm, ListView, TreeViewType.None, selectedIds, ref selectedResult, false);
                    selectedIds.Clear();
                }

                // Material
                if (!isAlreadyExecuted && ListView.TreeView.Type == TreeViewType.Material)
                {
                    foreach (int index in ListView.SelectedIndices)
                    {
                        var shellListItem = ListView.Items[index] as MaterialListItem;
                        if (shellListItem == null)
                        {
                            continue;
                        }
                        // Only materials whose superclass is a material library or material file
                        // are rendered.
                        if (shellListItem.MaterialInfo.SuperClass.HasAnyEnum(MaterialSuperClass.MaterialLibrary, MaterialSuperClass.MaterialFile))
                        {
                            listViewItems.Add(shellListItem);
                        }
                    }
                    isAlreadyExecuted = MaxScript.OnStartRender(MainForm, ListView, TreeViewType.Material, listViewItems, ref materialResult, false);
                }

                var thumbnailResult = new StringBuilder();
                
                if (fileResult.Length > 0)
                {
                    // Each non-empty result is placed inside a quoted MaxScript format call that
                    // prints it followed by a blank line; the text is inserted as it stands.
                    thumbnailResult.AppendFormat("(format \"%\n\n\" \"{0}\");", 
                        fileResult);
                }

                if (selectedResult.Length > 0)
                {
                    thumbnailResult.AppendFormat("(format \"%\n\n\" \"{0}\");", 
                        selectedResult);
                }

                if (materialResult.Length > 0)
                {
                    thumbnailResult.AppendFormat("(format \"%\n\n\" \"{0}\");",
                        materialResult);
                }

                if (thumbnailResult.Length > 0)
                {
                    MaxscriptSDK.ExecuteMaxscriptCommand(thumbnailResult.ToString());
                }

                thumbnailResult.Clear();
                fileResult.Clear();
                selectedResult.Clear();
                materialResult.Clear();
            
                // When the form has been disposed, it is not re-enabled and notifications are not
                // resumed.
                if ((MainForm != null) && (!MainForm.IsDisposed))
                {
                    MainForm.Enabled = true;
                    MaxNotifications.Instance.Resume();
                }

                MaxScript.OnMaxScriptCommand<bool>(MainForm, MaxOps.MaxScriptCommands.isThumbnailCreating, isOk);
            }

            MaxScript.OnAfterRender(MainForm);
        }

        /// <summary>
        /// Null is not renderable. Other items pass when they have no proxy class or a renderable
        /// one; otherwise only max-object items and material items count.
        /// </summary>
        internal static bool IsRenderableItem(ListItemBase item)
        {
            if (item == null)
            {
                return false;
            }
            if (ItemsFilter.FilterItem(FilterType.None, item))
            {
                var proxy = PluginManager.Proxy.GetProxyClass(item.Name);

                if (proxy == null || PluginManager.Proxy.IsRenderable(proxy))
                {
                    return true;
                }
            }
            return ItemsFilter.FilterItem(FilterType.MaxObjects, item) || item is MaterialListItem;
        }

        public override void UpdateState()
        {
            if (ListView.SelectedIndices.Count == 0)
            {
                Enabled = false;
                return;
            }
            // Enabled as soon as any selected shell item is renderable.
            Enabled = ListView.SelectedShellItems.FirstOrDefault(itm => IsRenderableItem(itm)) != null;
        }
    }

    /// <summary>
    /// Binds an EditCommand to a ShellListView and exposes it under a typed field. The command is
    /// enabled for any selection, and unlike ListItemCommand it does not check LabelEdit.
    /// </summary>
    internal abstract class ShellListItemCommand : EditCommand
    {
        protected readonly ShellListView ListView;

        protected ShellListItemCommand(Prinotix.Product.Plugin plugin, ShellListView listView)
            :base(plugin, listView)
        {
            ListView = listView;
        }

        public override void UpdateState()
        {
            Enabled = IsEnable();
        }

        protected virtual bool IsEnable()
        {
            return (ListView.SelectedIndices.Count > 0);
        }        
    }
}
