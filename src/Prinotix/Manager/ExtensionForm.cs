/*
 * Lets the user edit a list of file extensions, one per line, in a small borderless dialog. The
 * constructor fills the text box and sets the theme and localised texts. Closing the form rewrites
 * the text box with the normalised list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Manager
{
    public class ExtensionForm : Form
    {
        private IContainer components;

        private System.Windows.Forms.Label label1;

        private Prinotix.Forms.Button buttonClose;

        public TextBoxEx TextBoxExtension;

        public ExtensionForm(IEnumerable<string> extensions, string title = null)
        {
            InitializeComponent();
            // Duplicates are dropped here ignoring case, but lines are not yet trimmed or dotted,
            // so "obj" and ".OBJ" both show until the form closes.
            TextBoxExtension.Lines = extensions.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            // The theme is applied after InitializeComponent, once the controls it colours exist.
            ColorTheme.SetColor(this, useTranslucent: false);
            // Only a null title falls back to the localised default; an empty string is kept as
            // the caption.
            Text = title ?? Prinotix.Manager.Localization.Properties.Resources.Forms_3DModelExtensions;
            label1.Text = Prinotix.Manager.Localization.Properties.Resources.Forms_TypeExtensionPerLine;
            buttonClose.Text = Prinotix.Manager.Localization.Properties.Resources.Common_Close;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Closing raises FormClosing, where the list is normalised. Escape reaches the same
            // path through CancelButton.
            Close();
        }

        /// <summary>
        /// On close the lines are normalised: trimmed, blank lines skipped, a leading dot added,
        /// lowercased, and duplicates removed ignoring case. For example, " OBJ", ".obj" and "fbx"
        /// become ".obj" and ".fbx".
        /// </summary>
        private void ExtensionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            List<string> extensions = new List<string>();
            foreach (string line in TextBoxExtension.Lines)
            {
                string extension = line.Trim();
                // The duplicate check runs before the dot is added, so "obj" and ".obj" both pass
                // it and each yields ".obj".
                if (!string.IsNullOrWhiteSpace(extension) && !extensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
                {
                    if (!extension.StartsWith("."))
                    {
                        extension = "." + extension;
                    }
                    extensions.Add(extension.ToLowerInvariant());
                }
            }
            // Callers read the result back from TextBoxExtension after the form closes.
            TextBoxExtension.Lines = extensions.ToArray();
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so this null check is what keeps
            // disposal from throwing.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            TextBoxExtension = new Prinotix.Forms.TextBoxEx();
            label1 = new System.Windows.Forms.Label();
            buttonClose = new Prinotix.Forms.Button();
            SuspendLayout();
            TextBoxExtension.Dock = System.Windows.Forms.DockStyle.Fill;
            TextBoxExtension.HideSelection = false;
            TextBoxExtension.Location = new System.Drawing.Point(3, 20);
            TextBoxExtension.Multiline = true;
            TextBoxExtension.Name = "TextBoxExtension";
            TextBoxExtension.Size = new System.Drawing.Size(148, 139);
            TextBoxExtension.TabIndex = 0;
            label1.Dock = System.Windows.Forms.DockStyle.Top;
            label1.Location = new System.Drawing.Point(3, 3);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(148, 17);
            label1.TabIndex = 1;
            label1.Text = "Type extension per line";
            buttonClose.AutoSize = true;
            buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonClose.Dock = System.Windows.Forms.DockStyle.Bottom;
            buttonClose.Location = new System.Drawing.Point(3, 159);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new System.Drawing.Size(148, 23);
            buttonClose.TabIndex = 2;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = false;
            buttonClose.Click += new System.EventHandler(buttonClose_Click);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = buttonClose;
            base.ClientSize = new System.Drawing.Size(154, 182);
            base.Controls.Add(TextBoxExtension);
            base.Controls.Add(buttonClose);
            base.Controls.Add(label1);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.ShowInTaskbar = false;
            base.Name = "ExtensionForm";
            base.Padding = new System.Windows.Forms.Padding(3);
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "3D Model Extensions";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(ExtensionForm_FormClosing);
            ResumeLayout(performLayout: false);
            PerformLayout();
        }
    }
}
