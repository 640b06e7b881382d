/*
 * Same layout as the category panel, but hosting a FolderNodeFilter. The filter fills the padded
 * area with its text box border removed and its background transparent, so the base OnPaint fill
 * and border frame it.
 */
using Prinotix.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls
{
    public sealed class FolderFilterPanel : FilterBorderPanel
    {
        /// <summary>
        /// ナビゲータのフォルダエリア
        /// </summary>
        public FolderFilterPanel(AssetCategory treeViewType)
        {
            FolderNodeFilter filter = new FolderNodeFilter()
            {
                Dock = DockStyle.Fill,
                Name = "folderFilterPanel" + treeViewType.ToString(),
            };
            filter.textBoxFilter.BorderStyle = System.Windows.Forms.BorderStyle.None;
            filter.BackColor = Color.Transparent;
            Controls.Add(filter);
            this.TextBoxFilter = filter;
            // The height is recomputed now that TextBoxFilter is set, because the base
            // constructor's earlier CalcHeight saw a null filter and used the font-based default.
            this.Height = CalcHeight();
        }

        protected override int ContentHeight
        {
            get
            {
                if (this.TextBoxFilter == null)
                {
                    return base.ContentHeight;
                }

                return this.TextBoxFilter.textBoxFilter.PreferredHeight;
            }
        }

        protected override Color FieldBackColor
        {
            get
            {
                if (this.TextBoxFilter == null)
                {
                    return this.BackColor;
                }

                // Matching the text box's color keeps the painted field seamless behind the
                // transparent filter control.
                return this.TextBoxFilter.textBoxFilter.BackColor;
            }
        }
        public FolderNodeFilter TextBoxFilter { get; private set; }
    }
}
