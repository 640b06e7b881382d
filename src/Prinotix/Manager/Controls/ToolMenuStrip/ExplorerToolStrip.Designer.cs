using Prinotix.Forms;
using Prinotix.Manager.Commands;
using Prinotix.Resources;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls.ToolMenuStrip;

using System.ComponentModel;
using TextBoxFilter = Prinotix.Forms.TextBoxFilter;

partial class ExplorerToolStrip
{
#region Component Designer generated code
    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(ExplorerToolStrip));
        this.components = new Container();
        this.ExplorerMenuStrip = new ToolStripEx();
        this.FilterModelsMenuStrip = new ToolStripEx();
        this.FilterOptionsButton = new Prinotix.Forms.Label();
        this.FilterMenu = new ContextMenuStripEx(this.components);
        this.MenuItemFilter_AiFilter = new ToolStripMenuItem();
        this.MenuItemFilter_AiLanguage = new ToolStripMenuItem();
        this.toolStripSeparatorAiFilter = new ToolStripSeparator();
        this.MenuItemFilter_And = new ToolStripMenuItem();
        this.MenuItemFilterRecent = new ToolStripMenuItem();
        this.MenuItemFilter_Or = new ToolStripMenuItem();
        this.MenuItemFilter_SimpleRegex = new ToolStripMenuItem();
        this.MenuItemFilter_Regex = new ToolStripMenuItem();
        this.toolStripSeparatorSearchOptions = new ToolStripSeparator();
        this.toolStripSeparatorSearchOptionsRecent = new ToolStripSeparator();
        this.MenuItemFilter_FileName = new ToolStripMenuItem();
        this.MenuItemFilter_Directory = new ToolStripMenuItem();
        this.MenuItemFilter_Comments = new ToolStripMenuItem();
        this.MenuItemFilter_Category = new ToolStripMenuItem();
        this.toolStripSeparatorFilterSimilar = new ToolStripSeparator();
        this.toolStripSeparatorFilters = new ToolStripSeparator();
        this.filterSimilarByColorMenuItem = new ToolStripMenuItemWithCommand();
        this.clearFilterByColor = new ToolStripMenuItem();
        this.filterSimilarObjectsMenuItem = new ToolStripMenuItemWithCommand();
        this.clearFilterByObjects = new ToolStripMenuItem();

        this.modelsByExtensionsFilter = new ToolStripSplitButtonEx();
        this.toolStripMenuItemEdit = new ToolStripMenuItem();
        this.explorerTexturesFilter = new ToolStripSplitButtonEx();
        this.TextBoxFilter = new TextBoxFilter();
        this.openFileDropDownSubMenu = new ContextMenuStripEx();
        this.toolTip1 = new ToolTipAdvanced(this.components);
        this.explorer_refresh = new ToolStripButton();
        this.MassRenameItem = new ToolStripButton();
        this.MassConvertImagesItem = new ToolStripButton();
        this.replace_object_button = new ToolStripSplitButtonEx();
        this.replace_object_menuitem = new ToolStripMenuItem();
        this.MergeObjectsToScene = new ToolStripSplitButtonEx();
        this.merge_objects_with_dialog = new ToolStripMenuItemWithCommand();
        this.update_selected_file_menuitem = new ToolStripMenuItem();
        this.explorer_material_button = new ToolStripMenuItem();
        this.explorer_place_mat_to_medit = new ToolStripMenuItem();
        this.textures_as_material_to_medit = new ToolStripMenuItem();
        this.textures_as_textures_to_medit = new ToolStripMenuItem();
        this.textures_to_selection = new ToolStripMenuItem();
        this.textures_settings = new ToolStripMenuItem();
        this.toolStripSeparator8 = new ToolStripSeparator();
        this.SeparatorTools = new ToolStripSeparator();
        this.SeparatorTools.Name = "SeparatorTools";
        this.SeparatorTools.Padding = new Padding(4, 0, 4, 0);
        this.SeparatorTools.Margin = new Padding(4, 0, 4, 0);
        this.save_obj_mat_to_library = new ToolStripMenuItemWithCommand();
        this.saveMaterialsFromMaterialEditorToolStripMenuItem = new ToolStripMenuItem();
        this.saveMaterialsFromMatEditorDropDown = new ContextMenuStripEx();
        this.fromStandartMatEditorToolStripMenuItem = new ToolStripMenuItem();
        this.saveMaterialsFromStandartMatEditorDropDown = new ContextMenuStripEx();
        this.fromSlateMatEditorToolStripMenuItem = new ToolStripMenuItem();
        this.saveMaterialsFromSlateMatEditorDropDown = new ContextMenuStripEx();
        this.explorer_IES_button = new ToolStripSplitButtonEx();
        this.replace_object_with_IES = new ToolStripMenuItem();
        this.SaveExportSelectedItem = new ToolStripSplitButtonEx();
        this.ExplorerMenuStrip.SuspendLayout();
        this.FilterModelsMenuStrip.SuspendLayout();
        this.SuspendLayout();
        //
        // ExplorerMenuStrip
        //
        this.ExplorerMenuStrip.GripStyle = ToolStripGripStyle.Hidden;
        this.ExplorerMenuStrip.Items.AddRange(new ToolStripItem[] {
            this.MergeObjectsToScene,
            this.replace_object_button,
            this.explorer_material_button,
            this.explorer_place_mat_to_medit,
            this.textures_to_selection,
            this.textures_as_material_to_medit,
            this.textures_as_textures_to_medit,
            this.textures_settings,
            this.toolStripSeparator8,
            this.save_obj_mat_to_library,
            this.fromStandartMatEditorToolStripMenuItem,            
            this.explorer_IES_button,
            this.SaveExportSelectedItem,
            this.SeparatorTools,
            this.MassRenameItem,
            this.MassConvertImagesItem});
        //
        // explorer_refresh
        //
        this.explorer_refresh.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.explorer_refresh.Image = ImageResources.refresh;
        this.explorer_refresh.ImageScaling = ToolStripItemImageScaling.None;
        this.explorer_refresh.Name = "explorer_refresh";
        this.explorer_refresh.Size = new Size(20, 20);
        this.explorer_refresh.Margin = new Padding(4, 0, 10, 0);
        this.explorer_refresh.ImageAlign = ContentAlignment.MiddleCenter;
        this.explorer_refresh.ToolTipText = "Refreshes the contents of the current folder";
        //
        // MassRenameItem
        //
        this.MassRenameItem.BackColor = SystemColors.Control;
        this.MassRenameItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.MassRenameItem.ForeColor = SystemColors.ControlText;
        this.MassRenameItem.Image = ImageResources.mass_rename_items;
        this.MassRenameItem.ImageScaling = ToolStripItemImageScaling.None;
        this.MassRenameItem.Name = "MassRenameItem";
        this.MassRenameItem.Padding = new Padding(4, 2, 4, 2);
        this.MassRenameItem.Size = new Size(34, 26);
        this.MassRenameItem.Text = "Rename Multiple Files/Materials";
        this.MassRenameItem.ToolTipText = "Rename Multiple Files/Materials";
        //
        // MassConvertImagesItem
        //
        this.MassConvertImagesItem.BackColor = SystemColors.Control;
        this.MassConvertImagesItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.MassConvertImagesItem.ForeColor = SystemColors.ControlText;
        this.MassConvertImagesItem.Image = ImageResources.convert_images;
        this.MassConvertImagesItem.ImageScaling = ToolStripItemImageScaling.None;
        this.MassConvertImagesItem.Name = "MassConvertImagesItem";
        this.MassConvertImagesItem.Padding = new Padding(4, 2, 4, 2);
        this.MassConvertImagesItem.Size = new Size(34, 26);
        this.MassConvertImagesItem.Text = "Convert Images";
        this.MassConvertImagesItem.ToolTipText = "Convert Images";
        //
        // ExplorerMenuStrip
        //
        this.ExplorerMenuStrip.Location = new Point(0, 0);
        this.ExplorerMenuStrip.Name = "ExplorerMenuStrip";
        this.ExplorerMenuStrip.Padding = new Padding(4, 2, 4, 3);
        this.ExplorerMenuStrip.RenderMode = ToolStripRenderMode.System;
        this.ExplorerMenuStrip.Size = new Size(1023, 28);
        this.ExplorerMenuStrip.Borders.Width = new Padding(0, 0, 0, 2);
        //
        // FilterModelsMenuStrip
        //
        this.FilterModelsMenuStrip.GripStyle = ToolStripGripStyle.Hidden;
        this.FilterModelsMenuStrip.Items.AddRange(new ToolStripItem[] {
            this.modelsByExtensionsFilter,            
            this.explorerTexturesFilter,
            this.TextBoxFilter
        });
        this.FilterModelsMenuStrip.AutoSize = false;
        this.FilterModelsMenuStrip.Name = "FilterModelsMenuStrip";
        this.FilterModelsMenuStrip.Padding = new Padding(4, 2, 4, 3);
        this.FilterModelsMenuStrip.RenderMode = ToolStripRenderMode.System;
        this.FilterModelsMenuStrip.CanOverflow = false;
        this.FilterModelsMenuStrip.Size = new Size(1023, 31);
        this.FilterModelsMenuStrip.Borders.Width = new Padding(0, 0, 0, 2);
        //
        // TextBoxFilter
        //
        this.TextBoxFilter.Alignment = ToolStripItemAlignment.Right;
        this.TextBoxFilter.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
        this.TextBoxFilter.AutoCompleteSource = AutoCompleteSource.CustomSource;
        this.TextBoxFilter.AutoSize = false;
        this.TextBoxFilter.AutoToolTip = true;
        this.TextBoxFilter.BackColor = SystemColors.Window;
        this.TextBoxFilter.BorderStyle = BorderStyle.FixedSingle;        
        this.TextBoxFilter.ForeColor = SystemColors.ControlText;
        this.TextBoxFilter.Margin = new Padding(4, 1, 1, 0);
        this.TextBoxFilter.Name = "TextBoxFilter";
        this.TextBoxFilter.Placeholder = "Filter";
        this.TextBoxFilter.Overflow = ToolStripItemOverflow.Never;
        this.TextBoxFilter.Padding = new Padding(2, 1, 2, 1);
        this.TextBoxFilter.Size = new Size(175, 20);
        this.TextBoxFilter.Control.Controls.Add(this.FilterOptionsButton);
        //
        // toolStripMenuItemEdit
        //
        this.toolStripMenuItemEdit.Name = "toolStripMenuItemEdit";
        this.toolStripMenuItemEdit.Size = new Size(240, STANDART_MATERIAL_EDITOR_SLOTS);
        this.toolStripMenuItemEdit.Text = "Edit";
        //
        // modelsByExtensionsFilter
        //
        this.modelsByExtensionsFilter.Checked = true;
        this.modelsByExtensionsFilter.CheckOnClick = true;
        this.modelsByExtensionsFilter.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.modelsByExtensionsFilter.Image = ImageResources.filetype_filter;
        this.modelsByExtensionsFilter.ImageScaling = ToolStripItemImageScaling.None;
        this.modelsByExtensionsFilter.Margin = new Padding(4, 0, 0, 0);
        this.modelsByExtensionsFilter.Name = "modelsByExtensionsFilter";
        this.modelsByExtensionsFilter.Padding = new Padding(2, 0, 2, 0);
        this.modelsByExtensionsFilter.ToolTipText = "Filter by file-type";
        this.modelsByExtensionsFilter.AdditionalArrowMode = false;
        this.modelsByExtensionsFilter.AutoSize = true;
        this.modelsByExtensionsFilter.CloseByItemClick = true;
        this.modelsByExtensionsFilter.Name = "modelsByExtensionsFilter";
        this.modelsByExtensionsFilter.Size = new Size(40, 25);
        //
        // explorerTexturesFilter
        //
        this.explorerTexturesFilter.Checked = true;
        this.explorerTexturesFilter.CheckOnClick = true;
        this.explorerTexturesFilter.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.explorerTexturesFilter.Image = ImageResources.filetype_filter;
        this.explorerTexturesFilter.ImageScaling = ToolStripItemImageScaling.None;
        this.explorerTexturesFilter.Margin = new Padding(4, 0, 0, 0);
        this.explorerTexturesFilter.Name = "explorerTexturesFilter";
        this.explorerTexturesFilter.Padding = new Padding(2, 0, 2, 0);
        this.explorerTexturesFilter.ToolTipText = "Filter by file-type";
        this.explorerTexturesFilter.AdditionalArrowMode = false;
        this.explorerTexturesFilter.AutoSize = true;
        this.explorerTexturesFilter.CloseByItemClick = false;
        this.explorerTexturesFilter.Size = new Size(40, 25);
        //
        // replace_object_button
        // 
        this.replace_object_button.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.replace_object_button.DropDownItems.AddRange(new ToolStripItem[] {
            this.replace_object_menuitem});
        this.replace_object_button.Image = ImageResources.replace_objects;
        this.replace_object_button.ImageScaling = ToolStripItemImageScaling.None;
        this.replace_object_button.Name = "replace_object_button";
        this.replace_object_button.Margin = new Padding(2, 0, 4, 0);
        this.replace_object_button.Size = new Size(41, 25);
        this.replace_object_button.ToolTipText = "Replace Selection";
        //
        // replace_object_menuitem
        //
        this.replace_object_menuitem.Name = "replace_object_menuitem";
        this.replace_object_menuitem.Size = new Size(268, 22);
        this.replace_object_menuitem.Text = "Replace Selection with Picked Object";
        //
        // MergeObjectsToScene
        //
        this.MergeObjectsToScene.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.MergeObjectsToScene.DropDownItems.AddRange(new ToolStripItem[] {
            this.merge_objects_with_dialog});
        this.MergeObjectsToScene.Image = ImageResources.merge_objects;
        this.MergeObjectsToScene.ImageScaling = ToolStripItemImageScaling.None;
        this.MergeObjectsToScene.Name = "MergeObjectsToScene";
        this.MergeObjectsToScene.Margin = new Padding(2, 0, 4, 0);
        this.MergeObjectsToScene.Size = new Size(41, 25);
        this.MergeObjectsToScene.ToolTipText = "Merge Selected File(s) to Scene";
        //
        // merge_objects_with_dialog
        //
        this.merge_objects_with_dialog.Name = "merge_objects_with_dialog";
        this.merge_objects_with_dialog.Size = new Size(268, 22);
        this.merge_objects_with_dialog.Text = "Merge with Default 3ds Max Dialog";
        //
        // explorer_material_button
        //
        this.explorer_material_button.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.explorer_material_button.Image = ImageResources.assign_materials;
        this.explorer_material_button.ImageScaling = ToolStripItemImageScaling.None;
        this.explorer_material_button.Name = "explorer_material_button";
        this.explorer_material_button.Padding = new Padding(2, 0, 8, 0);
        this.explorer_material_button.Size = new Size(41, 25);
        this.explorer_material_button.ToolTipText = "Assign Material to Selection";
        //
        // explorer_place_mat_to_medit
        //
        this.explorer_place_mat_to_medit.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.explorer_place_mat_to_medit.Image = ImageResources.place_materials_to_material_editor;
        this.explorer_place_mat_to_medit.ImageScaling = ToolStripItemImageScaling.None;
        this.explorer_place_mat_to_medit.Name = "explorer_place_mat_to_medit";
        this.explorer_place_mat_to_medit.Padding = new Padding(2, 0, 2, 0);
        this.explorer_place_mat_to_medit.Size = new Size(41, 25);
        this.explorer_place_mat_to_medit.Text = "Put Material(s) to Mat Editor";
        //
        // save_obj_mat_to_library
        //
        this.save_obj_mat_to_library.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.save_obj_mat_to_library.Image = ImageResources.save_materials_from_selected_objects;
        this.save_obj_mat_to_library.ImageScaling = ToolStripItemImageScaling.None;
        this.save_obj_mat_to_library.Name = "save_obj_mat_to_library";
        this.save_obj_mat_to_library.Padding = new Padding(2, 0, 2, 0);
        this.save_obj_mat_to_library.Size = new Size(29, 25);
        this.save_obj_mat_to_library.ToolTipText = "Save Material(s) from Selection";
        //
        // textures_to_selection
        //
        this.textures_to_selection.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.textures_to_selection.Image = ImageResources.assign_materials;
        this.textures_to_selection.ImageScaling = ToolStripItemImageScaling.None;
        this.textures_to_selection.Name = "textures_to_selection";
        this.textures_to_selection.Padding = new Padding(2, 0, 2, 0);
        this.textures_to_selection.Size = new Size(41, 25);
        this.textures_to_selection.Text = "Create Material and Assign to Selection";
        //
        // textures_as_material_to_medit
        //
        this.textures_as_material_to_medit.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.textures_as_material_to_medit.Image = ImageResources.place_materials_to_material_editor;
        this.textures_as_material_to_medit.ImageScaling = ToolStripItemImageScaling.None;
        this.textures_as_material_to_medit.Name = "textures_as_material_to_medit";
        this.textures_as_material_to_medit.Padding = new Padding(2, 0, 2, 0);
        this.textures_as_material_to_medit.Size = new Size(41, 25);
        this.textures_as_material_to_medit.Text = "Create Material and Place to Mat Editor";
        //
        // textures_as_textures_to_medit
        // 
        this.textures_as_textures_to_medit.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.textures_as_textures_to_medit.Image = ImageResources.place_maps_to_material_editor;
        this.textures_as_textures_to_medit.ImageScaling = ToolStripItemImageScaling.None;
        this.textures_as_textures_to_medit.Name = "textures_as_textures_to_medit";
        this.textures_as_textures_to_medit.Padding = new Padding(2, 0, 2, 0);
        this.textures_as_textures_to_medit.Size = new Size(41, 25);
        this.textures_as_textures_to_medit.Text = "Create TextureMap and Place to Mat Editor";
        //
        // textures_settings
        // 
        this.textures_settings.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.textures_settings.Image = ImageResources.pbr_settings;
        this.textures_settings.ImageScaling = ToolStripItemImageScaling.None;
        this.textures_settings.Name = "textures_settings";
        this.textures_settings.Padding = new Padding(2, 0, 2, 0);
        this.textures_settings.Size = new Size(41, 25);
        this.textures_settings.Text = "Edit Material Templates: Configure PBR/Single Texture";
        //
        // saveMaterialsFromMatEditorDropDown
        //
        this.saveMaterialsFromMatEditorDropDown.Name = "saveMaterialsFromMatEditorDropDown";
        this.saveMaterialsFromMatEditorDropDown.RenderMode = ToolStripRenderMode.System;
        this.saveMaterialsFromMatEditorDropDown.ShowImageMargin = false;
        this.saveMaterialsFromMatEditorDropDown.Size = new Size(160, 48);
        //
        // fromStandartMatEditorToolStripMenuItem
        //
        this.fromStandartMatEditorToolStripMenuItem.Name = "saveMaterialsFromStandartMatEditorToolStripMenuItem";
        this.fromStandartMatEditorToolStripMenuItem.Text = "Material Editor";
        this.fromStandartMatEditorToolStripMenuItem.DropDown = this.saveMaterialsFromStandartMatEditorDropDown;
        this.fromStandartMatEditorToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.fromStandartMatEditorToolStripMenuItem.Image = ImageResources.save_materials_from_mat_editor;
        this.fromStandartMatEditorToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
        this.fromStandartMatEditorToolStripMenuItem.Text = "Save Material from Material Editor";
        //
        // saveMaterialsFromStandartMatEditorDropDown
        //
        this.saveMaterialsFromStandartMatEditorDropDown.Name = "saveMaterialsFromStandartMatEditorDropDown";
        this.saveMaterialsFromStandartMatEditorDropDown.RenderMode = ToolStripRenderMode.System;
        this.saveMaterialsFromStandartMatEditorDropDown.ShowImageMargin = true;
        this.saveMaterialsFromStandartMatEditorDropDown.Size = new Size(160, 48);
        //
        // fromSlateMatEditorToolStripMenuItem
        //
        this.fromSlateMatEditorToolStripMenuItem.Name = "saveMaterialsFromSlateMatEditorToolStripMenuItem";
        this.fromSlateMatEditorToolStripMenuItem.Text = "Slate Material Editor";
        this.fromSlateMatEditorToolStripMenuItem.DropDown = this.saveMaterialsFromSlateMatEditorDropDown;
        //
        // saveMaterialsFromSlateMatEditorDropDown
        //
        this.saveMaterialsFromSlateMatEditorDropDown.Name = "saveMaterialsFromSlateMatEditorDropDown";
        this.saveMaterialsFromSlateMatEditorDropDown.RenderMode = ToolStripRenderMode.System;
        this.saveMaterialsFromSlateMatEditorDropDown.ShowImageMargin = true;
        this.saveMaterialsFromSlateMatEditorDropDown.Size = new Size(160, 48);
        //
        // explorer_IES_button
        //
        this.explorer_IES_button.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.explorer_IES_button.DropDownItems.AddRange(new ToolStripItem[] {
            this.replace_object_with_IES});
        this.explorer_IES_button.Image = ImageResources.assign_ies;
        this.explorer_IES_button.ImageScaling = ToolStripItemImageScaling.None;
        this.explorer_IES_button.Name = "explorer_IES_button";
        this.explorer_IES_button.Padding = new Padding(2, 0, 2, 0);
        this.explorer_IES_button.Size = new Size(41, 25);
        this.explorer_IES_button.ToolTipText = "Assign Web-File to Selection Lights";
        //
        // replace_object_with_IES
        //
        this.replace_object_with_IES.Name = "replace_object_with_IES";
        this.replace_object_with_IES.ShortcutKeyDisplayString = Keys.F9.ToString();
        this.replace_object_with_IES.Size = new Size(310, 22);
        this.replace_object_with_IES.Text = "Replace Selection with Photometric Light";
        //
        // SaveExportSelectedItem
        //
        this.SaveExportSelectedItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.SaveExportSelectedItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.update_selected_file_menuitem});
        this.SaveExportSelectedItem.Image = ImageResources.save_objects_to_file;
        this.SaveExportSelectedItem.ImageScaling = ToolStripItemImageScaling.None;
        this.SaveExportSelectedItem.Name = "SaveExportSelectedItem";
        this.SaveExportSelectedItem.Padding = new Padding(2, 0, 2, 0);
        this.SaveExportSelectedItem.Size = new Size(38, 25);
        this.SaveExportSelectedItem.ToolTipText = "Save/Export Selected";
        //
        // update_selected_file_menuitem
        //
        this.update_selected_file_menuitem.Name = "update_selected_file_menuitem";
        this.update_selected_file_menuitem.ShowShortcutKeys = false;
        this.update_selected_file_menuitem.Text = "Replace/Update Selected 3ds Max File";
        //
        // FilterOptionsButton
        //
        this.FilterOptionsButton.Size = new Size(20, 20);
        this.FilterOptionsButton.DrawDropDownArrow = true;
        this.FilterOptionsButton.Cursor = Cursors.Arrow;
        this.FilterOptionsButton.Dock = DockStyle.Right;
        //
        // FilterMenu
        //
        this.FilterMenu.ShowImageMargin = false;
        this.FilterMenu.ShowCheckMargin = true;
        this.FilterMenu.Items.AddRange(new ToolStripItem[] {
            this.MenuItemFilter_AiFilter,
            this.MenuItemFilter_AiLanguage,
            this.toolStripSeparatorAiFilter,
            this.MenuItemFilter_And,
            this.MenuItemFilter_Or,
            this.MenuItemFilter_SimpleRegex,
            this.MenuItemFilter_Regex,
            this.toolStripSeparatorSearchOptions,
            this.MenuItemFilter_FileName,
            this.MenuItemFilter_Directory,
            this.MenuItemFilter_Comments,
            this.MenuItemFilter_Category,
            this.toolStripSeparatorFilterSimilar,
            this.filterSimilarByColorMenuItem,
            this.clearFilterByColor,
            this.toolStripSeparatorFilters,
            this.filterSimilarObjectsMenuItem,
            this.clearFilterByObjects,
            this.toolStripSeparatorSearchOptionsRecent,
            this.MenuItemFilterRecent
        });
        //
        // MenuItemFilter_AiFilter
        //
        this.MenuItemFilter_AiFilter.CheckOnClick = true;
        this.MenuItemFilter_AiFilter.Name = "MenuItemFilter_AiFilter";
        this.MenuItemFilter_AiFilter.Size = new Size(133, 22);
        this.MenuItemFilter_AiFilter.Text = "AI Filter";
        this.MenuItemFilter_AiFilter.Tag = Prinotix.Configuration.SearchFlags.AiFilter;
        this.MenuItemFilter_AiFilter.Visible = false;
        //
        // MenuItemFilter_AiLanguage
        //
        this.MenuItemFilter_AiLanguage.Name = "MenuItemFilter_AiLanguage";
        this.MenuItemFilter_AiLanguage.Size = new Size(133, 22);
        this.MenuItemFilter_AiLanguage.Text = "Language";
        this.MenuItemFilter_AiLanguage.Visible = false;

        //
        // toolStripSeparatorAiFilter
        //
        this.toolStripSeparatorAiFilter.Name = "toolStripSeparatorAiFilter";
        this.toolStripSeparatorAiFilter.Visible = false;


        //
        // MenuItemFilter_And
        //
        this.MenuItemFilter_And.CheckOnClick = true;
        this.MenuItemFilter_And.Name = "MenuItemFilter_And";
        this.MenuItemFilter_And.Size = new Size(133, 22);
        this.MenuItemFilter_And.Text = "AND";
        this.MenuItemFilter_And.Tag = Prinotix.Configuration.SearchFlags.And;
        this.MenuItemFilter_And.ToolTipText = "Example:\nword1,word2,word3,word4";

        //
        // MenuItemFilter_Or
        //
        this.MenuItemFilter_Or.CheckOnClick = true;
        this.MenuItemFilter_Or.Name = "MenuItemFilter_Or";
        this.MenuItemFilter_Or.Size = new Size(133, 22);
        this.MenuItemFilter_Or.Text = "OR";
        this.MenuItemFilter_Or.Tag = Prinotix.Configuration.SearchFlags.Or;
        this.MenuItemFilter_Or.ToolTipText = "Example:\nword1,word2,word3,word4";

        //
        // MenuItemFilter_SimpleRegex
        //
        this.MenuItemFilter_SimpleRegex.CheckOnClick = true;
        this.MenuItemFilter_SimpleRegex.Name = "MenuItemFilter_SimpleRegex";
        this.MenuItemFilter_SimpleRegex.Size = new Size(133, 22);
        this.MenuItemFilter_SimpleRegex.Text = "Advanced";
        this.MenuItemFilter_SimpleRegex.Tag = Prinotix.Configuration.SearchFlags.SimpleRegex;
        this.MenuItemFilter_SimpleRegex.ToolTipText = "Advanced Filters.\nExample:\nword1+word2|word3+word4\nword1+word2|word3-exclude1,exclude2";

        //
        // MenuItemFilter_Regex
        //
        this.MenuItemFilter_Regex.CheckOnClick = true;
        this.MenuItemFilter_Regex.Name = "MenuItemFilter_Regex";
        this.MenuItemFilter_Regex.Size = new Size(133, 22);
        this.MenuItemFilter_Regex.Tag = Prinotix.Configuration.SearchFlags.Regex;
        this.MenuItemFilter_Regex.Text = "Regex";

        //
        // filterSimilarByColorMenuItem
        //
        this.filterSimilarByColorMenuItem.Name = "filterSimilarByColorMenuItem";
        this.filterSimilarByColorMenuItem.Size = new Size(220, 22);
        this.filterSimilarByColorMenuItem.Text = "Filter By Similar Color";
        this.filterSimilarByColorMenuItem.Visible = false;
        this.filterSimilarByColorMenuItem.Enabled = false;
        this.filterSimilarByColorMenuItem.CheckOnClick = false;

        //
        // filterSimilarObjectsMenuItem
        //
        this.filterSimilarObjectsMenuItem.Name = "filterSimilarObjectsMenuItem";
        this.filterSimilarObjectsMenuItem.Size = new Size(220, 22);
        this.filterSimilarObjectsMenuItem.Text = "Filter Similar Objects";
        this.filterSimilarObjectsMenuItem.Visible = false;
        this.filterSimilarObjectsMenuItem.Enabled = false;
        this.filterSimilarObjectsMenuItem.CheckOnClick = false;

        //
        // clearFilterByColor
        // 
        this.clearFilterByColor.Name = "clearFilterByColor";
        this.clearFilterByColor.Size = new Size(220, 22);
        this.clearFilterByColor.Text = "Clear Color Filter";
        this.clearFilterByColor.Visible = false;

        //
        // clearFilterByObjects
        // 
        this.clearFilterByObjects.Name = "clearFilterByObjects";
        this.clearFilterByObjects.Size = new Size(220, 22);
        this.clearFilterByObjects.Text = "Clear Similarity Filter";
        this.clearFilterByObjects.Visible = false;

        //
        // toolStripSeparatorSearchOptionsRecent
        //
        this.toolStripSeparatorSearchOptionsRecent.Visible = false;

        //
        // toolStripSeparatorFilters
        //
        this.toolStripSeparatorFilters.Name = "toolStripSeparatorFilters";


        //
        // MenuItemFilterRecent
        //
        this.MenuItemFilterRecent.CheckOnClick = false;
        this.MenuItemFilterRecent.Name = "MenuItemFilterRecent";
        this.MenuItemFilterRecent.Text = "Recent Filters";
        this.MenuItemFilterRecent.Enabled = false;
        this.MenuItemFilterRecent.Visible = false;

        //
        // MenuItemFilter_FileName
        //
        this.MenuItemFilter_FileName.CheckOnClick = true;
        this.MenuItemFilter_FileName.Name = "MenuItemFilter_FileName";
        this.MenuItemFilter_FileName.Size = new Size(133, 22);
        this.MenuItemFilter_FileName.Text = "Name";
        this.MenuItemFilter_FileName.Tag = Prinotix.Configuration.SearchFlags.FileName;
        this.MenuItemFilter_FileName.ToolTipText = "Filter by Name";
        //
        // MenuItemFilter_Directory
        //
        this.MenuItemFilter_Directory.CheckOnClick = true;
        this.MenuItemFilter_Directory.Name = "MenuItemFilter_Directory";
        this.MenuItemFilter_Directory.Size = new Size(133, 22);
        this.MenuItemFilter_Directory.Text = "Full Path";
        this.MenuItemFilter_Directory.Tag = Prinotix.Configuration.SearchFlags.Directory;
        this.MenuItemFilter_Directory.ToolTipText = "Filter by Full Path";
        //
        // MenuItemFilter_Comments
        //
        this.MenuItemFilter_Comments.CheckOnClick = true;
        this.MenuItemFilter_Comments.Name = "MenuItemFilter_Comments";
        this.MenuItemFilter_Comments.Size = new Size(133, 22);
        this.MenuItemFilter_Comments.Text = "Description";
        this.MenuItemFilter_Comments.Tag = Prinotix.Configuration.SearchFlags.Comments;
        this.MenuItemFilter_Comments.ToolTipText = "Filter by description";

        this.MenuItemFilter_Category.CheckOnClick = true;
        this.MenuItemFilter_Category.Name = "MenuItemFilter_Category";
        this.MenuItemFilter_Category.Size = new Size(133, 22);
        this.MenuItemFilter_Category.Text = "Categories";
        this.MenuItemFilter_Category.Tag = Prinotix.Configuration.SearchFlags.Categories;
        this.MenuItemFilter_Category.ToolTipText = "Filter by Categories";
        //
        // ExplorerToolStrip
        //
        this.AutoSize = true;
        this.Controls.Add(this.ExplorerMenuStrip);
        this.Controls.Add(this.FilterModelsMenuStrip);
        this.Name = "ExplorerFileStrip";
        this.Size = new Size(1023, 100);
        this.ExplorerMenuStrip.ResumeLayout(false);
        this.ExplorerMenuStrip.PerformLayout();
        this.FilterModelsMenuStrip.ResumeLayout(false);
        this.FilterModelsMenuStrip.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
#endregion
}
