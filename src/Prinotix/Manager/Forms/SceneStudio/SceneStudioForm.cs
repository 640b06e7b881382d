/*
 * Lets the user edit the studio scenes listed in one render category config, with one group of
 * controls per studio. The first studio is shown in the designer-built template group and each
 * further studio in a group cloned from it; every group's Tag holds its Studio object. Each
 * handler climbs from the sender to its parent group, finds sibling controls by the template
 * controls' names, and writes changes straight into that Studio. Load builds groups for the
 * studios already present, Add Studio appends an unbound group and opens the scene picker, and
 * closing the form saves the config.
 */
using Prinotix.Configuration.Render;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;
using Prinotix.MaxOps;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Config = Prinotix.Configuration;

namespace Prinotix.Manager.Forms.SceneStudio
{
    public sealed partial class SceneStudioForm : MetroForm
    {
        /// <summary>
        /// Category whose Studios list all handlers change in place; nothing is persisted until the
        /// form closes and SaveConfig runs.
        /// </summary>
        private readonly Config.RenderSettings.CategoryData _config;

        /// <summary>
        /// Raised with the studio's scene path when no preview image file is available; whatever
        /// Image a subscriber puts into the args is shown. With no subscriber the picture is left
        /// as it is.
        /// </summary>
        public event EventHandler<ImageEventArgs> GetMaxImage;

        public SceneStudioForm(Config.RenderSettings.CategoryData config)
        {
            // Must run first, because ApplyLocalization and the Load handler work on the controls
            // it creates.
            InitializeComponent();
            ShowIcon = false;
            // Groups are built in Load, so a GetMaxImage handler added after construction but
            // before the form is shown is already attached when previews are requested.
            Closed += ModelSceneStudioForm_Closed;
            Load += SceneStudioForm_Load;

            // Assigned before the title check because StudioType reads _config.Category.
            _config = config;
            // Models get the models title; every other category falls to the materials title.
            if (StudioType == Config.AssetCategory.Models)
            {
                Text = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_TitleModels;
            }
            else
            {
                Text = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_TitleMaterials;
            }

            ApplyLocalization();
        }

        /// <summary>
        /// Only the template controls are localized here. Clones pick up the translated Text
        /// because CloneControl copies Text and cloning happens later, in Load or Add Studio.
        /// </summary>
        private void ApplyLocalization()
        {
            this.buttonSetPreview.Text = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_SetCustomPreview;
            this.buttonEdit.Text = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_Edit;
            this.buttonDelete.Text = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_Delete;
            this.radioButtonCustom.Text = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_Custom;
            this.label2.Text = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_RenderPreset;
            this.radioButtonAuto.Text = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_Auto;
            this.label1.Text = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_Description;
            this.toolTip1.SetToolTip(this.pictureBox, global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_SelectStudioTooltip);
            this.buttonClose.Text = global::Prinotix.Manager.Localization.Properties.Resources.Common_Close;
            this.buttonAddStudio.Text = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_AddStudio;
            this.checkBoxStudio.Text = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_StudioFile;
        }


        private void SceneStudioForm_Load(object sender, EventArgs e)
        {
            // Captured before any clone is added, so the minimum is the one-group layout;
            // AddStudioGroup later grows Height past it.
            MinimumSize = this.ClientSize;
            // Caps the height at four template groups plus the bottom panel: with the designer's
            // 189-pixel group, 26-pixel panel and zero padding that is 4*189+26 = 782. Further
            // groups scroll inside the AutoScroll panel.
            MaximumSize = new Size(this.Width + 100, this.groupBoxTemplate.Height * 4 + bottomPanel.Height + this.Padding.Vertical * 2);
            // With no studios the template stays as the designer set it, unbound with a null Tag,
            // and the theme and scroll steps below are not reached.
            if (_config.Studios.Count == 0)
            {
                return;
            }

            // Index 0 binds the template group; each later index makes and binds a clone.
            for (var studioIndex = 0; studioIndex < _config.Studios.Count; studioIndex++)
            {
                SetupGroups(studioIndex);
            }

            // SetupGroups enabled every template control; Delete is turned back off because the
            // template group is never removed.
            buttonDelete.Enabled = false;

            // Applied only once all groups exist.
            ColorTheme.SetColor(this);
            UseDarkTheme = ColorTheme.UseDarkTheme;
            // First studio flagged Active, or null when none is.
            Config.Render.Studio activeStudio = _config.Studios.FirstOrDefault(graouBox => graouBox.Active);
            // ctrl.Tag is typed object, so == compares references and finds the group bound to
            // that exact Studio instance.
            var activeControl = (panelTopParent.Controls.Cast<Control>().FirstOrDefault(ctrl => activeStudio == ctrl.Tag));
            // -1 when no group matched; the bounds check then skips scrolling.
            var _controlIndex = activeControl == null ? -1 : panelTopParent.Controls.IndexOf(activeControl);
            if (_controlIndex >= 0 && panelTopParent.Controls.Count > _controlIndex)
            {
                panelTopParent.ScrollControlIntoView(panelTopParent.Controls[_controlIndex]);
            }
        }

        /// <summary>
        /// Read by the constructor to pick the window title.
        /// </summary>
        public Config.AssetCategory StudioType => _config.Category;

        void ModelSceneStudioForm_Closed(object sender, EventArgs e)
        {
            // Handlers edit the Studio objects directly, so this single save persists every add,
            // delete, activation and text change made in the form.
            _config.SaveConfig();
        }

        /// <summary>
        /// Set properties from config to controls. Or create new controls as needed for new studio in config.
        /// </summary>
        /// <param name="studioIndex">studio index in config</param>
        private void SetupGroups(int studioIndex)
        {
            var studio = _config.Studios[studioIndex];
            // Index 0 reuses the template; other indexes get a fresh clone, which AddStudioGroup
            // has already put into the panel.
            var groupBox = studioIndex == 0 ? groupBoxTemplate : AddStudioGroup();
            // Every handler finds its Studio through this Tag, so it is set before any control
            // below raises an event.
            groupBox.Tag = studio;

            // Clones copy Name from the template, so every group holds controls with the same
            // names; searching this group's own Controls picks its copy, and [0] takes the first
            // match.
            var groupBoxPictureBox = (PictureBox)groupBox.Controls.Find(pictureBox.Name, true)[0];
            var groupBoxStudioCheckbox = (System.Windows.Forms.CheckBox)groupBox.Controls.Find(checkBoxStudio.Name, true)[0];
            var groupBoxRenderPresetPath = (TextBox)groupBox.Controls.Find(textBoxRenderPresetPath.Name, true)[0];
            var groupBoxCustomRadioButton = (System.Windows.Forms.RadioButton)groupBox.Controls.Find(radioButtonCustom.Name, true)[0];
            var groupBoxDescriptionBox = (TextBox)groupBox.Controls.Find(textBoxDescription.Name, true)[0];

            // A preview image file on disk wins; otherwise subscribers render from the scene file;
            // with neither, the picture keeps its current image, which is none for a fresh clone.
            if (!string.IsNullOrWhiteSpace(studio.Preview) && File.Exists(studio.Preview))
            {
                groupBoxPictureBox.ImageLocation = studio.Preview;
            }
            else if (GetMaxImage != null)
            {
                var args = new ImageEventArgs(studio.File);
                GetMaxImage(this, args);
                groupBoxPictureBox.Image = args.Image;
            }

            // Shows only the scene's file name, without its directory, inside the localized prefix
            // format.
            groupBoxStudioCheckbox.Text = string.Format(global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_StudioPrefix, Path.GetFileName(studio.File));
            // The check box has AutoCheck off and its handler is bound to Click, so setting
            // Checked here runs no handler.
            groupBoxStudioCheckbox.Checked = studio.Active;

            groupBoxRenderPresetPath.Text = studio.CustomPreset;
            // A change of Checked runs radioButtonCustom_CheckedChanged, which enables or disables
            // the preset box and browse button and writes the same value back to this studio
            // through the Tag set above.
            groupBoxCustomRadioButton.Checked = studio.UseCustomPreset;

            // Detached while the stored text is loaded so the write-back handler does not run for
            // it; stored "\n" breaks become Environment.NewLine for display. A null Description
            // leaves the box's current text.
            groupBoxDescriptionBox.TextChanged -= textBoxDescription_TextChanged;
            if (studio.Description != null)
            {
                groupBoxDescriptionBox.Text = studio.Description.Replace("\n", Environment.NewLine);
            }
            groupBoxDescriptionBox.TextChanged += textBoxDescription_TextChanged;

            // The preset browse button and path box are skipped so the state set through the
            // Custom radio button above is kept.
            foreach (Control ctrl in groupBox.Controls)
            {
                if (ctrl.Name == this.buttonSetRenderPreset.Name ||
                    ctrl.Name == this.textBoxRenderPresetPath.Name)
                {
                    continue;
                }
                ctrl.Enabled = true;
            }

            // Orange marks the active studio; other groups keep their default border.
            if (studio.Active)
            {
                groupBox.BorderColor = Color.Orange;
            }
        }

        /// <summary>
        /// Adds a new group/box to hold additional studio
        /// </summary>
        private void buttonAddStudio_Click(object sender, EventArgs e)
        {
            // The new group starts unbound, with a null Tag and most controls disabled.
            var groupBox = AddStudioGroup();
            var groupBoxCustomRadioButton = (System.Windows.Forms.RadioButton)groupBox.Controls.Find(radioButtonCustom.Name, true)[0];
            var groupBoxPictureBox = (PictureBox)groupBox.Controls.Find(pictureBox.Name, true)[0];
            // Called directly so the preset path box and browse button follow the unchecked Custom
            // button; with a null Tag nothing is written to the config.
            radioButtonCustom_CheckedChanged(groupBoxCustomRadioButton, e);
            // Opens the scene picker at once; a Studio is created only if a file is chosen. If
            // cancelled, the group stays unbound until its picture is clicked again or it is
            // deleted.
            pictureBox_Click(groupBoxPictureBox, e);
            panelTopParent.ScrollControlIntoView(groupBox);
        }

        /// <summary>
        /// Clones the template group and creates a new one for additional studios.
        /// </summary>
        /// <returns>Cloned group control.</returns>
        private Prinotix.Forms.GroupBox AddStudioGroup()
        {
            // Grows the window only while the panel holds fewer than four groups: starting from
            // the template alone, the first three adds each add one group height, matching the
            // four-group MaximumSize; later groups scroll.
            if (panelTopParent.Controls.Count < 4)
            {
                this.Height += groupBoxTemplate.Height;
            }

            // Copies public writable properties such as Name, Dock, Size and Text. Child controls
            // (Controls is read-only) and event handlers are not copied, so the loop below clones
            // each child and wires its events again.
            var groupBox = (Prinotix.Forms.GroupBox)CloneControl(groupBoxTemplate);

            // Visible and Enabled read false while a parent is hidden or disabled, as during Load,
            // so the copied values are overridden here.
            groupBox.Visible = true;
            // Layout is paused while children are added and resumed after the group joins the
            // panel.
            groupBox.SuspendLayout();
            foreach (Control ctrl in groupBoxTemplate.Controls)
            {
                var ctrlNew = CloneControl(ctrl);
                ctrlNew.Visible = true;
                ctrlNew.Enabled = true;

                if (ctrl == this.radioButtonCustom)
                {
                    var customButton = (System.Windows.Forms.RadioButton)ctrlNew;
                    // The copied Checked state is cleared before the handler is attached, so the
                    // reset runs no handler.
                    customButton.Checked = false;
                    customButton.CheckedChanged += radioButtonCustom_CheckedChanged;
                }
                else if (ctrl == this.radioButtonAuto)
                {
                    ((System.Windows.Forms.RadioButton)ctrlNew).Checked = true;
                }
                else if (ctrl == this.textBoxRenderPresetPath)
                {
                    ((TextBox)ctrlNew).Text = string.Empty;
                }
                else if (ctrl == this.textBoxDescription)
                {
                    var textBox = (TextBox)ctrlNew;
                    textBox.Text = string.Empty;
                    // Wired after the text is cleared, so clearing writes nothing to a studio.
                    textBox.TextChanged += textBoxDescription_TextChanged;
                }
                else if (ctrl == this.checkBoxStudio)
                {
                    // Left blank until pictureBox_Click writes the chosen scene's name.
                    ctrlNew.Text = string.Empty;
                    var checkBox = (System.Windows.Forms.CheckBox)ctrlNew;
                    checkBox.Checked = false;
                    // Bound to Click like the designer's template box; with AutoCheck off, Click
                    // is what a user action raises.
                    checkBox.Click += checkBoxStudio_CheckedChanged;
                }
                else if (ctrl == this.buttonDelete)
                {
                    // Delete stays usable even on an unbound group.
                    ctrlNew.Click += buttonDelete_Click;
                    ctrlNew.Enabled = true;
                }
                else if (ctrl == this.pictureBox)
                {
                    ctrlNew.Click += pictureBox_Click;
                    ctrlNew.MouseEnter += pictureBox_MouseEnter;
                    ctrlNew.MouseLeave += pictureBox_MouseLeave;
                    var picture = (PictureBox)ctrlNew;
                    // ImageLocation was copied from the template and would show the template's
                    // preview; Image is excluded by CloneControl but cleared as well.
                    picture.ImageLocation = string.Empty;
                    picture.Image = null;
                }
                else if (ctrl == this.buttonSetPreview)
                {
                    ctrlNew.Click += buttonSetPreview_Click;
                }
                else if (ctrl == this.buttonSetRenderPreset)
                {
                    ctrlNew.Click += buttonSetRenderPreset_Click;
                }
                else if (ctrl == this.buttonEdit)
                {
                    ctrlNew.Click += buttonEdit_Click;
                }

                groupBox.Controls.Add(ctrlNew);
            }
            panelTopParent.Controls.Add(groupBox);

            groupBox.ResumeLayout(false);
            groupBox.PerformLayout();
            // With Dock Top, a group brought to the front is docked last, so the new group appears
            // below the existing ones.
            groupBox.BringToFront();
            // Until a scene is chosen only Delete and the picture, which opens the picker, stay
            // enabled; SetupGroups or pictureBox_Click enable the rest.
            foreach (Control ctrl in groupBox.Controls)
            {
                if (ctrl.Name == this.buttonDelete.Name ||
                    ctrl.Name == this.pictureBox.Name)
                {
                    continue;
                }
                ctrl.Enabled = false;
            }

            return groupBox;
        }

        private void radioButtonCustom_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on both checking and unchecking, whether raised by the control or called
            // directly from buttonAddStudio_Click.
            var radioBtn = (System.Windows.Forms.RadioButton)sender;
            var groupPlaceholder = radioBtn.Parent;
            var textBox = groupPlaceholder.Controls.Find(textBoxRenderPresetPath.Name, true)[0];
            var buttonSetRenderPreset = groupPlaceholder.Controls.Find(this.buttonSetRenderPreset.Name, true)[0];
            // Path box and browse button are enabled only while Custom is checked.
            textBox.Enabled = buttonSetRenderPreset.Enabled = radioBtn.Checked;
            var studioData = groupPlaceholder.Tag as Config.Render.Studio;
            // An unbound group has no studio to update.
            if (studioData != null)
            {
                studioData.UseCustomPreset = radioBtn.Checked;
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void checkBoxStudio_CheckedChanged(object sender, EventArgs e)
        {
            // AutoCheck is off, so Checked here still holds the stored state rather than a toggled
            // one.
            var checkBox = (System.Windows.Forms.CheckBox)sender;

            // Clicking the active studio does nothing; the active studio changes only by clicking
            // another one.
            if (checkBox.Checked)
            {
                return;
            }

            var groupBox = checkBox.Parent;
            checkBox.Checked = true;
            // An unbound clone's check box stays disabled until a scene is chosen, so a clicked
            // box has a Studio in its Tag.
            var studio = ((Config.Render.Studio)groupBox.Tag);
            // Searches the whole form, covering the template's box and every clone's, all sharing
            // the template's name.
            foreach (System.Windows.Forms.CheckBox studioCheckBox in Controls.Find(this.checkBoxStudio.Name, true))
            {
                Prinotix.Forms.GroupBox parentGroupBox;
                // The clicked box gets the orange border; every other box is unchecked and its
                // border reset.
                if (studioCheckBox == sender)
                {
                    parentGroupBox = (Prinotix.Forms.GroupBox)studioCheckBox.Parent;
                    if (studioCheckBox.Checked)
                    {
                        parentGroupBox.BorderColor = Color.Orange;
                    }
                    continue;
                }
                studioCheckBox.Checked = false;
                parentGroupBox = (Prinotix.Forms.GroupBox)studioCheckBox.Parent;
                parentGroupBox.BorderColor = Color.Empty;
            }
            // Clearing every flag before setting one leaves exactly one active studio in the
            // config.
            foreach (Config.Render.Studio item in _config.Studios)
            {
                item.Active = false;
            }
            studio.Active = checkBox.Checked;
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // Anything but OK leaves the group and the config untouched.
            if (MessageBox.Show(this, global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_RemoveConfirmMessage,
                global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_RemoveConfirmTitle,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
            {
                return;
            }

            var button = (System.Windows.Forms.Button)sender;
            var deleteParent = button.Parent;
            var studio = deleteParent.Tag as Config.Render.Studio;
            // Null when the group was unbound; used after removal to decide whether the template's
            // studio must become active.
            var tempActive = studio?.Active;

            // The template group is never removed from the panel, so its studio stays in the
            // config too (Load disables its Delete). A group with no studio yet (Tag is null)
            // calls Remove(null) with nothing to remove.
            if (deleteParent != groupBoxTemplate)
            {
                _config.Studios.Remove(studio);
            }

            if (button.Parent == groupBoxTemplate)
            {
                return;
            }

            // overall height as controls are added
            this.Height -= button.Parent.Height;
            // Removes the group; its Studio was already taken out of the config above.
            panelTopParent.Controls.Remove(button.Parent);

            // if delete group was active, need to activate another to prevent no active studios
            studio = groupBoxTemplate.Tag as Config.Render.Studio;
            // Runs only when the removed studio was active and the template is bound. Example:
            // deleting the active second studio makes the template's studio active; the handler
            // below finds its box unchecked, checks it, clears the other boxes and flags, then
            // sets Active again.
            if (studio != null && tempActive.HasValue && tempActive.Value)
            {
                studio.Active = true;
                // Passing the template's own box makes it the sender the handler's loop compares
                // against.
                checkBoxStudio_CheckedChanged(this.checkBoxStudio, e);
            }
        }

        /// <summary>
        /// The raised border on hover marks the picture as clickable.
        /// </summary>
        private void pictureBox_MouseEnter(object sender, EventArgs e)
        {
            ((PictureBox)sender).BorderStyle = BorderStyle.Fixed3D;
        }

        private void pictureBox_MouseLeave(object sender, EventArgs e)
        {
            ((PictureBox)sender).BorderStyle = BorderStyle.FixedSingle;
        }

        private void pictureBox_Click(object sender, EventArgs e)
        {
            // The dialog is shared with the preview and preset pickers, so filter, extension and
            // title are reset on every use; clearing FileName drops the previous pick.
            openFileDialog.DefaultExt = "max";
            openFileDialog.Filter = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_FilterMaxFiles + " (*.max)|*.max";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Title = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_SelectSceneDialogTitle;
            openFileDialog.FileName = string.Empty;

            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                var picBox = (PictureBox)sender;
                var groupPlaceholder = picBox.Parent;
                var currentStudio = groupPlaceholder.Tag as Config.Render.Studio;
                // Compared ignoring case; choosing the same scene again changes nothing.
                if (currentStudio != null && openFileDialog.FileName.Equals(currentStudio.File, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // already in there?
                var existing = _config.Studios.Any(studio => studio != currentStudio &&
                    studio.File != null && studio.File.Equals(openFileDialog.FileName, StringComparison.OrdinalIgnoreCase));
                // Another studio with the same scene, compared ignoring case, is refused; studios
                // without a file are skipped in that check.
                if (existing)
                {
                    MessageBox.Show(this, global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_AlreadyPresentMessage,
                        global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_AlreadyPresentTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                // An unbound group gets a new Studio appended to the config and bound here. A
                // bound group keeps its Studio and only File changes, so preview, description,
                // preset and active flag carry over.
                if (currentStudio == null)
                {
                    currentStudio = new Config.Render.Studio(openFileDialog.FileName);
                    _config.Studios.Add(currentStudio);
                    groupPlaceholder.Tag = currentStudio;
                }
                else
                {
                    currentStudio.File = openFileDialog.FileName;
                }

                var chkBox = (System.Windows.Forms.CheckBox)groupPlaceholder.Controls.Find(checkBoxStudio.Name, true)[0];
                chkBox.Text = string.Format(global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_StudioPrefix, Path.GetFileName(openFileDialog.FileName));

                // A custom preview file still takes precedence, so the picture changes only when
                // the studio has none.
                if (!string.IsNullOrWhiteSpace(currentStudio.Preview) && File.Exists(currentStudio.Preview))
                {
                    picBox.ImageLocation = currentStudio.Preview;
                }
                else if (GetMaxImage != null)
                {
                    var args = new ImageEventArgs(currentStudio.File);
                    GetMaxImage(this, args);
                    picBox.Image = args.Image;
                }

                // Enables every control except the preset browse button, whose state follows the
                // Custom radio button.
                foreach (Control ctrl in groupPlaceholder.Controls)
                {
                    if (ctrl.Name == this.buttonSetRenderPreset.Name)
                    {
                        continue;
                    }
                    ctrl.Enabled = true;
                }
            }
        }

        private void buttonSetPreview_Click(object sender, EventArgs e)
        {
            // Only a bound group can store a preview.
            var groupPlaceholder = ((System.Windows.Forms.Button)sender).Parent;
            var studio = groupPlaceholder.Tag as Config.Render.Studio;
            if (studio == null)
            {
                return;
            }

            openFileDialog.DefaultExt = "JPG";
            openFileDialog.Filter = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_FilterImageFiles + " (*.BMP;*.JPEG;*.JPG;*.PNG;*.TIF;*.GIF)|*.BMP;*.JPEG;*.JPG;*.PNG;*.TIF;*.GIF";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Title = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_SelectPreviewDialogTitle;
            openFileDialog.FileName = string.Empty;

            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                var picBox = (PictureBox)groupPlaceholder.Controls.Find(pictureBox.Name, true)[0];
                // A stored preview path is preferred over a GetMaxImage rendering in SetupGroups
                // and pictureBox_Click.
                studio.Preview = openFileDialog.FileName;
                picBox.ImageLocation = studio.Preview;
            }
        }

        private void buttonSetRenderPreset_Click(object sender, EventArgs e)
        {
            var groupPlaceholder = ((System.Windows.Forms.Button)sender).Parent;
            var studio = groupPlaceholder.Tag as Config.Render.Studio;
            if (studio == null)
            {
                return;
            }

            openFileDialog.DefaultExt = "rps";
            openFileDialog.Filter = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_FilterRenderPreset + " (*.rps)|*.rps";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Title = global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_SelectRenderPresetDialogTitle;
            openFileDialog.FileName = string.Empty;

            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                var textBox = (TextBox)groupPlaceholder.Controls.Find(textBoxRenderPresetPath.Name, true)[0];
                // Shown in the read-only path box; whether it is used follows UseCustomPreset, set
                // by the Custom radio button.
                studio.CustomPreset = openFileDialog.FileName;
                textBox.Text = studio.CustomPreset;
            }
        }

        private void buttonEdit_Click(object sender, EventArgs e)
        {
            var studio = ((System.Windows.Forms.Button)sender).Parent.Tag as Config.Render.Studio;
            if (studio == null)
            {
                return;
            }

            // With a blank or missing scene path the user is told and nothing is sent.
            if (string.IsNullOrWhiteSpace(studio.File) || !File.Exists(studio.File))
            {
                MessageBox.Show(this, global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_FileNotExistMessage, global::Prinotix.Manager.Localization.Properties.Resources.SceneStudio_EditStudioFileTitle);
                return;
            }

            // The MAXScript loads the scene only if checkForSave() returns true; the path goes
            // through MaxScript.GetSafePath before being placed inside the quotes.
            var script = "if (checkForSave()) do loadMaxFile \"" + MaxScript.GetSafePath(studio.File) + "\" useFileUnits:true";

            MaxScript.OnExecuteMaxScript(script);
        }

        /// <summary>
        /// Runs on every edit and writes straight into the bound Studio; unbound groups are
        /// ignored. Example: lines "a" and "b" typed in the box are stored as "a\nb", which
        /// SetupGroups turns back into two lines.
        /// </summary>
        private void textBoxDescription_TextChanged(object sender, EventArgs e)
        {
            var textBox = (TextBox)sender;
            var studio = textBox.Parent.Tag as Config.Render.Studio;
            if (studio == null)
            {
                return;
            }

            // The TextBox's own line breaks, which are Environment.NewLine, are stored
            // as "\n".
            studio.Description = textBox.Text.Replace(Environment.NewLine, "\n");
        }

        private Control CloneControl(Control srcCtl)
        {
            // Activator needs a public parameterless constructor on the exact runtime type, so the
            // clone has the same subclass as the source.
            var newControl = Activator.CreateInstance(srcCtl.GetType()) as Control;
            if (newControl != null)
            {
                const BindingFlags PUBLIC_PROPERTIES = BindingFlags.Public | BindingFlags.Instance;

                foreach (var pi in srcCtl.GetType().GetProperties(PUBLIC_PROPERTIES))
                {
                    // Tag is skipped so the clone starts unbound, and Image so the template's
                    // picture object is not shared; read-only properties such as Controls fail
                    // CanWrite.
                    if (pi.CanWrite && pi.Name != "WindowTarget" && pi.Name != "Image" && pi.Name != "Tag")
                    {
                        pi.SetValue(newControl, pi.GetValue(srcCtl, null), null);
                    }
                }
            }

            return newControl;
        }
    }
}
