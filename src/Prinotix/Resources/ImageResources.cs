/*
 * Exposes each toolbar and UI icon as a static property that looks its key up in Images, which
 * renders the icons from SVG resources at the current DPI and caches them. Every read repeats that
 * lookup and returns the shared cached instance, not a fresh copy. Several properties map to keys
 * that Images creates by rotating another icon rather than by reading a resource of that name.
 */
using System.Drawing;

namespace Prinotix.Resources
{
    public static class ImageResources
    {
        /// <summary>
        /// Returns null when no image with this key exists, because GetImage checks the key first.
        /// The filter icons are rendered 2 pixels above the base size, e.g. 20 instead of 18 at 96
        /// DPI. The Image is shared with every other reader of the same key, so disposing it
        /// affects all of them.
        /// </summary>
        public static Image filetype_filter => Images.GetImage("filetype_filter");

        public static Image aditional_filter => Images.GetImage("aditional_filter");

        public static Image filter_version => Images.GetImage("filter_version");

        public static Image filter_renderer => Images.GetImage("filter_renderer");

        public static Image filter_preview => Images.GetImage("filter_preview");

        public static Image filter_no_preview => Images.GetImage("filter_no_preview");

        public static Image filter_description => Images.GetImage("filter_description");

        public static Image filter_no_description => Images.GetImage("filter_no_description");

        public static Image filter_category => Images.GetImage("filter_category");

        public static Image filter_no_category => Images.GetImage("filter_no_category");

        public static Image filter_isolate => Images.GetImage("filter_isolate");

        /// <summary>
        /// Images redraws the cached bitmap in place when dark icons are toggled, so a control that
        /// keeps this reference shows the new colors without fetching the image again.
        /// </summary>
        public static Image color_label_default => Images.GetImage("color_label_default");

        public static Image color_label_default_small => Images.GetImage("color_label_default_small");

        public static Image filter_color_label_gray => Images.GetImage("filter_color_label_gray");

        public static Image filter_color_label => Images.GetImage("filter_color_label");

        public static Image filter_colors => Images.GetImage("filter_colors");

        public static Image similar_objects => Images.GetImage("similar_objects");

        public static Image navigate_forward => Images.GetImage("navigate_forward");

        /// <summary>
        /// navigate_back has no resource of its own: it is navigate_forward turned 180 degrees when
        /// the list is built.
        /// </summary>
        public static Image navigate_back => Images.GetImage("navigate_back");

        public static Image add_directory => Images.GetImage("add_directory");

        /// <summary>
        /// The key carries the "x_" prefix, which makes Images render it 4 pixels above the base
        /// size, e.g. 22 px at 96 DPI. The property name drops the prefix.
        /// </summary>
        public static Image merge_objects => Images.GetImage("x_merge_objects");

        public static Image sort => Images.GetImage("sort");

        public static Image search => Images.GetImage("search");

        public static Image view_thumb => Images.GetImage("view_thumb");

        public static Image view_details_thumb => Images.GetImage("view_details_thumb");

        public static Image view_details => Images.GetImage("view_details");

        public static Image mat_view_large => Images.GetImage("mat_view_large");

        public static Image tab_gallery => Images.GetImage("tab_gallery");

        public static Image tab_assets => Images.GetImage("tab_assets");

        public static Image gallery_view1 => Images.GetImage("gallery_view1");

        public static Image gallery_view2 => Images.GetImage("gallery_view2");

        public static Image gallery_view3 => Images.GetImage("gallery_view3");

        public static Image gallery_view4 => Images.GetImage("gallery_view4");

        public static Image pbr_textures_mat => Images.GetImage("x_pbr_textures_mat");
    
        public static Image pbr_textures_object => Images.GetImage("x_pbr_textures_object");

        public static Image pbr_settings => Images.GetImage("x_pbr_settings");

        public static Image mat_view_small => Images.GetImage("mat_view_small");

        public static Image mat_view_details => Images.GetImage("mat_view_details");

        public static Image directory_simple => Images.GetImage("directory_simple");

        public static Image directory_zip => Images.GetImage("directory_zip");

        public static Image directory_catalog => Images.GetImage("directory_catalog");

        public static Image directory_category => Images.GetImage("directory_category");

        /// <summary>
        /// open_ies_window is on the list of keys that are never recolored for dark mode, so it
        /// looks the same in both modes.
        /// </summary>
        public static Image open_ies_window => Images.GetImage("open_ies_window");

        public static Image sort_asc => Images.GetImage("sort_asc");

        /// <summary>
        /// sort_desc is sort_asc rotated 180 degrees.
        /// </summary>
        public static Image sort_desc => Images.GetImage("sort_desc");

        /// <summary>
        /// go_to_button is sort_asc rotated 90 degrees, not a resource of its own.
        /// </summary>
        public static Image go_to_button => Images.GetImage("go_to_button");

        /// <summary>
        /// The highlight variants of the check marks and folders are excluded from dark-mode
        /// recoloring, unlike their plain counterparts.
        /// </summary>
        public static Image check_mark_hightlight => Images.GetImage("check_mark_hightlight");

        public static Image check_mark => Images.GetImage("check_mark");

        public static Image check_mark_indeterminate_hightlight => Images.GetImage("check_mark_indeterminate_hightlight");

        public static Image check_mark_indeterminate => Images.GetImage("check_mark_indeterminate");

        public static Image checkbox => Images.GetImage("checkbox");

        public static Image arrow_down_highlight => Images.GetImage("arrow_down_highlight");

        public static Image arrow_down => Images.GetImage("arrow_down");

        public static Image folder_closed_highlight => Images.GetImage("folder_closed_highlight");

        public static Image folder_closed => Images.GetImage("folder_closed");

        public static Image folder_open_highlight => Images.GetImage("folder_open_highlight");

        public static Image folder_open => Images.GetImage("folder_open");

        public static Image folder_closed_highlight_subdirs => Images.GetImage("folder_closed_highlight_subdirs");

        public static Image folder_closed_subdirs => Images.GetImage("folder_closed_subdirs");

        public static Image folder_open_highlight_subdirs => Images.GetImage("folder_open_highlight_subdirs");

        public static Image folder_open_subdirs => Images.GetImage("folder_open_subdirs");
        /// <summary>
        /// This group uses "x_" keys, so each icon renders 4 pixels larger than the unprefixed
        /// icons.
        /// </summary>
        public static Image vray_dome => Images.GetImage("x_vray_dome");
        public static Image pick_nodes_from_list => Images.GetImage("x_pick_nodes_from_list");
        public static Image volume => Images.GetImage("x_volume");
        public static Image start_play => Images.GetImage("x_start_play");
        public static Image stop_play => Images.GetImage("x_stop_play");
        public static Image align_mode_smart => Images.GetImage("x_align_mode_smart");
        public static Image align_mode_normal => Images.GetImage("x_align_mode_normal");

        /// <summary>
        /// refresh and x_refresh are separate keys. refresh gets 1 extra pixel and x_refresh gets
        /// 4.
        /// </summary>
        public static Image refresh => Images.GetImage("refresh");
        public static Image x_refresh => Images.GetImage("x_refresh");
        public static Image save_objects_to_file => Images.GetImage("x_save_objects_to_file");
        public static Image replace_objects => Images.GetImage("x_replace_objects");

        public static Image place_maps_to_material_editor => Images.GetImage("x_place_maps_to_material_editor");
        public static Image place_maps_to_object => Images.GetImage("x_place_maps_to_object");
        public static Image place_materials_to_material_editor => Images.GetImage("x_place_materials_to_material_editor");
        public static Image assign_materials => Images.GetImage("x_assign_materials");
        public static Image save_materials_from_selected_objects => Images.GetImage("x_save_materials_from_selected_objects");
        public static Image save_materials_from_mat_editor => Images.GetImage("x_save_materials_from_mat_editor");
        public static Image assign_ies => Images.GetImage("x_assign_ies");

        public static Image select_objects_by_assets => Images.GetImage("x_select_objects_by_assets");
        /// <summary>
        /// previous is next rotated 180 degrees.
        /// </summary>
        public static Image next => Images.GetImage("next");

        public static Image previous => Images.GetImage("previous");

        /// <summary>
        /// next_big is rendered 60 wide at every DPI through a fixed width in Images. prev_big is
        /// its 180-degree rotation and so has the same width.
        /// </summary>
        public static Image next_big => Images.GetImage("next_big");

        public static Image prev_big => Images.GetImage("prev_big");

        /// <summary>
        /// description, the two star icons, gallery and close keep their colors in dark mode
        /// because they are on the exclude list.
        /// </summary>
        public static Image description => Images.GetImage("description");

        public static Image star_active => Images.GetImage("star_active");

        public static Image star_white => Images.GetImage("star_white");

        public static Image show_files_subfolders => Images.GetImage("show_files_subfolders");

        public static Image show_files_subfolders_active => Images.GetImage("show_files_subfolders_active");
        public static Image set_folder_color_color => Images.GetImage("set_folder_color_color");
        public static Image set_folder_color_bw => Images.GetImage("set_folder_color_bw");
        /// <summary>
        /// Uses the same key as directory_category, so both properties return the same cached Image
        /// instance.
        /// </summary>
        public static Image category => Images.GetImage("directory_category");

        public static Image gallery => Images.GetImage("gallery");

        public static Image close => Images.GetImage("close");

        public static Image menu_dots => Images.GetImage("menu_dots");

        public static Image settings => Images.GetImage("settings");

        public static Image view_image => Images.GetImage("view_image");

        public static Image view_image_3dmax => Images.GetImage("view_image_3dmax");
        public static Image categories_include => Images.GetImage("categories_include");
        public static Image categories_intersection => Images.GetImage("categories_intersection");
        public static Image hide_map_in_viewport => Images.GetImage("x_hide_map_in_viewport");
        public static Image show_map_in_viewport => Images.GetImage("x_show_map_in_viewport");
        public static Image convert_images => Images.GetImage("x_convert_images");
        public static Image mass_rename_items => Images.GetImage("x_mass_rename_items");
        public static Image pin_on => Images.GetImage("pin_on");
        public static Image pin_off => Images.GetImage("pin_off");
        public static Image recent_assets => Images.GetImage("recent_assets");
        public static Image view_3d => Images.GetImage("view_3d");
    }
}
