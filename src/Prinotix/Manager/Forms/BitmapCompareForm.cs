/*
 * Shows a modal choice between two same-named image assets: the file linked now, in the left
 * panel, and the file already in the destination folder, in the right panel, each with a
 * thumbnail, folder link, size and date. The constructor fills the default-action list from the
 * static DefaultActions flags, renders both thumbnails and proposes a free name for
 * copy-and-rename. The text box handler checks that name against the destination folder on every
 * edit. The four action buttons store a DuplicateFileCollect value in CollectOption and close the
 * form; copy-and-rename stores it only after a fresh name check. DestinationFile turns that option
 * into the path to link to, and DefaultAction holds the entry picked in the combo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Properties;
using Prinotix.Settings;
using Prinotix.Thumbnail;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Properties;
    using Prinotix.Manager.Localization.Properties;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    /// <summary>
    /// The dialog is built through its constructor with two full paths. Results are read from
    /// CollectOption, DestinationFile and DefaultAction after it closes.
    /// </summary>
    public sealed class BitmapCompareForm : MetroForm
    {
        public static IWin32Window OwnerWindow { get; set; }

        /// <summary>
        /// A flags value. Each set flag adds one entry to the combo in every form created after it
        /// is changed; all three are set initially.
        /// </summary>
        public static ActionDefault DefaultActions = ActionDefault.DoNotChange | ActionDefault.ApplyToSession |
                                                ActionDefault.SetDefault;

        /// <summary>
        /// Updated on each combo selection, so after closing it holds the last entry picked. It
        /// starts as DoNotChange, and the constructor selects index 0.
        /// </summary>
        public ActionDefault DefaultAction { get; private set; } = ActionDefault.DoNotChange;

        /// <summary>
        /// Filled through the ref argument of ThumbnailsRender.GetThumbnail in the constructor; no
        /// other member here reads this or _targetDescription.
        /// </summary>
        private readonly string _sourceDescription;
        private readonly string _targetDescription;
        /// <summary>
        /// The source path exactly as passed in. DestinationFile returns it for KeepOldPath.
        /// </summary>
        private readonly string _currentFile;
        /// <summary>
        /// The conflicting destination path as passed in. The two fields below are derived from it
        /// once, and the rename check, the info labels and DestinationFile read them.
        /// </summary>
        private readonly string destinationPathOriginal;
        private readonly string destinationDirectory;
        private readonly string destinationFileName;

        /// <summary>
        /// Owns toolTip1 and is disposed in Dispose(bool).
        /// </summary>
        private IContainer components;
        private System.Windows.Forms.Panel panelBottom;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        private Prinotix.Forms.TextBoxEx textBoxNewDestinationName;
        private Prinotix.Forms.Label labelInfoFile;
        private System.Windows.Forms.Panel groupBoxCurrentFileInfo;
        private System.Windows.Forms.Panel groupBoxDestinationFileInfo;
        private Prinotix.Forms.Button buttonCancel;
        private System.Windows.Forms.Panel panelCurrent;
        private System.Windows.Forms.Panel panelDestination;
        private Prinotix.Forms.Label labelInfoCurrent;
        private Prinotix.Forms.Label labelInfoDestination;
        private System.Windows.Forms.LinkLabel labelCurrentDirectory;
        private System.Windows.Forms.LinkLabel labelDestinationDirectory;
        private Prinotix.Forms.Label labelExtension;
        private Prinotix.Forms.Button buttonEdit;
        private System.Windows.Forms.Panel panelRenameEdit;
        private Prinotix.Forms.GroupBox groupBox1;
        private Prinotix.Forms.Button buttonCopyRename;
        private System.Windows.Forms.PictureBox pictureBoxCurrent;
        private Prinotix.Forms.Label labelCurrentName;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBoxDestination;
        private Prinotix.Forms.Label labelDestinationName;
        private System.Windows.Forms.Panel panelIcon;
        private Prinotix.Forms.Button buttonCopyRelink;
        private Prinotix.Forms.GroupBox groupBox2;
        private Prinotix.Forms.GroupBox groupBox3;
        private Prinotix.Forms.GroupBox groupBox5;
        private Prinotix.Forms.Button buttonKeepCurrentLinks;
        private Prinotix.Forms.Button buttonUpdateAssetLink;
        private Prinotix.Forms.Label labelInfo1;
        private Prinotix.Forms.Label labelInfo2;
        private Prinotix.Forms.Label labelInfo3;
        private Prinotix.Forms.GroupBox groupBox7;
        private Prinotix.Forms.GroupBox groupBox6;
        private Prinotix.Forms.Label labelRenameStatus;
        private Prinotix.Forms.Label labelInfo4;
        private Prinotix.Forms.ComboBoxEx comboBoxDefaultAction;

        private Color _foreColor = ThemeColors.CheckBoxMouseOverColor;

        /// <summary>
        /// sourceFile is the asset in use now, and destinationFile is the existing file with the
        /// same name in the target folder. Both are expected to exist, because FileInfo reads their
        /// size and date for short paths.
        /// </summary>
        public BitmapCompareForm(string sourceFile, string destinationFile)
        {
            // This must run first, because every later step writes into controls that it creates.
            InitializeComponent();

            // This replaces the designer's English texts with resource strings. It runs after
            // InitializeComponent so that it overwrites them, not the other way round.
            ApplyLocalization();

            // In the designer, only the layout is built. No files are read and no thumbnails are
            // rendered.
            if (DesignMode)
            {
                return;
            }

            List<string> actions = new List<string>();

            // The combo lists only the actions enabled in the shared static DefaultActions. That
            // field applies to every instance of this form.
            if (DefaultActions.HasFlag(ActionDefault.DoNotChange))
            {
                actions.Add(Resources.BitmapCompare_ShowDialog);
            }

            if (DefaultActions.HasFlag(ActionDefault.ApplyToSession))
            {
                actions.Add(Resources.BitmapCompare_ApplyToAll);
            }

            if (DefaultActions.HasFlag(ActionDefault.SetDefault))
            {
                actions.Add(Resources.BitmapCompare_SetAsDefaultAction);
            }

            // The entry order is fixed by the three checks above, and
            // comboBoxDefaultAction_SelectedIndexChanged relies on it.
            comboBoxDefaultAction.Items.AddRange(actions.ToArray());

            ShowIcon = false;

            // The format receives only the file name, not the folder.
            labelInfoFile.Text =
                string.Format(Resources.BitmapCompare_DestFileExistsFormat,
                              Path.GetFileName(destinationFile));

            // Buttons with DialogResult.OK overwrite this before their Click handlers run. So when
            // OnClosing sees Cancel still in place, the close came from Cancel, the title bar or
            // Escape, and only that case asks the user to confirm.
            DialogResult = DialogResult.Cancel;

            // Skip is the result until a button picks another option. DestinationFile has no case
            // for Skip and throws ArgumentOutOfRangeException, so callers must check CollectOption
            // before reading it.
            CollectOption = DuplicateFileCollect.DisplayFileCompareDialog;

            // This fires SelectedIndexChanged, which sets the enabled state of the rename panel
            // and the copy buttons. The items must already be in the list, or index 0 is out of
            // range.
            comboBoxDefaultAction.SelectedIndex = 0;

            // These readonly fields can only be set in the constructor. FillAssetInfo below
            // depends on them, so they must be assigned before it runs.
            _currentFile = sourceFile;
            destinationPathOriginal = destinationFile;
            destinationDirectory = AssetPath.GetDirectoryName(destinationPathOriginal);
            destinationFileName = AssetPath.GetFileName(destinationPathOriginal);

            // The 310×310 size from the designer. Both thumbnails are requested at this same size
            // so that they can be compared side by side.
            var size = pictureBoxCurrent.Size;
            
            // The description goes straight into a readonly field through the out parameter. When
            // the thumbnail is null, the picture box stays empty with its grey background.
            var image = ThumbnailsRender.GetThumbnail(sourceFile, size, ref _sourceDescription, true);
            if (image != null)
            {
                SetupPictureBox(pictureBoxCurrent, image);
            }

            // This passes pictureBoxCurrent's size as well; both boxes have the same designer
            // size.
            image = ThumbnailsRender.GetThumbnail(destinationFile, size, ref _targetDescription, true);
            if (image != null)
            {
                SetupPictureBox(pictureBoxDestination, image);
            }

            // Clears the designer placeholder "Extension" so the label is empty until
            // FillAssetInfo sets the real extension.
            labelExtension.Text = string.Empty;

            // The handler is attached before FillAssetInfo so that filling in the proposed name
            // runs the first validation.
            textBoxNewDestinationName.TextChanged += textBoxNewDestinationName_TextChanged;
            
            // This sets the labels and the proposed name, which also runs the first rename check
            // and sets buttonCopyRename.Enabled.
            FillAssetInfo();

            // This applies the theme to the form's controls. The per-control colours in
            // UpdateCustomColors are set later, in OnLoad, so they win over these.
            ColorTheme.SetColor(this);

            UseDarkTheme = ColorTheme.UseDarkTheme;

            // Texts are re-applied whenever the locale changes while the form exists.
            Resources.LocaleChanged += (s, e) => ApplyLocalization();
        }

        /// <summary>
        /// This runs once, when the form is first shown, after the constructor has applied the
        /// theme.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            UpdateCustomColors();
        }

        /// <summary>
        /// This overrides some colours that ColorTheme.SetColor gave. Colours are derived from the
        /// form's BackColor, so the theme must already be applied.
        /// </summary>
        private void UpdateCustomColors()
        {
            // show Color theme in action buttons
            void SetInfotipColor(Control control)
            {
                // This reads buttonUpdateAssetLink.BackColor, so it must run after the action
                // buttons are recoloured below. The "?" labels come out 25% closer to white than
                // the buttons.
                control.BackColor = buttonUpdateAssetLink.BackColor.Mix(Color.White, 0.25f);
            }

            // Every action button gets the form background blended 75% toward the theme link
            // colour.
            buttonCopyRename.BackColor = buttonKeepCurrentLinks.BackColor = buttonCopyRelink.BackColor = buttonUpdateAssetLink.BackColor =
                BackColor.Mix(ColorTheme.GetLinkColor(), 0.75f);

            // Gives the four "?" help labels one shared tint. Their tooltips are set in
            // ApplyLocalization.
            SetInfotipColor(labelInfo1);
            SetInfotipColor(labelInfo2);
            SetInfotipColor(labelInfo3);
            SetInfotipColor(labelInfo4);

            // The rename status text (invalid name, or file already exists) is drawn in coral,
            // replacing the designer's orange.
            labelRenameStatus.ForeColor = Color.Coral;

            // The file-name headers lose their designer turquoise and follow the themed text
            // colour.
            labelCurrentName.ForeColor = labelDestinationName.ForeColor = ForeColor;

            // The edit icon is inverted for the dark theme so it stays visible on a dark
            // background.
            if (ColorTheme.UseDarkTheme)
            {
                // This replaces the image with an inverted copy. OnLoad runs once, so the image is
                // inverted a single time.
                buttonEdit.BackgroundImage =
                    ColorTheme.InvertBitmap(buttonEdit.BackgroundImage, true);
            }

            // Both directory links use the normal text colour, even while being clicked, so they
            // look like plain labels.
            labelCurrentDirectory.LinkColor =
                labelCurrentDirectory.ActiveLinkColor =
                    labelDestinationDirectory.LinkColor =
                        labelDestinationDirectory.ActiveLinkColor = ForeColor;
        }

        /// <summary>
        /// This handler is attached in the constructor, not in InitializeComponent. The button is
        /// enabled exactly when the current name passes IsAllowRename.
        /// </summary>
        private void textBoxNewDestinationName_TextChanged(object sender, EventArgs e)
        {
            var isOk = IsAllowRename();

            buttonCopyRename.Enabled = isOk;
        }

        /// <summary>
        /// Returns true only when base name plus extension is a valid file name and no file with
        /// that name exists in the destination folder. It also writes the reason, or an empty
        /// string, to labelRenameStatus, so each call updates the status shown.
        /// </summary>
        private bool IsAllowRename()
        {
            bool isAllow = true;

            // The user edits only the base name. The extension always comes from the existing
            // destination file.
            var newFileName = textBoxNewDestinationName.Text + labelExtension.Text;

            try
            {
                // An empty text box still yields a candidate such as ".png", so whether that
                // counts as valid is left to AssetPath.IsValidFilename.
                if (!AssetPath.IsValidFilename(newFileName))
                {
                    labelRenameStatus.Text = Resources.BitmapCompare_FilenameNotValid;
                    isAllow = false;
                }
                else if (File.Exists(AssetPath.Combine(destinationDirectory, newFileName)))
                {
                    labelRenameStatus.Text = Resources.BitmapCompare_FileAlreadyExists;
                    isAllow = false;
                }
                else
                {
                    // Clearing the status removes an earlier warning as soon as the name becomes
                    // usable.
                    labelRenameStatus.Text = string.Empty;
                }
            }
            catch
            {
                // Any exception from the path helpers or File.Exists counts as an invalid name, so
                // the button is disabled instead of the error reaching the caller.
                labelRenameStatus.Text = Resources.BitmapCompare_FilenameNotValid;
                isAllow = false;
            }

            return isAllow;
        }

        /// <summary>
        /// This is called from the constructor and again on every Resources.LocaleChanged event. It
        /// sets only the title, the button and group texts, and the tooltips; the file labels are
        /// filled elsewhere.
        /// </summary>
        private void ApplyLocalization()
        {
            // The title is upper-cased with the current culture.
            Text = $"{Resources.BitmapCompare_Title}".ToUpper();

            buttonCancel.Text = Resources.Common_Cancel;
            // This replaces the "Edit" tooltip set in InitializeComponent with the localized one.
            toolTip1.SetToolTip(buttonEdit, Resources.Common_Edit);

            // tooltip
            toolTip1.SetToolTip(labelInfo1, Resources.BitmapCompare_Info1Tooltip);
            // The tooltips explain the actions: labelInfo1 covers copy and replace, labelInfo2
            // keeping links, labelInfo3 updating the link, and labelInfo4 copy and rename.
            toolTip1.SetToolTip(labelInfo2, Resources.BitmapCompare_Info2Tooltip);
            toolTip1.SetToolTip(labelInfo3, Resources.BitmapCompare_Info3Tooltip);
            toolTip1.SetToolTip(labelInfo4, Resources.BitmapCompare_Info4Tooltip);

            // Groupboxes
            groupBoxCurrentFileInfo.Text = Resources.BitmapCompare_FileInfoGroup;
            // Both info panels share one caption string.
            groupBoxDestinationFileInfo.Text = Resources.BitmapCompare_FileInfoGroup;
            // The left keep-links group and the right update-link group share the same "do not
            // copy" caption.
            groupBox5.Text = Resources.BitmapCompare_UseThisFileDoNotCopy;
            groupBox3.Text = Resources.BitmapCompare_UseThisFileDoNotCopy;
            buttonKeepCurrentLinks.Text = Resources.BitmapCompare_MaintainCurrentLinks;
            groupBox2.Text = Resources.BitmapCompare_UseThisFileCopyReplace;
            buttonCopyRelink.Text = Resources.BitmapCompare_CopyReplaceRelink;
            groupBox1.Text = Resources.BitmapCompare_UseThisFileCopyRename ;
            buttonCopyRename.Text = Resources.BitmapCompare_CopyAndRename;
            buttonUpdateAssetLink.Text = Resources.BitmapCompare_UpdateAssetLink;
      
        }

        /// <summary>
        /// This is the path the caller should link to after the chosen action. Keep returns the
        /// source path. Rename and CopyReplace return the existing destination path.
        /// CopyReplaceAndRename returns the destination folder joined with the edited name and the
        /// extension.
        /// </summary>
        public string DestinationFile
        {
            // The result depends only on CollectOption, plus, for the rename case, the text box
            // and extension label as they are when this is read.
            get
            {
                switch (CollectOption)
                {
                    case DuplicateFileCollect.KeepOldPath:
                        return _currentFile;

                    case DuplicateFileCollect.SetNewPath:
                        return destinationPathOriginal;

                    case DuplicateFileCollect.SetNewPathReplace:
                        return destinationPathOriginal;

                    case DuplicateFileCollect.SetNewPathNotReplaceAutoRename:
                        // For example, folder "D:\Assets" with text "wood (1)" and extension
                        // ".png" gives "D:\Assets\wood (1).png".
                        return AssetPath.Combine(
                            destinationDirectory, textBoxNewDestinationName.Text + labelExtension.Text);

                    // Also reached while CollectOption still holds the DisplayFileCompareDialog
                    // value set in the constructor, for example after the user confirms closing
                    // without picking an action.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Only the action button handlers write this after construction.
        /// </summary>
        public DuplicateFileCollect CollectOption { get; private set; }

        /// <summary>
        /// This reads the file system for both files and fills the name, folder, size and date
        /// labels, then proposes a rename. It depends on the readonly path fields set in the
        /// constructor.
        /// </summary>
        private void FillAssetInfo()
        {
            labelCurrentName.Text = Path.GetFileName(_currentFile);

            // The folder is shortened to fit the link label's width. The full folder stays in the
            // tooltip below.
            labelCurrentDirectory.Text =
                Strings.GetShortPath(AssetPath.GetDirectoryName(_currentFile),
                                     labelCurrentDirectory);

            // Stores the full file path, not just the folder, for labelDirectory_LinkClicked.
            labelCurrentDirectory.Tag = _currentFile;

            toolTip1.SetToolTip(labelCurrentDirectory, AssetPath.GetDirectoryName(_currentFile));

            // Files on long paths get no size or date line. The label then keeps its designer
            // text.
            if (!AssetPath.IsLongPath(_currentFile))
            {
                FileInfo fileInfoCurrent = new FileInfo(_currentFile);

                // Length is a long; casting to ulong is fine for existing files, whose length is
                // never negative.
                labelInfoCurrent.Text =
                    string.Format(Resources.BitmapCompare_SizeFormat,
                                  Strings.FormatSize((ulong)fileInfoCurrent.Length));

                // Appends the modified date and time to the size text, formatted with the current
                // culture's short date and time patterns.
                labelInfoCurrent.Text +=
                    string.Format(Resources.BitmapCompare_ModifiedFormat,
                                  fileInfoCurrent.LastWriteTime.ToShortDateString(),
                                  fileInfoCurrent.LastWriteTime.ToShortTimeString());
            }

            // Unlike the current side, the destination name goes through a format string.
            labelDestinationName.Text =
                string.Format(Resources.BitmapCompare_DestinationLabelFormat, destinationFileName);

            labelDestinationDirectory.Text =
                Strings.GetShortPath(destinationDirectory, labelDestinationDirectory);
            // The Tag holds the full file path rather than the folder, so Explore can select the
            // file itself.
            labelDestinationDirectory.Tag = Path.Combine(destinationDirectory, destinationFileName);

            toolTip1.SetToolTip(labelDestinationDirectory, destinationDirectory);

            // The same long-path rule as for the current file applies to the destination.
            if (!AssetPath.IsLongPath(destinationPathOriginal))
            {
                FileInfo fileInfoDest = new FileInfo(destinationPathOriginal);

                labelInfoDestination.Text =
                    string.Format(Resources.BitmapCompare_SizeFormat,
                                  Strings.FormatSize((ulong)fileInfoDest.Length));

                labelInfoDestination.Text +=
                    string.Format(Resources.BitmapCompare_ModifiedFormat,
                                  fileInfoDest.LastWriteTime.ToShortDateString(),
                                  fileInfoDest.LastWriteTime.ToShortTimeString());
            }

            // The extension label is filled before the name box. Setting the name box fires
            // TextChanged, and IsAllowRename then validates name plus extension, for example
            // "wood" + ".png" = "wood.png".
            labelExtension.Text = AssetPath.GetExtension(destinationPathOriginal);

            var fileName = AssetPath.GetFileName(destinationPathOriginal);
            // This rebuilds the destination path from its parts. For an existing file it normally
            // names the same file as destinationPathOriginal.
            var filePath = Path.Combine(destinationDirectory, fileName);

            // The dialog is shown for a name conflict, so this path normally exists and a unique
            // name is proposed instead of the taken one.
            if (File.Exists(filePath))
            {
                // The proposed name keeps the original extension, because the text box shows only
                // the base name and labelExtension adds the extension back.
                filePath = AssetPath.GetUniqueFileName(filePath);
            }

            // Assigning this fires TextChanged, which runs IsAllowRename on the proposed name.
            textBoxNewDestinationName.Text = AssetPath.GetFileNameWithoutExtension(filePath);
        }

        /// <summary>
        /// Both boxes start in Zoom mode from the designer; this method only switches to
        /// CenterImage.
        /// </summary>
        private void SetupPictureBox(PictureBox control, Image image)
        {
            // Images smaller than the box are centred rather than zoomed, so they are not scaled
            // up.
            if (image != null &&
               (image.Width < pictureBoxCurrent.Width || image.Height < control.Width))
            {
                control.SizeMode = PictureBoxSizeMode.CenterImage;
            }

            // The picture box now holds the image, and OnClosed disposes it.
            control.Image = image;
        }

        /// <summary>
        /// This is the Cancel button's Click handler. The button's DialogResult.Cancel keeps the
        /// form's result at Cancel, so OnClosing asks for confirmation.
        /// </summary>
        private void buttonCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Answering No cancels the close and keeps the dialog open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancel here means no action button has closed the form. This covers the Cancel
            // button, the title-bar close and Escape, which CancelButton maps to buttonCancel.
            if (DialogResult == DialogResult.Cancel)
            {
                // The question uses the Error icon and Yes/No buttons, with this form as the
                // owner.
                var answer = MessageBox.Show(this, Resources.BitmapCompare_StopRelinkingQuestion,
                                             Resources.BitmapCompare_StopRelinkingCaption,
                                             MessageBoxButtons.YesNo, MessageBoxIcon.Error);

                if (answer == DialogResult.No)
                {
                    // Cancelling the close keeps the dialog open with DialogResult still Cancel,
                    // so the next close attempt asks again.
                    e.Cancel = true;
                }
            }

            // The base call raises the Closing event with e.Cancel already decided.
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The form owns the thumbnails it rendered and disposes them when it closes.
            pictureBoxCurrent.Image?.Dispose();
            // This runs after a close that was not cancelled. Reading the images after this point
            // would touch disposed objects.
            pictureBoxDestination.Image?.Dispose();

            base.OnClosed(e);
        }

        /// <summary>
        /// Opens Windows Explorer with the given file selected. A failure to start the process is
        /// shown in a message box and not rethrown.
        /// </summary>
        private void Explore(string file)
        {
            try
            {
                // The parent of the system directory is the Windows folder, which holds
                // explorer.exe.
                string windowsPath = AssetPath.GetDirectoryName(Environment.SystemDirectory);
                // This builds the full path to explorer.exe instead of relying on a PATH search.
                string explorerPath = AssetPath.Combine(windowsPath, "explorer.exe");
                // "/select" opens the folder with the given file highlighted. The path is quoted
                // so that spaces stay in one argument.
                string argument = @"/e, /select, """ + file + "\"";

                // With UseShellExecute false the executable is started directly with the argument
                // string.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = explorerPath,
                    Arguments = argument,
                    UseShellExecute = false
                };

                Process.Start(startInfo);
            }
            catch (Exception exc)
            {
                // The message box shows only the exception message, with this form as owner.
                MessageBox.Show(this, exc.Message, Resources.BitmapCompare_ErrorCaption);
            }
        }

        /// <summary>
        /// This also runs once in the constructor, when SelectedIndex is set to 0, so the panel and
        /// button states below start out matching the first entry.
        /// </summary>
        private void comboBoxDefaultAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The switch below maps entries by position. The mapping matches the flags only when
            // all three entries are in the list, in the order they were added in the constructor.
            DefaultAction = (ActionDefault)comboBoxDefaultAction.SelectedIndex;

            // Any index other than 0 to 2 keeps the value from the cast above.
            switch (comboBoxDefaultAction.SelectedIndex)
            {
                case 0:
                    DefaultAction = ActionDefault.DoNotChange;
                    break;
                case 1:
                    DefaultAction = ActionDefault.ApplyToSession;
                    break;
                case 2:
                    DefaultAction = ActionDefault.SetDefault;
                    break;
            }

            // The name can only be edited while the dialog is still shown for each conflict. For
            // later conflicts the name is chosen automatically, which the button text below
            // reflects.
            panelRenameEdit.Enabled = (DefaultAction == ActionDefault.DoNotChange);

            // Copy, Replace and Relink is unavailable when the choice is meant to become the
            // default action.
            buttonCopyRelink.Enabled = DefaultAction != ActionDefault.SetDefault;
            // With ApplyToSession or SetDefault selected, the button label changes to the
            // auto-rename wording.
            if (DefaultAction == ActionDefault.DoNotChange)
            {
                buttonCopyRename.Text = Resources.BitmapCompare_CopyAndRename;
            }
            else
            {
                buttonCopyRename.Text = Resources.BitmapCompare_CopyAndAutoRename;
            }
        }

        /// <summary>
        /// Both link labels are wired to this handler in InitializeComponent.
        /// </summary>
        private void labelDirectory_LinkClicked(object sender, 
                                                LinkLabelLinkClickedEventArgs e)
        {
            // Both directory links share this handler, and each link's Tag holds the path to
            // select.
            var control = (Control)sender;
            // The Tag was set in FillAssetInfo. On both sides it is the full file path, so
            // Explorer selects the file.
            Explore(control.Tag.ToString());
        }

        /// <summary>
        /// Keeps the existing link, and DestinationFile then returns the source path.
        /// </summary>
        private void buttonKeepCurrentLinks_Click(object sender, EventArgs e)
        {
            CollectOption = DuplicateFileCollect.KeepOldPath;
            Close();
        }

        /// <summary>
        /// Relinks to the file already in the destination without copying, and DestinationFile
        /// returns destinationPathOriginal.
        /// </summary>
        private void buttonUpdateAssetLink_Click(object sender, EventArgs e)
        {
            CollectOption = DuplicateFileCollect.SetNewPath;
            Close();
        }

        /// <summary>
        /// Copy and replace. DestinationFile returns destinationPathOriginal, as it does for
        /// SetNewPath; the two differ only in CollectOption.
        /// </summary>
        private void buttonCopyRelink_Click(object sender, EventArgs e)
        {
            CollectOption = DuplicateFileCollect.SetNewPathReplace;
            Close();
        }

        /// <summary>
        /// DestinationFile builds the renamed path from the text box, so the name checked here is
        /// the one the caller gets.
        /// </summary>
        private void buttonCopyRename_Click(object sender, EventArgs e)
        {
            // The name is checked again on click, because the file system may have changed since
            // the last edit.
            var isOk = IsAllowRename();
            if (!isOk)
            {
                return;
            }

            // This is set only after the check passes.
            CollectOption = DuplicateFileCollect.SetNewPathNotReplaceAutoRename;

            Close();
        }

        /// <summary>
        /// Releases the container-owned components, such as the tooltip, before the base form
        /// disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout: the current file on the left, an arrow panel in the middle, the
        /// destination on the right, and the combo and Cancel button at the bottom. The four action
        /// buttons carry DialogResult.OK and Cancel carries DialogResult.Cancel, which OnClosing
        /// relies on. groupBox6 holds no controls, and groupBox7 holds only the rename status
        /// label.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            panelBottom = new System.Windows.Forms.Panel();
            comboBoxDefaultAction = new Prinotix.Forms.ComboBoxEx();
            buttonCancel = new Prinotix.Forms.Button();
            textBoxNewDestinationName = new Prinotix.Forms.TextBoxEx();
            toolTip1 = new Prinotix.Forms.ToolTipAdvanced(components);
            buttonEdit = new Prinotix.Forms.Button();
            labelInfo1 = new Prinotix.Forms.Label();
            labelInfo2 = new Prinotix.Forms.Label();
            labelInfo3 = new Prinotix.Forms.Label();
            labelInfo4 = new Prinotix.Forms.Label();
            labelInfoFile = new Prinotix.Forms.Label();
            groupBoxCurrentFileInfo = new System.Windows.Forms.Panel();
            labelInfoCurrent = new Prinotix.Forms.Label();
            labelCurrentDirectory = new System.Windows.Forms.LinkLabel();
            groupBoxDestinationFileInfo = new System.Windows.Forms.Panel();
            labelInfoDestination = new Prinotix.Forms.Label();
            labelDestinationDirectory = new System.Windows.Forms.LinkLabel();
            panelCurrent = new System.Windows.Forms.Panel();
            groupBox5 = new Prinotix.Forms.GroupBox();
            buttonKeepCurrentLinks = new Prinotix.Forms.Button();
            groupBox2 = new Prinotix.Forms.GroupBox();
            buttonCopyRelink = new Prinotix.Forms.Button();
            pictureBoxCurrent = new System.Windows.Forms.PictureBox();
            labelCurrentName = new Prinotix.Forms.Label();
            groupBox1 = new Prinotix.Forms.GroupBox();
            panelRenameEdit = new System.Windows.Forms.Panel();
            labelExtension = new Prinotix.Forms.Label();
            buttonCopyRename = new Prinotix.Forms.Button();
            panelDestination = new System.Windows.Forms.Panel();
            groupBox7 = new Prinotix.Forms.GroupBox();
            labelRenameStatus = new Prinotix.Forms.Label();
            groupBox6 = new Prinotix.Forms.GroupBox();
            groupBox3 = new Prinotix.Forms.GroupBox();
            buttonUpdateAssetLink = new Prinotix.Forms.Button();
            pictureBoxDestination = new System.Windows.Forms.PictureBox();
            labelDestinationName = new Prinotix.Forms.Label();
            panel1 = new System.Windows.Forms.Panel();
            panelIcon = new System.Windows.Forms.Panel();
            panelBottom.SuspendLayout();
            groupBoxCurrentFileInfo.SuspendLayout();
            groupBoxDestinationFileInfo.SuspendLayout();
            panelCurrent.SuspendLayout();
            groupBox5.SuspendLayout();
            groupBox2.SuspendLayout();
            ((ISupportInitialize)pictureBoxCurrent).BeginInit();
            groupBox1.SuspendLayout();
            panelRenameEdit.SuspendLayout();
            panelDestination.SuspendLayout();
            groupBox7.SuspendLayout();
            groupBox3.SuspendLayout();
            ((ISupportInitialize)pictureBoxDestination).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // HeaderPanel
            // 
            HeaderPanel.Location = new Point(4, 2);
            HeaderPanel.Size = new Size(721, 0);
            // 
            // panelBottom
            // 
            panelBottom.Controls.Add(comboBoxDefaultAction);
            panelBottom.Controls.Add(buttonCancel);
            panelBottom.Dock = DockStyle.Bottom;
            panelBottom.Location = new Point(4, 640);
            panelBottom.Name = "panelBottom";
            panelBottom.Padding = new Padding(6);
            panelBottom.Size = new Size(721, 45);
            panelBottom.TabIndex = 1;
            // 
            // comboBoxDefaultAction
            // 
            comboBoxDefaultAction.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxDefaultAction.FormattingEnabled = true;
            comboBoxDefaultAction.Location = new Point(9, 12);
            comboBoxDefaultAction.Name = "comboBoxDefaultAction";
            comboBoxDefaultAction.Size = new Size(160, 21);
            comboBoxDefaultAction.TabIndex = 2;
            comboBoxDefaultAction.SelectedIndexChanged += comboBoxDefaultAction_SelectedIndexChanged;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(257, 9);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(215, 26);
            buttonCancel.TabIndex = 0;
            buttonCancel.Text = "Cancel";
            buttonCancel.Click += buttonCloseClick;
            // 
            // textBoxNewDestinationName
            // 
            textBoxNewDestinationName.Dock = DockStyle.Fill;
            textBoxNewDestinationName.Location = new Point(24, 0);
            textBoxNewDestinationName.Name = "textBoxNewDestinationName";
            textBoxNewDestinationName.Size = new Size(227, 20);
            textBoxNewDestinationName.TabIndex = 2;
            textBoxNewDestinationName.Text = "DestinationFileName";
            // 
            // toolTip1
            // 
            toolTip1.AutoPopDelay = 5000;
            toolTip1.InitialDelay = 250;
            toolTip1.ReshowDelay = 100;
            toolTip1.ShowAlways = true;
            // 
            // buttonEdit
            // 
            buttonEdit.BackgroundImage = ResourceImages.edit;
            buttonEdit.BackgroundImageLayout = ImageLayout.Center;
            buttonEdit.Dock = DockStyle.Left;
            buttonEdit.FlatAppearance.BorderSize = 0;
            buttonEdit.ImageAlign = ContentAlignment.MiddleLeft;
            buttonEdit.Location = new Point(0, 0);
            buttonEdit.Name = "buttonEdit";
            buttonEdit.Padding = new Padding(0, 2, 0, 0);
            buttonEdit.Size = new Size(24, 20);
            buttonEdit.TabIndex = 15;
            toolTip1.SetToolTip(buttonEdit, "Edit");
            // 
            // labelInfo1
            // 
            labelInfo1.BorderStyle = BorderStyle.FixedSingle;
            labelInfo1.Location = new Point(281, 21);
            labelInfo1.Name = "labelInfo1";
            labelInfo1.Size = new Size(20, 20);
            labelInfo1.TabIndex = 19;
            labelInfo1.Text = "?";
            labelInfo1.TextAlign = ContentAlignment.MiddleCenter;
            toolTip1.SetToolTip(labelInfo1, "Copy and Replace the Existing File:\r\nThe asset will be copied to the new location\r\nThe link to this asset will be updated to point to a new location");
            labelInfo1.UseCompatibleTextRendering = true;
            // 
            // labelInfo2
            // 
            labelInfo2.BorderStyle = BorderStyle.FixedSingle;
            labelInfo2.Location = new Point(280, 21);
            labelInfo2.Name = "labelInfo2";
            labelInfo2.Size = new Size(20, 20);
            labelInfo2.TabIndex = 20;
            labelInfo2.Text = "?";
            labelInfo2.TextAlign = ContentAlignment.MiddleCenter;
            toolTip1.SetToolTip(labelInfo2, "Leave the file in its original location: \r\nThe asset will not be moved or copied to a new location\r\nThe current link to the asset will remain as it is");
            labelInfo2.UseCompatibleTextRendering = true;
            // 
            // labelInfo3
            // 
            labelInfo3.BorderStyle = BorderStyle.FixedSingle;
            labelInfo3.Location = new Point(280, 21);
            labelInfo3.Name = "labelInfo3";
            labelInfo3.Size = new Size(20, 20);
            labelInfo3.TabIndex = 20;
            labelInfo3.Text = "?";
            labelInfo3.TextAlign = ContentAlignment.MiddleCenter;
            toolTip1.SetToolTip(labelInfo3, "Update the Asset Link: \r\nThe link to this asset will be changed to point to a new location. \r\nThis updates the reference without moving the actual asset file");
            labelInfo3.UseCompatibleTextRendering = true;
            // 
            // labelInfo4
            // 
            labelInfo4.BorderStyle = BorderStyle.FixedSingle;
            labelInfo4.Location = new Point(280, 50);
            labelInfo4.Name = "labelInfo4";
            labelInfo4.Size = new Size(20, 20);
            labelInfo4.TabIndex = 21;
            labelInfo4.Text = "?";
            labelInfo4.TextAlign = ContentAlignment.MiddleCenter;
            toolTip1.SetToolTip(labelInfo4, "Copy and Rename:\r\nThe asset will be copied to the new location and renamed\r\nThe link to this asset will be updated to point to a new location and name");
            labelInfo4.UseCompatibleTextRendering = true;
            // 
            // labelInfoFile
            // 
            labelInfoFile.Dock = DockStyle.Top;
            labelInfoFile.ForeColor = Color.DarkTurquoise;
            labelInfoFile.Location = new Point(4, 2);
            labelInfoFile.Name = "labelInfoFile";
            labelInfoFile.Size = new Size(721, 23);
            labelInfoFile.TabIndex = 4;
            labelInfoFile.Text = "The destination folder already contains a file named \"{0}\"";
            labelInfoFile.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // groupBoxCurrentFileInfo
            // 
            groupBoxCurrentFileInfo.Controls.Add(labelInfoCurrent);
            groupBoxCurrentFileInfo.Controls.Add(labelCurrentDirectory);
            groupBoxCurrentFileInfo.Location = new Point(6, 347);
            groupBoxCurrentFileInfo.Name = "groupBoxCurrentFileInfo";
            groupBoxCurrentFileInfo.Size = new Size(309, 60);
            groupBoxCurrentFileInfo.TabIndex = 9;
            groupBoxCurrentFileInfo.Text = "File info:";
            // 
            // labelInfoCurrent
            // 
            labelInfoCurrent.AutoSize = true;
            labelInfoCurrent.Dock = DockStyle.Top;
            labelInfoCurrent.Location = new Point(0, 23);
            labelInfoCurrent.Name = "labelInfoCurrent";
            labelInfoCurrent.Padding = new Padding(3);
            labelInfoCurrent.Size = new Size(309, 19);
            labelInfoCurrent.TabIndex = 11;
            labelInfoCurrent.Text = "labelInfoCurrent";
            labelInfoCurrent.TextAlign = ContentAlignment.TopCenter;
            // 
            // labelCurrentDirectory
            // 
            labelCurrentDirectory.AutoEllipsis = true;
            labelCurrentDirectory.Dock = DockStyle.Top;
            labelCurrentDirectory.Location = new Point(0, 0);
            labelCurrentDirectory.Name = "labelCurrentDirectory";
            labelCurrentDirectory.Padding = new Padding(3);
            labelCurrentDirectory.Size = new Size(309, 23);
            labelCurrentDirectory.TabIndex = 13;
            labelCurrentDirectory.TabStop = true;
            labelCurrentDirectory.Text = "labelCurrentDirectory";
            labelCurrentDirectory.TextAlign = ContentAlignment.TopCenter;
            labelCurrentDirectory.UseCompatibleTextRendering = true;
            labelCurrentDirectory.LinkClicked += labelDirectory_LinkClicked;
            // 
            // groupBoxDestinationFileInfo
            // 
            groupBoxDestinationFileInfo.Controls.Add(labelInfoDestination);
            groupBoxDestinationFileInfo.Controls.Add(labelDestinationDirectory);
            groupBoxDestinationFileInfo.Location = new Point(3, 345);
            groupBoxDestinationFileInfo.Name = "groupBoxDestinationFileInfo";
            groupBoxDestinationFileInfo.Size = new Size(309, 62);
            groupBoxDestinationFileInfo.TabIndex = 12;
            groupBoxDestinationFileInfo.Text = "File info:";
            // 
            // labelInfoDestination
            // 
            labelInfoDestination.AutoSize = true;
            labelInfoDestination.Dock = DockStyle.Top;
            labelInfoDestination.Location = new Point(0, 19);
            labelInfoDestination.Name = "labelInfoDestination";
            labelInfoDestination.Padding = new Padding(3);
            labelInfoDestination.Size = new Size(309, 19);
            labelInfoDestination.TabIndex = 12;
            labelInfoDestination.Text = "labelInfoDestination";
            labelInfoDestination.TextAlign = ContentAlignment.TopCenter;
            // 
            // labelDestinationDirectory
            // 
            labelDestinationDirectory.AutoEllipsis = true;
            labelDestinationDirectory.Dock = DockStyle.Top;
            labelDestinationDirectory.Location = new Point(0, 0);
            labelDestinationDirectory.Name = "labelDestinationDirectory";
            labelDestinationDirectory.Padding = new Padding(3);
            labelDestinationDirectory.Size = new Size(309, 19);
            labelDestinationDirectory.TabIndex = 14;
            labelDestinationDirectory.TabStop = true;
            labelDestinationDirectory.Text = "labelDestinationDirectory";
            labelDestinationDirectory.TextAlign = ContentAlignment.TopCenter;
            labelDestinationDirectory.LinkClicked += labelDirectory_LinkClicked;
            // 
            // panelCurrent
            // 
            panelCurrent.Controls.Add(groupBox5);
            panelCurrent.Controls.Add(groupBox2);
            panelCurrent.Controls.Add(groupBoxCurrentFileInfo);
            panelCurrent.Controls.Add(pictureBoxCurrent);
            panelCurrent.Controls.Add(labelCurrentName);
            panelCurrent.Controls.Add(groupBox1);
            panelCurrent.Dock = DockStyle.Left;
            panelCurrent.ForeColor = SystemColors.ControlText;
            panelCurrent.Location = new Point(4, 25);
            panelCurrent.Name = "panelCurrent";
            panelCurrent.Padding = new Padding(5);
            panelCurrent.Size = new Size(320, 615);
            panelCurrent.TabIndex = 14;
            // 
            // groupBox5
            // 
            groupBox5.Controls.Add(labelInfo2);
            groupBox5.Controls.Add(buttonKeepCurrentLinks);
            groupBox5.Location = new Point(5, 472);
            groupBox5.Name = "groupBox5";
            groupBox5.Size = new Size(310, 50);
            groupBox5.TabIndex = 17;
            groupBox5.TabStop = false;
            groupBox5.Text = "Use this file: DO NOT COPY";
            groupBox5.UseCompatibleTextRendering = true;
            // 
            // buttonKeepCurrentLinks
            // 
            buttonKeepCurrentLinks.DialogResult = DialogResult.OK;
            buttonKeepCurrentLinks.Dock = DockStyle.Top;
            buttonKeepCurrentLinks.FlatStyle = FlatStyle.Standard;
            buttonKeepCurrentLinks.Location = new Point(3, 16);
            buttonKeepCurrentLinks.Name = "buttonKeepCurrentLinks";
            buttonKeepCurrentLinks.Size = new Size(304, 30);
            buttonKeepCurrentLinks.TabIndex = 17;
            buttonKeepCurrentLinks.Text = "Maintain Current Links";
            buttonKeepCurrentLinks.Click += buttonKeepCurrentLinks_Click;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(labelInfo1);
            groupBox2.Controls.Add(buttonCopyRelink);
            groupBox2.Location = new Point(5, 416);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(310, 50);
            groupBox2.TabIndex = 14;
            groupBox2.TabStop = false;
            groupBox2.Text = "Use this file: COPY&&REPLACE";
            groupBox2.UseCompatibleTextRendering = true;
            // 
            // buttonCopyRelink
            // 
            buttonCopyRelink.DialogResult = DialogResult.OK;
            buttonCopyRelink.Dock = DockStyle.Top;
            buttonCopyRelink.FlatStyle = FlatStyle.Standard;
            buttonCopyRelink.Location = new Point(3, 16);
            buttonCopyRelink.Name = "buttonCopyRelink";
            buttonCopyRelink.Size = new Size(304, 30);
            buttonCopyRelink.TabIndex = 16;
            buttonCopyRelink.Text = "Copy, Replace and Relink to the New Location";
            buttonCopyRelink.Click += buttonCopyRelink_Click;
            // 
            // pictureBoxCurrent
            // 
            pictureBoxCurrent.BackColor = Color.LightGray;
            pictureBoxCurrent.BorderStyle = BorderStyle.Fixed3D;
            pictureBoxCurrent.Dock = DockStyle.Top;
            pictureBoxCurrent.Location = new Point(5, 27);
            pictureBoxCurrent.Margin = new Padding(10);
            pictureBoxCurrent.Name = "pictureBoxCurrent";
            pictureBoxCurrent.Padding = new Padding(5);
            pictureBoxCurrent.Size = new Size(310, 310);
            pictureBoxCurrent.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBoxCurrent.TabIndex = 14;
            pictureBoxCurrent.TabStop = false;
            // 
            // labelCurrentName
            // 
            labelCurrentName.Dock = DockStyle.Top;
            labelCurrentName.ForeColor = Color.DarkTurquoise;
            labelCurrentName.Location = new Point(5, 5);
            labelCurrentName.Name = "labelCurrentName";
            labelCurrentName.Size = new Size(310, 22);
            labelCurrentName.TabIndex = 15;
            labelCurrentName.Text = "labelCurrentName";
            labelCurrentName.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(labelInfo4);
            groupBox1.Controls.Add(panelRenameEdit);
            groupBox1.Controls.Add(buttonCopyRename);
            groupBox1.Dock = DockStyle.Bottom;
            groupBox1.Location = new Point(5, 532);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new Padding(3, 5, 3, 3);
            groupBox1.Size = new Size(310, 78);
            groupBox1.TabIndex = 11;
            groupBox1.TabStop = false;
            groupBox1.Text = "Use this file: COPY&&RENAME";
            // 
            // panelRenameEdit
            // 
            panelRenameEdit.Controls.Add(textBoxNewDestinationName);
            panelRenameEdit.Controls.Add(labelExtension);
            panelRenameEdit.Controls.Add(buttonEdit);
            panelRenameEdit.Dock = DockStyle.Top;
            panelRenameEdit.Location = new Point(3, 18);
            panelRenameEdit.Name = "panelRenameEdit";
            panelRenameEdit.Size = new Size(304, 20);
            panelRenameEdit.TabIndex = 13;
            // 
            // labelExtension
            // 
            labelExtension.AutoSize = true;
            labelExtension.Dock = DockStyle.Right;
            labelExtension.Location = new Point(251, 0);
            labelExtension.Name = "labelExtension";
            labelExtension.Size = new Size(53, 20);
            labelExtension.TabIndex = 14;
            labelExtension.Text = "Extension";
            labelExtension.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // buttonCopyRename
            // 
            buttonCopyRename.DialogResult = DialogResult.OK;
            buttonCopyRename.Dock = DockStyle.Bottom;
            buttonCopyRename.FlatStyle = FlatStyle.Standard;
            buttonCopyRename.Location = new Point(3, 45);
            buttonCopyRename.Name = "buttonCopyRename";
            buttonCopyRename.Size = new Size(304, 30);
            buttonCopyRename.TabIndex = 14;
            buttonCopyRename.Text = "Copy and Rename";
            buttonCopyRename.Click += buttonCopyRename_Click;
            // 
            // panelDestination
            // 
            panelDestination.Controls.Add(groupBox7);
            panelDestination.Controls.Add(groupBox6);
            panelDestination.Controls.Add(groupBox3);
            panelDestination.Controls.Add(pictureBoxDestination);
            panelDestination.Controls.Add(labelDestinationName);
            panelDestination.Controls.Add(groupBoxDestinationFileInfo);
            panelDestination.Dock = DockStyle.Right;
            panelDestination.ForeColor = SystemColors.ControlText;
            panelDestination.Location = new Point(405, 25);
            panelDestination.Name = "panelDestination";
            panelDestination.Padding = new Padding(5);
            panelDestination.Size = new Size(320, 615);
            panelDestination.TabIndex = 15;
            // 
            // groupBox7
            // 
            groupBox7.Controls.Add(labelRenameStatus);
            groupBox7.Location = new Point(5, 532);
            groupBox7.Name = "groupBox7";
            groupBox7.Size = new Size(310, 78);
            groupBox7.TabIndex = 19;
            groupBox7.TabStop = false;
            groupBox7.UseCompatibleTextRendering = true;
            // 
            // labelRenameStatus
            // 
            labelRenameStatus.Dock = DockStyle.Fill;
            labelRenameStatus.ForeColor = Color.FromArgb(255, 128, 0);
            labelRenameStatus.Location = new Point(3, 16);
            labelRenameStatus.Name = "labelRenameStatus";
            labelRenameStatus.Size = new Size(304, 59);
            labelRenameStatus.TabIndex = 0;
            labelRenameStatus.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // groupBox6
            // 
            groupBox6.Location = new Point(5, 472);
            groupBox6.Name = "groupBox6";
            groupBox6.Size = new Size(310, 50);
            groupBox6.TabIndex = 18;
            groupBox6.TabStop = false;
            groupBox6.UseCompatibleTextRendering = true;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(labelInfo3);
            groupBox3.Controls.Add(buttonUpdateAssetLink);
            groupBox3.Location = new Point(5, 416);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(310, 50);
            groupBox3.TabIndex = 16;
            groupBox3.TabStop = false;
            groupBox3.Text = "Use this file: DO NOT COPY";
            groupBox3.UseCompatibleTextRendering = true;
            // 
            // buttonUpdateAssetLink
            // 
            buttonUpdateAssetLink.DialogResult = DialogResult.OK;
            buttonUpdateAssetLink.FlatStyle = FlatStyle.Standard;
            buttonUpdateAssetLink.Location = new Point(3, 15);
            buttonUpdateAssetLink.Name = "buttonUpdateAssetLink";
            buttonUpdateAssetLink.Size = new Size(309, 32);
            buttonUpdateAssetLink.TabIndex = 17;
            buttonUpdateAssetLink.Text = "Update the Asset Link";
            buttonUpdateAssetLink.Click += buttonUpdateAssetLink_Click;
            // 
            // pictureBoxDestination
            // 
            pictureBoxDestination.BackColor = Color.LightGray;
            pictureBoxDestination.BorderStyle = BorderStyle.Fixed3D;
            pictureBoxDestination.Dock = DockStyle.Top;
            pictureBoxDestination.Location = new Point(5, 27);
            pictureBoxDestination.Margin = new Padding(10);
            pictureBoxDestination.Name = "pictureBoxDestination";
            pictureBoxDestination.Padding = new Padding(5);
            pictureBoxDestination.Size = new Size(310, 310);
            pictureBoxDestination.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBoxDestination.TabIndex = 14;
            pictureBoxDestination.TabStop = false;
            // 
            // labelDestinationName
            // 
            labelDestinationName.Dock = DockStyle.Top;
            labelDestinationName.ForeColor = Color.DarkTurquoise;
            labelDestinationName.Location = new Point(5, 5);
            labelDestinationName.Name = "labelDestinationName";
            labelDestinationName.Size = new Size(310, 22);
            labelDestinationName.TabIndex = 15;
            labelDestinationName.Text = "labelDestinationName";
            labelDestinationName.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // panel1
            // 
            panel1.BackgroundImageLayout = ImageLayout.Center;
            panel1.Controls.Add(panelIcon);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(324, 25);
            panel1.Name = "panel1";
            panel1.Size = new Size(81, 615);
            panel1.TabIndex = 18;
            // 
            // panelIcon
            // 
            panelIcon.BackgroundImage = ResourceImages.next_big;
            panelIcon.BackgroundImageLayout = ImageLayout.Center;
            panelIcon.Location = new Point(4, 29);
            panelIcon.Name = "panelIcon";
            panelIcon.Size = new Size(74, 307);
            panelIcon.TabIndex = 0;
            // 
            // BitmapCompareForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            BackColor = Color.White;
            CancelButton = buttonCancel;
            ClientSize = new Size(729, 687);
            Controls.Add(panel1);
            Controls.Add(panelDestination);
            Controls.Add(panelCurrent);
            Controls.Add(labelInfoFile);
            Controls.Add(panelBottom);
            ForeColor = SystemColors.ControlText;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "BitmapCompareForm";
            Padding = new Padding(4, 2, 4, 2);
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Duplicate Asset Replacement";
            panelBottom.ResumeLayout(false);
            groupBoxCurrentFileInfo.ResumeLayout(false);
            groupBoxCurrentFileInfo.PerformLayout();
            groupBoxDestinationFileInfo.ResumeLayout(false);
            groupBoxDestinationFileInfo.PerformLayout();
            panelCurrent.ResumeLayout(false);
            groupBox5.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            ((ISupportInitialize)pictureBoxCurrent).EndInit();
            groupBox1.ResumeLayout(false);
            panelRenameEdit.ResumeLayout(false);
            panelRenameEdit.PerformLayout();
            panelDestination.ResumeLayout(false);
            groupBox7.ResumeLayout(false);
            groupBox3.ResumeLayout(false);
            ((ISupportInitialize)pictureBoxDestination).EndInit();
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
