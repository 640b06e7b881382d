/*
 * Hosts a CategoriesNodeFilter inside the bordered panel. The panel's height follows the filter's
 * inner text box, and its painted surface uses that text box's back color, so the borderless box
 * and the panel look like one field.
 */
using Prinotix.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls
{
    public sealed class CategoryPanel : FilterBorderPanel
    {
        /// <summary>
        /// 分類エリア
        /// </summary>
        public CategoryPanel(AssetCategory treeViewType)
        {
            // The name embeds the category's enum name, so panels for different categories get
            // distinct filter control names.
            CategoriesNodeFilter filter = new CategoriesNodeFilter()
            {
                Dock = DockStyle.Fill,
                Name = "filterPanel" + treeViewType.ToString(),
            };
            filter.textBoxFilter.BorderStyle = System.Windows.Forms.BorderStyle.None;
            filter.BackColor = Color.Transparent;
            Controls.Add(filter);

            this.TextBoxFilter = filter;
            this.Height = CalcHeight();
        }

        protected override int ContentHeight
        {
            get
            {
                // TextBoxFilter is null while the base constructor runs, because it calls
                // CalcHeight before this constructor assigns the filter. The font-based base
                // measurement is used then.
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

                return this.TextBoxFilter.textBoxFilter.BackColor;
            }
        }

        public CategoriesNodeFilter TextBoxFilter { get; private set; }
    }
}
