/*
 * Builds and drives the right-click menu of a shell list view. The constructor creates every item
 * through InitializeComponent and hooks the opening events. AddMenuCommands then binds each item
 * to a command object for one plugin and attaches the strip to the parent control. Three submenus
 * are filled at runtime. The export list holds renderer proxies and MAXScript exporters, and it is
 * built the first time it opens. The custom-script list is rebuilt on each opening from the user
 * scripts that match the current tree view type. The explorer submenu is filled by subscribers of
 * WindowsExploreMenuOpening. These handlers share _currentList and the plugin stored in the export
 * item's Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Models;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using ToolStripRenderer = Prinotix.Forms.ToolStripRenderer;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    /// <summary>
    /// Context menu for a shell list view in the asset browser. Each item is bound to a command
    /// object in AddMenuCommands, so the menu does nothing until that method has run.
    /// </summary>
    public sealed class ExplorerMenu : CommandsContextMenu
    {
        /// <summary>
        /// Supplies the user script list and its persistence. It is also handed to CustomMenuForm
        /// so that the form edits the same scripts this menu lists.
        /// </summary>
        private readonly UserCustomizeInterface _customizeInterface;
        /// <summary>
        /// The list view given to AddMenuCommands. The custom-menu handlers read its TreeView type,
        /// and it is passed on in MenuEventArgs.
        /// </summary>
        private ShellListView _currentList;

        private IContainer components;
        /// <summary>
        /// The top-level strip. Menu returns it, and AddMenuCommands assigns it to the parent
        /// control.
        /// </summary>
        private ContextMenuStripEx contextMenu;
        private ToolStripMenuItemWithCommand renameToolStripMenuItem;
        private ToolStripMenuItemWithCommand Copy;
        private ToolStripMenuItemWithCommand cutToolStripMenuItem;
        private ToolStripMenuItemWithCommand pasteToolStripMenuItem;
        private ToolStripMenuItemWithCommand saveMaterialsFromSelectionToolStripMenuItem;
        private ToolStripMenuItemWithCommand replaceMaterialToolStripMenuItem;
        private ToolStripMenuItemWithCommand deleteFileToolStripMenuItem;
        private ToolStripMenuItemWithCommand addToFavoritiesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItemWithCommand openInDefaultApplicationToolStripMenuItem;
        private ToolStripMenuItemWithCommand openMaxFileInMaterialMapBrowserToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItemWithCommand viewImageToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItemWithCommand selectObjectsToolStripMenuItem;
        private ToolStripMenuItemWithCommand replaceSelectionToolStripMenuItem;
        private ToolStripMenuItemWithCommand mergeToolStripMenuItem;
        private ToolStripMenuItemWithCommand exportToolStripMenuItem;
        /// <summary>
        /// Holds the two merge variants. Its Opening is routed through DropDownOpening, so it stays
        /// shut while the Merge item is disabled.
        /// </summary>
        private ContextMenuStrip mergeMenu;
        private ToolStripMenuItemWithCommand mergeWithDefault3dsMaxDialogToolStripMenuItem;
        private ToolStripMenuItemWithCommand mergeAsXRefSceneToolStripMenuItem;
        private ToolStripMenuItemWithCommand assignToSelectionToolStripMenuItem;
        private ToolStripMenuItem customMenuToolStripMenuItem;
        /// <summary>
        /// The dropdown of the custom menu item. Its contents are replaced on each opening, apart
        /// from the reused add item.
        /// </summary>
        private ContextMenuStripEx userCustomDropDown;
        /// <summary>
        /// Kept as a field so the same instance can be re-added after the dropdown is cleared.
        /// </summary>
        private ToolStripMenuItem userAddCustomMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItemWithCommand thumbnailToolStripMenuItem;
        private ToolStripMenuItemWithCommand manageAssetFilesMenuItem;
        /// <summary>
        /// Holds render, batch add and settings. Its OwnerItem is set explicitly so DropDownOpening
        /// can read the Enabled state of the thumbnail item.
        /// </summary>
        private ContextMenuStrip thumbnailMenu;
        private ToolStripMenuItemWithCommand renderThumbnailToolStripMenuItem;
        private ToolStripMenuItemWithCommand addtoBatchRenderRelink;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItemWithCommand windowsExplorerMenuToolStripMenuItem;
        /// <summary>
        /// A 1-by-0 placeholder that makes the explorer item show a submenu arrow before any
        /// subscriber has filled the submenu.
        /// </summary>
        private ToolStripMenuItem emptyMenuToolStripMenuItem;
        /// <summary>
        /// The export submenu's placeholder, sized 1 by 0 like the explorer one, so it takes almost
        /// no space.
        /// </summary>
        private ToolStripMenuItem emptyMenuToolStripMenuItem2;
        private ToolStripMenuItemWithCommand RevealinWindowsExplorerMenuItem;
        private ToolStripMenuItemWithCommand browseInPMExplorerToolStripMenuItem;
        private ToolStripSeparator separatorExitMenuItem;
        private ToolStripMenuItemWithCommand hideMenuItem;
        private ToolStripMenuItemWithCommand exitMenuItem;


        // This is a constructor for your custom menu class.
        public ExplorerMenu(UserCustomizeInterface customizeInterface)
        {
            _customizeInterface = customizeInterface;
            InitializeComponent();

            // Menu is contextMenu, so these handlers hang off the strip built by
            // InitializeComponent. That call must come first, or Menu is still null here.
            Menu.Opening += ContextMenuOpening;
            // Both handlers are inherited from CommandsContextMenu and attach to the same strip
            // that Menu returns.
            Menu.Opened += ContextMenuOpened;

            // Both submenus are cancelled while their owner item is disabled, so a disabled Merge
            // or Thumbnail entry never shows its children.
            mergeMenu.Opening += DropDownOpening;
            thumbnailMenu.Opening += DropDownOpening;

            userAddCustomMenuItem.Click += userAddCustomMenuItem_EditClick;
            // Subscribing to DropDownOpening means the script list is recomputed just before it is
            // shown, so changes made by CustomMenuForm appear on the next opening.
            customMenuToolStripMenuItem.DropDownOpening += customMenuToolStripMenuItem_DropDownOpening;

            // Uses Opened rather than Opening, so subscribers fill a submenu that is already
            // displayed.
            windowsExplorerMenuToolStripMenuItem.DropDownOpened += windowsExplore_DropDownOpened;
        }

        /// <summary>
        /// Binds every item to a command for this plugin and parent, and makes this menu the
        /// parent's context menu. The custom-script and explorer handlers read _currentList, which
        /// is only set here and stays null when parent is not a ShellListView.
        /// </summary>
        public override void AddMenuCommands(Plugin plugin, Control parent)
        {
            // Looked up per plugin. RenderThumbnailSettings later reads Paths.Root from it to find
            // its script file.
            CommonProperties = Settings.CommonProperties.GetProperty(plugin);
            _currentList = parent as ShellListView;


            // Assigning the strip here is what makes right-clicking the parent show this menu.
            parent.ContextMenuStrip = Menu;
            #region * 组1 *

            // Rename and Delete take the parent as a plain Control. Most later commands take
            // parent as ShellListView instead, which is null for any other control.
            renameToolStripMenuItem.AddCommand(new Rename(plugin, parent, CommandNames.Rename), true);
            deleteFileToolStripMenuItem.AddCommand(new Delete(plugin, parent, CommandNames.Unknown), true);

            #endregion

            #region * 组2 *

            // Cut and Paste are built the same way as Copy, each from the plugin, the parent and
            // CommandNames.Unknown.
            Copy.AddCommand(new Copy(plugin, parent, CommandNames.Unknown), true);
            cutToolStripMenuItem.AddCommand(new Cut(plugin, parent, CommandNames.Unknown), true);
            pasteToolStripMenuItem.AddCommand(new Paste(plugin, parent, CommandNames.Unknown), true);

            saveMaterialsFromSelectionToolStripMenuItem.AddCommand(new SaveMatFromSelection(plugin, parent as ShellListView), false);
            replaceMaterialToolStripMenuItem.AddCommand(new ReplaceMat(plugin, parent as ShellListView), false);

            addToFavoritiesToolStripMenuItem.AddCommand(new AddToFavorities(plugin, parent as ShellListView), true);

            #endregion

            #region * 组3 *

            openInDefaultApplicationToolStripMenuItem.AddCommand(new OpenInDefaultApplication(plugin, parent as ShellListView), true);
            // Receives the parent unconverted, like AddtoBatchRenderRelink and the two Windows
            // Explorer commands below.
            openMaxFileInMaterialMapBrowserToolStripMenuItem.AddCommand(new OpeninMaterialMapBrowser(plugin, parent), false);

            #endregion

            #region * 组4 *

            viewImageToolStripMenuItem.AddCommand(new ViewImage(plugin, parent as ShellListView), false);

            #endregion

            #region * 组5 *

            selectObjectsToolStripMenuItem.AddCommand(new SelectDependencyObjects(plugin, parent as ShellListView), false);
            replaceSelectionToolStripMenuItem.AddCommand(new ReplaceSelection(plugin, parent as ShellListView), true);

            mergeToolStripMenuItem.AddCommand(new MergeMenuItem(plugin, parent as ShellListView), false);
            // exportMenu_ItemClicked does not use this instance directly. It fetches a command
            // through CommandManager by plugin and CommandNames.ExportModels.
            exportToolStripMenuItem.AddCommand(new ExportModels(plugin, parent as ShellListView), true);
            // exportMenu_ItemClicked reads the plugin back from this Tag to look up the
            // ExportModels command.
            exportToolStripMenuItem.Tag = plugin;
            // The submenu is built lazily by this handler rather than here, so the MAXScript
            // exporter queries run only when the user opens it.
            exportToolStripMenuItem.DropDownOpening += exportToolStripMenuItem_DropDownOpening;

            mergeWithDefault3dsMaxDialogToolStripMenuItem.AddCommand(new Merge(plugin, parent as ShellListView), false);
            mergeAsXRefSceneToolStripMenuItem.AddCommand(new MergeXref(plugin, parent as ShellListView), false);

            assignToSelectionToolStripMenuItem.AddCommand(new AssignToSelection(plugin, parent as ShellListView), true);

            #endregion

            #region * 管理资源文件 *
            // A named local is used only for readability; the command is bound the same way as the
            // others.
            ManageAssetFiles manageAssetFilesCommand = new ManageAssetFiles(plugin, parent as ShellListView);
            this.manageAssetFilesMenuItem.AddCommand(manageAssetFilesCommand, true);
            #endregion

            #region * 组6 *

            #region * 预览菜单 *

            thumbnailToolStripMenuItem.AddCommand(new ThumbnailMenuItem(plugin, parent as ShellListView), false);

            #endregion

            #region *缩略图菜单*
            renderThumbnailToolStripMenuItem.AddCommand(new RenderThumbnail(plugin, parent as ShellListView), false);
            addtoBatchRenderRelink.AddCommand(new AddtoBatchRenderRelink(plugin, parent), false);
            // The settings entry has no command object. Its click runs MAXScript directly.
            settingsToolStripMenuItem.Click += RenderThumbnailSettings;
            #endregion
            #endregion

            #region * 组7 *

            // This item gets a command and also the DropDownOpened handler hooked in the
            // constructor.
            windowsExplorerMenuToolStripMenuItem.AddCommand(new WindowsExplorerMenu(plugin, parent), true);
            RevealinWindowsExplorerMenuItem.AddCommand(new BrowseInWindowsExplorer(plugin, parent), false);
            browseInPMExplorerToolStripMenuItem.AddCommand(new BrowseInPmExplorer(plugin, parent as ShellListView), false);
            // FindForm returns null when parent is not yet placed on a form, so call this after
            // the control is sited.
            hideMenuItem.AddCommand(new HideApplication(plugin, parent.FindForm(), contextMenu), false);
            // Hide and Exit both receive the owning form and the top-level strip.
            exitMenuItem.AddCommand(new ExitApplication(plugin, parent.FindForm(), contextMenu), false);

            #endregion
        }

        private void exportToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // At design time the export submenu holds a single placeholder item so that the arrow
            // appears. Once a real list has replaced it, the count is above one and the list is
            // not rebuilt. If no renderer or exporter qualifies, the new list is empty and is
            // rebuilt on every opening.
            if (exportToolStripMenuItem.DropDownItems.Count > 1)
                return;

            // The exporter count comes from MAXScript each time the list is built. Exporters added
            // later only appear in a list that is rebuilt.
            int m = MaxScript.OnExecuteMaxScript<int>("exporterPlugin.classes.Count", Plugin.None);
            // A fresh strip is created for each build and replaces the design-time dropdown, along
            // with its placeholder, further down.
            var dropDown = new ContextMenuStrip();
            foreach (global::Prinotix.MaxBindings.Plugin.Renderer renderer in global::Prinotix.MaxBindings.Plugin.PluginManager.Instance.Renderers)
            {

                // Only top-level, creatable renderers whose proxy can be created and can generate
                // output are offered. Their Tag is the proxy object.
                if (renderer.IsCreatable && renderer.Proxy != null && !global::Prinotix.MaxBindings.Plugin.PluginManager.Renderer.HasParent(renderer) && renderer.Proxy.IsCreatable && renderer.Proxy.CanGenerate)
                {
                    // Add(string) returns the new ToolStripItem, so the Tag can be attached
                    // straight away.
                    var item = dropDown.Items.Add(renderer.Proxy.DisplayName);
                    item.Tag = renderer.Proxy;
                }
            }

            // The separator goes between renderer proxies and exporters only when at least one
            // proxy was listed.
            if (dropDown.Items.Count > 0)
            {
                dropDown.Items.Add(new ToolStripSeparator());
            }

            for (int i = 0; i < m; i++)
            {
                // MAXScript arrays are 1-based, so loop index 0 asks for classes[1]. That 1-based
                // index is stored as the Tag.
                int index = i + 1;
                // One MAXScript round trip is made per exporter. For example, with m = 3 the names
                // are read from classes[1], classes[2] and classes[3].
                string val = MaxScript.OnExecuteMaxScript<string>(string.Format("exporterPlugin.classes[{0}].LocalizedName", index), Plugin.None);

                var item = dropDown.Items.Add(val);
                item.Tag = index;
            }

            // Example: two qualifying renderers plus three exporters give 2 + 1 separator + 3 = 6
            // items. Later openings then see a count above one and keep this list.
            exportToolStripMenuItem.DropDown = dropDown;
            // The click handler is attached to the new strip, not to the item, so each entry
            // reaches exportMenu_ItemClicked with its own Tag.
            dropDown.ItemClicked += exportMenu_ItemClicked;
            // Theme colors are applied here because this strip is created at runtime and never
            // went through InitializeComponent.
            ColorTheme.UpdateContextMenuColor(dropDown);
        }

        void exportMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Separators and other untagged entries carry no Tag and are ignored. Execute
            // therefore receives either a renderer proxy or a 1-based exporter index.
            if (e.ClickedItem == null || e.ClickedItem.Tag == null)
                return;

            // The menu is closed before the export runs, so it is not left open over any dialog
            // the export shows.
            contextMenu.Close();

            // The plugin comes from the Tag set in AddMenuCommands. The as-cast yields null when
            // the registered command is not an ExportModels, and nothing runs.
            ExportModels command = CommandManager.GetCommand((Plugin)this.exportToolStripMenuItem.Tag, CommandNames.ExportModels) as ExportModels;
            if (command != null)
            {
                // Execute receives the Tag object unchanged: a renderer proxy for entries above
                // the separator, a boxed int for exporter entries.
                command.Execute(e.ClickedItem.Tag);
            }
        }

        /// <summary>
        /// Click handler for the thumbnail submenu's settings entry. It runs two MAXScript steps in
        /// a fixed order.
        /// </summary>
        private void RenderThumbnailSettings(object sender, EventArgs e)
        {
            // The script file must be started first because it defines BatchToolPreferences, which
            // the next call uses.
            MaxScript.OnStartScriptFile(AssetPath.Combine(CommonProperties.Paths.Root, "BatchToolPreferences.mse"), Plugin.None, true);
            MaxScript.OnExecuteMaxScript("BatchToolPreferences.BathRendSettings()", Plugin.None, true);
        }

        /// <summary>
        /// Rebuilds the custom-script dropdown each time it opens. On the first opening it holds
        /// only the add item from InitializeComponent, so the count is 1 and nothing is cleared.
        /// </summary>
        private void customMenuToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Items are cleared only when scripts were listed last time. This also removes the add
            // item and the separator, and both are re-added below.
            if (customMenuToolStripMenuItem.DropDown.Items.Count > 1)
                customMenuToolStripMenuItem.DropDown.Items.Clear();

            // With no tree view there is no type to match. The dropdown is then left empty or
            // holds only the add item.
            if (_currentList.TreeView == null)
                return;

            // Every registered script is checked against the current view type, so scripts from
            // other views stay out of this list.
            foreach (Forms.InterfaceElement userScript in _customizeInterface.InterfaceElements)
            {
                // A script is listed only for views whose type is in its Category, and only while
                // its file exists on disk.
                if (userScript.Category.Contains(_currentList.TreeView.Type) && FileEx.Exists(userScript.Path))
                {
                    var item = new ToolStripButtonsMenuItem(userScript.DisplayText, true, true)
                                   {Tag = userScript};
                    // All three handlers recover the InterfaceElement from Tag. Edit and remove
                    // close the menu before acting.
                    item.EditClick += item_EditClick;
                    item.RemoveClick += item_RemoveClick;
                    item.Click += StartUserScript;

                    // Each match goes in at the top, so scripts appear in reverse order of
                    // InterfaceElements, and the add item stays last.
                    customMenuToolStripMenuItem.DropDown.Items.Insert(0, item);

                }
            }

            // After a Clear the add item is gone and is appended again here. When nothing was
            // cleared it is still present, so this check prevents a duplicate.
            if (!customMenuToolStripMenuItem.DropDown.Items.Contains(userAddCustomMenuItem))
            {
                customMenuToolStripMenuItem.DropDown.Items.Add(userAddCustomMenuItem);
            }


            // With at least one script listed, the separator goes just above the add item.
            // Example: three scripts plus the add item gives a count of 4, so the separator is
            // inserted at index 3.
            if (customMenuToolStripMenuItem.DropDown.Items.Count > 1)
            {
                customMenuToolStripMenuItem.DropDown.Items.Insert(customMenuToolStripMenuItem.DropDown.Items.Count - 1, new ToolStripSeparator());
            }

            // Reapplies theme colors because new items and separators were just inserted.
            ColorTheme.UpdateContextMenuColor(customMenuToolStripMenuItem.DropDown);
        }

        /// <summary>
        /// Removes the clicked script from the current view type only. The change shows the next
        /// time the dropdown is rebuilt.
        /// </summary>
        private void item_RemoveClick(object sender, EventArgs e)
        {

            ToolStripButtonsMenuItem item = sender as ToolStripButtonsMenuItem;
            // The menu closes even when the sender is not a script item.
            contextMenu.Close();
            if (item == null || item.Tag == null)
                return;

            var ui = (InterfaceElement)item.Tag;
            // Category is copied into a List because an array cannot shrink. The trimmed list is
            // then written back as a new array.
            var types = new List<TreeViewType>(ui.Category);

            // Only the current view type is removed from Category. The script stays listed for its
            // other view types, and the change is persisted.
            if (_currentList.TreeView != null)
            {
                // List.Remove drops only the first matching entry. If the type is absent, nothing
                // changes, but the scripts are still saved.
                types.Remove(_currentList.TreeView.Type);
                ui.Category = types.ToArray();
                _customizeInterface.SaveUserScripts();
            }
        }

        /// <summary>
        /// Opens the script's file through MAXScript's edit command.
        /// </summary>
        private void item_EditClick(object sender, EventArgs e)
        {

            ToolStripButtonsMenuItem item = sender as ToolStripButtonsMenuItem;
            contextMenu.Close();
            if (item == null || item.Tag == null)
                return;

            var ui = (InterfaceElement)item.Tag;
            // The path is escaped for a MAXScript string literal, and the try/catch stops a
            // failing edit from raising a script error.
            MaxScript.OnExecuteMaxScript(string.Format("try (edit (\"{0}\"))catch()", MaxScript.GetSafePath(ui.Path)), Plugin.None, true);
        }

        /// <summary>
        /// Runs the clicked script file through MAXScript. Entries without an InterfaceElement Tag
        /// are ignored.
        /// </summary>
        private void StartUserScript(object sender, EventArgs e)
        {
            ToolStripButtonsMenuItem item = sender as ToolStripButtonsMenuItem;
            if (item == null || item.Tag == null)
                return;

            var ui = (InterfaceElement)item.Tag;
            MaxScript.OnStartScriptFile(ui.Path, Plugin.None, false);
        }

        /// <summary>
        /// Opens CustomMenuForm for the current tree view type. Nothing happens when there is no
        /// tree view or the list is not on a form.
        /// </summary>
        private void userAddCustomMenuItem_EditClick(object sender, EventArgs e)
        {
            var form = _currentList.FindForm();
            if (_currentList.TreeView != null && form != null)
            {
                // The form is scoped to one view type, so the scripts it adds belong to the view
                // the menu was opened from.
                var cmd = new CustomMenuForm(_customizeInterface, _currentList.TreeView.Type);
                // Show is modeless, so the owning form is disabled to keep input away from it
                // while the custom menu form is open.
                form.Enabled = false;
                cmd.Show(form);
            }

        }

        /// <summary>
        /// Returns the strip built in InitializeComponent. The constructor therefore reads it only
        /// after that call.
        /// </summary>
        public override ContextMenuStrip Menu
        {
            get { return contextMenu; }
        }

        /// <summary>
        /// Lets the owner fill the explorer submenu. It is raised from
        /// windowsExplore_DropDownOpened with the dropdown as sender.
        /// </summary>
        public event EventHandler<MenuEventArgs> WindowsExploreMenuOpening;

        private void windowsExplore_DropDownOpened(object sender, EventArgs e)
        {
            // Without subscribers the submenu keeps only its near-invisible placeholder.
            if (WindowsExploreMenuOpening != null)
            {
                // Subscribers receive the submenu itself as sender, so they can fill it with the
                // shell's own items for the current list.
                var item = ((ToolStripMenuItemWithCommand)sender).DropDown;
                WindowsExploreMenuOpening(item, new MenuEventArgs(_currentList));
            }
        }



        /// <summary>
        /// Carries the list view the menu belongs to. Parent is null when AddMenuCommands was given
        /// a control other than a ShellListView.
        /// </summary>
        public class MenuEventArgs : EventArgs
        {
            public MenuEventArgs(Control parent)
            {
                Parent = parent;
            }
            public Control Parent { get; private set; }
        }

        /// <summary>
        /// The submenu stays closed while its owner item is disabled. The thumbnail item starts
        /// disabled in InitializeComponent.
        /// </summary>
        private void DropDownOpening(object sender, CancelEventArgs e)
        {
            var dropDown = sender as ToolStripDropDown;
            if (dropDown != null && dropDown.OwnerItem != null)
            {
                // Example: thumbnailToolStripMenuItem starts with Enabled = false, so Cancel is
                // true and thumbnailMenu stays shut until the item is enabled.
                e.Cancel = !dropDown.OwnerItem.Enabled;
            }
        }

        /// <summary>
        /// components owns contextMenu, mergeMenu and thumbnailMenu. userCustomDropDown is created
        /// without it and is not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The disposing check keeps managed components from being touched during finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every item and submenu. The AddRange order fixes the on-screen order of the menu.
        /// Layout is suspended while items are added and resumed at the end. The doubled ampersand
        /// in two texts displays a single literal ampersand instead of marking a mnemonic. Manage
        /// asset files starts hidden and disabled, and thumbnail starts disabled. The explorer
        /// dropdown is capped at width 1 with 0.1 opacity.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            contextMenu = new ContextMenuStripEx(components);
            renameToolStripMenuItem = new ToolStripMenuItemWithCommand();
            Copy = new ToolStripMenuItemWithCommand();
            cutToolStripMenuItem = new ToolStripMenuItemWithCommand();
            pasteToolStripMenuItem = new ToolStripMenuItemWithCommand();
            saveMaterialsFromSelectionToolStripMenuItem = new ToolStripMenuItemWithCommand();
            replaceMaterialToolStripMenuItem = new ToolStripMenuItemWithCommand();
            deleteFileToolStripMenuItem = new ToolStripMenuItemWithCommand();
            addToFavoritiesToolStripMenuItem = new ToolStripMenuItemWithCommand();
            toolStripSeparator1 = new ToolStripSeparator();
            openInDefaultApplicationToolStripMenuItem = new ToolStripMenuItemWithCommand();
            openMaxFileInMaterialMapBrowserToolStripMenuItem = new ToolStripMenuItemWithCommand();
            toolStripSeparator2 = new ToolStripSeparator();
            viewImageToolStripMenuItem = new ToolStripMenuItemWithCommand();
            toolStripSeparator3 = new ToolStripSeparator();
            selectObjectsToolStripMenuItem = new ToolStripMenuItemWithCommand();
            replaceSelectionToolStripMenuItem = new ToolStripMenuItemWithCommand();
            mergeToolStripMenuItem = new ToolStripMenuItemWithCommand();
            exportToolStripMenuItem = new ToolStripMenuItemWithCommand();
            mergeMenu = new ContextMenuStrip(components);
            userCustomDropDown = new ContextMenuStripEx();
            mergeWithDefault3dsMaxDialogToolStripMenuItem = new ToolStripMenuItemWithCommand();
            mergeAsXRefSceneToolStripMenuItem = new ToolStripMenuItemWithCommand();
            assignToSelectionToolStripMenuItem = new ToolStripMenuItemWithCommand();
            customMenuToolStripMenuItem = new ToolStripMenuItem();
            userAddCustomMenuItem = new ToolStripMenuItem();
            toolStripSeparator4 = new ToolStripSeparator();
            thumbnailToolStripMenuItem = new ToolStripMenuItemWithCommand();
            manageAssetFilesMenuItem = new ToolStripMenuItemWithCommand();
            thumbnailMenu = new ContextMenuStrip(components);
            renderThumbnailToolStripMenuItem = new ToolStripMenuItemWithCommand();
            addtoBatchRenderRelink = new ToolStripMenuItemWithCommand();
            toolStripSeparator7 = new ToolStripSeparator();
            settingsToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator5 = new ToolStripSeparator();
            windowsExplorerMenuToolStripMenuItem = new ToolStripMenuItemWithCommand();
            emptyMenuToolStripMenuItem = new ToolStripMenuItem();
            emptyMenuToolStripMenuItem2 = new ToolStripMenuItem();
            RevealinWindowsExplorerMenuItem = new ToolStripMenuItemWithCommand();
            browseInPMExplorerToolStripMenuItem = new ToolStripMenuItemWithCommand();
            separatorExitMenuItem = new ToolStripSeparator();
            hideMenuItem = new ToolStripMenuItemWithCommand();
            exitMenuItem = new ToolStripMenuItemWithCommand();
            contextMenu.SuspendLayout();
            mergeMenu.SuspendLayout();
            thumbnailMenu.SuspendLayout();
            SuspendLayout();

            // contextMenu
            contextMenu.Items.AddRange(new ToolStripItem[]
            {
                renameToolStripMenuItem,
                Copy,
                cutToolStripMenuItem,
                pasteToolStripMenuItem,
                saveMaterialsFromSelectionToolStripMenuItem,
                replaceMaterialToolStripMenuItem,
                deleteFileToolStripMenuItem,
                addToFavoritiesToolStripMenuItem,
                toolStripSeparator1,
                openInDefaultApplicationToolStripMenuItem,
                openMaxFileInMaterialMapBrowserToolStripMenuItem,
                toolStripSeparator2,
                viewImageToolStripMenuItem,
                toolStripSeparator3,
                selectObjectsToolStripMenuItem,
                replaceSelectionToolStripMenuItem,
                mergeToolStripMenuItem,
                exportToolStripMenuItem,
                assignToSelectionToolStripMenuItem,
                customMenuToolStripMenuItem,
                toolStripSeparator4,
                manageAssetFilesMenuItem,
                thumbnailToolStripMenuItem,
                toolStripSeparator5,
                windowsExplorerMenuToolStripMenuItem,
                RevealinWindowsExplorerMenuItem,
                browseInPMExplorerToolStripMenuItem,
                separatorExitMenuItem,
                hideMenuItem,
                exitMenuItem
            });
            contextMenu.Name = "ExplorerContextMenu";
            contextMenu.RenderMode = ToolStripRenderMode.System;
            contextMenu.ShowImageMargin = false;
            contextMenu.Size = new Size(221, 568);

            // renameToolStripMenuItem
            renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            renameToolStripMenuItem.ShortcutKeys = Keys.F2;
            renameToolStripMenuItem.Size = new Size(220, 22);
            renameToolStripMenuItem.Text = "重命名";

            // Copy
            Copy.Name = "copyToolStripMenuItem";
            Copy.ShortcutKeys = Keys.Control | Keys.C;
            Copy.Size = new Size(220, 22);
            Copy.Text = "复制";

            // cutToolStripMenuItem
            cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            cutToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.X;
            cutToolStripMenuItem.Size = new Size(220, 22);
            cutToolStripMenuItem.Text = "剪切";

            // pasteToolStripMenuItem
            pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            pasteToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.V;
            pasteToolStripMenuItem.Size = new Size(220, 22);
            pasteToolStripMenuItem.Text = "粘贴";

            // saveMaterialsFromSelectionToolStripMenuItem
            saveMaterialsFromSelectionToolStripMenuItem.Name = "saveMaterialsFromSelectionToolStripMenuItem";
            saveMaterialsFromSelectionToolStripMenuItem.Size = new Size(220, 22);
            saveMaterialsFromSelectionToolStripMenuItem.Text = "保存选择的材质(s)";

            // replaceMaterialToolStripMenuItem
            replaceMaterialToolStripMenuItem.Name = "replaceMaterialToolStripMenuItem";
            replaceMaterialToolStripMenuItem.Size = new Size(220, 22);
            replaceMaterialToolStripMenuItem.Text = "替换材质";

            // deleteFileToolStripMenuItem
            deleteFileToolStripMenuItem.Name = "deleteFromHardDriveToolStripMenuItem";
            deleteFileToolStripMenuItem.ShortcutKeys = Keys.Delete;
            deleteFileToolStripMenuItem.Size = new Size(220, 22);
            deleteFileToolStripMenuItem.Text = "从硬盘删除";

            // addToFavoritiesToolStripMenuItem
            addToFavoritiesToolStripMenuItem.Name = "addToFavoritiesToolStripMenuItem";
            addToFavoritiesToolStripMenuItem.Size = new Size(220, 22);
            addToFavoritiesToolStripMenuItem.Text = "添加/删除收藏夹";

            // toolStripSeparator1
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(217, 6);

            // openInDefaultApplicationToolStripMenuItem
            openInDefaultApplicationToolStripMenuItem.Name = "openInDefaultApplicationToolStripMenuItem";
            openInDefaultApplicationToolStripMenuItem.Size = new Size(220, 22);
            openInDefaultApplicationToolStripMenuItem.Text = "使用关联应用程序打开";

            // openMaxFileInMaterialMapBrowserToolStripMenuItem
            openMaxFileInMaterialMapBrowserToolStripMenuItem.Name = "openMaxFileInMaterialMapBrowserToolStripMenuItem";
            openMaxFileInMaterialMapBrowserToolStripMenuItem.Size = new Size(220, 22);
            openMaxFileInMaterialMapBrowserToolStripMenuItem.Text = "在材质/贴图浏览器中打开";

            // toolStripSeparator2
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(217, 6);

            // viewImageToolStripMenuItem
            viewImageToolStripMenuItem.Name = "viewImageToolStripMenuItem";
            viewImageToolStripMenuItem.Size = new Size(220, 22);
            viewImageToolStripMenuItem.Text = "查看图像";

            // toolStripSeparator3
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new Size(217, 6);

            // selectObjectsToolStripMenuItem
            selectObjectsToolStripMenuItem.Name = "selectObjectsToolStripMenuItem";
            selectObjectsToolStripMenuItem.Size = new Size(220, 22);
            selectObjectsToolStripMenuItem.Text = "选择对象";

            // replaceSelectionToolStripMenuItem
            replaceSelectionToolStripMenuItem.Name = "replaceSelectionToolStripMenuItem";
            replaceSelectionToolStripMenuItem.ShortcutKeys = Keys.F8;
            replaceSelectionToolStripMenuItem.Size = new Size(220, 22);
            replaceSelectionToolStripMenuItem.Text = "替换选择";

            // mergeToolStripMenuItem
            mergeToolStripMenuItem.DropDown = mergeMenu;
            mergeToolStripMenuItem.Name = "mergeToolStripMenuItem";
            mergeToolStripMenuItem.Size = new Size(220, 22);
            mergeToolStripMenuItem.Text = "合并";

            // exportToolStripMenuItem
            exportToolStripMenuItem.DropDownItems.Add(emptyMenuToolStripMenuItem2);
            exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            exportToolStripMenuItem.Size = new Size(220, 22);
            exportToolStripMenuItem.Text = "导出到:";

            // mergeMenu
            mergeMenu.Items.AddRange(new ToolStripItem[]
            {
                mergeWithDefault3dsMaxDialogToolStripMenuItem,
                mergeAsXRefSceneToolStripMenuItem
            });
            mergeMenu.Name = "mergeMenu";
            mergeMenu.RenderMode = ToolStripRenderMode.System;
            mergeMenu.ShowImageMargin = false;
            mergeMenu.Size = new Size(234, 48);

            // userCustomDropDown
            userCustomDropDown.Items.Add(userAddCustomMenuItem);
            userCustomDropDown.Name = "userCustomDropDown";
            userCustomDropDown.RenderMode = ToolStripRenderMode.System;
            userCustomDropDown.ShowImageMargin = false;
            userCustomDropDown.Size = new Size(160, 48);

            // mergeWithDefault3dsMaxDialogToolStripMenuItem
            mergeWithDefault3dsMaxDialogToolStripMenuItem.Name = "mergeWithDefault3dsMaxDialogToolStripMenuItem";
            mergeWithDefault3dsMaxDialogToolStripMenuItem.Size = new Size(233, 22);
            mergeWithDefault3dsMaxDialogToolStripMenuItem.Text = "与默认3ds Max对话框合并";
            mergeWithDefault3dsMaxDialogToolStripMenuItem.TextAlign = ContentAlignment.MiddleLeft;

            // mergeAsXRefSceneToolStripMenuItem
            mergeAsXRefSceneToolStripMenuItem.Name = "mergeAsXRefSceneToolStripMenuItem";
            mergeAsXRefSceneToolStripMenuItem.Size = new Size(233, 22);
            mergeAsXRefSceneToolStripMenuItem.Text = "合并为外部参考场景";

            // assignToSelectionToolStripMenuItem
            assignToSelectionToolStripMenuItem.Name = "assignToSelectionToolStripMenuItem";
            assignToSelectionToolStripMenuItem.Size = new Size(220, 22);
            assignToSelectionToolStripMenuItem.Text = "分配给选择";

            // customMenuToolStripMenuItem
            customMenuToolStripMenuItem.DropDown = userCustomDropDown;
            customMenuToolStripMenuItem.Name = "customMenuToolStripMenuItem";
            customMenuToolStripMenuItem.Text = "自定义菜单";

            // userAddCustomMenuItem
            userAddCustomMenuItem.Name = "userAddCustomMenuItem";
            userAddCustomMenuItem.AutoSize = true;
            userAddCustomMenuItem.Size = new Size(155, 22);
            userAddCustomMenuItem.Text = "自定义菜单&&工具栏";

            // toolStripSeparator4
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new Size(217, 6);

            // thumbnailToolStripMenuItem
            thumbnailToolStripMenuItem.DropDown = thumbnailMenu;
            thumbnailToolStripMenuItem.Name = "thumbnailToolStripMenuItem";
            thumbnailToolStripMenuItem.Size = new Size(220, 22);
            thumbnailToolStripMenuItem.Text = "缩略图";
            thumbnailToolStripMenuItem.Enabled = false;

            // manageAssetFilesMenuItem
            manageAssetFilesMenuItem.Name = "manageAssetFilesMenuItem";
            manageAssetFilesMenuItem.Size = new Size(220, 22);
            manageAssetFilesMenuItem.Text = "管理资源文件";
            manageAssetFilesMenuItem.Visible = false;
            manageAssetFilesMenuItem.Enabled = false;

            // thumbnailMenu
            thumbnailMenu.Items.AddRange(new ToolStripItem[]
            {
                renderThumbnailToolStripMenuItem,
                addtoBatchRenderRelink,
                toolStripSeparator7,
                settingsToolStripMenuItem
            });
            thumbnailMenu.Name = "thumbnailMenu";
            thumbnailMenu.OwnerItem = thumbnailToolStripMenuItem;
            thumbnailMenu.RenderMode = ToolStripRenderMode.System;
            thumbnailMenu.ShowImageMargin = false;
            thumbnailMenu.Size = new Size(207, 98);

            // renderThumbnailToolStripMenuItem
            renderThumbnailToolStripMenuItem.Name = "renderThumbnailToolStripMenuItem";
            renderThumbnailToolStripMenuItem.Size = new Size(206, 22);
            renderThumbnailToolStripMenuItem.Text = "渲染缩略图";

            // addtoBatchRenderRelink
            addtoBatchRenderRelink.Name = "addToBatchRenderRelinkToolStripMenuItem";
            addtoBatchRenderRelink.Size = new Size(206, 22);
            addtoBatchRenderRelink.Text = "添加到'批量渲染&&重新链接'";

            // toolStripSeparator7
            toolStripSeparator7.Name = "toolStripSeparator7";
            toolStripSeparator7.Size = new Size(203, 6);

            // settingsToolStripMenuItem
            settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            settingsToolStripMenuItem.Size = new Size(206, 22);
            settingsToolStripMenuItem.Text = "设置";

            // toolStripSeparator5
            toolStripSeparator5.Name = "toolStripSeparator5";
            toolStripSeparator5.Size = new Size(217, 6);

            // windowsExplorerMenuToolStripMenuItem
            windowsExplorerMenuToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
            {
                emptyMenuToolStripMenuItem
            });
            windowsExplorerMenuToolStripMenuItem.Name = "windowsExplorerMenuToolStripMenuItem";
            windowsExplorerMenuToolStripMenuItem.Size = new Size(220, 22);
            windowsExplorerMenuToolStripMenuItem.Text = "Windows资源管理器菜单";
            windowsExplorerMenuToolStripMenuItem.DropDown.MaximumSize = new Size(1, 0);
            windowsExplorerMenuToolStripMenuItem.DropDown.Opacity = 0.1;

            // emptyMenuToolStripMenuItem
            emptyMenuToolStripMenuItem.Name = "emptyMenuToolStripMenuItem";
            emptyMenuToolStripMenuItem.Size = new Size(1, 0);

            // emptyMenuToolStripMenuItem2
            emptyMenuToolStripMenuItem2.Name = "emptyMenuToolStripMenuItem2";
            emptyMenuToolStripMenuItem2.Size = new Size(1, 0);

            // RevealinWindowsExplorerMenuItem
            RevealinWindowsExplorerMenuItem.Name = "revealInWindowsExplorerToolStripMenuItem";
            RevealinWindowsExplorerMenuItem.Size = new Size(220, 22);
            RevealinWindowsExplorerMenuItem.Text = "在Windows资源管理器中显示";

            // browseInPMExplorerToolStripMenuItem
            browseInPMExplorerToolStripMenuItem.Name = "browseInPMExplorerToolStripMenuItem";
            browseInPMExplorerToolStripMenuItem.Size = new Size(220, 22);
            browseInPMExplorerToolStripMenuItem.Text = "在PM资源管理器中浏览";

            // separatorExitMenuItem
            separatorExitMenuItem.Name = "toolStripSeparator6";
            separatorExitMenuItem.Size = new Size(217, 6);

            // hideMenuItem
            hideMenuItem.Name = "hideToolStripMenuItem";
            hideMenuItem.Size = new Size(220, 22);
            hideMenuItem.Text = "隐藏";

            // exitMenuItem
            exitMenuItem.Name = "closeToolStripMenuItem";
            exitMenuItem.Size = new Size(220, 22);
            exitMenuItem.Text = "退出";

            // ExplorerMenu
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "ExplorerMenu";
            contextMenu.ResumeLayout(false);
            mergeMenu.ResumeLayout(false);
            thumbnailMenu.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
