/*
 * Lets the user manage a list of user script entries (InterfaceElement) taken from a
 * UserCustomizeInterface. Each list row holds its element in Tag, and every edit (rename, category
 * boxes, toolbar flag, icon, file path, order, add and remove) changes that element and writes it
 * back to the row. The list view is the working copy until closing, when the rows' elements are
 * gathered in row order, passed to Update and saved. Icons sit in the list's small image list
 * under the hash-code string of the element's path, with slot 0 a blank bitmap. The
 * _checkedChanging flag makes the checkbox handlers ignore states that the selection code sets
 * itself.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.MaxOps;
using Prinotix.Resources;

using ManagedServices;
using CheckBox = System.Windows.Forms.CheckBox;


// ReSharper disable LoopCanBeConvertedToQuery

namespace Prinotix.Manager.Forms
{
    public partial class CustomMenuForm : WrapperForm
    {
        /// <summary>
        /// Supplies the starting entries in FillListView and receives the final list only in
        /// SaveScripts.
        /// </summary>
        private readonly UserCustomizeInterface _customizeInterface;
        /// <summary>
        /// Category given to an entry added through SetItemPath.
        /// </summary>
        private readonly AssetCategory _currentCategory;

        /// <summary>
        /// While true, checkbox_CheckedChanged and checkBoxDisplayToolbar_CheckedChanged return at
        /// once, so states set by code are not taken as user edits. Load sets it, and it stays set
        /// until a row is selected.
        /// </summary>
        private bool _checkedChanging;

        /// <summary>
        /// Category boxes whose captions must equal AssetCategory names, because checking them,
        /// parsing them and removing them all compare against the caption text.
        /// </summary>
        private readonly CheckBox[] _checkBoxes;
        /// <summary>
        /// Width and height in pixels of the small image list, and the size quoted in the add-icon
        /// tooltip.
        /// </summary>
        private const int ICONS_SIZE = 30;

        public CustomMenuForm(UserCustomizeInterface customizeInterface, AssetCategory currentCategory)
        {
            // Runs first so the checkbox fields exist when _checkBoxes is built from them.
            InitializeComponent();

            _checkBoxes = new[]
            {
                checkBoxModels,
                checkBoxMaterials,
                checkBoxTextures,
                checkBoxHDRI,
                checkBoxIES
            };

            _customizeInterface = customizeInterface;
            _currentCategory = currentCategory;
            listViewMenus.MouseDoubleClick += listViewMenus_MouseDoubleClick;

            toolTip1.SetToolTip(buttonAddIcon, string.Format("添加PNG图像. \r\n自定义图标的大小必须是{0}x{0}像素。", ICONS_SIZE));
        }

        /// <summary>
        /// Opens the selected row's script in the MaxScript editor, taking the path from the row's
        /// Name; the MaxScript try/catch keeps an edit failure inside MaxScript.
        /// </summary>
        private void listViewMenus_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (listViewMenus.SelectedIndices.Count == 0)
            {
                return;
            }

            MaxscriptSDK.ExecuteMaxscriptCommand(string.Format("try (edit (\"{0}\"))catch()", MaxScript.GetSafePath(listViewMenus.SelectedItems[0].Name)));
        }

        /// <summary>
        /// Starts with the category boxes and the icon button disabled and the change flag set;
        /// FillListView then selects the last row, and the selection handler enables the controls
        /// and clears the flag.
        /// </summary>
        private void CustomMenu_Load(object sender, EventArgs e)
        {
            _checkedChanging = true;

            foreach (CheckBox cb in _checkBoxes)
            {
                cb.Enabled = false;
            }

            buttonAddIcon.Enabled = false;

            var img = new Bitmap(ImageResources.sort_asc);
            buttonMoveUp.BackgroundImage = img;
            var img2 = new Bitmap(ImageResources.sort_desc);
            buttonMoveDown.BackgroundImage = img2;

            ColorTheme.SetColor(this);
            // With null both move buttons stay off until a row is selected.
            EnableItemPositionButtons(null);
            FillListView();
        }

        /// <summary>
        /// Builds a new image list and one row per element, in the interface's order.
        /// </summary>
        private void FillListView()
        {
            listViewMenus.SmallImageList = new ImageList
            {
                ColorDepth = ColorDepth.Depth32Bit,
                ImageSize = new Size(ICONS_SIZE, ICONS_SIZE)
            };
            // Slot 0 is a blank image, the index UpdateImageKeys gives rows that have no icon.
            listViewMenus.SmallImageList.Images.Add(new Bitmap(ICONS_SIZE, ICONS_SIZE));

            foreach (InterfaceElement script in _customizeInterface.InterfaceElements)
            {
                AddListViewItem(script);
            }

            if (listViewMenus.Items.Count > 0)
            {
                // Selecting the last row raises ItemSelectionChanged, which loads that element
                // into the controls.
                listViewMenus.Items[listViewMenus.Items.Count - 1].Selected = true;
            }
        }

        /// <summary>
        /// Adds one row whose Name is the script path and whose Tag is the element; rows whose file
        /// is not on disk are drawn red until SetItemPath gives them a new path.
        /// </summary>
        private ListViewItem AddListViewItem(InterfaceElement script)
        {
            // Every method rebuilds the key the same way from the path, so a path whose hash is
            // -12345 always maps to key "-12345"; changing Path means removing the old key first.
            string key = script.Path.GetHashCode().ToString();
            if (script.Icon != null)
            {
                listViewMenus.SmallImageList.Images.Add(key, script.Icon);
            }
            var item = new ListViewItem(script.DisplayText)
            {
                Name = script.Path,
                Tag = script,
                ImageKey = key,
                ToolTipText = "双击编辑脚本."
            };
            if (!File.Exists(script.Path))
            {
                item.ForeColor = Color.Red;
            }
            listViewMenus.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Saving here covers both the close button and closing the window.
        /// </summary>
        private void CustomMenuForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.SaveScripts();
        }

        /// <summary>
        /// Rows are read in their current order, so moves and removals reach the saved list; an
        /// error is caught and shown instead of thrown.
        /// </summary>
        private void SaveScripts()
        {
            try
            {
                InterfaceElement[] scripts = new InterfaceElement[listViewMenus.Items.Count];
                for (int i = 0; i < listViewMenus.Items.Count; i++)
                {
                    ListViewItem item = listViewMenus.Items[i];
                    scripts[i] = (InterfaceElement)item.Tag;
                }
                _customizeInterface.Update(scripts, true);
                _customizeInterface.SaveUserScripts();

            }
            catch (Exception ex)
            {
                // A failed save is written to the console and shown to the user, and the dialog still closes.
                Console.WriteLine(ex);
                MessageBox.Show(this, ex.Message, @"错误");
            }
        }

        /// <summary>
        /// Raised once for the row losing selection and once for the row gaining it;
        /// e.Item.Selected tells which.
        /// </summary>
        private void listViewMenus_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            EnableItemPositionButtons(e.Item);

            if (e.Item == null)
            {
                return;
            }

            checkBoxDisplayToolbar.Enabled = e.Item.Selected;
            buttonAddIcon.Enabled = e.Item.Selected;
            buttonRemoveIcon.Enabled = e.Item.Selected;
            buttonRenameMenu.Enabled = e.Item.Selected;
            buttonSetPath.Enabled = e.Item.Selected;
            textBoxSetPath.Enabled = e.Item.Selected;
            buttonRemoveItem.Enabled = e.Item.Selected;

            if (e.Item.Selected)
            {
                textBoxRenameMenu.Text = e.Item.Text;
                textBoxRenameMenu.Enabled = true;
                // Set while the boxes are filled from the element, so their change events do not
                // write back to it.
                this._checkedChanging = true;

                InterfaceElement script = this.GetInterfaceElement(e.Item);

                textBoxSetPath.Text = script.Path;

                foreach (CheckBox cb in _checkBoxes)
                {
                    cb.Enabled = true;
                    bool add = false;
                    // A box is checked when any category name equals its caption; categories
                    // {Models, IES} check just those two boxes.
                    foreach (AssetCategory type in script.Category)
                    {
                        if (!add)
                        {
                            add = type.ToString() == cb.Text;
                        }
                    }
                    cb.Checked = add;
                }
                this.checkBoxDisplayToolbar.Checked = script.DisplayOnToolbar;
                this._checkedChanging = false;
            }
            else if (listViewMenus.SelectedItems.Count == 0)
            {
                // Runs only when no row is left selected, and empties and disables the editing
                // fields under the change flag.
                this._checkedChanging = true;
                textBoxSetPath.Text = textBoxRenameMenu.Text = string.Empty;
                    textBoxRenameMenu.Enabled = false;
                foreach (CheckBox cb in _checkBoxes)
                {
                    cb.Enabled = cb.Checked = false;
                }
                this.checkBoxDisplayToolbar.Checked = false;
                this._checkedChanging = false;
            }
        }

        /// <summary>
        /// Checking a box appends its category; unchecking removes it, or asks to delete the row
        /// when no box stays checked.
        /// </summary>
        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (_checkedChanging)
            {
                return;
            }
            if (listViewMenus.SelectedItems.Count == 0)
            {
                return;
            }

            CheckBox cb = (CheckBox)sender;
            ListViewItem item = listViewMenus.SelectedItems[0];
            InterfaceElement script = this.GetInterfaceElement(item);

            if (cb.Checked)
            {
                // A list of length 2 grows to 3 and the new category goes at index 2.
                int length = script.Category.Length;
                Array.Resize(ref script.Category, length + 1);
                // The box caption is parsed as a AssetCategory name, so each caption must match an
                // enum member exactly.
                script.Category[length] = (AssetCategory)Enum.Parse(typeof(AssetCategory), cb.Text);
            }
            else
            {
                // Counts boxes still checked after this one was cleared.
                int enabledCount = 0;
                foreach (CheckBox c in _checkBoxes)
                {
                    if (c.Checked)
                    {
                        enabledCount++;
                    }
                }
                if (enabledCount == 0)
                {
                    // If deletion is declined the box is checked again under the flag, so the
                    // element keeps its last category.
                    if (!this.RemoveItem(item, @"是否从所有类别 """ + item.Text + @"""删除项目?"))
                    {
                        this._checkedChanging = true;
                        cb.Checked = true;
                        this._checkedChanging = false;
                    }
                }
                else
                {
                    // Copies every category except the one named by the caption; {Models,
                    // Materials, IES} with Materials cleared becomes {Models, IES}.
                    AssetCategory[] newAssemblyPaths = new AssetCategory[script.Category.Length - 1];
                    int i = 0;
                    foreach (AssetCategory path in script.Category)
                    {
                        if (path.ToString() == cb.Text)
                        {
                            continue;
                        }
                        newAssemblyPaths[i] = path;
                        i++;
                    }
                    script.Category = newAssemblyPaths;
                }
            }

            // Stores the element back in the row's Tag, where SaveScripts reads it.
            this.Update(script, item);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Copies the text box into both the row text and the element's DisplayText.
        /// </summary>
        private void buttonRenameMenu_Click(object sender, EventArgs e)
        {
            if (listViewMenus.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem item = listViewMenus.SelectedItems[0];
            item.Text = textBoxRenameMenu.Text;

            InterfaceElement script = this.GetInterfaceElement(item);
            script.DisplayText = item.Text;
            this.Update(script, item);
        }

        /// <summary>
        /// A null row yields a new empty element rather than null.
        /// </summary>
        private InterfaceElement GetInterfaceElement(ListViewItem item)
        {
            if (item == null)
            {
                return new InterfaceElement();
            }
            return (InterfaceElement)item.Tag;
        }
        private void Update(InterfaceElement script, ListViewItem item)
        {
            item.Tag = script;
        }

        /// <summary>
        /// Both buttons start off unless the row is selected; then up is off on the first row and
        /// down on the last. With 3 rows and index 2, up is on and down is off.
        /// </summary>
        private void EnableItemPositionButtons(ListViewItem item)
        {
            buttonMoveUp.Enabled = buttonMoveDown.Enabled = item != null && item.Selected;
            if (item == null || !item.Selected)
            {
                return;
            }
            buttonMoveUp.Enabled = item.Index > 0;
            buttonMoveDown.Enabled = item.Index < listViewMenus.Items.Count - 1;
        }

        /// <summary>
        /// Moves the row by removing it and inserting it one place up, then selects it again and
        /// updates the buttons; the disabled button on row 0 keeps index - 1 from going below zero.
        /// </summary>
        private void buttonMoveUp_Click(object sender, EventArgs e)
        {
            ListViewItem item = listViewMenus.SelectedItems[0];
            if (item == null)
            {
                return;
            }
            int index = item.Index;
            item.Remove();
            listViewMenus.Items.Insert(index - 1, item);

            item.Selected = true;
            EnableItemPositionButtons(item);
        }

        /// <summary>
        /// Mirror of move up; the button is off on the last row, so index + 1 stays inside the
        /// list.
        /// </summary>
        private void buttonMoveDown_Click(object sender, EventArgs e)
        {
            ListViewItem item = listViewMenus.SelectedItems[0];
            if (item == null)
            {
                return;
            }
            int index = item.Index;
            item.Remove();
            listViewMenus.Items.Insert(index + 1, item);

            item.Selected = true;
            EnableItemPositionButtons(item);
        }

        /// <summary>
        /// Takes a PNG file of at most 102400 bytes and with a .png extension, stores it as the
        /// element's icon and puts it in the image list under the path key.
        /// </summary>
        private void buttonAddIcon_Click(object sender, EventArgs e)
        {
            OpenFileDialog selectFile = new OpenFileDialog
            {
                Filter = "图像(*.PNG)|*.PNG",
                FilterIndex = 0,
                RestoreDirectory = true,
                Multiselect = false
            };

            if (selectFile.ShowDialog(this) == DialogResult.OK)
            {
                if (File.Exists(selectFile.FileName))
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(selectFile.FileName);
                        if (fileInfo.Length > 102400)
                        {
                            throw new Exception("文件太大!");
                        }

                        if (!".png".Equals(Path.GetExtension(selectFile.FileName), StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception("请使用PNG格式的图片!");
                        }

                        ListViewItem item = listViewMenus.SelectedItems[0];
                        InterfaceElement script = this.GetInterfaceElement(item);

                        Image img = Image.FromFile(selectFile.FileName);
                        script.Icon = img;
                        string key = script.Path.GetHashCode().ToString();
                        this.Update(script, item);

                        // Removing the key first makes a second icon replace the first instead of
                        // being added beside it.
                        listViewMenus.SmallImageList.Images.RemoveByKey(key);
                        listViewMenus.SmallImageList.Images.Add(key, script.Icon);

                        item.ImageIndex = listViewMenus.SmallImageList.Images.IndexOfKey(key);
                        item.ImageKey = key;
                        listViewMenus.Refresh();
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(this, exception.Message, @"错误");
                    }
                    // Runs even after an error so every row points at a valid image key.
                    this.UpdateImageKeys();
                }
            }
        }

        /// <summary>
        /// Clears the element's icon and drops its image-list entry, then resets the row images.
        /// </summary>
        private void buttonRemoveIcon_Click(object sender, EventArgs e)
        {
            if (listViewMenus.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem item = listViewMenus.SelectedItems[0];
            InterfaceElement script = this.GetInterfaceElement(item);
            script.Icon = null;
            this.Update(script, item);
            string key = script.Path.GetHashCode().ToString();
            listViewMenus.SmallImageList.Images.RemoveByKey(key);
            this.UpdateImageKeys();
            listViewMenus.Refresh();
        }

        /// <summary>
        /// Points each row at its path key, and rows without an icon also at the blank slot 0.
        /// </summary>
        private void UpdateImageKeys()
        {
            foreach (ListViewItem item in listViewMenus.Items)
            {
                InterfaceElement script = this.GetInterfaceElement(item);
                if (script.Icon == null)
                {
                    item.ImageIndex = 0;
                }
                string key = script.Path.GetHashCode().ToString();
                item.ImageKey = key;
            }
        }

        /// <summary>
        /// Saves the toolbar flag on the selected element unless the change came from the selection
        /// code.
        /// </summary>
        private void checkBoxDisplayToolbar_CheckedChanged(object sender, EventArgs e)
        {
            if (listViewMenus.SelectedItems.Count == 0 || this._checkedChanging)
            {
                return;
            }

            ListViewItem item = listViewMenus.SelectedItems[0];
            InterfaceElement script = this.GetInterfaceElement(item);
            script.DisplayOnToolbar = checkBoxDisplayToolbar.Checked;
            this.Update(script, item);
        }

        /// <summary>
        /// Lets the user choose a new script file for the selected row.
        /// </summary>
        private void buttonSetPath_Click(object sender, EventArgs e)
        {
            ListViewItem item = listViewMenus.SelectedItems[0];
            this.SetItemPath(item);
        }

        /// <summary>
        /// Shows the given text for confirmation; on OK the selection is cleared, which raises the
        /// selection handler and disables the editing fields, then the row is removed and true is
        /// returned.
        /// </summary>
        private bool RemoveItem(ListViewItem item, string text= "Remove item")
        {
            if (item == null)
            {
                return false;
            }
            if (MessageBox.Show(text, @"Remove item", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                listViewMenus.SelectedItems.Clear();
                item.Remove();
                return true;
            }
            return false;
        }

        private void buttonRemoveItem_Click(object sender, EventArgs e)
        {
            if (listViewMenus.SelectedItems.Count == 0)
            {
                return;
            }
            this.RemoveItem(listViewMenus.SelectedItems[0]);
        }

        /// <summary>
        /// Passing null makes SetItemPath add a new entry instead of changing one.
        /// </summary>
        private void buttonAddItem_Click(object sender, EventArgs e)
        {
            this.SetItemPath(null);
        }

        /// <summary>
        /// Shared by adding and by changing a path. With a row, the dialog opens in its folder and
        /// picking the same file does nothing.
        /// </summary>
        private void SetItemPath(ListViewItem item)
        {
            OpenFileDialog selectFile = new OpenFileDialog
            {
                Filter = @"MAX脚本文件(*.ms; *.mse)|*.ms;*.mse",
                FilterIndex = 0,
                RestoreDirectory = true,
                Multiselect = false,
                SupportMultiDottedExtensions = false
            };

            InterfaceElement script = new InterfaceElement();
            string path = string.Empty;

            if (item != null)
            {
                script = this.GetInterfaceElement(item);
                path = script.Path;
                selectFile.InitialDirectory = Path.GetDirectoryName(script.Path);
            }

            if (selectFile.ShowDialog(this) == DialogResult.OK)
            {
                if (File.Exists(selectFile.FileName))
                {
                    if (AssetPath.IsPathEquals(selectFile.FileName, path))
                    {
                        return;
                    }

                    if (item == null)
                    {
                        // With no row, a file already used by some row reuses that row instead of
                        // adding a second one.
                        foreach (ListViewItem lvItem in listViewMenus.Items)
                        {
                            if (item == lvItem)
                            {
                                continue;
                            }
                            InterfaceElement scr = this.GetInterfaceElement(lvItem);
                            if (AssetPath.IsPathEquals(selectFile.FileName, scr.Path))
                            {
                                item = lvItem;
                                script = this.GetInterfaceElement(item);
                                break;
                            }
                        }
                    }

                    try
                    {
                        string key;
                        if (item != null)
                        {
                            // The old key has to be taken before Path changes, since keys come
                            // from the path.
                            key = script.Path.GetHashCode().ToString();

                            listViewMenus.SmallImageList.Images.RemoveByKey(key);
                            // The new file exists, so the red missing-file colour is dropped.
                            item.ForeColor = listViewMenus.ForeColor;
                        }

                        script.Path = selectFile.FileName;

                        if (item != null)
                        {
                            item.Name = script.Path;
                            this.Update(script, item);

                            if (script.Icon != null)
                            {
                                key = script.Path.GetHashCode().ToString();
                                listViewMenus.SmallImageList.Images.Add(key, script.Icon);

                                item.ImageIndex = listViewMenus.SmallImageList.Images.IndexOfKey(key);
                                item.ImageKey = key;
                            }
                        }
                        else
                        {
                            // A new entry is named after its file, without the extension, and
                            // starts in only the category the dialog was opened for; it is a
                            // script file that the custom menus and the toolbar run.
                            script.DisplayText = Path.GetFileNameWithoutExtension(script.Path);
                            script.Category = new[] { this._currentCategory };
                            script.CustomizeType = Customize.Path | Customize.Menus | Customize.Button | Customize.CommandLine;
                            item = AddListViewItem(script);
                        }
                        // Clearing and selecting raises ItemSelectionChanged, so the controls show
                        // the new or changed entry.
                        listViewMenus.SelectedItems.Clear();
                        item.Selected = true;
                        listViewMenus.Refresh();
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(this, exception.Message, @"错误");
                    }
                    // Runs even after an error, as after adding an icon.
                    this.UpdateImageKeys();
                }
            }
        }
    }
}
