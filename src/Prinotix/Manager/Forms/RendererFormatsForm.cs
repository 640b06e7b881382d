/*
 * Shows a two-column grid, one row per renderer of RendererFormatMap.Renderers with its current
 * format, and hands back a new format dictionary only when every non-blank format passes the
 * file-name checks. OK runs Accept, which either lists all problems and keeps the dialog open, or
 * sets Formats and closes with DialogResult.OK. Cancel closes with Formats still null, and Reset
 * only empties the format column without closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;

    /// <summary>
    /// Edits how each renderer is written in the renamed names ([R] of the mask): one format per
    /// renderer, empty for the renderer's own name. OK accepts only formats a file name can hold.
    /// </summary>
    public class RendererFormatsForm : MetroForm
    {
        /// <summary>
        /// Formats longer than this are refused, and the count includes any leading or trailing
        /// blanks.
        /// </summary>
        private const int MaxFormatLength = 32;
        private readonly DataGridView _grid;

        public RendererFormatsForm(IReadOnlyDictionary<string, string> formats)
        {
            Text = Resources.Renamer_RendererFormatTitle;
            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 420);
            _grid = new DataGridView
            {
                Dock = DockStyle.Top,
                Height = 370,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            };
            _grid.Columns.Add("renderer", Resources.Renamer_RendererButton);
            _grid.Columns.Add("format", Resources.Renamer_RendererFormatButton);
            _grid.Columns[0].ReadOnly = true;
            // A renderer without a format (null from GetFormat) shows an empty cell, which Accept
            // keeps as empty.
            foreach (var renderer in RendererFormatMap.Renderers)
                _grid.Rows.Add(renderer, RendererFormatMap.GetFormat(formats, renderer) ?? string.Empty);

            var ok = new Prinotix.Forms.Button { Text = Resources.Renamer_RendererFormatOk, Size = new Size(90, 26), Location = new Point(222, 384) };
            var cancel = new Prinotix.Forms.Button { Text = Resources.Common_Cancel, Size = new Size(90, 26), Location = new Point(318, 384), DialogResult = DialogResult.Cancel };
            var reset = new Prinotix.Forms.Button { Text = Resources.Renamer_RendererFormatReset, Size = new Size(120, 26), Location = new Point(8, 384) };
            ok.Click += (sender, e) => Accept();
            reset.Click += (sender, e) =>
            {
                foreach (DataGridViewRow row in _grid.Rows) row.Cells[1].Value = string.Empty;
            };
            Controls.AddRange(new Control[] { _grid, ok, cancel, reset });
            CancelButton = cancel;
            ColorTheme.SetColor(this, false);
        }

        /// <summary>The formats once OK was pressed: every renderer, empty where it has none.</summary>
        public Dictionary<string, string> Formats { get; private set; }

        private void Accept()
        {
            // Commits the cell still being edited, so a value typed without leaving the cell is
            // read below.
            _grid.EndEdit();
            var formats = RendererFormatMap.Create();
            var problems = new List<string>();
            // Trimmed formats already used, compared ignoring case: "VRay" followed by "vray "
            // marks the second row as a duplicate, and also as trailing.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataGridViewRow row in _grid.Rows)
            {
                var renderer = row.Cells[0].Value?.ToString() ?? string.Empty;
                var format = row.Cells[1].Value?.ToString() ?? string.Empty;
                // A blank or whitespace-only format is stored as empty and skips every check
                // below.
                formats[renderer] = format.Trim().Length == 0 ? string.Empty : format;
                if (format.Trim().Length == 0) continue;
                // The explicit list rejects the Windows-reserved characters whatever the
                // platform's own invalid list holds.
                if (format.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || format.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) >= 0)
                    problems.Add(renderer + ": " + Resources.Renamer_RendererFormatProblemChars);
                if (format.Length > MaxFormatLength)
                    problems.Add(renderer + ": " + Resources.Renamer_RendererFormatProblemTooLong);
                if (format.EndsWith(" ", StringComparison.Ordinal) || format.EndsWith(".", StringComparison.Ordinal))
                    problems.Add(renderer + ": " + Resources.Renamer_RendererFormatProblemTrailing);
                // Only formats that passed the blank test reach this set, so several renderers may
                // share the empty format.
                if (!seen.Add(format.Trim()))
                    problems.Add(renderer + ": " + Resources.Renamer_RendererFormatProblemDuplicate);
            }
            // Every problem is collected first so one message names them all; returning without
            // setting DialogResult keeps the form open for correction.
            if (problems.Count > 0)
            {
                MessageBox.Show(this, Resources.Renamer_RendererFormatInvalid + Environment.NewLine + string.Join(Environment.NewLine, problems), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Formats = formats;
            DialogResult = DialogResult.OK;
        }
    }
}
