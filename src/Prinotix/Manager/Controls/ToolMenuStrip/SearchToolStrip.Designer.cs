using Prinotix.Manager.Commands;
using Prinotix.Resources;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    using TextBoxFilter = Prinotix.Forms.TextBoxFilter;
    partial class SearchToolStrip
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        internal TextBoxFilter TextBoxSearch;

        internal ToolStripSplitButtonEx SearchButton;
        internal ToolStripButton FindByImageButton;
        internal ToolStripMenuItem MenuItemSearch_AiSearch;
        internal ToolStripMenuItem MenuItemSearch_AiLanguage;
        internal ToolStripSeparator toolStripSeparatorAiSearch;
        private ToolStripMenuItem MenuItemSearch_And;
        private ToolStripMenuItem MenuItemSearch_Or;
        private ToolStripMenuItem MenuItemSearch_SimpleRegex;
        private ToolStripMenuItem MenuItemSearch_Regex;
        private ToolStripSeparator toolStripSeparatorSearchOptions;
        internal ToolStripMenuItem InteractiveSearch;
        private ToolStripSeparator toolStripSeparatorSearchOptions2;
        internal ToolStripSeparator toolStripSeparatorFindSimilar;
        private ToolStripMenuItemWithCommand findSimilarByColorMenuItem;
        private ToolStripMenuItemWithCommand findSimilarObjectsMenuItem;
        private ToolStripMenuItemWithCommand findSimilarByImageMenuItem;

        internal ToolStripSeparator toolStripSeparatorSearchOptionsRecent;
        internal ToolStripMenuItem MenuItemSearchRecent;

        private ToolStripMenuItem MenuItemSearch_FileName;
        internal ToolStripMenuItem MenuItemSearch_Directory;
        private ToolStripMenuItem MenuItemSearch_Comments;
        private ToolStripMenuItem MenuItemSearch_Category;
        private ToolStripMenuItem MenuItemSearch_WholeDatabase;
        private ToolTipAdvanced toolTip1;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchToolStrip));
            TextBoxSearch = new TextBoxFilter();
            SearchButton = new ToolStripSplitButtonEx();
            FindByImageButton = new ToolStripButton();
            MenuItemSearch_AiSearch = new ToolStripMenuItem();
            MenuItemSearch_AiLanguage = new ToolStripMenuItem();
            toolStripSeparatorAiSearch = new ToolStripSeparator();
            MenuItemSearch_And = new ToolStripMenuItem();
            MenuItemSearchRecent = new ToolStripMenuItem();
            MenuItemSearch_Or = new ToolStripMenuItem();
            MenuItemSearch_SimpleRegex = new ToolStripMenuItem();
            MenuItemSearch_Regex = new ToolStripMenuItem();
            toolStripSeparatorSearchOptions = new ToolStripSeparator();
            toolStripSeparatorSearchOptions2 = new ToolStripSeparator();
            toolStripSeparatorSearchOptionsRecent = new ToolStripSeparator();
            MenuItemSearch_FileName = new ToolStripMenuItem();
            MenuItemSearch_Directory = new ToolStripMenuItem();
            MenuItemSearch_Comments = new ToolStripMenuItem();
            MenuItemSearch_Category = new ToolStripMenuItem();
            MenuItemSearch_WholeDatabase = new ToolStripMenuItem();
            InteractiveSearch = new ToolStripMenuItem();

            toolStripSeparatorFindSimilar = new ToolStripSeparator();
            findSimilarByColorMenuItem = new ToolStripMenuItemWithCommand();
            findSimilarObjectsMenuItem = new ToolStripMenuItemWithCommand();
            findSimilarByImageMenuItem = new ToolStripMenuItemWithCommand();

            toolTip1 = new ToolTipAdvanced(components);
            SuspendLayout();

            /*
             * TextBoxSearch
            */
            TextBoxSearch.Alignment = ToolStripItemAlignment.Right;
            TextBoxSearch.AutoCompleteMode = AutoCompleteMode.Suggest;
            TextBoxSearch.AutoCompleteSource = AutoCompleteSource.CustomSource;
            TextBoxSearch.AutoSize = false;
            TextBoxSearch.AutoToolTip = true;
            TextBoxSearch.BackColor = SystemColors.Window;
            TextBoxSearch.BorderStyle = BorderStyle.None;
            TextBoxSearch.ForeColor = SystemColors.ControlText;
            TextBoxSearch.Margin = new Padding(4, 1, 1, 0);
            TextBoxSearch.Name = "TextBoxSearch";
            TextBoxSearch.Placeholder = "Search";
            TextBoxSearch.Overflow = ToolStripItemOverflow.Never;
            TextBoxSearch.Padding = new Padding(2, 1, 2, 1);
            TextBoxSearch.Size = new Size(200, 24);
            TextBoxSearch.Dock = DockStyle.Left;


            /* FindByImageButton */
            FindByImageButton.Alignment = ToolStripItemAlignment.Right;
            FindByImageButton.AutoSize = false;
            FindByImageButton.AllowDrop = true;
            FindByImageButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            FindByImageButton.ImageScaling = ToolStripItemImageScaling.None;
            FindByImageButton.Margin = new Padding(1, 1, 1, 0);
            FindByImageButton.Name = "FindByImageButton";
            FindByImageButton.Size = new Size(24, 20);
            FindByImageButton.Visible = true;


            /*
             * SearchButton
            */
            SearchButton.Alignment = ToolStripItemAlignment.Right;
            SearchButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            SearchButton.Image = ImageResources.search;
            SearchButton.ImageScaling = ToolStripItemImageScaling.None;
            SearchButton.Name = "SearchButton";
            SearchButton.ToolTipText = "Start Search";
            SearchButton.Alignment = ToolStripItemAlignment.Right;
            SearchButton.AutoSize = false;
            SearchButton.CloseByItemClick = true;
            SearchButton.DropDownItems.AddRange(new ToolStripItem[] {
                MenuItemSearch_AiSearch,
                MenuItemSearch_AiLanguage,
                toolStripSeparatorAiSearch,
                MenuItemSearch_And,
                MenuItemSearch_Or,
                MenuItemSearch_SimpleRegex,
                MenuItemSearch_Regex,
                toolStripSeparatorSearchOptions,
                MenuItemSearch_FileName,
                MenuItemSearch_Directory,
                MenuItemSearch_Comments,
                MenuItemSearch_Category,
                MenuItemSearch_WholeDatabase,
                toolStripSeparatorSearchOptions2,
                InteractiveSearch,

                toolStripSeparatorFindSimilar,
                findSimilarByColorMenuItem,
                findSimilarObjectsMenuItem,
                findSimilarByImageMenuItem,
            toolStripSeparatorSearchOptionsRecent,
                MenuItemSearchRecent});
            SearchButton.Size = new Size(40, 24);
            SearchButton.Margin = new Padding(1, 1, 1, 0);
            SearchButton.Padding = new Padding(2, 0, 2, 0);
            SearchButton.DropDownButtonWidth = 18;
            MenuItemSearch_AiSearch.CheckOnClick = true;
            MenuItemSearch_AiSearch.Name = "MenuItemSearch_AiSearch";
            MenuItemSearch_AiSearch.Size = new Size(133, 22);
            MenuItemSearch_AiSearch.Text = "AI Search";
            MenuItemSearch_AiSearch.Tag = SearchFlags.AiSearch;
            MenuItemSearch_AiSearch.Visible = false;
            MenuItemSearch_AiLanguage.Name = "MenuItemSearch_AiLanguage";
            MenuItemSearch_AiLanguage.Size = new Size(133, 22);
            MenuItemSearch_AiLanguage.Text = "Language";
            MenuItemSearch_AiLanguage.Visible = false;
            toolStripSeparatorAiSearch.Name = "toolStripSeparatorAiSearch";
            toolStripSeparatorAiSearch.Visible = false;
            MenuItemSearch_And.CheckOnClick = true;
            MenuItemSearch_And.Name = "MenuItemSearch_And";
            MenuItemSearch_And.Size = new Size(133, 22);
            MenuItemSearch_And.Text = "AND";
            MenuItemSearch_And.Tag = SearchFlags.And;
            MenuItemSearch_And.ToolTipText = "Example:\nword1,word2,word3,word4";
            MenuItemSearch_Or.CheckOnClick = true;
            MenuItemSearch_Or.Name = "MenuItemSearch_Or";
            MenuItemSearch_Or.Size = new Size(133, 22);
            MenuItemSearch_Or.Text = "OR";
            MenuItemSearch_Or.Tag = SearchFlags.Or;
            MenuItemSearch_Or.ToolTipText = "Example:\nword1,word2,word3,word4";
            MenuItemSearch_SimpleRegex.CheckOnClick = true;
            MenuItemSearch_SimpleRegex.Name = "MenuItemSearch_SimpleRegex";
            MenuItemSearch_SimpleRegex.Size = new Size(133, 22);
            MenuItemSearch_SimpleRegex.Text = "Advanced";
            MenuItemSearch_SimpleRegex.Tag = SearchFlags.SimpleRegex;
            MenuItemSearch_SimpleRegex.ToolTipText = "Advanced Search.\nExample:\nword1+word2|word3+word4\nword1+word2|word3-exclude1,exclude2";
            MenuItemSearch_Regex.CheckOnClick = true;
            MenuItemSearch_Regex.Name = "MenuItemSearch_Regex";
            MenuItemSearch_Regex.Size = new Size(133, 22);
            MenuItemSearch_Regex.Tag = SearchFlags.Regex;
            MenuItemSearch_Regex.Text = "Regex";
            findSimilarByColorMenuItem.Name = "findSimilarByColorMenuItem";
            findSimilarByColorMenuItem.Size = new Size(220, 22);
            findSimilarByColorMenuItem.Text = "Find By Similar Color";
            findSimilarByColorMenuItem.Visible = false;
            findSimilarByColorMenuItem.Enabled = false;
            findSimilarObjectsMenuItem.Name = "findSimilarObjectsMenuItem";
            findSimilarObjectsMenuItem.Size = new Size(220, 22);
            findSimilarObjectsMenuItem.Text = "Find Similar Objects";
            findSimilarObjectsMenuItem.Visible = false;
            findSimilarObjectsMenuItem.Enabled = false;
            findSimilarByImageMenuItem.Name = "findSimilarByImageMenuItem";
            findSimilarByImageMenuItem.Size = new Size(220, 22);
            findSimilarByImageMenuItem.Text = "Find By Image";
            findSimilarByImageMenuItem.Visible = false;
            findSimilarByImageMenuItem.Enabled = false;
            toolStripSeparatorSearchOptionsRecent.Visible = false;
            MenuItemSearchRecent.CheckOnClick = false;
            MenuItemSearchRecent.Name = "MenuItemSearchRecent";
            MenuItemSearchRecent.Text = "Recent Searches";
            MenuItemSearchRecent.Enabled = false;
            MenuItemSearchRecent.Visible = false;
            MenuItemSearch_FileName.CheckOnClick = true;
            MenuItemSearch_FileName.Name = "MenuItemSearch_FileName";
            MenuItemSearch_FileName.Size = new Size(133, 22);
            MenuItemSearch_FileName.Text = "Name";
            MenuItemSearch_FileName.Tag = SearchFlags.Filename;
            MenuItemSearch_FileName.ToolTipText = "Search by Name";
            MenuItemSearch_Directory.CheckOnClick = true;
            MenuItemSearch_Directory.Name = "MenuItemSearch_Directory";
            MenuItemSearch_Directory.Size = new Size(133, 22);
            MenuItemSearch_Directory.Text = "Full Path";
            MenuItemSearch_Directory.Tag = SearchFlags.Directory;
            MenuItemSearch_Directory.ToolTipText = "Search by Full Path";
            MenuItemSearch_Comments.CheckOnClick = true;
            MenuItemSearch_Comments.Name = "MenuItemSearch_Comments";
            MenuItemSearch_Comments.Size = new Size(133, 22);
            MenuItemSearch_Comments.Text = "Description";
            MenuItemSearch_Comments.Tag = SearchFlags.Comments;
            MenuItemSearch_Comments.ToolTipText = "Search by description";
            MenuItemSearch_Category.CheckOnClick = true;
            MenuItemSearch_Category.Name = "MenuItemSearch_Category";
            MenuItemSearch_Category.Size = new Size(133, 22);
            MenuItemSearch_Category.Text = "Categories";
            MenuItemSearch_Category.Tag = SearchFlags.Category;
            MenuItemSearch_Category.ToolTipText = "Search in Categories";
            MenuItemSearch_WholeDatabase.CheckOnClick = true;
            MenuItemSearch_WholeDatabase.Name = "MenuItemSearch_WholeDatabase";
            MenuItemSearch_WholeDatabase.Size = new Size(133, 22);
            MenuItemSearch_WholeDatabase.Text = "Everywhere";
            MenuItemSearch_WholeDatabase.Tag = SearchFlags.WholeDatabase;
            MenuItemSearch_WholeDatabase.Visible = true;
            MenuItemSearch_WholeDatabase.ToolTipText = "Search Everywhere";

            InteractiveSearch.CheckOnClick = true;
            InteractiveSearch.Name = "InteractiveSearch";
            InteractiveSearch.Size = new Size(133, 22);
            InteractiveSearch.Text = "Interactive Search";
            InteractiveSearch.Visible = true;
            InteractiveSearch.ToolTipText = "Interactive Search";

            /*
             * SearchToolStrip
            */

            GripStyle = ToolStripGripStyle.Hidden;
            AllowDrop = true;
            AutoSize = true;
            CanOverflow = false;
            Dock = DockStyle.Right;

            ForeColor = SystemColors.ControlText;
            Items.AddRange(new ToolStripItem[] {
                TextBoxSearch,
                FindByImageButton,
                SearchButton});
            LayoutStyle = ToolStripLayoutStyle.Flow;
            Name = "toolStripSearch";
            Padding = new Padding(4, 0, 5, 0);
            RenderMode = ToolStripRenderMode.System;
            Size = new Size(300, 28);
            ResumeLayout(false);
        }

        #endregion
    }
}
