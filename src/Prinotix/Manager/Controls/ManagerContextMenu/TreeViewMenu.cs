/*
 * Builds the asset tree view's context menu and binds a command to each of its items. The
 * constructor creates the designer items, applies localized captions and hooks the base class's
 * opening, opened and closing handlers. AddMenuCommands must run before the menu is used: it
 * attaches the menu to the parent control, creates a command for each item from the plugin and
 * parent, and throws if any command item is left without a named command. The Custom Menu submenu
 * is rebuilt each time it drops down, from the user interface elements that match the current
 * tree's type. Those entries run or edit script files through MaxScript, and the Customize entry
 * opens a dialog whose shortcut changes are written back to CommandManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Shortcut = Prinotix.Configuration.Shortcut;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    using Prinotix.Manager.Localization.Properties;
    public sealed partial class TreeViewMenu : CommandsContextMenu
    {
        /// <summary>
        /// Filled lazily by GetCustomInterface and kept once it is non-null. While it is still
        /// null, each call asks the form again.
        /// </summary>
        private UserCustomizeInterface _customizeInterface = null;

        public TreeViewMenu()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the localized captions replace the designer's
            // literal Text values. In the reverse order, the designer text would overwrite them.
            ApplyLocalization();

            Menu = contextMenu;
            Menu.Opening += ContextMenuOpening;
            Menu.Opened += ContextMenuOpened;
            Menu.Closing += MenuClosing;
        }

        protected override void ApplyLocalization()
        {
            NewCatalog.Text = string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.Common_Catalog);
            AddFolder.Text = Resources.BatchRelink_AddFolder;
            NewFolder.Text = string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.Common_Folder);
            NewMaterialLibrary.Text = string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.Enum_DependentsType_MatLibFile);
            SaveSceneMatToLibrary.Text = Resources.TreeViewCommands_SaveAsCaption;
            Rename.Text = Resources.Common_Rename;
            IncludeToCatalog.Text = string.Format(Resources.TreeViewCommands_IncludeToFormat, Resources.Common_Catalog);
            ConvertToCatalog.Text = Resources.TreeViewMenu_ConvertToCatalog;
            MovetoTopLevel.Text = Resources.TreeViewCommands_MoveToTopLevel;
            MoveAbove.Text = Resources.TreeViewMenu_MoveAbove;
            MoveBelow.Text = Resources.TreeViewMenu_MoveBelow;
            SortByName.Text = Resources.TreeViewMenu_SortByName;
            RefreshMenuItem.Text = Resources.Commands_Refresh;
            Copy.Text = Resources.Common_Copy;
            Cut.Text = Resources.MaterialTreeView_Cut;
            Paste.Text = Resources.TreeViewCommands_PasteCaption;
            DeletefromHardDrive.Text = Resources.TreeViewCommands_DeleteFromDriveCaption;
            ExtractArchive.Text = Resources.EditCommand_ExtractCaption;
            updateNodePath.Text = Resources.TreeViewMenu_UpdatePath;
            AddtoBatchRenderRelink.Text = Resources.TreeViewMenu_AddToBatchRenderRelink;
            AutoAssignPreviewItem.Text = Resources.AssignPreviews_Title;
            reclassifyAIMenuItem.Text = Resources.EditCommand_ReclassifyAiCaption;
            OpeninMaterialMapBrowser.Text = Resources.ExplorerMenu_OpenInMaterialMapBrowser;
            RevealinWindowsExplorer.Text = Resources.MaterialTreeView_RevealInExplorer;
            customMenuToolStripMenuItem.Text = Resources.ExplorerMenu_CustomMenu;
            userAddCustomMenuItem.Text = Resources.CustomizeInterface_Title;
        }

        public override void AddMenuCommands(Plugin plugin, Control parent)
        {
            PluginContext = PluginContext.Get(plugin);
            parent.ContextMenuStrip = Menu;

            // `parent as TreeviewAsset` gives null when the parent is some other control, and that
            // null is passed on to the command.
            NewCatalog.AddCommand(new NewCatalog(plugin, parent as TreeviewAsset, CommandNames.NewCatalog), true);
            NewFolder.AddCommand(new NewFolder(plugin, parent as TreeviewAsset, CommandNames.NewFolder), true);
            NewMaterialLibrary.AddCommand(new NewMaterialLibrary(plugin, parent as TreeviewAsset, CommandNames.NewMaterialLibrary), true);
            AddFolder.AddCommand(new AddFolder(plugin, parent as TreeviewAsset, CommandNames.AddRootFolder), true);
            SaveSceneMatToLibrary.AddCommand(new SaveMatToLibrary(plugin, parent as TreeviewAsset, CommandNames.SaveMatLib), true);

            Rename.AddCommand(new Rename(plugin, parent, CommandNames.RenameNode), true);

            //Include To Catalog
            IncludeToCatalog.AddCommand(new IncludeToCatalog(plugin, parent as TreeviewAsset, CommandNames.IncludeInCatalog), true);
            // This extra submenu entry only carries the NewCatalog command name in its Tag. No
            // Click handler is attached to it here.
            var newMenuItem = new System.Windows.Forms.ToolStripMenuItem(string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.Common_Catalog));
            newMenuItem.Tag = CommandNames.NewCatalog;
            IncludeToCatalog.DropDownItems.Add(newMenuItem);

            ConvertToCatalog.AddCommand(new ConvertToCatalog(plugin, parent as TreeviewAsset, CommandNames.ConvertToCatalog), true);
            MovetoTopLevel.AddCommand(new MoveToTopLevel(plugin, parent as TreeviewAsset, CommandNames.MoveToTopLevel), true);
            MoveAbove.AddCommand(new MoveAbove(plugin, parent as TreeviewAsset, CommandNames.MoveAbove), true);
            MoveBelow.AddCommand(new MoveBelow(plugin, parent as TreeviewAsset, CommandNames.MoveBelow), true);
            SortByName.AddCommand(new SortByName(plugin, parent as TreeviewAsset, CommandNames.SortByName), true);
            RefreshMenuItem.AddCommand(new RefreshTreeView(plugin, parent as TreeviewAsset, CommandNames.Refresh), true);

            Copy.AddCommand(new CopyNode(plugin, parent as TreeviewAsset, CommandNames.Copy), true);
            Cut.AddCommand(new CutNode(plugin, parent as TreeviewAsset, CommandNames.Cut), true);
            Paste.AddCommand(new PasteNode(plugin, parent as TreeviewAsset, CommandNames.Paste), true);
            DeletefromHardDrive.AddCommand(new DeleteNode(plugin, parent as TreeviewAsset, CommandNames.DeleteAsset), true);
            ExtractArchive.AddCommand(new ExtractArchive(plugin, parent as TreeviewAsset), false);
            removeFolderFromDatabase.AddCommand(new RemoveFolderFromDatabase(plugin,parent as TreeviewAsset, CommandNames.DeleteFolderDatabase), true);
            hideFolderFromTreeview.AddCommand(new HideFolderFromTreeView(plugin, parent as TreeviewAsset, CommandNames.HideFolder), true);
            updateNodePath.AddCommand(new UpdateNodePath(plugin, parent as TreeviewAsset, CommandNames.UpdateNodePath), false);

            AddtoBatchRenderRelink.AddCommand(new AddtoBatchRenderRelink(plugin, parent), true);
            AutoAssignPreviewItem.AddCommand(new AutoAssignPreviews(plugin, parent, CommandNames.AutoAssignPreview), true);

            // A command already registered under ReclassifyAI is reused, and a new one is created
            // only when CommandManager returns null.
            var reclassifyAIProvider = CommandManager.GetCommand(plugin, CommandNames.ReclassifyAI);
            if (reclassifyAIProvider is null)
                reclassifyAIProvider = new ReclassifyAI(plugin, parent, CommandNames.ReclassifyAI);
            reclassifyAIMenuItem.AddCommand(reclassifyAIProvider, true);

            var manageAssetFilesProvider = new ManageAssetFilesTree(plugin, parent);
            manageAssetFilesMenuItem.AddCommand(manageAssetFilesProvider, false);

            OpeninMaterialMapBrowser.AddCommand(new OpeninMaterialMapBrowser(plugin, parent), true);
            RevealinWindowsExplorer.AddCommand(new BrowseInWindowsExplorer(plugin, parent), true);

            userAddCustomMenuItem.Click += userAddCustomMenuItem_EditClick;
            customMenuToolStripMenuItem.DropDownOpening += customMenuToolStripMenuItem_DropDownOpening;


            // This is null when the parent's form is not a MainFormBase.
            // userAddCustomMenuItem_EditClick checks for that case before doing anything.
            Form = parent.FindForm() as MainFormBase;

            // Only top-level ToolStripMenuItemWithCommand items are checked, so separators and the
            // plain Custom Menu item are skipped. Any designer command item not bound above makes
            // this throw a NullReferenceException.
            foreach (var button in this.Menu.Items)
            {
                var menuItem = button as ToolStripMenuItemWithCommand;
                if (menuItem != null)
                {
                    if (menuItem.Command == null)
                        throw new NullReferenceException("Unknown Command for item: " + menuItem.Text);

                    if (menuItem.Command.Name == CommandNames.Unknown)
                        throw new NullReferenceException("Unknown Command Name for item: " + menuItem.Text);
                }
            }
        }

        protected override void ContextMenuOpening(object sender, CancelEventArgs e)
        {
            // The base handler runs first, then the Include to Catalog item refreshes its
            // sub-items. If its command is not an IncludeToCatalog, the cast gives null and `?.`
            // skips the call.
            base.ContextMenuOpening(sender, e);
            (IncludeToCatalog.Command as Commands.IncludeToCatalog)?.AddSubItems(IncludeToCatalog);
        }

        /// <summary>
        /// Returns the cached instance, or reads it from the form when that form is a MainForm. It
        /// also hides Custom Menu when the MainForm has no interface. It returns null when Form is
        /// not a MainForm.
        /// </summary>
        private UserCustomizeInterface GetCustomInterface()
        {
            if (_customizeInterface != null)
                return _customizeInterface;

            MainForm mainForm = Form as MainForm;
            if (mainForm != null)
            {
                _customizeInterface = mainForm.UserCustomizeInterface;

                if (_customizeInterface == null)
                {
                    customMenuToolStripMenuItem.Visible = false;
                }
            }

            return _customizeInterface;
        }

        void customMenuToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // More than one item means an earlier opening added entries. Everything is cleared,
            // including userAddCustomMenuItem, which is re-added below. Example: two scripts, a
            // separator and Customize make 4 items, which drop to 0. A lone Customize item is left
            // in place.
            if (customMenuToolStripMenuItem.DropDown.Items.Count > 1)
            {
                customMenuToolStripMenuItem.DropDown.Items.Clear();
            }

            // With no TreeviewAsset as the current command target, the method returns here, before
            // the Customize item is re-added and before the theme colors are applied.
            var treeview = TreeCommandTargetState.Current?.SourceControl as TreeviewAsset;
            if (treeview == null)
                return;

            foreach (var item in GetCustomInterface().InterfaceElements)
            {
                // An element is shown only if its categories include this tree's type, its
                // CustomizeType has both the Menus and Button flags, and its file exists on disk.
                if (item.Category.Contains(treeview.Type)
                    && item.CustomizeType.HasFlag(Customize.Menus)
                    && item.CustomizeType.HasFlag(Customize.Button)
                    && FileEx.Exists(item.Path)
                    )
                {
                    // Each match is inserted at index 0, so the final order reverses
                    // InterfaceElements. For example, elements A and B appear as B, A.
                    var menuItem = new ToolStripButtonsMenuItem(item.DisplayText, true, true) { Tag = item };
                    menuItem.EditClick += item_EditClick;
                    menuItem.UseRemoveButton = false;
                    // The edit button is hidden for paths ending in ".mse", compared
                    // case-insensitively.
                    menuItem.UseEditButton = !item.Path.ToLowerInvariant().EndsWith(".mse");
                    menuItem.Click += StartUserScript;
                    customMenuToolStripMenuItem.DropDown.Items.Insert(0, menuItem);
                }
            }

            // Customize is always appended last. It is only added when the dropdown does not
            // already contain it, so the item is never duplicated.
            if (customMenuToolStripMenuItem.DropDown.Items.Contains(userAddCustomMenuItem) == false)
                {
                    customMenuToolStripMenuItem.DropDown.Items.Add(userAddCustomMenuItem);
                }

                // When other items come before Customize, a separator goes in just before it at
                // Count - 1. Example: B, A, Customize is 3 items, the separator goes in at index
                // 2, and the result is B, A, separator, Customize.
                if (customMenuToolStripMenuItem.DropDown.Items.Count > 1)
                {
                    customMenuToolStripMenuItem.DropDown.Items.Insert(customMenuToolStripMenuItem.DropDown.Items.Count - 1,
                                                                      new ToolStripSeparator());
                }


            // Applied after the rebuild so that the newly created items also get the theme colors.
            ColorTheme.UpdateContextMenuColor(customMenuToolStripMenuItem.DropDown);
        }

        void item_EditClick(object sender, EventArgs e)
        {
            ToolStripItem toolStripItem = sender as ToolStripButtonsMenuItem;
            // The menu is closed before the script editor opens. The element's Path goes through
            // GetSafePath before it is placed inside the quoted string, and the MaxScript
            // try/catch swallows any error from edit.
            contextMenu.Close();
            if (toolStripItem?.Tag is InterfaceElement selection)
            {
                MaxScript.OnExecuteMaxScript("try (edit (\"" + MaxScript.GetSafePath(selection.Path) + "\"))" + "catch()");
            }
        }

        void StartUserScript(object sender, EventArgs e)
        {
            var item = sender as ToolStripButtonsMenuItem;
            // Senders that are not a ToolStripButtonsMenuItem, or that have no Tag, are ignored.
            // Otherwise the Tag is cast to InterfaceElement and its Path is started as a script
            // file.
            if (item?.Tag == null)
                return;
            MaxScript.OnStartScriptFile(((InterfaceElement)item.Tag).Path);
        }

        void userAddCustomMenuItem_EditClick(object sender, EventArgs e)
        {
            // Does nothing unless there is both a form and a current tree view.
            if (Form != null)
            {
                if (Form.CurrentTreeView != null)
                {
                    // Only customizable shortcuts are passed to the dialog. The same list objects
                    // are read back after it closes.
                    List<Shortcut> shortCuts = new List<Shortcut>();
                    foreach (var item in CommandManager.Shortcuts)
                    {
                        if (item.Customizable)
                            shortCuts.Add(item);
                    }
                    CustomizeInterfaceForm formForm = new CustomizeInterfaceForm(GetCustomInterface(), Form.CurrentTreeView.Type, shortCuts);
                    Form.Enabled = false;
                    // ShowDialog blocks until the dialog closes, and the main form is disabled
                    // just before it.
                    formForm.ShowDialog(Form);
                    // Every collected shortcut is pushed back to CommandManager whatever the
                    // dialog result. If any of them is bound to the Delete key and enabled,
                    // DisableDeleteKey is cleared in the form settings.
                    foreach (var item in shortCuts)
                    {
                        CommandManager.UpdateShortcut(item);
                        if (item.Key == Keys.Delete && item.Enabled)
                        {
                            Form.PluginContext.Config.FormSettings.DisableDeleteKey = false;
                        }
                    }
                }

            }
        }
    }
}
