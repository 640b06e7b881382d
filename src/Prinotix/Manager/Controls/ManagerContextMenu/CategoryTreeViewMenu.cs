/*
 * Builds the category tree's context menu from designer-created items, sets their captions from
 * localized resources, and binds each item to a command in AddMenuCommands, which also attaches
 * the menu to the given control. Construction runs InitializeComponent before ApplyLocalization,
 * then hands the strip to the inherited Menu property and hooks the inherited opening, opened and
 * closing handlers. The menu has no commands until AddMenuCommands runs, and that method ends by
 * checking that every top-level command item has a named command. Dispose releases the container
 * that owns the strip.
 */
using System;
using System.Windows.Forms;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    using Prinotix.Manager.Localization.Properties;
  /// <summary>
  /// Context menu for the category tree. Its items are bound to commands only in AddMenuCommands.
  /// </summary>
  public sealed class CategoryTreeViewMenu : CommandsContextMenu
  {
    public CategoryTreeViewMenu()
    {
      // This must run first: ApplyLocalization and the Menu assignment use items and a strip that
      // only exist after it.
      InitializeComponent();
      ApplyLocalization();
      // Menu is set before the event hooks because they subscribe through Menu, not through the
      // contextMenu field.
      Menu = contextMenu;
      Menu.Opening += ContextMenuOpening;
      Menu.Opened += ContextMenuOpened;
      Menu.Closing += MenuClosing;
    }

    /// <summary>
    /// removeNodeFromCategories and hideFolderFromTreeview are not set here, so they keep their
    /// designer text in every locale.
    /// </summary>
    protected override void ApplyLocalization()
    {
      // The caption comes from inserting Common_Catalog into a format string, so the resource sets
      // where the word goes.
      NewCategory.Text = string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.Common_Catalog);
      Rename.Text = Resources.Common_Rename;
      EditSmartCategory.Text = Resources.SmartCategory_EditMenu;
      FilterByCategory.Text = Resources.TreeViewCategory_FilterByCategory;
      AssignToSelection.Text = Resources.Commands_AssignToSelectionCaption;
      MovetoTopLevel.Text = Resources.TreeViewCommands_MoveToTopLevel;
      MoveAbove.Text = Resources.TreeViewMenu_MoveAbove;
      MoveBelow.Text = Resources.TreeViewMenu_MoveBelow;
      SortByName.Text = Resources.TreeViewMenu_SortByName;
      RefreshMenuItem.Text = Resources.Commands_Refresh;
      Copy.Text = Resources.Common_Copy;
      Cut.Text = Resources.MaterialTreeView_Cut;
      Paste.Text = Resources.TreeViewCommands_PasteCaption;
      reclassifyAI.Text = Resources.EditCommand_ReclassifyAiCaption;
    }

    public override void AddMenuCommands(Plugin plugin, Control parent)
    {
      // PluginContext is set before any command is built. Any ContextMenuStrip the parent already
      // had is replaced by this menu.
      PluginContext = Manager.PluginContext.Get(plugin);
      parent.ContextMenuStrip = Menu;
      // Most commands take parent as TreeviewAsset, which is null for any other control. Rename
      // takes the plain Control.
      NewCategory.AddCommand(new NewCatalog(plugin, parent as TreeviewAsset, CommandNames.NewCategory), true);
      Rename.AddCommand(new Rename(plugin, parent, CommandNames.RenameAtTree));
      EditSmartCategory.AddCommand(new EditSmartCategory(plugin, parent as TreeviewAsset, CommandNames.EditSmartCategory));
      FilterByCategory.AddCommand(new FilterByCategory(plugin, parent as TreeviewAsset, CommandNames.FilterByCategory), false);
      AssignToSelection.AddCommand(new AssignCategoriesToSelection(plugin, parent as TreeviewAsset, CommandNames.AssignCategoriesToSelection), false);
      MovetoTopLevel.AddCommand(new MoveToTopLevel(plugin, parent as TreeviewAsset, CommandNames.MoveToTopLevel));
      MoveAbove.AddCommand(new MoveAbove(plugin, parent as TreeviewAsset, CommandNames.MoveAbove));
      MoveBelow.AddCommand(new MoveBelow(plugin, parent as TreeviewAsset, CommandNames.MoveBelow));
      SortByName.AddCommand(new SortByName(plugin, parent as TreeviewAsset, CommandNames.SortByName));
      // No CommandNames value is passed here, so this command's name is set by the command type
      // itself; the loop below throws if that name is Unknown.
      RefreshMenuItem.AddCommand(new RefreshCategoriesTreeView(plugin, parent as TreeviewAsset), true);
      Copy.AddCommand(new CopyNode(plugin, parent as TreeviewAsset, CommandNames.Copy));
      Cut.AddCommand(new CutNode(plugin, parent as TreeviewAsset, CommandNames.Cut));
      Paste.AddCommand(new PasteNode(plugin, parent as TreeviewAsset, CommandNames.Paste));

      // Reuses a ReclassifyAI command already registered for this plugin, so menus share one
      // instance. A new one is built only when none exists.
      var command = CommandManager.GetCommand(plugin, CommandNames.ReclassifyAI);
      // ??= assigns only when GetCommand returned null, so an existing command keeps whatever
      // parent it was built with.
      command ??= new ReclassifyAI(plugin, parent as TreeviewAsset, CommandNames.ReclassifyAI);
      reclassifyAI.AddCommand(command);
      removeNodeFromCategories.AddCommand(new RemoveFolderFromDatabase(plugin, parent as TreeviewAsset, CommandNames.RemoveNodeFromCategories));
      hideFolderFromTreeview.AddCommand(new HideFolderFromTreeView(plugin, parent as TreeviewAsset, CommandNames.HideFolderFromTreeview));
      // Checks that every command item got a command with a real name, so an item left unbound
      // fails here at setup. Separators are skipped by the type test, and only top-level items are
      // checked.
      foreach (var item in Menu.Items)
      {
        // Separators fail this type test and are skipped, so only command items reach the two
        // checks below.
        if (item is not ToolStripMenuItemWithCommand menu)
          continue;

        // The exception text carries the item caption, so the failing item can be found from the
        // message alone.
        if (menu.Command == null)
          throw new NullReferenceException($"Unknown Command for item: {menu.Text}");

        if (menu.Command.Name == CommandNames.Unknown)
          throw new NullReferenceException($"Unknown Command Name for item: {menu.Text}");
      }
    }

    /// <summary>
    /// contextMenu was created with components as its container, so disposing components also
    /// disposes the menu.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // components is null only if InitializeComponent never ran, in which case there is no
      // container to dispose.
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// The AddRange array sets the on-screen order of the items, including where each separator
    /// falls between the groups.
    /// </summary>
    void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.NewCategory = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.Rename = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.EditSmartCategory = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.FilterByCategory = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.AssignToSelection = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
      this.MovetoTopLevel = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.MoveAbove = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.MoveBelow = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.SortByName = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
      this.RefreshMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
      this.Copy = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.Cut = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.Paste = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
      this.removeNodeFromCategories = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.reclassifyAI = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.hideFolderFromTreeview = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
      this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.contextMenu.SuspendLayout();
      this.SuspendLayout();
      // 
      // NewCategory
      // 
      this.NewCategory.Name = "AddCatalog";
      this.NewCategory.Text = "New Catalog";
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      // 
      // Rename
      // 
      this.Rename.Name = "Rename";
      this.Rename.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.F2)));
      this.Rename.Text = "Rename";
      // 
      // EditSmartCategory
      // 
      this.EditSmartCategory.Name = "EditSmartCategory";
      this.EditSmartCategory.Text = "Edit Smart Category...";
      // 
      // FilterByCategory
      // 
      this.FilterByCategory.Name = "FilterByCategory";
      this.FilterByCategory.Text = "Filter by Category";
      // 
      // AssignToSelection
      // 
      this.AssignToSelection.Name = "AssignToSelection";
      this.AssignToSelection.Text = "Assign to Selection";
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      // 
      // MovetoTopLevel
      // 
      this.MovetoTopLevel.Name = "MovetoTopLevel";
      this.MovetoTopLevel.Text = "Move to Top Level";
      // 
      // MoveAbove
      // 
      this.MoveAbove.Name = "MoveAbove";
      this.MoveAbove.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
      this.MoveAbove.Text = "Move Above";
      // 
      // MoveBelow
      // 
      this.MoveBelow.Name = "MoveBelow";
      this.MoveBelow.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Back 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
      this.MoveBelow.Text = "Move Below";
      // 
      // SortByName
      // 
      this.SortByName.Name = "SortByName";
      this.SortByName.Text = "Sort By Name";
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      // 
      // RefreshMenuItem
      // 
      this.RefreshMenuItem.Name = "Refresh";
      this.RefreshMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
      this.RefreshMenuItem.Text = "Refresh";
      // 
      // toolStripSeparator4
      // 
      this.toolStripSeparator4.Name = "toolStripSeparator4";
      // 
      // Copy
      // 
      this.Copy.Name = "Copy";
      this.Copy.Text = "Copy";
      // 
      // Cut
      // 
      this.Cut.Name = "Cut";
      this.Cut.Text = "Cut";
      // 
      // Paste
      // 
      this.Paste.Name = "Paste";
      this.Paste.Text = "Paste";
      // 
      // toolStripSeparator5
      // 
      this.toolStripSeparator5.Name = "toolStripSeparator5";
      // 
      // removeNodeFromCategories
      // 
      this.removeNodeFromCategories.Name = "removeNodeFromCategories";
      this.removeNodeFromCategories.Text = "Hide folder from \"Models\" category";
      // 
      // reclassifyAI
      // 
      this.reclassifyAI.Name = "reclassifyAI";
      this.reclassifyAI.Text = "Reclassify AI";
      // 
      // hideFolderFromTreeview
      // 
      this.hideFolderFromTreeview.Name = "hideFolderFromTreeview";
      this.hideFolderFromTreeview.Text = "Hide folder from \"Models\" category";
      // 
      // contextMenu
      // 
      this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewCategory,
            this.toolStripSeparator1,
            this.Rename,
            this.EditSmartCategory,
            this.toolStripSeparator8,
            this.FilterByCategory,
            this.AssignToSelection,
            this.toolStripSeparator2,
            this.toolStripSeparator7,
            this.MovetoTopLevel,
            this.MoveAbove,
            this.MoveBelow,
            this.SortByName,
            this.toolStripSeparator3,
            this.RefreshMenuItem,
            this.toolStripSeparator4,
            this.Copy,
            this.Cut,
            this.Paste,
            this.toolStripSeparator5,
            this.reclassifyAI,
            this.removeNodeFromCategories,
            this.hideFolderFromTreeview});
      this.contextMenu.Name = "TreeViewContextMenu";
      this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
      this.contextMenu.ShowImageMargin = false;
      this.contextMenu.ShowCheckMargin = true;
      // 
      // TreeViewMenu
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Name = "TreeViewMenu";
      this.contextMenu.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion

    /// <summary>
    /// Created with components as its container and exposed to the base class through Menu.
    /// </summary>
    ContextMenuStrip contextMenu;
    System.ComponentModel.IContainer components;
    ToolStripMenuItemWithCommand NewCategory;
    ToolStripMenuItemWithCommand removeNodeFromCategories;
    ToolStripMenuItemWithCommand reclassifyAI;
    ToolStripMenuItemWithCommand hideFolderFromTreeview;
    ToolStripSeparator toolStripSeparator1;
    ToolStripMenuItemWithCommand Rename;
    ToolStripMenuItemWithCommand FilterByCategory;
    ToolStripMenuItemWithCommand AssignToSelection;
    ToolStripMenuItemWithCommand EditSmartCategory;
    ToolStripSeparator toolStripSeparator2;
    ToolStripSeparator toolStripSeparator8;
    ToolStripSeparator toolStripSeparator7;
    ToolStripMenuItemWithCommand MovetoTopLevel;
    ToolStripMenuItemWithCommand MoveAbove;
    ToolStripMenuItemWithCommand MoveBelow;
    ToolStripMenuItemWithCommand SortByName;
    ToolStripSeparator toolStripSeparator3;
    ToolStripMenuItemWithCommand RefreshMenuItem;
    ToolStripSeparator toolStripSeparator4;
    ToolStripMenuItemWithCommand Copy;
    ToolStripMenuItemWithCommand Cut;
    ToolStripMenuItemWithCommand Paste;
    ToolStripSeparator toolStripSeparator5;
  }
}
