/*
 * Edits a script file at the path held in the exclude options, along with its enable flag and its
 * disable-other-filters flag. The constructor copies the flags into the checkboxes and loads the
 * file text as the startText baseline. isChanged compares the current text and checkboxes with
 * startText and the options. Save writes the file, then copies the checkboxes into the options and
 * moves the baseline. Close and the window's own close button both pass through FormClosing, which
 * asks whether to save while anything differs.
 */
using Prinotix.Manager.Localization.Properties;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using static Prinotix.Configuration.Settings;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Manager.Controls.OptionsPanels
{
    using Prinotix.Manager.Localization.Properties;
  /// <summary>
  /// Edits the exclude script file and the two flags that govern it. Nothing is written until Save.
  /// </summary>
  internal class CustomExcludeExpression : MetroForm
  {
    readonly MergeOptionsClass.ExcludeOptions _excludeOptions;
    readonly string _scriptPath;
    /// <summary>
    /// Baseline for the text part of isChanged. It holds the text last loaded from disk or last
    /// written by Save.
    /// </summary>
    string startText;

    System.Windows.Forms.Panel panel1;
    WrapperRichTextBox scriptTextBox;
    System.ComponentModel.IContainer components;
    Prinotix.Forms.Label labelExample;
    Prinotix.Forms.Button buttonInsert;
    System.Windows.Forms.Panel panel2;
    Prinotix.Forms.CheckBox checkBoxEnableCustomExpression;
    Prinotix.Forms.Button buttonSave;
    Prinotix.Forms.Button buttonClose;
    Prinotix.Forms.CheckBox checkBoxOverride;

    /// <summary>
    /// True while the text or either checkbox differs from the last loaded or saved state. Save
    /// resets that state.
    /// </summary>
    bool isChanged
    {
      get
      {
        // For example, a file holding "a" edited to "ab" makes the first comparison true, even
        // with both checkboxes untouched.
        return startText != scriptTextBox.Text
          || _excludeOptions.EnableExcludeExpression != checkBoxEnableCustomExpression.Checked
          || _excludeOptions.DisableOtherExcludeFilters != checkBoxOverride.Checked;
      }
    }

    public CustomExcludeExpression(MergeOptionsClass.ExcludeOptions excludeOptions)
    {
      _excludeOptions = excludeOptions;
      // The path is read once here, so a later change to the options path does not redirect this
      // dialog.
      _scriptPath = excludeOptions.PathToExcludeExpression;
      InitializeComponent();
      ApplyLocalization();

      // In the designer this skips file loading and the event hooks, so the form opens with
      // designer defaults only.
      if (DesignMode) return;

      checkBoxEnableCustomExpression.Checked = excludeOptions.EnableExcludeExpression;
      checkBoxOverride.Checked = excludeOptions.DisableOtherExcludeFilters;
      // A missing file leaves startText empty, so an untouched empty box counts as unchanged.
      startText = string.Empty;
      // File.Exists is false for a null or empty path as well as for a missing file, so both cases
      // open with an empty box.
      if (File.Exists(_scriptPath))
        startText = scriptTextBox.Text = File.ReadAllText(_scriptPath);

      buttonClose.Click += ButtonClose_Click;
      buttonSave.Click += ButtonSave_Click;
      FormClosing += CustomExcludeExpression_FormClosing;
      ColorTheme.SetColor(this, false);
      Shown += CustomExcludeExpression_Shown;
      Resources.LocaleChanged += (s, e) => ApplyLocalization();
    }

    void ApplyLocalization()
    {
      buttonSave.Text = Resources.CustomExcludeExpression_Save;
      buttonClose.Text = Resources.Common_Close;
      checkBoxEnableCustomExpression.Text = Resources.Preferences_Enable;
      buttonInsert.Text = Resources.CustomExcludeExpression_InsertExample;
      checkBoxOverride.Text = Resources.CustomExcludeExpression_DisableOtherFilters;
    }

    void CustomExcludeExpression_Shown(object sender, EventArgs e)
    {
      // Shown fires after the constructor's ColorTheme.SetColor call, so this color is applied
      // last.
      labelExample.ForeColor = Color.MediumOrchid;
    }

    void ButtonSave_Click(object sender, EventArgs e)
    {
      try
      {
        // The file is written first. If the write throws, the flags and startText stay as they
        // were, so closing still prompts.
        File.WriteAllText(_scriptPath, scriptTextBox.Text);
        _excludeOptions.EnableExcludeExpression = checkBoxEnableCustomExpression.Checked;
        _excludeOptions.DisableOtherExcludeFilters = checkBoxOverride.Checked;
        startText = scriptTextBox.Text;
      }
      catch (Exception ex)
      {
        // The error is shown and the dialog stays open with the edits intact.
        MessageBox.Show(this, ex.Message, Resources.Common_Error);
      }
    }

    void ButtonClose_Click(object sender, EventArgs e)
    {
      // Close raises FormClosing, so the save prompt still runs when the user leaves with unsaved
      // edits.
      DialogResult = DialogResult.Yes;
      Close();
    }

    /// <summary>
    /// Yes saves and then closes, No closes without saving, and Cancel keeps the dialog open.
    /// </summary>
    void CustomExcludeExpression_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (isChanged)
      {
        switch (
          MessageBox.Show(
            this,
            Resources.CustomExcludeExpression_SettingsChangedQuestion,
            Resources.CustomExcludeExpression_SaveChangesCaption,
            MessageBoxButtons.YesNoCancel,
            MessageBoxIcon.Question))
        {
          case DialogResult.Cancel:
            e.Cancel = true;
            break;

          case DialogResult.Yes:
            buttonSave.PerformClick();
            // A failed write leaves startText as it was, so isChanged stays true and the close is
            // cancelled after the error box.
            if (isChanged)
            {
              e.Cancel = true;
              break;
            }
            DialogResult = DialogResult.Yes;
            break;
        }
      }
    }

    void buttonInsert_Click(object sender, EventArgs e)
    {
      // Tag holds the multi-line form of the one-line label text. It is appended after any
      // existing script rather than replacing it.
      scriptTextBox.Text += labelExample.Tag?.ToString();
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// The SetChildIndex calls at the end leave scriptTextBox at index 0. Docking goes from the
    /// highest index down, so both bottom panels take their space before the Fill-docked text box
    /// takes what remains.
    /// </summary>
    void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.panel1 = new System.Windows.Forms.Panel();
      this.checkBoxOverride = new Prinotix.Forms.CheckBox();
      this.buttonSave = new Prinotix.Forms.Button();
      this.buttonClose = new Prinotix.Forms.Button();
      this.checkBoxEnableCustomExpression = new Prinotix.Forms.CheckBox();
      this.scriptTextBox = new Prinotix.Forms.WrapperRichTextBox();
      this.labelExample = new Prinotix.Forms.Label();
      this.buttonInsert = new Prinotix.Forms.Button();
      this.panel2 = new System.Windows.Forms.Panel();
      this.panel1.SuspendLayout();
      this.panel2.SuspendLayout();
      this.SuspendLayout();
      // 
      // HeaderPanel
      // 
      this.HeaderPanel.Location = new System.Drawing.Point(4, 4);
      this.HeaderPanel.Size = new System.Drawing.Size(571, 0);
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.checkBoxOverride);
      this.panel1.Controls.Add(this.buttonSave);
      this.panel1.Controls.Add(this.buttonClose);
      this.panel1.Controls.Add(this.checkBoxEnableCustomExpression);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel1.Location = new System.Drawing.Point(4, 222);
      this.panel1.Name = "panel1";
      this.panel1.Padding = new System.Windows.Forms.Padding(0, 8, 0, 4);
      this.panel1.Size = new System.Drawing.Size(571, 35);
      this.panel1.TabIndex = 1;
      // 
      // checkBoxOverride
      // 
      this.checkBoxOverride.AutoSize = true;
      this.checkBoxOverride.Dock = System.Windows.Forms.DockStyle.Left;
      this.checkBoxOverride.Location = new System.Drawing.Point(66, 8);
      this.checkBoxOverride.Name = "checkBoxOverride";
      this.checkBoxOverride.Size = new System.Drawing.Size(123, 23);
      this.checkBoxOverride.TabIndex = 7;
      this.checkBoxOverride.Text = "Disable Other Filters";
      this.checkBoxOverride.UseVisualStyleBackColor = true;
      // 
      // buttonSave
      // 
      this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonSave.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
      this.buttonSave.Location = new System.Drawing.Point(442, 6);
      this.buttonSave.Name = "buttonSave";
      this.buttonSave.Size = new System.Drawing.Size(63, 23);
      this.buttonSave.TabIndex = 6;
      this.buttonSave.Text = "Save";
      this.buttonSave.UseVisualStyleBackColor = true;
      // 
      // buttonClose
      // 
      this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonClose.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
      this.buttonClose.Location = new System.Drawing.Point(511, 5);
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new System.Drawing.Size(60, 23);
      this.buttonClose.TabIndex = 5;
      this.buttonClose.Text = "Close";
      this.buttonClose.UseVisualStyleBackColor = true;
      // 
      // checkBoxEnableCustomExpression
      // 
      this.checkBoxEnableCustomExpression.AutoSize = true;
      this.checkBoxEnableCustomExpression.Dock = System.Windows.Forms.DockStyle.Left;
      this.checkBoxEnableCustomExpression.Location = new System.Drawing.Point(0, 8);
      this.checkBoxEnableCustomExpression.Name = "checkBoxEnableCustomExpression";
      this.checkBoxEnableCustomExpression.Padding = new System.Windows.Forms.Padding(0, 0, 10, 0);
      this.checkBoxEnableCustomExpression.Size = new System.Drawing.Size(66, 23);
      this.checkBoxEnableCustomExpression.TabIndex = 0;
      this.checkBoxEnableCustomExpression.Text = "Enable";
      this.checkBoxEnableCustomExpression.UseVisualStyleBackColor = true;
      // 
      // scriptTextBox
      // 
      this.scriptTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.scriptTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.scriptTextBox.Location = new System.Drawing.Point(4, 4);
      this.scriptTextBox.Name = "scriptTextBox";
      this.scriptTextBox.Size = new System.Drawing.Size(571, 189);
      this.scriptTextBox.TabIndex = 2;
      this.scriptTextBox.Text = "";
      // 
      // labelExample
      // 
      this.labelExample.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelExample.ForeColor = System.Drawing.Color.MediumOrchid;
      this.labelExample.Location = new System.Drawing.Point(0, 4);
      this.labelExample.Name = "labelExample";
      this.labelExample.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
      this.labelExample.Size = new System.Drawing.Size(571, 21);
      this.labelExample.TabIndex = 5;
      this.labelExample.Tag = "for obj in ExcludeFilterNodes do (\r\n if classof obj == Missing_GeomObject do \r\n\t delete obj \r\n)";
      this.labelExample.Text = "for obj in ExcludeFilterNodes do ( if classof obj == Missing_GeomObject do delete obj)";
      this.labelExample.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // buttonInsert
      // 
      this.buttonInsert.Dock = System.Windows.Forms.DockStyle.Right;
      this.buttonInsert.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
      this.buttonInsert.Location = new System.Drawing.Point(442, 4);
      this.buttonInsert.Name = "buttonInsert";
      this.buttonInsert.Size = new System.Drawing.Size(129, 21);
      this.buttonInsert.TabIndex = 4;
      this.buttonInsert.Text = "Insert Example";
      this.buttonInsert.UseVisualStyleBackColor = true;
      this.buttonInsert.Click += new System.EventHandler(this.buttonInsert_Click);
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.buttonInsert);
      this.panel2.Controls.Add(this.labelExample);
      this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel2.Location = new System.Drawing.Point(4, 193);
      this.panel2.Name = "panel2";
      this.panel2.Padding = new System.Windows.Forms.Padding(0, 4, 0, 4);
      this.panel2.Size = new System.Drawing.Size(571, 29);
      this.panel2.TabIndex = 5;
      // 
      // CustomExcludeExpression
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.ClientSize = new System.Drawing.Size(579, 261);
      this.Controls.Add(this.scriptTextBox);
      this.Controls.Add(this.panel2);
      this.Controls.Add(this.panel1);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(500, 300);
      this.Name = "CustomExcludeExpression";
      this.Padding = new System.Windows.Forms.Padding(4);
      this.ShowIcon = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Custom Exclude Expression";
      this.Controls.SetChildIndex(this.HeaderPanel, 0);
      this.Controls.SetChildIndex(this.panel1, 0);
      this.Controls.SetChildIndex(this.panel2, 0);
      this.Controls.SetChildIndex(this.scriptTextBox, 0);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.panel2.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
