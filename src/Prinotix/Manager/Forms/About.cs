/*
 * Builds and lays out a plug-in's About dialog: a two-column grid of caption and value rows, then
 * an OK button. The constructor fills the grid through AddRow, which places each caption and value
 * on the next free row. The website and forum rows come from Link, whose labels open their URL
 * when clicked. The plug-in number is cast to a Product.Plugin for the name and version text, but
 * is passed uncast to WebInfo for the two links.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.Settings;
using Button = Prinotix.Forms.Button;
using Label = Prinotix.Forms.Label;

namespace Prinotix.Manager.Forms
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    /// <summary>
    /// The About box of a plug-in (Help, About): its name and version, where it is installed and
    /// when it was built, and the links to its product page and forum.
    /// </summary>
    public class About : MetroForm
    {
        public About(int plugin, string version, string assembliesRoot, DateTime lastModified)
        {
            // The same number serves both as this Product.Plugin value and, uncast, as the WebInfo
            // key on the link rows below.
            var product = (Product.Plugin)plugin;
            Text = string.Format(Resources.About_TitleFormat, Product.GetName(product));
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 190);

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(12) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // A null version is shown as an empty string. The full name also depends on what
            // License.IsFullVersion returns for this product.
            AddRow(table, Resources.About_VersionLabel, new Label { Text = Product.GetFullName(product, version ?? string.Empty, License.IsFullVersion(product, false, 0)), AutoSize = true });
            AddRow(table, Resources.About_LocationLabel, new Label { Text = assembliesRoot, AutoSize = true });
            // "d" is the short date pattern of the current culture, so only the date is shown and
            // never the time.
            AddRow(table, Resources.About_ModifiedColon, new Label { Text = lastModified.ToString("d"), AutoSize = true });
            AddRow(table, Resources.About_WebsiteLabel, Link(WebInfo.GetProductPage(plugin)));
            AddRow(table, Resources.About_ForumLabel, Link(WebInfo.GetForumLink(plugin)));

            var ok = new Button { Text = Resources.About_Ok, DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };
            // After the five AddRow calls RowCount is 5, so OK goes under the value column on a
            // sixth row, which AddRow never counted.
            table.Controls.Add(ok, 1, table.RowCount);
            // Enter and Esc both press this one button, so however the box is closed its result is
            // OK.
            AcceptButton = CancelButton = ok;
            Controls.Add(table);
        }

        /// <summary>
        /// Puts the caption in column 0 and the value in column 1 of row RowCount, then moves
        /// RowCount on. Rows therefore appear in the order of the calls.
        /// </summary>
        private static void AddRow(TableLayoutPanel table, string caption, Control value)
        {
            table.Controls.Add(new Label { Text = caption, AutoSize = true }, 0, table.RowCount);
            table.Controls.Add(value, 1, table.RowCount);
            table.RowCount++;
        }

        /// <summary>
        /// If opening the URL throws, the error is shown in a message box over the link's form with
        /// the URL as its title, so it is not raised out of the click handler.
        /// </summary>
        private static LinkLabel Link(string url)
        {
            var link = new LinkLabel { Text = url, AutoSize = true };
            link.LinkClicked += (_, _) =>
            {
                try { Helpers.OpenUrl(url); }
                catch (Exception ex) { MessageBox.Show(link.FindForm(), ex.Message, url); }
            };
            return link;
        }
    }
}
