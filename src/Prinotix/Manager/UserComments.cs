/*
 * Lets the user view, edit and store a free-text description for items selected in a shell list
 * view, through a rich text box in a status panel. The box starts read-only. A mouse click makes
 * it editable when the selection allows descriptions. Escape, Cancel, Save, losing focus or a new
 * selection switch it back, and that switch calls UpdateMeta, which either restores the shown text
 * or writes the text to every allowed selected item. _cancelChangeMeta decides between these: it
 * is true except between a Save click and the next read-only switch. The static ItemMeta.GetMeta
 * and SaveMeta handlers load and store descriptions in the materialdata or filedata database
 * tables. Form closing is held back while a cross-thread refresh is running.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using Prinotix;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.ItemMeta;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using static Prinotix.MaxOps.Scene;
using Prinotix.Proxy;
using static Prinotix.IO.ItemMeta;
using static Prinotix.Manager.Assets.ItemDescription;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager
{
    using Prinotix.Manager.Localization.Properties;
    using ItemChangedEventArgs = Prinotix.Manager.ShellControls.ItemChangedEventArgs;
    public sealed class UserComments
    {
        #region Fields

        /// <summary>
        /// Host form of the list view, looked up once at construction; it stays null if the list
        /// view has no form yet, and then closing is never hooked.
        /// </summary>
        private readonly Form _parentForm;
        private readonly ToolStripStatus.StatusData _statusPanel;
        private readonly ShellListView _listView;
        private readonly WrapperRichTextBox descriptionTextBox;
        /// <summary>
        /// When true, the next switch to read-only discards edits and restores the last loaded
        /// text. Only a Save click clears it, for one switch, and UpdateMeta sets it back to true.
        /// </summary>
        private bool _cancelChangeMeta = true;
        /// <summary>
        /// True while the replace-or-append dialog is open, so the focus loss the dialog causes
        /// does not end editing.
        /// </summary>
        private bool _saveMetaProcess = false;
        /// <summary>
        /// Append (true) or replace (false) for the pending save; UpdateMeta reads it before
        /// SetReadOnlyTextBox resets it to false.
        /// </summary>
        private bool _saveAppendMeta = true;
        /// <summary>
        /// Set only by typing while the box is editable; UpdateMeta(item, ...) writes nothing
        /// unless it is set.
        /// </summary>
        private volatile bool _updatedMeta = false;
        private readonly PluginContext _properties;
        private readonly object _lockObject = new object();
        /// <summary>
        /// Meta of the single item whose description is shown. It is matched against item.Name to
        /// detect reselection and supplies the text restored on cancel.
        /// </summary>
        private Prinotix.IO.ItemMeta fileMetaSave;
        /// <summary>
        /// Item the panel currently describes, compared by reference throughout.
        /// </summary>
        private volatile ListItemBase dscItem;

        #endregion

        #region Initialize Form

        /// <summary>
        /// Builds the editor on the panel's existing controls and hooks every event this class
        /// reacts to.
        /// </summary>
        public UserComments(ToolStripStatus.StatusData panel, ShellListView listView)
        {
            _statusPanel = panel;
            _listView = listView;
            _properties = PluginContext.Get(_listView.Plugin);

            descriptionTextBox = _statusPanel.DescriptionTextBox;

            descriptionTextBox.LinkClicked += DescriptionTextBox_LinkClicked;
            descriptionTextBox.TextChanged += metaTextBox_TextChanged;
            descriptionTextBox.KeyPress += Comment_KeyPress;
            descriptionTextBox.LostFocus += TextBoxComment_LostFocus;
            descriptionTextBox.MouseUp += DescriptionTextBox_MouseUp;

            // Save and cancel buttons stay hidden until editing starts. Their LostFocus goes to
            // the same handler, so moving focus from them to elsewhere also ends editing.
            _statusPanel.PanelSaveButtons.Visible = false;
            foreach (var c in _statusPanel.PanelSaveButtons.Controls)
            {
                ((Control)c).LostFocus += TextBoxComment_LostFocus;
            }

            _statusPanel.TemplateDescriptionButton.Click += btnDskSaveAsTemplate_Click;
            _statusPanel.SaveDescriptionButton.ButtonClick += btnSaveComment_Click;
            _statusPanel.SaveDescriptionButton.DropDownOpening += btnSaveDescription_DropDownOpening;
            _statusPanel.CancelCommentButton.Click += btnCancelComment_Click;
            _statusPanel.UseTemplateCheckbox.Checked = _properties.Config.Explorer.UseDescriptionTemplate;
            _statusPanel.UseTemplateCheckbox.CheckedChanged += useTemplate_CheckedChanged;

            // Removing before adding leaves one subscription per instance on the static events
            // even if this runs twice for the same object.
            Prinotix.IO.ItemMeta.GetMeta -= ItemMeta_GetMeta;
            Prinotix.IO.ItemMeta.SaveMeta -= ItemMeta_SaveMeta;
            Prinotix.IO.ItemMeta.GetMeta += ItemMeta_GetMeta;
            Prinotix.IO.ItemMeta.SaveMeta += ItemMeta_SaveMeta;

            _listView.ItemsSelectionCompleted += ExplorerListView_ItemsSelectionCompleted;
            _listView.ItemChanged += ExplorerListView_ItemChanged;
            _listView.NavigationComplete += ExplorerListView_NavigationComplete;

            // ReadOnly is passed to itself, so UpdateMeta is not triggered; only colours, the save
            // button and the scrollbars are brought in line with the current state.
            SetReadOnlyTextBox(descriptionTextBox.ReadOnly);

            _parentForm = _listView.FindForm();

            if (_parentForm != null)
            {
                _parentForm.FormClosing += MainForm_Closing;
            }
        }

        #endregion

        #region Event Service

        /// <summary>
        /// Flags kept as longs with Interlocked access, because ItemChanged may arrive on a thread
        /// other than the one that handles closing.
        /// </summary>
        private long _isClosing = 0;
        private long _isInvokeProcess = 0;

        private bool IsClosingProcess
        {
            get => Interlocked.Read(ref _isClosing) == 1;
            set => Interlocked.Exchange(ref _isClosing, value ? 1 : 0);
        }

        private bool IsInvokeProcess
        {
            get => Interlocked.Read(ref _isInvokeProcess) == 1;
            set => Interlocked.Exchange(ref _isInvokeProcess, value ? 1 : 0);
        }

        /// <summary>
        /// A close that arrives while a marshalled refresh is running is cancelled. The refresh's
        /// finally block calls Close again once it sees IsClosingProcess. Handlers are detached in
        /// both cases.
        /// </summary>
        private void MainForm_Closing(object sender, CancelEventArgs e)
        {
            if (e.Cancel)
            {
                return;
            }

            IsClosingProcess = true;
            if (IsInvokeProcess)
            {
                e.Cancel = true;
            }

            if (_listView != null && _listView.IsDisposed == false)
            {
                _listView.ItemsSelectionCompleted -= ExplorerListView_ItemsSelectionCompleted;
                _listView.ItemChanged -= ExplorerListView_ItemChanged;
                _listView.NavigationComplete -= ExplorerListView_NavigationComplete;
            }

            Prinotix.IO.ItemMeta.GetMeta -= ItemMeta_GetMeta;
            Prinotix.IO.ItemMeta.SaveMeta -= ItemMeta_SaveMeta;
        }

        private string TemplateFile => AssetPath.Combine(_properties.Paths.Settings, "DescriptionTemplate.txt");

        /// <summary>
        /// Editing needs a supported tree category, at least one selected row, and at least one
        /// selected item that passes IsItemMetaAllow.
        /// </summary>
        private bool IsMetaAllow()
        {
            if (_listView?.TreeView != null && _listView.IsDisposed == false &&
                IsUserDescriptionSupport(_listView.TreeView.Type) && _listView.SelectedIndices.Count > 0)
            {
                return _listView.SelectedShellItems.Any(item => IsItemMetaAllow(item));
            }

            return false;
        }

        /// <summary>
        /// Non-material items are always allowed. Materials need loaded info, must not be
        /// displacement or normal types, and need CustAttrib above zero with a MaterialLibrary as
        /// parent.
        /// </summary>
        private static bool IsItemMetaAllow(ListItemBase item)
        {
            if (item == null)
            {
                return false;
            }

            if (item is MaterialListItem materialItem)
            {
                if (materialItem.MaterialInfo == null)
                {
                    return false;
                }

                if (materialItem.MaterialInfo.SuperClass.HasAnyEnum(
                    Assets.Properties.MaterialSuperClass.VR_Displacement, Assets.Properties.MaterialSuperClass.VR_Normal))
                {
                    return false;
                }

                if (materialItem.MaterialInfo.CustAttrib > 0 && materialItem.ParentNode is MaterialLibrary)
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// True when the category has any one of the four listed flags.
        /// </summary>
        private static bool IsUserDescriptionSupport(AssetCategory type)
        {
            return type.HasAnyEnum(
                AssetCategory.Models,
                AssetCategory.Materials,
                AssetCategory.Catalog,
                AssetCategory.Bitmap);
        }

        /// <summary>
        /// Unless update is forced, a single selection that is already dscItem is skipped.
        /// Otherwise the given item, or the first selected item, becomes dscItem, and a missing
        /// description is built from GetFileLabels.
        /// </summary>
        private void SetPanelDescription(bool update = false, ListViewItem item = null)
        {
            if (update == false && _listView.SelectedIndices.Count == 1)
            {
                if ((item ?? _listView.GetSelectedItem(0)) == dscItem)
                {
                    return;
                }
            }

            lock (_lockObject)
            {
                dscItem = (item ?? _listView.GetSelectedItem(0)) as ListItemBase;
            }

            if (dscItem == null)
            {
                return;
            }

            if (dscItem.ItemData.Description == null)
            {
                lock (_lockObject)
                {
                    dscItem.ItemData.UpdateDescription(GetFileLabels(dscItem), true);
                }
            }
        }

        /// <summary>
        /// Removing then adding keeps exactly one AfterLabelEdit subscription no matter how many
        /// navigations occur.
        /// </summary>
        private void ExplorerListView_NavigationComplete(object sender, NavigationCompleteEventArgs e)
        {
            _listView.AfterLabelEdit -= explorerListView_AfterLabelEdit;
            _listView.AfterLabelEdit += explorerListView_AfterLabelEdit;
        }

        /// <summary>
        /// Reacts only to bitmap info changes. The old description is captured first so the panel
        /// refreshes only if the change altered it.
        /// </summary>
        private void ExplorerListView_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            if (_statusPanel.IsDisposed || _statusPanel.Disposing || e.Item == null || _listView.IsDisposed || _isClosing == 1 || e.Type != typeof(BitmapInfo))
            {
                return;
            }

            var changedItem = e.Item;

            var description = changedItem.ItemData.Description;
            // In thumbnail view, once the bitmap width is known, a missing description is filled
            // in from the file labels.
            if (_listView.View == ListViewType.Thumbnails && changedItem.ItemData.Description == null && changedItem.BitmapInfo.Width > 0)
            {
                changedItem.ItemData.UpdateDescription(GetFileLabels(changedItem), true);
            }

            // Only a changed description of the item the panel shows needs a refresh.
            if (changedItem != dscItem || description == changedItem.ItemData.Description)
            {
                return;
            }

            // Marks a refresh in progress, so MainForm_Closing cancels any close attempted before
            // it finishes.
            IsInvokeProcess = true;

            // Invoke is synchronous, so the finally block has run before the lines after this
            // if-else.
            if (_listView.IsHandleCreated && _listView.InvokeRequired)
            {
                _listView.Invoke((Action)(() =>
                {
                    try
                    {
                        if (_listView.IsDisposed || _listView.Disposing || IsClosingProcess)
                        {
                            return;
                        }

                        SetPanelDescription(update: true, changedItem);
                    }
                    finally
                    {
                        IsInvokeProcess = false;
                        if (IsClosingProcess)
                        {
                            _parentForm.Close();
                        }
                    }
                }));
            }
            else
            {
                SetPanelDescription(update: true, changedItem);
            }

            IsInvokeProcess = false;
            if (IsClosingProcess)
            {
                _parentForm.Close();
            }
        }

        /// <summary>
        /// If the same single item stays selected and fileMetaSave is absent or belongs to it,
        /// nothing changes. Any selection that is not a single item clears dscItem.
        /// </summary>
        private void ExplorerListView_ItemsSelectionCompleted(object sender, EventArgs e)
        {
            if (_listView.TreeView == null)
            {
                return;
            }

            if (IsUserDescriptionSupport(_listView.TreeView.Type))
            {
                ListItemBase itemSelected = null;
                if (dscItem != null)
                {
                    if (_listView.SelectedIndices.Count == 1)
                    {
                        itemSelected = _listView.GetSelectedItem(0);
                    }

                    if (itemSelected == dscItem && itemSelected != null)
                    {
                        if (fileMetaSave == null || fileMetaSave.ItemID == itemSelected.Name)
                        {
                            return;
                        }
                    }

                    if (itemSelected == null)
                    {
                        dscItem = null;
                    }
                }

                // Clearing _updatedMeta before SetDescription means a pending edit is discarded,
                // not saved, when the selection changes.
                _updatedMeta = false;
                SetDescription();
            }
        }

        /// <summary>
        /// A rename can change the labels a description is built from, so the refresh is forced and
        /// marshalled to the panel's thread.
        /// </summary>
        private void explorerListView_AfterLabelEdit(object sender, EventArgs e)
        {
            _statusPanel.InvokeIfNeeded(() => { SetPanelDescription(true); });
        }

        /// <summary>
        /// Cancel starts true, so every early return tells the raiser the save did not happen. Only
        /// a successful AddItemData write clears it.
        /// </summary>
        private void ItemMeta_SaveMeta(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Tables table;
            Prinotix.IO.ItemMeta meta;
            long? metaId;

            switch (sender)
            {
                // MaterialMeta is tested before the general ItemMeta case so materials take their
                // own table. Their ItemID must parse as a long, and an ID of "0" is not stored.
                case MaterialMeta material:
                    if (material.ItemID == "0")
                    {
                        return;
                    }

                    table = Tables.materialdata;
                    meta = material;
                    metaId = _properties.DataBase.GetDbService().GetMaterialDataItemID(long.Parse(meta.ItemID));
                    break;

                case Prinotix.IO.ItemMeta file:
                    if (File.Exists(file.ItemID) == false)
                    {
                        return;
                    }

                    // Files whose meta came from the database report success without writing
                    // anything here.
                    if (file.Source.HasFlag(MetaSource.MaterialDatabase))
                    {
                        e.Cancel = false;
                        return;
                    }

                    table = Tables.filedata;
                    meta = file;
                    metaId = _properties.DataBase.AddFile(meta.ItemID, null);

                    break;

                default:
                    return;
            }

            e.Cancel = _properties.DataBase.AddItemData(metaId, table, Column.UserComment, meta.Description) == false;
        }

        /// <summary>
        /// Fills a meta from the database unless it is excluded. Materials resolve their row by
        /// numeric ID; files must exist on disk and resolve by path.
        /// </summary>
        private void ItemMeta_GetMeta(object sender, EventArgs e)
        {
            Tables table;
            Prinotix.IO.ItemMeta meta;
            long? metaId;

            switch (sender)
            {
                case MaterialMeta material:
                    if (material.ExcludeDatabase)
                    {
                        return;
                    }

                    if (material.ItemID == "0")
                    {
                        return;
                    }

                    table = Tables.materialdata;
                    meta = material;
                    metaId = _properties.DataBase.GetDbService().GetMaterialDataItemID(long.Parse(meta.ItemID));
                    break;

                case Prinotix.IO.ItemMeta file:
                    if (file.ExcludeDatabase)
                    {
                        return;
                    }

                    if (File.Exists(file.ItemID) == false)
                    {
                        return;
                    }

                    table = Tables.filedata;
                    meta = file;
                    metaId = _properties.DataBase.GetDbService().GetDataItemID(meta.ItemID, Tables.filedata);
                    break;

                default:
                    return;
            }

            // No row means no stored comment, and the meta is left as it was.
            if (metaId == null)
            {
                return;
            }

            var description = _properties.DataBase.GetItemData<string>(metaId, table, Column.UserComment);

            // Marking the source as database lets ItemMeta_SaveMeta tell a loaded file meta apart
            // from user input.
            meta.Source = MetaSource.MaterialDatabase;
            meta.Update(description);
        }

        /// <summary>
        /// Writes the box text into one item's meta and saves it. With append, the text is added as
        /// a new last line unless the meta already ends with it.
        /// </summary>
        private void UpdateMeta(ListItemBase item, bool updateMetaSave, bool append)
        {
            // Example: the meta is "Oak\r\nRed" and the box holds "Red". The meta ends with "Red",
            // so 3 characters are cut and the rest trimmed to "Oak". The new text "Oak" + NewLine
            // + "Red" then equals the old one, and nothing is saved.
            string RemoveAtEnd(string source, string value)
            {
                var temp = source.TrimEnd();
                if (temp.EndsIgnoreCase(value.Trim()))
                {
                    source = temp.Substring(0, temp.Length - value.Length).TrimEnd();
                }

                return source;
            }

            if (item == null || _updatedMeta == false)
            {
                return;
            }

            try
            {
                var meta = item.GetItemMeta();

                if (meta == null || _updatedMeta == false)
                {
                    return;
                }

                var newDescription = descriptionTextBox.Text;

                if (append && string.IsNullOrWhiteSpace(meta.Description) == false &&
                    meta.Description.Trim() != descriptionTextBox.Text.Trim())
                {
                    var textSarch = descriptionTextBox.Text.Trim();
                    newDescription = RemoveAtEnd(meta.Description, textSarch).TrimEnd() + Environment.NewLine + textSarch;
                }

                // Text that differs from the stored description only in surrounding whitespace is
                // not saved.
                if (meta.Description.Trim() == newDescription.Trim())
                {
                    return;
                }

                // Materials without categories first get their folder and material rows added. A
                // folder DbIndex below 1 means the node was not stored, and the thrown error is
                // reported by the catch below.
                if (item is MaterialListItem materialItem)
                {
                    if (materialItem.ParentNode is FolderBase currentFolder && materialItem.ItemData.HasCategories != ItemFlag.Yes)
                    {
                        _properties.DataBase.AddNode(currentFolder, false);
                        if (currentFolder.DbIndex < 1)
                        {
                            throw new InvalidDataException($"{Logging.GetCurrentMethod()} can't add material node {currentFolder} to database");
                        }

                        _properties.DataBase.AddMaterials(new[] { materialItem }, currentFolder, Renderers.MeditRend);
                    }
                }

                meta.Source = MetaSource.UserInput;
                meta.Update(newDescription);

                // Only a single-item save keeps the meta, so a later cancel restores the saved
                // text and reselecting the item is recognised.
                if (updateMetaSave)
                {
                    fileMetaSave = meta;
                    fileMetaSave.Source = MetaSource.UserInput;
                    fileMetaSave?.Update(newDescription);
                }

                // Keeps the loaded file info in step so it shows the new text without a reload.
                if (item is MaxFileListItem max && max.IsFileInfoLoaded)
                {
                    max.FileInfo.FileData.Description = newDescription;
                }

                // The description flag is Yes only when saving succeeded and the text is not
                // blank; otherwise it is set to No.
                if (meta.Save() && string.IsNullOrWhiteSpace(meta.Description) == false)
                {
                    item.ItemData?.UpdateFlag(ItemControlType.Description, ItemFlag.Yes, true);
                }
                else
                {
                    item.ItemData?.UpdateFlag(ItemControlType.Description, ItemFlag.No, true);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
                MessageBox.Show(ex.Message, Resources.Common_ErrorExclaim);
            }
        }

        /// <summary>
        /// A selection other than the single item fileMetaSave belongs to resets the edit state and
        /// returns the box to read-only. The text shown is the item's description, blank for
        /// several items, or the placeholder when nothing is selected.
        /// </summary>
        private void SetDescription()
        {
            ListItemBase item = null;
            if (_listView.SelectedIndices.Count == 1)
            {
                item = _listView.GetSelectedItem(0);
            }

            if (item == null || fileMetaSave == null || fileMetaSave.ItemID != item.Name)
            {
                _updatedMeta = false;
                fileMetaSave = null;
                SetReadOnlyTextBox(true);
                _cancelChangeMeta = true;
            }

            if (item != null)
            {
                SetDescription(item);
            }
            else if (_listView.SelectedIndices.Count > 0)
            {
                descriptionTextBox.Text = string.Empty;
            }
            else
            {
                descriptionTextBox.Text = Resources.UserComments_CommentDefaultPlaceholder;
            }
        }

        /// <summary>
        /// Leaves the box alone when it already shows this item's meta. Shell items that are
        /// missing or under 32 bytes in size get no description.
        /// </summary>
        private void SetDescription(ListItemBase item)
        {
            SetReadOnlyTextBox(true);
            if (item == null || (fileMetaSave != null && fileMetaSave.ItemID == item.Name))
            {
                return;
            }

            if (item.HasShell() && (item.Shell?.IsMissing == true || item.Shell?.Size < 32))
            {
                return;
            }

            dscItem = item;

            var meta = dscItem.GetItemMeta();
            if ((string.IsNullOrWhiteSpace(meta?.Description)))
            {
                descriptionTextBox.Text = string.Empty;
                fileMetaSave = null;
            }
            else
            {
                descriptionTextBox.Text = meta.Description;
                fileMetaSave = meta;
            }
        }

        #endregion

        #region Event Handlerts

        /// <summary>
        /// Clearing _cancelChangeMeta makes the read-only switch below save instead of discard.
        /// With several items and text present, Yes means replace and No means append; any other
        /// dialog result keeps replace.
        /// </summary>
        private void btnSaveComment_Click(object sender, EventArgs e)
        {
            if (_statusPanel.SaveDescriptionButton.Selected)
            {
                _cancelChangeMeta = false;
                _saveAppendMeta = false;
                if (_statusPanel.Multiselection && string.IsNullOrWhiteSpace(_statusPanel.DescriptionTextBox.Text) == false)
                {
                    _saveMetaProcess = true;
                    var save = new MessageBoxEx
                    {
                        Yes = Resources.MaxCommands_Replace,
                        No = Resources.UserComments_Append,
                        Message = Resources.UserComments_ReplaceOrAppendQuestion,
                        Caption = Resources.UserComments_SaveDescriptionCaption
                    }.ShowDialog(_statusPanel);

                    if (save == DialogResult.No)
                    {
                        _saveAppendMeta = true;
                    }

                    _saveMetaProcess = false;
                }

                SetReadOnlyTextBox(true);
            }
        }

        /// <summary>
        /// _cancelChangeMeta stays true here, so the switch to read-only throws the edit away.
        /// </summary>
        private void btnCancelComment_Click(object sender, EventArgs e)
        {
            if (_statusPanel.CancelCommentButton.Selected)
            {
                SetReadOnlyTextBox(true);
            }
        }

        /// <summary>
        /// Text set by code while the box is read-only does not count as an edit.
        /// </summary>
        private void metaTextBox_TextChanged(object sender, EventArgs e)
        {
            if (sender is TextBoxBase box && box.ReadOnly == false)
            {
                _updatedMeta = true;
            }
        }

        private void btnSaveDescription_DropDownOpening(object sender, EventArgs e)
        {
            _statusPanel.TemplateDescriptionButton.Enabled = string.IsNullOrWhiteSpace(descriptionTextBox.Text) == false;
        }

        /// <summary>
        /// Overwrites the template with the box text, using the same Encoding.Default that
        /// UpdateMeta reads it with.
        /// </summary>
        private void btnDskSaveAsTemplate_Click(object sender, EventArgs e)
        {
            using (var sw = new StreamWriter(TemplateFile, false, Encoding.Default))
            {
                sw.Write(descriptionTextBox.Text);
            }
        }

        /// <summary>
        /// Clicking the read-only box starts editing when the selection allows descriptions.
        /// </summary>
        private void DescriptionTextBox_MouseUp(object sender, MouseEventArgs e)
        {
            if (descriptionTextBox.ReadOnly && IsMetaAllow())
            {
                SetReadOnlyTextBox(false);
                descriptionTextBox.Select();
                descriptionTextBox.Focus();
            }
        }

        /// <summary>
        /// While editing, the text is saved through the save button before the link opens; errors
        /// from either step are swallowed.
        /// </summary>
        private void DescriptionTextBox_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            if (e.LinkText != null)
            {
                try
                {
                    if (descriptionTextBox.ReadOnly == false)
                    {
                        _statusPanel.Select();
                        _statusPanel.SaveDescriptionButton.PerformButtonClick();
                    }

                    Helpers.OpenUrl(e.LinkText);
                }
                catch
                {
                }
            }
        }

        private void useTemplate_CheckedChanged(object sender, EventArgs e)
        {
            _properties.Config.Explorer.UseDescriptionTemplate = _statusPanel.UseTemplateCheckbox.Checked;
        }

        private void Comment_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 27 is Escape and ends editing with the cancel flag unchanged, which
            // discards the edit.
            if (e.KeyChar == 27)
            {
                SetReadOnlyTextBox(true);
            }
            else if (e.KeyChar == '\n')
            {
                _statusPanel.SaveDescriptionButton.Select();
                _statusPanel.SaveDescriptionButton.PerformButtonClick();
            }
        }

        /// <summary>
        /// Focus moving into the save buttons' container keeps the box editable; focus going
        /// anywhere else ends editing.
        /// </summary>
        private void TextBoxComment_LostFocus(object sender, EventArgs e)
        {
            if (_saveMetaProcess)
            {
                return;
            }

            if (descriptionTextBox.Focused == false)
            {
                if (IsControlFocused(_statusPanel.PanelSaveButtons.Parent))
                {
                    return;
                }

                SetReadOnlyTextBox(true);
            }
        }

        /// <summary>
        /// Looks at each child and grandchild and recurses into grandchildren, so focus at any
        /// depth under parent is found.
        /// </summary>
        private static bool IsControlFocused(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                if (child.Focused)
                {
                    return true;
                }

                foreach (Control cld in child.Controls)
                {
                    if (cld.Focused)
                    {
                        return true;
                    }

                    if (IsControlFocused(cld))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// UpdateMeta runs only when ReadOnly actually changes, so repeated calls never save or
        /// restore twice.
        /// </summary>
        private void SetReadOnlyTextBox(bool readOnly)
        {
            if (descriptionTextBox.ReadOnly != readOnly)
            {
                descriptionTextBox.ReadOnly = readOnly;
                UpdateMeta();
            }

            if (readOnly)
            {
                if (descriptionTextBox.ForeColor != Color.DarkGray)
                {
                    descriptionTextBox.ForeColor = Color.DarkGray;
                    if (descriptionTextBox.Parent != null)
                    {
                        descriptionTextBox.BackColor = descriptionTextBox.Parent.BackColor;
                    }
                }
            }
            else
            {
                if (ColorTheme.UseDarkTheme)
                {
                    descriptionTextBox.ForeColor = Color.Black;
                    descriptionTextBox.BackColor = Color.DarkGray;
                }
                else
                {
                    descriptionTextBox.ForeColor = SystemColors.WindowText;
                    descriptionTextBox.BackColor = SystemColors.Window;
                }
            }

            // Reset after UpdateMeta has used it, so the next save defaults to replace unless the
            // dialog picks append again.
            _saveAppendMeta = false;
            UpdateScrollBars();
        }

        /// <summary>
        /// Applies a ReadOnly change. Turning read-only either restores the text (cancel) or saves
        /// it to the allowed selected items; turning editable may preload the template.
        /// </summary>
        private void UpdateMeta()
        {
            _statusPanel.SaveDescriptionButton.Owner.Enabled = descriptionTextBox.ReadOnly == false;
            _statusPanel.PanelSaveButtons.Visible = descriptionTextBox.ReadOnly == false;

            if (descriptionTextBox.ReadOnly)
            {
                // Cancel path: restores the last loaded text, a blank for several items, or the
                // placeholder.
                if (_cancelChangeMeta)
                {
                    _updatedMeta = false;
                    if (_listView != null && _listView.IsDisposed == false && IsMetaAllow())
                    {
                        if (fileMetaSave != null)
                        {
                            descriptionTextBox.Text = fileMetaSave.Description;
                        }
                        else if (_listView.SelectedIndices.Count > 0)
                        {
                            descriptionTextBox.Text = string.Empty;
                        }
                        else
                        {
                            descriptionTextBox.Text = Resources.UserComments_CommentDefaultPlaceholder;
                        }
                    }
                }
                else
                {
                    if (_listView != null && _listView.IsDisposed == false && IsMetaAllow())
                    {
                        // Only a single allowed item updates fileMetaSave, because with several
                        // items the box no longer matches one meta.
                        var items = _listView.SelectedShellItems.Where(item => IsItemMetaAllow(item)).ToArray();
                        var count = items.Length;
                        foreach (var item in items)
                        {
                            UpdateMeta(item, count == 1, _saveAppendMeta);
                        }

                        // After an append the box holds only the added line, so it is cleared and
                        // no longer reflects any item.
                        if (_saveAppendMeta)
                        {
                            if (_listView.SelectedIndices.Count > 0)
                            {
                                descriptionTextBox.Text = string.Empty;
                            }
                            else
                            {
                                descriptionTextBox.Text = Resources.UserComments_CommentDefaultPlaceholder;
                            }
                        }

                        // Repaints the list so updated description flags show.
                        _listView.InvokeIfNeeded(() => { _listView.Invalidate(_listView.ClientRectangle); });
                    }

                    _updatedMeta = false;
                    if (_listView != null && _listView.IsDisposed == false)
                    {
                        _listView?.Select();
                        _listView?.Focus();
                    }
                }

                // Shows the start of the text in the read-only box.
                descriptionTextBox.Select(0, 0);
                descriptionTextBox.ScrollToCaret();
            }
            else if (descriptionTextBox.Text.Trim() == string.Empty || descriptionTextBox.Text == Resources.UserComments_CommentDefaultPlaceholder)
            {
                if (_statusPanel.UseTemplateCheckbox.Checked && FileEx.Exists(TemplateFile))
                {
                    descriptionTextBox.Text = File.ReadAllText(TemplateFile, Encoding.Default);
                    descriptionTextBox.Select(descriptionTextBox.Text.Length, 0);
                }
            }

            _cancelChangeMeta = true;
        }

        /// <summary>
        /// Read-only boxes show no scrollbars and editable ones show a vertical bar. LostFocus is
        /// detached around the change so any focus loss it causes does not end editing.
        /// </summary>
        private void UpdateScrollBars()
        {
            if (descriptionTextBox.ReadOnly)
            {
                if (descriptionTextBox.ScrollBars != RichTextBoxScrollBars.None)
                {
                    descriptionTextBox.ScrollBars = RichTextBoxScrollBars.None;
                }
            }
            else if (descriptionTextBox.ScrollBars != RichTextBoxScrollBars.Vertical)
            {
                descriptionTextBox.LostFocus -= TextBoxComment_LostFocus;
                descriptionTextBox.ScrollBars = RichTextBoxScrollBars.Vertical;
                descriptionTextBox.LostFocus += TextBoxComment_LostFocus;
            }
        }

        #endregion
    }
}
