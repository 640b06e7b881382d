using System.Linq;

namespace Prinotix.MaxOps
{
    /// <summary>
    /// Every member is pinned to an explicit number, so declaration order is free and members may
    /// be grouped by topic; changing a number makes the member name a different host event. A code
    /// with no member here still casts to this type without error; Enum.IsDefined then returns
    /// false and ToString gives the bare number.
    /// </summary>
    public enum NotificationCodes
    {

            /// <summary>
            /// Codes are not contiguous: 46–47, 74–79, 122–127 and 202–207 have no member, so list
            /// the codes with Enum.GetValues, never with a numeric range.
            /// </summary>
            NOTIFY_UNITS_CHANGE = 1,
            NOTIFY_TIMEUNITS_CHANGE = 2,
            NOTIFY_VIEWPORT_CHANGE = 3,
            NOTIFY_SPACEMODE_CHANGE = 4,

            NOTIFY_SYSTEM_PRE_RESET = 5,					// called before system reset--all the plug-in can do is free all memory associated with their objects (doesn't allow asking questions etc)
            NOTIFY_SYSTEM_POST_RESET = 6,					// called after system reset. at this point the plugin should create a new scene from scratch (mostly same as startup notification)
            NOTIFY_SYSTEM_PRE_NEW = 7,						// called before system new--all the plug-in can do is free all memory associated with their objects (doesn't allow asking questions etc)
            NOTIFY_SYSTEM_POST_NEW = 8,						// called after system new. at this point the plugin should create a new scene from scratch (mostly same as startup notification)
            NOTIFY_FILE_PRE_OPEN = 9,
            NOTIFY_FILE_POST_OPEN = 10,
            NOTIFY_FILE_PRE_MERGE = 11,
            NOTIFY_FILE_POST_MERGE = 12,
            NOTIFY_FILE_PRE_SAVE = 13,
            NOTIFY_FILE_POST_SAVE = 14,
            NOTIFY_FILE_OPEN_FAILED = 15,
            NOTIFY_FILE_PRE_SAVE_OLD = 16,
            NOTIFY_FILE_POST_SAVE_OLD = 17,

            NOTIFY_SELECTIONSET_CHANGED = 18,
            /// <summary>
            /// 252 sits beside the selection codes far from its numeric neighbours; only the value
            /// matters for matching, not the position in this list.
            /// </summary>
            NOTIFY_POST_NODE_SELECT_OPERATION = 252,
            NOTIFY_BITMAP_CHANGED = 19,

            // rendering notifications
            NOTIFY_PRE_RENDER = 20,
            NOTIFY_POST_RENDER = 21,
            NOTIFY_PRE_RENDERFRAME = 22,
            NOTIFY_POST_RENDERFRAME = 23,

            // import, export &c
            NOTIFY_PRE_IMPORT = 24,
            NOTIFY_POST_IMPORT = 25,
            NOTIFY_IMPORT_FAILED = 26,
            NOTIFY_PRE_EXPORT = 27,
            NOTIFY_POST_EXPORT = 28,
            NOTIFY_EXPORT_FAILED = 29,

            NOTIFY_NODE_RENAMED = 30,

            NOTIFY_PRE_PROGRESS = 31,
            NOTIFY_POST_PROGRESS = 32,

            NOTIFY_MODPANEL_SEL_CHANGED = 33,

            NOTIFY_HEIGHT_CHANGED = 34,
            NOTIFY_RENDPARAM_CHANGED = 35,

            NOTIFY_MATLIB_PRE_OPEN = 36,
            NOTIFY_MATLIB_POST_OPEN = 37,
            NOTIFY_MATLIB_PRE_SAVE = 38,
            NOTIFY_MATLIB_POST_SAVE = 39,

            NOTIFY_MATLIB_PRE_MERGE = 40,
            NOTIFY_MATLIB_POST_MERGE = 41,

            NOTIFY_FILELINK_BIND_FAILED = 42,				// called when a failure occurred during binding (e.g. user aborted binding, or out of memory)
            NOTIFY_FILELINK_DETACH_FAILED = 43,				// called when a failure occurred during detach (e.g. user aborted detach, or out of memory)
            NOTIFY_FILELINK_RELOAD_FAILED = 44,				// called when a failure occurred during reload (e.g. user aborted reload, or out of memory)
            NOTIFY_FILELINK_ATTACH_FAILED = 45,				// called when a failure occurred during attach (e.g. user aborted attach, or out of memory)

            /// <summary>
            /// 46 and 47 have no member, so the bind, detach, reload and attach pre/post codes
            /// start at 48.
            /// </summary>
            NOTIFY_FILELINK_PRE_BIND = 48,
            NOTIFY_FILELINK_POST_BIND = 49,
            NOTIFY_FILELINK_PRE_DETACH = 50,
            NOTIFY_FILELINK_POST_DETACH = 51,
            NOTIFY_FILELINK_PRE_RELOAD = 52,
            NOTIFY_FILELINK_POST_RELOAD = 53,
            NOTIFY_FILELINK_PRE_ATTACH = 54,
            NOTIFY_FILELINK_POST_ATTACH = 55,

            NOTIFY_AB_NAVIGATE_URL = 56,					// a single param of type TCHAR *. This is called when user clicked on an external URL in Active Bar (usually, its called by freeze-node mode)

            // new notifications for INode::PreEvalNodeWithNotify()
            NOTIFY_RENDER_PREEVAL = 57,

            NOTIFY_NODE_CREATED = 58,                        // param is always created INode*
            NOTIFY_NODE_LINKED = 59,                        // param is always linked child INode*
            NOTIFY_NODE_UNLINKED = 60,                        // param is always unlinked child INode*

            NOTIFY_NODE_HIDE = 61,                        // param is always INode* of object that was hidden
            NOTIFY_NODE_UNHIDE = 62,                        // param is always INode* of object that was unhidden
            NOTIFY_NODE_FREEZE = 63,                        // param is always INode* of object that was frozen
            NOTIFY_NODE_UNFREEZE = 64,                        // param is always INode* of object that was unfrozen

            NOTIFY_NODE_PRE_MTL = 65,                        // before replacing a node's material
            NOTIFY_NODE_POST_MTL = 66,                        // after replacing a node's material

            NOTIFY_SCENE_ADDED_NODE = 67,                        // param is always INode* of added node
            NOTIFY_SCENE_PRE_DELETED_NODE = 68,                        // param is always INode* of deleted node
            NOTIFY_SCENE_POST_DELETED_NODE = 69,                        // param is always INode* of deleted node

            // special for macrorecorder support; params are NULL
            NOTIFY_SEL_NODES_PRE_DELETE = 70,                        // before delete selected nodes
            NOTIFY_SEL_NODES_POST_DELETE = 71,                        // after delete selected nodes

            NOTIFY_WM_ENABLE = 72,					// called from WM_ENABLE. This differs from disable & enable because it works from flyoffs

            // system shutdown notification (different from all others, as it gets TCHAR*
            // straight from WM_QUERYENDSESSION/lParam.
            NOTIFY_SYSTEM_SHUTDOWN = 73,					// called from WM_QUERYENDSESSION

            // plugin pre-unload notification and system shutdown
            NOTIFY_PLUGINS_PRE_UNLOAD = 244,
            NOTIFY_PLUGINS_PRE_SHUTDOWN = 243,

            // startup notification
            NOTIFY_SYSTEM_STARTUP = 80,
            // plugin loaded
            NOTIFY_PLUGIN_LOADED = 81,
            // system shutdown2 notification (NOTIFY_SYSTEM_SHUTDOWN2, Parm: NULL)
            NOTIFY_SYSTEM_SHUTDOWN2 = 82,

            //for plug-ins that need to know when the animation mode starts or stops
            NOTIFY_ANIMATE_ON = 83,
            NOTIFY_ANIMATE_OFF = 84,

            NOTIFY_COLOR_CHANGE = 85,

            /////= new notifications for edit objects

            NOTIFY_PRE_EDIT_OBJ_CHANGE = 86,
            NOTIFY_POST_EDIT_OBJ_CHANGE = 87,

            NOTIFY_RADIOSITYPROCESS_STARTED = 88,
            NOTIFY_RADIOSITYPROCESS_STOPPED = 89,
            NOTIFY_RADIOSITYPROCESS_RESET = 90,
            NOTIFY_RADIOSITYPROCESS_DONE = 91,

            NOTIFY_LIGHTING_UNIT_DISPLAY_SYSTEM_CHANGE = 92,

            NOTIFY_INSTANCE_CREATED = 83,

            NOTIFY_BEGIN_RENDERING_REFLECT_REFRACT_MAP = 93,
            NOTIFY_BEGIN_RENDERING_ACTUAL_FRAME = 94,
            NOTIFY_BEGIN_RENDERING_TONEMAPPING_IMAGE = 95,
            NOTIFY_RADIOSITY_PLUGIN_CHANGED = 96,

            //new for multi-thread renderer
            NOTIFY_SCENE_UNDO = 97,
            NOTIFY_SCENE_REDO = 98,

            NOTIFY_MANIPULATE_MODE_OFF = 99,
            NOTIFY_MANIPULATE_MODE_ON = 100,

            //for xref system
            NOTIFY_SCENE_XREF_PRE_MERGE = 101,			// called before system merge. 
            NOTIFY_SCENE_XREF_POST_MERGE = 102,			// called after system merge. 
            NOTIFY_OBJECT_XREF_PRE_MERGE = 103,			// called before system merge. 
            NOTIFY_OBJECT_XREF_POST_MERGE = 104,			// called after system merge. 

            NOTIFY_PRE_MIRROR_NODES = 105,				// called before nodes start to get mirrored
            NOTIFY_POST_MIRROR_NODES = 106,				//  and after 

            NOTIFY_NODE_CLONED = 107,

            // called for each node in prenotifydependents states at beginning of nodedependent callbacks
            NOTIFY_PRE_NOTIFYDEPENDENTS = 108,			// extended notifications
            NOTIFY_POST_NOTIFYDEPENDENTS = 109,			// extended notifications

            NOTIFY_MTL_REFADDED = 110,					//mtl param is material, node param is node
            NOTIFY_MTL_REFDELETED = 111,					//mtl param is material, node param is node

            NOTIFY_TIMERANGE_CHANGE = 112,

            //////= modifier add/delete
            NOTIFY_PRE_MODIFIER_ADDED = 113,
            NOTIFY_POST_MODIFIER_ADDED = 114,
            NOTIFY_PRE_MODIFIER_DELETED = 115,
            NOTIFY_POST_MODIFIER_DELETED = 116,

            /// <summary>
            /// The sequence jumps from 116 to 133 here because 117–132 are the node property codes
            /// listed further down.
            /// </summary>
            NOTIFY_FILELINK_POST_RELOAD_PRE_PRUNE = 133,

            NOTIFY_PRE_NODES_CLONED = 134,		// called before cloning batch nodes
            NOTIFY_POST_NODES_CLONED = 135,		// called after cloning batch nodes
            NOTIFY_POST_MERGE_PROCESS = 136,     // called after merge includes finalize(sort) etc

            NOTIFY_SYSTEM_PRE_DIR_CHANGE = 137,		// called before notification of a change to the default directories
            NOTIFY_SYSTEM_POST_DIR_CHANGE = 138,		// called after notification of a change to the default directories
            NOTIFY_FILE_POST_OPEN_PROCESS = 139,     // called after open, merge, xref, or import is completely done.
            NOTIFY_SV_SELECTIONSET_CHANGED = 140,		// notification for scene view selection changed	
            NOTIFY_SV_DOUBLECLICK_GRAPHNODE = 141,		// notification for scene view double click on a node(graph node) 

            NOTIFY_PRE_RENDERER_CHANGE = 142,
            NOTIFY_POST_RENDERER_CHANGE = 143,


            NOTIFY_SV_PRE_LAYOUT_CHANGE = 144,
            NOTIFY_SV_POST_LAYOUT_CHANGE = 145,
            NOTIFY_BY_CATEGORY_DISPLAY_FILTER_CHANGED = 146,
            NOTIFY_CUSTOM_DISPLAY_FILTER_CHANGED = 147,


            NOTIFY_LAYER_CREATED = 148,
            NOTIFY_LAYER_DELETED = 149,
            NOTIFY_NODE_LAYER_CHANGED = 150,

            NOTIFY_TABBED_DIALOG_CREATED = 151,
            NOTIFY_TABBED_DIALOG_DELETED = 152,

            NOTIFY_NODE_NAME_SET = 153,  // called whenever a node is named or renamed

            NOTIFY_HW_TEXTURE_CHANGED = 154, // called whenever a texture changes such that the hw renderer knows about it

            NOTIFY_MXS_STARTUP = 155, // called after all dlls/mcros have been loaded, scene initialized, and maxscript listener (on)
            NOTIFY_MXS_POST_STARTUP = 156, // called immediately after MXS_STARTUP. starting with max 2016, intended as a more universal alternative to NOTIFY_LOADMAXFILE_SUCCESS

            NOTIFY_ACTION_ITEM_PRE_EXEC = 157, // called by the IActionItem, before it executes the action
            NOTIFY_ACTION_ITEM_POST_EXEC = 158, // called by the IActionItem, after it executes the action

            NOTIFY_SCENESTATE_PRE_SAVE = 159, // called  by the Scene State Mgr just before it saves a state
            NOTIFY_SCENESTATE_POST_SAVE = 160, // called by the Scene State Mgr just after it saves a state

            NOTIFY_SCENESTATE_PRE_RESTORE = 161, // called by the Scene State Mgr just before it restores a state
            NOTIFY_SCENESTATE_POST_RESTORE = 162, // called by the Scene State Mgr just after it restores a state

            NOTIFY_SCENESTATE_DELETE = 163, // called by the Scene State Mgr just before it deletes a state
            NOTIFY_SCENESTATE_RENAME = 164, // called by the Scene State Mgr just after it renames a state

            NOTIFY_SCENE_PRE_UNDO = 165, // called by the Undo system before executing any undo on the undo stack
            NOTIFY_SCENE_PRE_REDO = 166, // called by the Redo system before executing any redo on the redo stack

            NOTIFY_MXS_SHUTDOWN = 167, // called before all dlls/macros are unloaded and the maxscript listener shuts down

            // notifications for DX RENDERER
            NOTIFY_D3D_PRE_DEVICE_RESET = 168,  // called before the DX device is reset 
            NOTIFY_D3D_POST_DEVICE_RESET = 169,  // called after the DX device has been reset succesffuly

            // notifications generated for tool palettes
            NOTIFY_TOOLPALETTE_MTL_SUSPEND = 170,  // called when a tool palette suspends rendering of an attached material
            NOTIFY_TOOLPALETTE_MTL_RESUME = 171,  // called when a tool palette resumes rendering of an attached material

            // notification for plugin replacing
            NOTIFY_CLASSDESC_REPLACED = 172,  // called when a plugin gets replaced with another.

            // notifications for new scene processing callbacks
            NOTIFY_FILE_PRE_OPEN_PROCESS = 173, // called before any merge, xref, or import processes.
            /// <summary>
            /// 258 is grouped with the open and save processing codes although its number lies well
            /// above them.
            /// </summary>
            NOTIFY_FILE_POST_OPEN_PROCESS_FINALIZED = 258,
            NOTIFY_FILE_PRE_SAVE_PROCESS = 174, // called before the scene processing during saving.
            NOTIFY_FILE_POST_SAVE_PROCESS = 175, // called after the scene processing during saving.

            NOTIFY_CLASSDESC_LOADED = 176,

            NOTIFY_TOOLBARS_PRE_LOAD = 177, // called when toolbars are about to be loaded on startup
            NOTIFY_TOOLBARS_POST_LOAD = 178, // called when toolbars are loaded on startup

            NOTIFY_ATS_PRE_REPATH_PHASE = 179, // called when the autodesk asset tracking systems plugin is about to do a repath phase; later superseded by the ProxyAssetResolveSettings definition.
            NOTIFY_ATS_POST_REPATH_PHASE = 180, // called when the autodesk asset tracking systems plugin has finished doing a repath phase; later superseded by the ProxyAssetResolveSettings definition.

            NOTIFY_PROXY_TEMPORARY_DISABLE_START = 181, // called before temporarily disabling--internal use, similar to begin rendering
            NOTIFY_PROXY_TEMPORARY_DISABLE_END = 182, // called after temporarily disabling--internal use, similar to end rendering
            NOTIFY_FILE_CHECK_STATUS = 183,

            NOTIFY_NAMED_SEL_SET_CREATED = 184,
            NOTIFY_NAMED_SEL_SET_DELETED = 185,
            NOTIFY_NAMED_SEL_SET_RENAMED = 188,

            NOTIFY_MODPANEL_SUBOBJECTLEVEL_CHANGED = 186, // Notification to indicate that the current sub object level has changed. The level is stored in the global IP->GetSubObjectLevel()

            NOTIFY_FAILED_DIRECTX_MATERIAL_TEXTURE_LOAD = 187,

            NOTIFY_RENDER_PREEVAL_FRAMEINFO = 188,  // triggered before calling INode->PreEvalWithFrameInfo passes RenderFrameInfo struct

            NOTIFY_POST_SCENE_RESET = 189,

            NOTIFY_ANIM_LAYERS_ENABLED = 190,
            NOTIFY_ANIM_LAYERS_DISABLED = 191,

            NOTIFY_ACTION_ITEM_PRE_START_OVERRIDE = 192,
            NOTIFY_ACTION_ITEM_POST_START_OVERRIDE = 193,
            NOTIFY_ACTION_ITEM_PRE_END_OVERRIDE = 194,
            NOTIFY_ACTION_ITEM_POST_END_OVERRIDE = 195,

            // Node Property change notifications
            NOTIFY_PRE_NODE_GENERAL_PROP_CHANGED = 117,
            NOTIFY_POST_NODE_GENERAL_PROP_CHANGED = 118,
            NOTIFY_PRE_NODE_GI_PROP_CHANGED = 119,
            NOTIFY_POST_NODE_GI_PROP_CHANGED = 120,
            NOTIFY_PRE_NODE_MENTALRAY_PROP_CHANGED = 121,
            /// <summary>
            /// Pre is 121 but post is 128, so unlike the other property pairs here a post code
            /// can't be computed as pre + 1.
            /// </summary>
            NOTIFY_POST_NODE_MENTALRAY_PROP_CHANGED = 128,
            NOTIFY_PRE_NODE_BONE_PROP_CHANGED = 129,
            NOTIFY_POST_NODE_BONE_PROP_CHANGED = 130,
            NOTIFY_PRE_NODE_USER_PROP_CHANGED = 131,
            NOTIFY_POST_NODE_USER_PROP_CHANGED = 132,
            // New Node Container Property Changed Notifications
            NOTIFY_PRE_NODE_RENDER_PROP_CHANGED = 196,
            NOTIFY_POST_NODE_RENDER_PROP_CHANGED = 197,
            NOTIFY_PRE_NODE_DISPLAY_PROP_CHANGED = 198,
            NOTIFY_POST_NODE_DISPLAY_PROP_CHANGED = 199,
            NOTIFY_PRE_NODE_BASIC_PROP_CHANGED = 200,
            /// <summary>
            /// 201 ends the node property codes; the next member is the selection lock at 208.
            /// </summary>
            NOTIFY_POST_NODE_BASIC_PROP_CHANGED = 201,

            // notifications for exclusively locking selection
            NOTIFY_SELECTION_LOCK = 208,
            NOTIFY_SELECTION_UNLOCK = 209,

            // notifications for HDR VFB
            NOTIFY_PRE_IMAGE_VIEWER_DISPLAY = 210,		// called before displaying an image in the VFB
            NOTIFY_POST_IMAGE_VIEWER_DISPLAY = 211,		// called after an image is displayed in the VFB
            NOTIFY_IMAGE_VIEWER_UPDATE = 212,		// called when images in the VFB get updated because of swapping or histoty

            NOTIFY_CUSTOM_ATTRIBUTES_ADDED = 213,		// called after custom attribites are added to a RefTarget
            NOTIFY_CUSTOM_ATTRIBUTES_REMOVED = 214,		// called after custom attribites are removed from a RefTarget

            NOTIFY_OS_THEME_CHANGED = 215,		// called after theme is changed via windows display settings

            NOTIFY_ACTIVE_VIEWPORT_CHANGED = 216,		// called after the active viewport is changed (from SceneEventNamespace)

            /// <summary>
            /// 0x70000000 is 1879048192 and still fits the int underlying type. No member lies at
            /// or above it, so a value in that range converts to this type but prints only as a
            /// number.
            /// </summary>
            NOTIFY_INTERNAL_USE_START = 0x70000000,   /* don't use inbetween these, used by plug-ins */

            /// <summary>
            /// These three reuse 1–3, the values of the first notification codes. Value 1 then has
            /// four names (NOTIFY_UNITS_CHANGE, PRE_NEW_NEW_ALL, FILE_PROCESS_SCENE,
            /// FILE_STATUS_READONLY); ToString of 1 returns one of them with no defined choice, and
            /// a switch can't list two of them as case labels because they are duplicate constants.
            /// </summary>
            PRE_NEW_NEW_ALL = 1,
            PRE_NEW_KEEP_OBJECTS = 2,
            PRE_NEW_KEEP_OBJECTS_AND_HIERARCHY = 3,

            /// <summary>
            /// Again 1–3, equal to PRE_NEW_* and to codes 1–3; compare these only with a value
            /// known to be of this kind, never with a raw notification code.
            /// </summary>
            FILE_PROCESS_SCENE = 1,
            FILE_PROCESS_HOLD_FETCH = 2,
            FILE_PROCESS_AUTOBAK = 3,

            /// <summary>
            /// Value 1 as well, so it also equals NOTIFY_UNITS_CHANGE, PRE_NEW_NEW_ALL and
            /// FILE_PROCESS_SCENE.
            /// </summary>
            FILE_STATUS_READONLY = 1

    }
}
