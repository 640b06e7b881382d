/*
 * Provides a small tool strip that sits above an asset tree. It has a settings toggle that shows
 * or hides a docked settings panel, a drop-down holding a node colour palette, a toggle for
 * showing files in subfolders, and an "add" drop-down whose entries run plugin commands.
 * UpdateButtons sets which buttons are enabled from the selected tree node, and it is called from
 * main-form category and tab events, the settings panel and configuration changes. Three things
 * decide when the colour drop-down closes: its Closing handler, a global mouse hook and a
 * foreground-window watcher. Custom colours are rows of a database table filtered by the
 * node-colour type; GetColors reads them and the edit dialog rewrites the whole set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.WinApi;
using Prinotix.Manager;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Controls.ToolMenuStrip;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Resources;
using VelroRen.Core;
using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using VelroRen.Core.Types;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    using Settings = Prinotix.Configuration.Settings;
    using Prinotix.Manager.Localization.Properties;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    using Logging = Prinotix.Proxy.Logging;
    using CheckBox = System.Windows.Forms.CheckBox;

    public class TreeSettings : UserControl
    {
        /// <summary>
        /// Context given to the constructor; it is used only to reach the database service when
        /// reading and rewriting custom colours.
        /// </summary>
        private readonly PluginContext _properties;
        /// <summary>
        /// Started when the colour menu opens and stopped when it closes (see InitColorPanels);
        /// disposed through the Disposed handler, because the Dispose override only disposes the
        /// components container.
        /// </summary>
        private readonly ForegroundWindowWatcher _foregroundWatcher = new ForegroundWindowWatcher();
        /// <summary>
        /// Height of this control saved when the settings panel is shown and put back when it is
        /// hidden.
        /// </summary>
        private int _defaultHeight;
        /// <summary>
        /// Palette panel hosted inside the colour drop-down; it is created only outside design
        /// mode, so it stays null in the designer.
        /// </summary>
        private readonly NodeColorsPanel _nodeColorsPanel;
        /// <summary>
        /// One entry of the add-node drop-down; a default instance has a null Text and becomes a
        /// separator.
        /// </summary>
        private struct NewNode
        {
            public CommandNames CommandName;
            public string Text;
            public string Tooltip;

            public NewNode(CommandNames commandName, string text, string tooltip = "")
            {
                CommandName = commandName;
                Text = text;
                Tooltip = tooltip;
            }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Re-raised from the palette panel's AssignColorClick, passing the panel's own sender
        /// through unchanged.
        /// </summary>
        public event EventHandler<AssignColorEventArgs> AssignColorClick;
        /// <summary>
        /// Raised with the settings panel as sender when that panel is shown or hidden, and when
        /// the main form is hidden while not being disposed.
        /// </summary>
        public event EventHandler ViewSettingsVisibleChanged;

        /// <summary>
        /// InitializeComponent must run before ApplyLocalization because that method writes
        /// tooltips on the child buttons it creates.
        /// </summary>
        public TreeSettings(PluginContext commonProperties)
        {
            this._properties = commonProperties;

            this.InitializeComponent();
            this.ApplyLocalization();

            // In the designer the constructor stops here: no palette panel, no event wiring and no
            // database reads.
            if (this.DesignMode)
            {
                return;
            }

            this._nodeColorsPanel = new NodeColorsPanel();

            this._nodeColorsPanel.BorderStyle = BorderStyle.FixedSingle;
            this._nodeColorsPanel.AssignColorClick += this.nodeColorsPanel_AssignColorClick;

            this._nodeColorsPanel.ButtonPin.CheckedChanged += this.ButtonPin_CheckedChanged;
            this._nodeColorsPanel.ButtonClose.Click += this.ButtonClose_Click;

            this._foregroundWatcher.ForegroundChanged += this.ForegroundWatcher_ForegroundChanged;
            // Ties the watcher's lifetime to this control's disposal.
            this.Disposed += (s, e) => this._foregroundWatcher.Dispose();

            // The array order is the menu order; the parameterless NewNode() separates the folder
            // and library entries from the catalog and category entries.
            var arr = new[]
            {
                new NewNode(CommandNames.NewFolder, string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.Common_Folder)),
                new NewNode(CommandNames.AddImportableFolder, Resources.BatchRelink_AddFolder),
                new NewNode(CommandNames.NewLibraryFile, string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.Enum_DependentsType_MatLibFile)),
                new NewNode(),
                new NewNode(CommandNames.NewCatalog, string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.Common_Catalog)),
                new NewNode(CommandNames.NewCategory, string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.DragDrop_CategoryFallback))
            };
            Array.ForEach(arr, n =>
            {
                // Blank text marks a separator entry, which is the case for the default NewNode.
                if (string.IsNullOrWhiteSpace(n.Text))
                {
                    this.stripbuttonAddNode.DropDownItems.Add(new ToolStripSeparator());
                }
                else
                {
                    var item = this.stripbuttonAddNode.DropDownItems.Add(n.Text);
                    // The Tag holds the command name; both drop-down handlers look the command up
                    // from it, and items without such a tag (the separators) are skipped.
                    item.Tag = n.CommandName;
                }
            });
            // Commands are looked up and re-evaluated each time the menu opens or an item is
            // clicked, so their state follows the current selection.
            this.stripbuttonAddNode.DropDownOpening += this.StripbuttonAddNode_DropDownOpening;
            this.stripbuttonAddNode.DropDownItemClicked += this.StripbuttonAddNode_DropDownItemClicked;

            this.buttonSubdirectories.Click += this.ButtonSubdirectories_Click;
            this.buttonSettings.Click += this.ButtonSettings_Click;
            
            // Only UseSystemIcons changes trigger a refresh; see IniSetting_PropertyChanged.
            Configuration.PropertyChanged += this.IniSetting_PropertyChanged;

            this.SetupToolTips();
            this.stripButtonTreenodesColorPalette.MouseEnter += this.ToolStripButtonSetColor_MouseEnter;
            this.stripButtonTreenodesColorPalette.MouseLeave += this.ToolStripButtonSetColor_MouseLeave;
            this.stripButtonTreenodesColorPalette.DropDownOpening += this.ToolStripButtonSetColor_DropDownOpening;
            this.stripButtonTreenodesColorPalette.DropDownClosed += this.ToolStripButtonSetColor_DropDownClosed;
            // Must run after the palette panel exists: it replaces the colour button's drop-down
            // with a fixed-size menu that hosts that panel.
            this.InitColorPanels();

            this.VisibleChanged += this.TreeSettings_VisibleChanged;

            this.treeViewSettingsPanel.VisibleChanged += this.TreeViewSettingsPanel_VisibleChanged;

            this.UpdateButtons(null);
            PreferencesForm.BeforePreferencesOpen += this.PreferencesForm_BeforePreferencesOpen;
            this._nodeColorsPanel.EditColors += this.nodeColorsPanel_EditColors;
            // Tooltips are set again whenever the locale changes, so they follow the current
            // language.
            Resources.LocaleChanged += (s, e) => this.ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            this.stripButtonTreenodesColorPalette.ToolTipText = Resources.TreeSettings_AssignColorIconTooltip;
            this.stripbuttonAddNode.ToolTipText = Resources.BatchRelink_AddFolder;
            this.buttonSubdirectories.ToolTipText = Resources.CategoryTreeViewMenu_ShowFilesInSubfolders;
            this.buttonSettings.ToolTipText = Resources.TreeSettings_TreeSettingsTooltip;
        }

        /// <summary>
        /// Looks for a form to own the modal dialog, closes the colour menu, and opens the colour
        /// editor with the stored colours (or the palette if none are stored) and the palette as
        /// defaults. Only when the user presses OK is the stored set replaced.
        /// </summary>
        private void nodeColorsPanel_EditColors(object sender, EventArgs e)
        {
            // Builds one batch: delete every node-colour row, then one multi-row insert. For two
            // colours the batch ends "VALUES (argb0, @<name>0, type),(argb1, @<name>1, type);" and
            // has two name parameters. A null or empty list runs only the delete, so GetColors
            // afterwards falls back to the palette.
            void UpdateColors(List<ColorGridControl.ColorData> colors)
            {
                StringBuilder updateColors = new StringBuilder($"DELETE FROM {Tables.customColors} WHERE {Column.Type}={(int) BookmarkType.NodeColor};");

                var parameters = new List<DbParameter>();
                if (colors != null && colors.Count > 0)
                {
                    updateColors.Append($"INSERT INTO {Tables.customColors} ({Column.Color}, {Column.Name}, {Column.Type}) VALUES ");

                    var first = true;
                    var ind = 0;
                    foreach (var node in colors)
                    {
                        if (!first)
                        {
                            updateColors.Append(',');
                        }
                        first = false;

                        // The parameter name is the name column plus the running index, so each
                        // row's name gets its own parameter; the ARGB value is written into the
                        // text as an integer.
                        var value = $"@{Column.Name}{ind}";
                        var color = node.Color.ToArgb();

                        parameters.Add(_properties.DataBase.GetDbService().DbConnector.GetDbParameter($"@{Column.Name}{ind}", node.Name));
                        updateColors.Append($"({color}, {value}, {(int) BookmarkType.NodeColor})");

                        ind++;
                    }

                    updateColors.AppendLine(";");
                }

                _properties.DataBase.GetDbService().DbConnector.UpdateTable(updateColors.ToString(), parameters, true);
            }

            // Looks for the owner in two places: first the form of the control the menu was opened
            // from, then the form of the strip that owns the menu's owner item. If neither is
            // found, parentForm stays null and the dialog is shown without an owner.
            ContextMenuStrip parentMenu = this._nodeColorsPanel.Parent as ContextMenuStrip;
            Form parentForm = null;
            if (parentMenu?.SourceControl != null)
            {
                parentForm = parentMenu.SourceControl.FindForm();
            }

            if (parentForm == null)
            {
                parentForm = parentMenu?.OwnerItem?.Owner?.FindForm();
            }

            // The menu is closed before the dialog opens. If the panel is not hosted in a
            // ContextMenuStrip, parentMenu is null and nothing is closed.
            parentMenu?.Close();
            var dialog = new CustomColorsForm();
            var colors = this.GetColors();
            dialog.SetColors(colors, 5);

            // With defaultColors true the rows are ignored, so the defaults passed to the dialog
            // are always the built-in palette.
            colors = this.GetColors(true);
            dialog.SetDefaultColors(colors);
            dialog.HideNames();

            if (dialog.ShowDialog(parentForm) == DialogResult.OK)
            {
                colors = dialog.GetColors();
                UpdateColors(colors);
            }
        }

        /// <summary>
        /// Reads the node-colour rows and keeps each one whose name is not blank; the stored number
        /// is read as long and cast to int for Color.FromArgb. If defaultColors is set, or no row
        /// qualifies (for example every name is empty), it returns the built-in palette. Because of
        /// that fallback the result is never an empty list.
        /// </summary>
        private List<ColorGridControl.ColorData> GetColors(bool defaultColors = false)
        {
            var query = $"SELECT * FROM {Tables.customColors} WHERE {Column.Type}={(int) BookmarkType.NodeColor}";
            var table = _properties.DataBase.GetDbService().DbConnector.GetTable(query);

            List<ColorGridControl.ColorData> colors = null;
            if (!defaultColors && table != null && table.Rows.Count > 0)
            {
                colors = new List<ColorGridControl.ColorData>();
                using (table)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        var name = row.Field<string>(Column.Name);
                        var argb = row.FieldConvert<long>(Column.Color);

                        var color = System.Drawing.Color.FromArgb((int) argb.Value);
                        if (!string.IsNullOrWhiteSpace(name) && !color.IsEmpty)
                        {
                            colors.Add(new ColorGridControl.ColorData(name, color));
                        }
                    }
                }
            }

            if (colors == null || colors.Count == 0)
            {
                colors = NodeColorsPanel.GetPaletteDictionary();
            }

            return colors;
        }

        /// <summary>
        /// Refreshes each command entry before the menu shows. An entry is hidden when the plugin
        /// has no such command; otherwise it takes visibility and enabled state from
        /// TryUpdateCommandState, which may retry the command against the tree root. Separators are
        /// tidied afterwards.
        /// </summary>
        private void StripbuttonAddNode_DropDownOpening(object sender, EventArgs e)
        {
            var form = this.MainForm;
            if (form == null)
            {
                return;
            }

            foreach (ToolStripItem item in this.stripbuttonAddNode.DropDownItems)
            {
                if (!(item.Tag is CommandNames itemName))
                {
                    continue;
                }

                // A null command means the plugin does not offer this entry, so the entry is
                // hidden rather than disabled.
                var command = CommandManager.GetCommand(form.Plugin, itemName);
                if (command == null)
                {
                    item.Visible = false;
                    continue;
                }

                // Only the command's updated Enabled and Visible matter here; the root tree is
                // found again when the item is clicked.
                this.TryUpdateCommandState(command, out _);
                item.Visible = command.Visible;
                item.Enabled = command.Enabled;
            }

            HideDanglingSeparators(this.stripbuttonAddNode.DropDownItems);
        }

        /// <summary>
        /// Commands that may fall back to targeting the tree root when the current selection leaves
        /// them disabled or hidden.
        /// </summary>
        private static readonly HashSet<CommandNames> CanRunFromTreeRootCommands = new HashSet<CommandNames>
        {
            CommandNames.AddImportableFolder,
            CommandNames.NewCatalog,
            CommandNames.NewCategory
        };

        /// <summary>
        /// NewCategory works on the current category's tree and every other command on the current
        /// tree view; returns null when the control is not on a main form.
        /// </summary>
        private TreeViewBase GetCommandTree(CommandNames name)
        {
            var form = this.MainForm;
            if (form == null)
            {
                return null;
            }

            switch (name)
            {
                case CommandNames.NewCategory:
                    return form.CurrentCategoryInfo?.CatTreeView;
                default:
                    return form.CurrentTreeView;
            }
        }

        /// <summary>
        /// Evaluates the command twice at most. It returns true with rootTree null when the command
        /// is usable as it is, true with rootTree set when it is usable only with the tree root as
        /// target, and false otherwise. A caller that gets rootTree back must execute inside the
        /// same kind of scope, as the click handler does. The command's Enabled and Visible keep
        /// the values from the last evaluation.
        /// </summary>
        private bool TryUpdateCommandState(AbstractCommand command, out TreeViewBase rootTree)
        {
            rootTree = null;
            command.UpdateState(false);
            if (command.Enabled && command.Visible)
            {
                return true;
            }

            // Commands outside the root-capable set get no second evaluation.
            if (!CanRunFromTreeRootCommands.Contains(command.Name))
            {
                return false;
            }

            var tree = GetCommandTree(command.Name);
            if (tree == null || tree.IsDisposed)
            {
                return false;
            }

            // The second evaluation runs while the scope marks the tree root as the command's
            // target.
            using (TreeCommandTargetState.Scope(TreeCommandTarget.ForTreeRoot(tree)))
            {
                command.UpdateState(false);
                if (!command.Enabled || !command.Visible)
                {
                    return false;
                }

                rootTree = tree;
                return true;
            }
        }

        /// <summary>
        /// The first pass shows a separator only when an available item has appeared since the
        /// previous separator or the start, which removes leading and doubled separators. The
        /// second pass walks back from the end and hides trailing separators. Example: [A, sep, B
        /// hidden, C hidden] keeps sep after pass one; pass two skips C and B, hides sep, then
        /// stops at A. Available is used instead of Visible because Visible reads false while the
        /// drop-down is not yet shown.
        /// </summary>
        private static void HideDanglingSeparators(ToolStripItemCollection items)
        {
            var between = false;
            foreach (ToolStripItem item in items)
            {
                if (item is ToolStripSeparator separator)
                {
                    separator.Available = between;
                    between = false;
                }
                else if (item.Available)
                {
                    between = true;
                }
            }

            for (var ind = items.Count - 1; ind >= 0; ind--)
            {
                var item = items[ind];
                if (!item.Available)
                {
                    continue;
                }

                if (!(item is ToolStripSeparator))
                {
                    break;
                }

                item.Available = false;
            }
        }

        /// <summary>
        /// Re-evaluates the command just before running it. If the command is unusable it only logs
        /// and returns; if it became usable through the root fallback, it runs inside the same
        /// root-target scope.
        /// </summary>
        private void StripbuttonAddNode_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var form = this.MainForm;
            if (form == null)
            {
                return;
            }

            if (!(e.ClickedItem.Tag is CommandNames itemName))
            {
                return;
            }

            var command = CommandManager.GetCommand(form.Plugin, itemName);
            if (command == null)
            {
                return;
            }

            if (!this.TryUpdateCommandState(command, out var rootTree))
            {
                var curTree = form.CurrentTreeView;
                // The log records the command state and the current tree selection, which shows
                // why the click did nothing.
                Logging.Instance.Debug($"{itemName} skipped: Enabled:{command.Enabled} Visible:{command.Visible}" +
                                       $" tree:{curTree} node:{curTree?.SelectedNode} selected:{curTree?.SelectedNodes.Length}");
                return;
            }

            if (rootTree == null)
            {
                command.Execute();
                return;
            }

            using (TreeCommandTargetState.Scope(TreeCommandTarget.ForTreeRoot(rootTree)))
            {
                command.Execute();
            }
        }

        private void ButtonClose_Click(object sender, EventArgs e)
        {
            this.stripButtonTreenodesColorPalette.DropDown.Close();
        }

        /// <summary>
        /// Saves the pin state to configuration, turns AutoClose off while pinned, and re-attaches
        /// the mouse hook. The hook is removed first so it is never attached twice. The handler
        /// then shows the drop-down and refreshes the pin image; MainForm must be set here.
        /// </summary>
        private void ButtonPin_CheckedChanged(object sender, EventArgs e)
        {
            var cb = (CheckBox) sender;

            this.MainForm.PluginContext.Config.Properties.Explorer.ColorPanelPinned = cb.Checked;

            this.stripButtonTreenodesColorPalette.DropDown.AutoClose = !this._nodeColorsPanel.ButtonPin.Checked;
            MouseHook.MouseMessage -= this.MouseHook_MouseMessage;
            MouseHook.MouseMessage += this.MouseHook_MouseMessage;
            this.stripButtonTreenodesColorPalette.ShowDropDown();
            this.UpdatePinnedImage();
        }

        /// <summary>
        /// Reacts only to a mouse-up while the palette panel is visible, and ignores clicks inside
        /// the panel. If the foreground window is outside this control's window context, the panel
        /// closes outright. Otherwise the Closing rules are run with an AppFocusChange reason and
        /// the drop-down is hidden unless they cancel.
        /// </summary>
        private void MouseHook_MouseMessage(object sender, MouseHook.MouseHookEventArgs e)
        {
            if (!e.MouseUp || !this._nodeColorsPanel.Visible)
            {
                return;
            }

            if (!this._nodeColorsPanel.ClientRectangle.Contains(
                    this._nodeColorsPanel.PointToClient(MousePosition)))
            {
                if (!this.IsColorPanelContextWindow(User32.GetForegroundWindow(), true))
                {
                    this.CloseColorPanel();
                    return;
                }

                // Synthesised arguments let the mouse-hook path reuse exactly the decision logic
                // of the drop-down's Closing event.
                ToolStripDropDownClosingEventArgs args = new ToolStripDropDownClosingEventArgs(ToolStripDropDownCloseReason.AppFocusChange);
                this.DropDown_Closing(this._nodeColorsPanel, args);

                if (!args.Cancel)
                {
                    this.stripButtonTreenodesColorPalette.HideDropDown();
                }
            }
        }


        /// <summary>
        /// Sets the checkbox from configuration and picks the matching image. CheckedChanged fires
        /// only when the value actually changes, so calling this from ButtonPin_CheckedChanged,
        /// where the two already match, does not loop.
        /// </summary>
        private void UpdatePinnedImage()
        {
            this._nodeColorsPanel.ButtonPin.Checked = this.MainForm.PluginContext.Config.Properties.Explorer.ColorPanelPinned;

            this._nodeColorsPanel.ButtonPin.BackgroundImage = this._nodeColorsPanel.ButtonPin.Checked ? ImageResources.pin_on : ImageResources.pin_off;
        }

        private void nodeColorsPanel_AssignColorClick(object sender, AssignColorEventArgs e)
        {
            AssignColorClick?.Invoke(sender, e);
        }

        public void HidePanel()
        {
            this.treeViewSettingsPanel.Visible = false;
        }

        /// <summary>
        /// Null until the control sits on a MainFormBase; many handlers check for this, while the
        /// colour and pin handlers assume it is set.
        /// </summary>
        private MainFormBase MainForm => this.FindForm() as MainFormBase;

        /// <summary>
        /// Runs its body once, after the handle exists: it detaches itself and then hooks the main
        /// form's events. Each hook is removed before it is added so the form never holds
        /// duplicates.
        /// </summary>
        private void TreeSettings_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.IsHandleCreated || this.DesignMode)
            {
                return;
            }

            this.VisibleChanged -= this.TreeSettings_VisibleChanged;
            if (this.MainForm != null)
            {
                this.MainForm.CategoryChanged -= this.MainForm_CategoryChanged;
                this.MainForm.AssetTabPageChanged -= this.MainForm_CategoryChanged;
                this.MainForm.VisibleChanged -= this.FormParent_VisibleChanged;
                this.MainForm.FormClosing -= this.FormParent_FormClosing;

                this.MainForm.CategoryChanged += this.MainForm_CategoryChanged;
                this.MainForm.AssetTabPageChanged += this.MainForm_CategoryChanged;
                this.MainForm.VisibleChanged += this.FormParent_VisibleChanged;
                this.MainForm.FormClosing += this.FormParent_FormClosing;
                this.MainForm.Shown += (se, args) =>
                {
                    this.treeSettingsToolStrip.BackColor = this.BackColor;
                };
            }
        }

        /// <summary>
        /// Acts only for preferences opened by this control's own plugin, or for any plugin when
        /// there is no main form. It collapses the settings panel through PerformClick so the
        /// toggle and the panel stay in step.
        /// </summary>
        private void PreferencesForm_BeforePreferencesOpen(object sender, EventArgs e)
        {
            var form = (PreferencesForm) sender;
            if (this.MainForm != null && form.ParentPlugin != this.MainForm.Plugin)
            {
                return;
            }

            if (this.buttonSettings.Checked)
            {
                this.buttonSettings.PerformClick();
            }

            // Detaching the Closing handler stops the close from being cancelled; DropDownOpening
            // attaches it again the next time the menu opens.
            this.stripButtonTreenodesColorPalette.DropDown.Closing -= this.DropDown_Closing;
            this.stripButtonTreenodesColorPalette.DropDown.Close();
        }

        /// <summary>
        /// When an earlier handler has cancelled the close, the form stays open and this is treated
        /// like a visibility change. Otherwise the main form's events are unhooked.
        /// </summary>
        private void FormParent_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.Cancel)
            {
                this.FormParent_VisibleChanged(sender, e);
                return;
            }

            this.MainForm.CategoryChanged -= this.MainForm_CategoryChanged;
            this.MainForm.AssetTabPageChanged -= this.MainForm_CategoryChanged;
            this.MainForm.VisibleChanged -= this.FormParent_VisibleChanged;
            this.MainForm.FormClosing -= this.FormParent_FormClosing;
        }

        /// <summary>
        /// When the form is hidden but not being disposed, listeners hear about it as a settings
        /// change. The colour drop-down is closed in every case, and its Closing handler is
        /// detached so it cannot cancel the close.
        /// </summary>
        private void FormParent_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.MainForm.Visible && !this.MainForm.Disposing)
            {
                this.ViewSettingsVisibleChanged?.Invoke(this.treeViewSettingsPanel, EventArgs.Empty);
            }

            this.stripButtonTreenodesColorPalette.DropDown.Closing -= this.DropDown_Closing;
            this.stripButtonTreenodesColorPalette.DropDown.Close();
        }

        /// <summary>
        /// A category or tab change refreshes the buttons for the newly active tree's selection.
        /// Setting AutoClose to true first means the drop-down closes even when it is pinned.
        /// </summary>
        private void MainForm_CategoryChanged(object sender, TabChangeEventArgs e)
        {
            this.UpdateButtons(this.MainForm?.ActiveTreeView?.SelectedNode);

            this.stripButtonTreenodesColorPalette.DropDown.AutoClose = true;
            this.stripButtonTreenodesColorPalette.DropDown.Close();
        }

        /// <summary>
        /// Only UseSystemIcons triggers a refresh, because it decides whether the colour button can
        /// be enabled; UseSharedColorsIcons is matched but does nothing.
        /// </summary>
        private void IniSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((Settings) sender == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(Settings.Explorer3dClass.UseSystemIcons):
                    this.UpdateButtons(this.MainForm?.ActiveTreeView?.SelectedNode);
                    break;
                case nameof(Settings.Explorer3dClass.UseSharedColorsIcons):
                    break;
            }
        }

        /// <summary>
        /// Height is swapped with the settings panel: the strip's height is saved on show and
        /// restored on hide, so the strip keeps its size once the panel is closed.
        /// </summary>
        private void TreeViewSettingsPanel_VisibleChanged(object sender, EventArgs e)
        {
            // Parent layout is suspended while this control's height changes and resumed
            // afterwards, followed by an immediate layout pass and a repaint of the grandparent.
            this.Parent?.SuspendLayout();
            if (this.treeViewSettingsPanel.Visible)
            {
                this._defaultHeight = this.Height;
            }
            else
            {
                this.Height = this._defaultHeight;
            }

            // Keeps the toggle in step when the panel is hidden by another path, such as
            // HidePanel.
            this.buttonSettings.Checked = this.treeViewSettingsPanel.Visible;

            Control par = this.Parent;
            if (par != null)
            {
                par.ResumeLayout(false);
                par.PerformLayout();
                par.Height += 1;
                par.Parent?.Refresh();
                par.Parent?.Invalidate();
            }

            this.ViewSettingsVisibleChanged?.Invoke(this.treeViewSettingsPanel, EventArgs.Empty);

            // UpdateButtons(null) disabled the node-dependent buttons while the panel was open; on
            // hide they are enabled again from the current selection.
            if (!this.treeViewSettingsPanel.Visible)
            {
                this.UpdateButtons(this.MainForm?.ActiveTreeView?.SelectedNode);
            }
        }

        /// <summary>
        /// With CheckOnClick, Checked is already flipped before Click runs. While the panel is open
        /// UpdateButtons(null) disables every other item; on close they follow the active selection
        /// again.
        /// </summary>
        private void ButtonSettings_Click(object sender, EventArgs e)
        {
            this.treeViewSettingsPanel.Visible = !this.treeViewSettingsPanel.Visible;

            if (this.treeViewSettingsPanel.Visible)
            {
                this.UpdateButtons(null);
            }
            else
            {
                this.UpdateButtons(this.MainForm?.ActiveTreeView?.SelectedNode);
            }

            this.stripButtonTreenodesColorPalette.DropDown.Close();
        }

        /// <summary>
        /// Every opening takes the font from the main form, resizes the host to match, refreshes
        /// the panel and rebuilds the palette from the database, so colour edits show up on the
        /// next open. The Closing handler and mouse hook are attached again because several close
        /// paths detach them; removing first keeps a single subscription.
        /// </summary>
        private void ToolStripButtonSetColor_DropDownOpening(object sender, EventArgs e)
        {
            this._nodeColorsPanel.Font = this.MainForm.Font;

            this.UpdateColorPanelSize();

            this._nodeColorsPanel.UpdatePanel();

            this._nodeColorsPanel.GeneratePalette(this.GetColors());

            this.stripButtonTreenodesColorPalette.DropDown.Closing -= this.DropDown_Closing;
            this.stripButtonTreenodesColorPalette.DropDown.Closing += this.DropDown_Closing;
            this.stripButtonTreenodesColorPalette.DropDown.AutoClose = !this.MainForm.PluginContext.Config.Properties.Explorer.ColorPanelPinned;

            MouseHook.MouseMessage -= this.MouseHook_MouseMessage;
            MouseHook.MouseMessage += this.MouseHook_MouseMessage;
            this.UpdatePinnedImage();
        }

        private void ButtonSubdirectories_Click(object sender, EventArgs e)
        {
            if (this.MainForm != null)
            {
                new ShowSubDirs(this.MainForm.Plugin, this.MainForm.ActiveTreeView, CommandNames.ShowSubDirs).Execute();
            }
        }

        /// <summary>
        /// Passes the tree-node data straight to the palette panel.
        /// </summary>
        internal void SetTreeNodesData(TreeViewData.TreeNodesData nodesData)
        {
            this._nodeColorsPanel.UpdateNodeData(nodesData);
        }

        /// <summary>
        /// A node enables the colour and subfolder buttons only if the settings panel is closed,
        /// the node is a FolderBase in a TreeviewAsset, it is in that tree's selection, and it is
        /// not a SceneMaterialFolder. The colour button also needs system icons turned off; the
        /// subfolder button needs a current tree that is not the Models category. Passing null
        /// disables both.
        /// </summary>
        internal void UpdateButtons(TreeNode node)
        {
            if (this.MainForm == null)
            {
                return;
            }

            bool enabled = !this.buttonSettings.Checked && node is FolderBase &&
                           node.TreeView is TreeviewAsset tree &&
                           tree.SelectedNodes.Contains(node) &&
                           !(node is SceneMaterialFolder);

            // This generic pass sets every item except the settings button by the panel state; the
            // lines after it then override the colour and subfolder buttons.
            foreach (ToolStripItem tsb in this.treeSettingsToolStrip.Items)
            {
                if (tsb != this.buttonSettings)
                {
                    tsb.Enabled = !this.buttonSettings.Checked;
                }
            }

            this.stripButtonTreenodesColorPalette.Enabled = enabled && !this.MainForm.PluginContext.Config.Explorer.UseSystemIcons;
            this.buttonSubdirectories.Enabled = enabled && (this.MainForm.CurrentTreeView != null) &&
                                                !(this.MainForm.CurrentTreeView.Type == AssetCategory.Models);

            // The settings toggle depends only on there being a current tree.
            this.buttonSettings.Enabled = this.MainForm.CurrentTreeView != null;

            // The subfolder icon shows whether the selected folder has the ShowSubDirs flag set;
            // with no eligible node it shows the plain icon.
            if (enabled)
            {
                var folder = (FolderBase) node;
                this._nodeColorsPanel.UpdateNode(folder);
                if (folder.Flags.HasFlag(NodeFlags.ShowSubDirs))
                {
                    this.buttonSubdirectories.Image = ImageResources.show_files_subfolders_active;
                }
                else
                {
                    this.buttonSubdirectories.Image = ImageResources.show_files_subfolders;
                }
            }
            else
            {
                this._nodeColorsPanel.UpdateNode(null);
                this.buttonSubdirectories.Image = ImageResources.show_files_subfolders;
            }

            this.buttonSubdirectories.Invalidate();
        }

        /// <summary>
        /// Hover swaps in the colour icon. Nothing changes while the drop-down is open, so an open
        /// menu keeps its icon, and the image is set only when it differs.
        /// </summary>
        private void ToolStripButtonSetColor_MouseEnter(object sender, EventArgs e)
        {
            var img = ImageResources.set_folder_color_color;
            if (!this.stripButtonTreenodesColorPalette.DropDown.Visible && this.stripButtonTreenodesColorPalette.Image != img)
            {
                this.stripButtonTreenodesColorPalette.Image = img;
            }
        }

        private void ToolStripButtonSetColor_MouseLeave(object sender, EventArgs e)
        {
            var img = ImageResources.set_folder_color_bw;
            if (!this.stripButtonTreenodesColorPalette.DropDown.Visible && this.stripButtonTreenodesColorPalette.Image != img)
            {
                this.stripButtonTreenodesColorPalette.Image = img;
            }
        }

        private void ToolStripButtonSetColor_DropDownClosed(object sender, EventArgs e)
        {
            // After closing, the button keeps the colour icon only while the pointer is still over
            // it. The strip may close the drop-down while it walks its items, so the image (which lays
            // the strip out again) is changed once that walk is over.
            if (this.stripButtonTreenodesColorPalette.Owner != null)
            {
                var p = this.stripButtonTreenodesColorPalette.Owner.PointToClient(MousePosition);
                if (!this.stripButtonTreenodesColorPalette.Bounds.Contains(p))
                {
                    this.BeginInvoke(new Action(() => this.stripButtonTreenodesColorPalette.Image = ImageResources.set_folder_color_bw));
                }
            }
        }

        /// <summary>
        /// ShowAlways lets tips show even when the form is not active; separators get no tip.
        /// </summary>
        private void SetupToolTips()
        {
            this.toolTip1.ShowAlways = true;
            foreach (ToolStripItem item in this.treeSettingsToolStrip.Items)
            {
                if (item is ToolStripSeparator)
                {
                    continue;
                }

                this.toolTip1.SetToolTip(item);
            }
        }

        /// <summary>
        /// Hosts the palette panel in a control host sized to the panel's MaximumSize, inside a
        /// ContextMenuStrip 10 pixels larger in each direction. Example: a 200x150 panel gives a
        /// 210x160 menu. Minimum, maximum and actual size are the same, so the menu cannot resize
        /// itself. The foreground watcher runs only while this menu is open.
        /// </summary>
        private void InitColorPanels()
        {
            var size = this._nodeColorsPanel.MaximumSize;
            var host = new ToolStripControlHost(this._nodeColorsPanel)
            {
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                AutoSize = false,
                ControlAlign = ContentAlignment.TopLeft,
                Dock = DockStyle.Fill,
                Overflow = ToolStripItemOverflow.Never,
                Size = size
            };
            this._nodeColorsPanel.Dock = DockStyle.Fill;
            this._nodeColorsPanel.Location = Point.Empty;

            size = new Size(size.Width + 10, size.Height + 10);
            var cms = new ContextMenuStrip
            {
                AutoSize = false,
                Size = size,
                MinimumSize = size,
                MaximumSize = size,
                ShowCheckMargin = false,
                ShowImageMargin = false,
                Padding = Padding.Empty,
                Margin = Padding.Empty,
                LayoutStyle = ToolStripLayoutStyle.Table,
                Name = "dropDown",
                RenderMode = ToolStripRenderMode.System
            };
            cms.Items.Add(host);
            cms.Opened += (s, e) => this._foregroundWatcher.Start();
            cms.Closed += (s, e) => this._foregroundWatcher.Stop();
            this.stripButtonTreenodesColorPalette.DropDown = cms;
            this._nodeColorsPanel.GeneratePalette(this.GetColors());
        }

        /// <summary>
        /// Brings the host and menu sizes back in line with the panel's current MaximumSize, which
        /// may change after the font is set. It does nothing when the drop-down is not the hosted
        /// layout or the sizes already match.
        /// </summary>
        private void UpdateColorPanelSize()
        {
            var panel = this.stripButtonTreenodesColorPalette.DropDown;
            if (panel == null || panel.Items.Count == 0 ||
                !(panel.Items[0] is ToolStripControlHost host))
            {
                return;
            }

            var size = this._nodeColorsPanel.MaximumSize;
            if (host.Size != size)
            {
                host.Size = size;
            }

            size = new Size(size.Width + 10, size.Height + 10);
            if (panel.Size == size)
            {
                return;
            }

            // The old size limits are cleared first, because WinForms clamps Size between
            // MinimumSize and MaximumSize and would otherwise block the new size.
            panel.MinimumSize = Size.Empty;
            panel.MaximumSize = Size.Empty;

            panel.Size = size;
            panel.MinimumSize = size;
            panel.MaximumSize = size;
        }

        /// <summary>
        /// Decides whether a window counts as part of the colour panel's context. That is true for
        /// a zero handle, a window owned by the drop-down or the main form, any window while the
        /// main form's root is disabled, a process dialog, or the main form's separate root window.
        /// In that last case, with checkMouse set, it also requires the pointer to be over the main
        /// form. It returns false when the main form is missing or has no handle.
        /// </summary>
        private bool IsColorPanelContextWindow(IntPtr window, bool checkMouse)
        {
            // With no foreground window there is nothing to judge, so the panel stays open.
            if (window == IntPtr.Zero)
            {
                return true;
            }

            var mainForm = this.MainForm;
            if (mainForm == null || !mainForm.IsHandleCreated)
            {
                return false;
            }

            var dropDown = this.stripButtonTreenodesColorPalette.DropDown;

            if (dropDown != null && dropDown.IsHandleCreated && ForegroundWindowWatcher.IsOwnedBy(window, dropDown.Handle))
            {
                return true;
            }

            if (ForegroundWindowWatcher.IsOwnedBy(window, mainForm.Handle))
            {
                return true;
            }

            var root = ForegroundWindowWatcher.GetRootWindow(mainForm.Handle);

            if (!ForegroundWindowWatcher.IsWindowEnabledSafe(root))
            {
                return true;
            }

            if (ForegroundWindowWatcher.IsProcessDialog(window))
            {
                return true;
            }

            // This case covers a main form hosted inside a different top-level window that is now
            // in front.
            if (window == root && root != mainForm.Handle)
            {
                if (!checkMouse)
                {
                    return true;
                }

                var parentBounds = mainForm.RectangleToScreen(mainForm.ClientRectangle).Contains(MousePosition);
                return parentBounds;
            }

            return false;
        }

        private bool IsOurWindowForeground()
        {
            return this.IsColorPanelContextWindow(User32.GetForegroundWindow(), false);
        }

        /// <summary>
        /// The mouse hook is removed even when the drop-down is already hidden. The Closing handler
        /// is detached so this close cannot be cancelled.
        /// </summary>
        private void CloseColorPanel()
        {
            MouseHook.MouseMessage -= this.MouseHook_MouseMessage;

            var dropDown = this.stripButtonTreenodesColorPalette.DropDown;
            if (dropDown == null || !dropDown.Visible)
            {
                return;
            }

            dropDown.Closing -= this.DropDown_Closing;
            dropDown.Close();
        }

        /// <summary>
        /// Closes the panel as soon as the foreground moves outside the panel's context; pointer
        /// position is not checked here.
        /// </summary>
        private void ForegroundWatcher_ForegroundChanged(object sender, IntPtr window)
        {
            if (this.Disposing || this.IsDisposed)
            {
                return;
            }

            var dropDown = this.stripButtonTreenodesColorPalette.DropDown;
            if (dropDown == null || !dropDown.Visible)
            {
                return;
            }

            if (this.IsColorPanelContextWindow(window, false))
            {
                return;
            }

            this.CloseColorPanel();
        }

        /// <summary>
        /// Decides whether a close may go ahead. A foreground outside the context always allows it.
        /// For AppFocusChange it cancels while pinned, while the pointer is over the strip or the
        /// panel, or while the icon combo is open. For AppClicked with a button held, an open combo
        /// cancels; a pinned panel closes only when the click lands on the colour button itself.
        /// </summary>
        private void DropDown_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (this.Disposing || this.IsDisposed || !this.IsHandleCreated)
            {
                return;
            }

            if (!this.IsOurWindowForeground())
            {
                e.Cancel = false;
                return;
            }

            if (e.CloseReason == ToolStripDropDownCloseReason.AppFocusChange)
            {
                if (!this.stripButtonTreenodesColorPalette.DropDown.AutoClose)
                {
                    e.Cancel = true;
                }

                if (this.treeSettingsToolStrip.ClientRectangle.Contains(
                        this.treeSettingsToolStrip.PointToClient(MousePosition)))
                {
                    e.Cancel = true;
                }

                if (this._nodeColorsPanel.ClientRectangle.Contains(
                        this._nodeColorsPanel.PointToClient(MousePosition)))
                {
                    e.Cancel = true;
                }

                if (this._nodeColorsPanel.comboBoxIcons.DroppedDown)
                {
                    e.Cancel = true;
                }

                if (e.Cancel)
                {
                    return;
                }
            }
            else if (e.CloseReason == ToolStripDropDownCloseReason.AppClicked &&
                     MouseButtons != MouseButtons.None)
            {
                if (this._nodeColorsPanel.comboBoxIcons.DroppedDown)
                {
                    e.Cancel = true;
                }
                else if (!this.stripButtonTreenodesColorPalette.DropDown.AutoClose)
                {
                    // The point is taken in this control's coordinates while the button's bounds
                    // are in the strip's; the strip fills the area above the bottom-docked panel
                    // from the origin.
                    var ownerPos = this.PointToClient(MousePosition);
                    if (this.stripButtonTreenodesColorPalette.Bounds.Contains(ownerPos))
                    {
                        e.Cancel = false;
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
            }

            // A pointer outside the main form's client area overrides every cancel above.
            if (!this.MainForm.ClientRectangle.Contains(
                    this.MainForm.PointToClient(MousePosition)))
            {
                e.Cancel = false;
            }

            if (!e.Cancel)
            {
                // Once closing goes ahead the mouse hook is no longer needed; the opening and pin
                // handlers attach it again.
                MouseHook.MouseMessage -= this.MouseHook_MouseMessage;
            }
        }

        private IContainer components;
        internal ToolStripEx treeSettingsToolStrip;
        private ToolStripDropDownButton stripButtonTreenodesColorPalette;
        private ToolStripDropDownButton stripbuttonAddNode;
        private ToolStripButton buttonSubdirectories;
        private ToolStripButton buttonSettings;
        private TreeSettingsPanel treeViewSettingsPanel;
        private ToolTipAdvanced toolTip1;

        /// <summary>
        /// The components container holds the tooltip; the foreground watcher is disposed through
        /// the Disposed handler wired in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tool strip with its four right-aligned buttons and the hidden, bottom-docked
        /// settings panel. The settings button uses CheckOnClick, which ButtonSettings_Click and
        /// the panel's VisibleChanged handler rely on.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(TreeSettings));
            this.components = new Container();
            this.toolTip1 = new ToolTipAdvanced(this.components);
            this.treeSettingsToolStrip = new ToolStripEx();
            this.stripButtonTreenodesColorPalette = new ToolStripDropDownButton();
            this.stripbuttonAddNode = new ToolStripDropDownButton();
            this.buttonSubdirectories = new ToolStripButton();
            this.buttonSettings = new ToolStripButton();
            this.treeViewSettingsPanel = new TreeSettingsPanel();
            this.treeSettingsToolStrip.SuspendLayout();
            this.treeViewSettingsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeSettingsToolStrip
            // 
            this.treeSettingsToolStrip.Dock = DockStyle.Fill;
            this.treeSettingsToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.treeSettingsToolStrip.Items.AddRange(new ToolStripItem[]
            {
                this.buttonSettings,
                this.stripButtonTreenodesColorPalette,
                this.buttonSubdirectories,
                this.stripbuttonAddNode
            });
            this.treeSettingsToolStrip.Location = new Point(0, 0);
            this.treeSettingsToolStrip.Name = "treeSettingsToolStrip";
            this.treeSettingsToolStrip.Size = new Size(300, 31);
            this.treeSettingsToolStrip.TabIndex = 0;
            this.treeSettingsToolStrip.Padding = new Padding(4, 1, 4, 2);
            this.treeSettingsToolStrip.RenderMode = ToolStripRenderMode.System;
            this.treeSettingsToolStrip.Borders.Width = new Padding(0, 0, 0, 2);
            // 
            // stripButtonTreenodesColorPalette
            // 
            this.stripButtonTreenodesColorPalette.Alignment = ToolStripItemAlignment.Right;
            this.stripButtonTreenodesColorPalette.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.stripButtonTreenodesColorPalette.ImageScaling = ToolStripItemImageScaling.None;
            this.stripButtonTreenodesColorPalette.Image = ImageResources.set_folder_color_bw;
            this.stripButtonTreenodesColorPalette.Name = "stripButtonTreenodesColorPalette";
            this.stripButtonTreenodesColorPalette.Padding = new Padding(5, 2, 5, 2);
            this.stripButtonTreenodesColorPalette.Size = new Size(42, 25);
            this.stripButtonTreenodesColorPalette.ToolTipText = "Assign Color/Icon";
            // 
            // stripbuttonAddNode
            // 
            this.stripbuttonAddNode.Alignment = ToolStripItemAlignment.Right;
            this.stripbuttonAddNode.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.stripbuttonAddNode.ImageScaling = ToolStripItemImageScaling.None;
            this.stripbuttonAddNode.Image = ImageResources.add_directory;
            this.stripbuttonAddNode.Name = "stripbuttonAddNode";
            this.stripbuttonAddNode.Padding = new Padding(5, 2, 5, 2);
            this.stripbuttonAddNode.Size = new Size(42, 25);
            this.stripbuttonAddNode.ToolTipText = "Add Folder";
            // 
            // buttonSubdirectories
            // 
            this.buttonSubdirectories.Alignment = ToolStripItemAlignment.Right;
            this.buttonSubdirectories.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonSubdirectories.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonSubdirectories.Image = ImageResources.show_files_subfolders;
            this.buttonSubdirectories.Name = "buttonSubdirectories";
            this.buttonSubdirectories.Padding = new Padding(5, 2, 5, 2);
            this.buttonSubdirectories.Size = new Size(30, 25);
            this.buttonSubdirectories.ToolTipText = "Show files in subfolders";
            // 
            // buttonSettings
            // 
            this.buttonSettings.Alignment = ToolStripItemAlignment.Right;
            this.buttonSettings.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonSettings.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonSettings.Image = ImageResources.settings;
            this.buttonSettings.Name = "buttonSettings";
            this.buttonSettings.Padding = new Padding(5, 2, 5, 2);
            this.buttonSettings.Size = new Size(30, 25);
            this.buttonSettings.ToolTipText = "Tree Settings";
            this.buttonSettings.CheckOnClick = true;
            // 
            // treeViewSettingsPanel
            // 
            this.treeViewSettingsPanel.Name = "treeViewSettingsPanel";
            this.treeViewSettingsPanel.Size = new Size(300, 500);
            this.treeViewSettingsPanel.Dock = DockStyle.Bottom;
            this.treeViewSettingsPanel.BorderStyle = BorderStyle.FixedSingle;
            this.treeViewSettingsPanel.Visible = false;
            // 
            // TreeSettings
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.treeSettingsToolStrip);
            this.Controls.Add(this.treeViewSettingsPanel);
            this.Name = "TreeSettings";
            this.Size = new Size(300, 32);
            this.treeViewSettingsPanel.ResumeLayout(false);
            this.treeViewSettingsPanel.PerformLayout();
            this.treeSettingsToolStrip.ResumeLayout(false);
            this.treeSettingsToolStrip.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
