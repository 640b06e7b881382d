using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Localization.Properties;
using MaxExplorerBindings;

namespace Prinotix.Manager
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Modern (VS Code-like) context menu shown on drag-drop release.
    /// </summary>
    public sealed class ModelDropMenu
    {
        public enum NotificationKind
        {
            MergeOptions,
            PlaceOption,
            CustomExcludeExpression,
            SetupPivotPoint,
            // The main window's names.
            PanelOptionsChanged = MergeOptions,
            PlaceOptionChanged = PlaceOption,
            RequestEditCustomExclude = CustomExcludeExpression,
            RequestSetupPivot = SetupPivotPoint
        }

        public sealed class NotificationEventArgs : EventArgs
        {
            public NotificationEventArgs(Plugin plugin, NotificationKind kind, string placeKey = null)
            {
                Plugin = plugin;
                Kind = kind;
                PlaceKey = placeKey;
            }

            public Plugin Plugin { get; }

            public NotificationKind Kind { get; }

            public string PlaceKey { get; }
        }

        public static event EventHandler<NotificationEventArgs> Notification;

        /// <summary>
        /// Supplies the icon glyphs.
        /// </summary>
        public static Func<long, Color, Image> IconProvider { get; set; }

        public static Func<Color> NeutralColorProvider { get; set; }

        private static Color IconColor => NeutralColorProvider?.Invoke() ?? Color.FromArgb(200, 200, 200);

        private static Image GetIcon(long iconId, Color color)
        {
            try
            {
                return IconProvider?.Invoke(iconId, color);
            }
            catch (Exception ex)
            {
                Logging.Instance.Warn($"[DropMenu] Icon {iconId}: {ex.Message}");
                return null;
            }
        }

        private static void ClearImages(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                item.Image = null;

                if (item is ToolStripMenuItem menuItem && menuItem.HasDropDownItems)
                {
                    ClearImages(menuItem.DropDownItems);
                }
            }
        }
        private const string PLACE_SECTION = "NodePlaceOptions";
        private const string KEY_CLONE_TYPE = "CloneType";
        private const string KEY_PLACE_ON = "PlaceOnOption";
        private const string KEY_PLACE_MODE = "NodePlaceMode";
        private const string KEY_PAINT_ON_PAINTED = "PaintOnPainted";
        private const string KEY_DISPLAY_AS_BOX = "DisplayAsBox";
        private const string KEY_SMART_ALIGN = "SmartAlign";
        private const string KEY_OVERWRITE_PIVOT = "OverwritePivot";
        private const string KEY_ACTIVE_PIVOT_TITLE = "ActivePivotTitle";
        private const string PLACE_MODE_DEFAULT = "Default";
        private const string PLACE_MODE_MOUSE_CLICK = "MouseClick";
        private const string PLACE_MODE_MAX_PAINT = "MaxPaintSettings";
        private const long ICON_BRUSH = 0x7A9;
        private const long ICON_FORMAT_PAINT = 0x9C3;
        private const long ICON_ADS_CLICK = 0x6D4;
        private const long ICON_PIN_DROP = 0xC45;
        private const long ICON_OPEN_WITH = 0xBCE;
        private const long ICON_LINK = 0xABF;
        private const long ICON_MY_LOCATION = 0xB78;
        private const long ICON_COMPARE_ARROWS = 0x824;
        private const long ICON_CALL_MERGE = 0x7C0;
        private const long ICON_TUNE = 0xE70;
        private const long ICON_MERGE_TYPE = 0xB31;
        private const long ICON_PALETTE = 0xBDC;
        private const long ICON_GRID_ON = 0x9FB;
        private const long ICON_CONTENT_COPY = 0x836;
        private const long ICON_VERTICAL_ALIGN_BOTTOM = 0xE96;
        private const long ICON_LIST_ALT = 0xAC4;
        private const long ICON_VIEW_IN_AR = 0xEB8;
        private const long ICON_FILTER_ALT = 0x96D;
        private const long ICON_EXPAND_LESS = 0x92C;
        private const long ICON_EXPAND_MORE = 0x92D;
        private const long ICON_CLOSE = 0x806;
        private const long ICON_VISIBILITY_OFF = 0xEC4;
        private static readonly string[] PlaceOnValues = { "HomeGrid", "Selection", "AllSceneObjects" };
        private static readonly string[] CloneValues = { "Instance", "Copy" };
        // Highlight for the default action.
        private static readonly Color AccentColor = Color.FromArgb(66, 165, 245);
        private readonly ListViewBase _listView;
        private readonly DragData _dragData;
        private readonly AssetCategory _type;
        private readonly Point _dropPoint;
        private readonly ulong _nodeHandle;
        private readonly Keys _keys;
        private readonly string[] _files;
        private readonly bool _hasMaxFiles;
        private readonly bool _hasImportFiles;
        private readonly PluginContext _context;
        private readonly string _placeIniFile;
        private readonly int _sessionCount;
        private ContextMenuStripEx _menu;
        private Font _boldFont;
        private ToolStripMenuItem _defaultItem;
        private bool _keepOpen;
        private Action _afterClose;
        private readonly Dictionary<ModelMerge, RadioToolStripMenuItem> _mergeAsRadios = new Dictionary<ModelMerge, RadioToolStripMenuItem>();
        private ToolStripMenuItem _mergeDialogStepItem;
        private ToolStripMenuItem _mergeAsItem;
        private RadioToolStripMenuItem _mergeRegularRadio;
        private ToolStripMenuItem _proxyFileUseItem;
        private ToolStripMenuItem _xrefOptionsItem;
        private ToolStripMenuItem _placeOnItem;
        private ToolStripMenuItem _cloneItem;
        private ToolStripMenuItem _alignItem;
        private ToolStripMenuItem _overridePivotItem;
        private ToolStripMenuItem _overridePivotToggle;
        private ToolStripMenuItem _materialsItem;
        private ToolStripMenuItem _placeModeItem;
        private ToolStripMenuItem _excludeItem;
        private ToolStripMenuItem _customExcludeItem;
        private List<ToolStripMenuItem> _paintOnItems = new List<ToolStripMenuItem>();
        private ToolStripItem[] _optionItems;
        private ToolStripMenuItem _optionsToggleItem;
        private ulong _flashedHandle;
        private List<DropTarget> _dropTargets = new List<DropTarget>();
        private readonly ToolTipAdvanced _tooltip = new ToolTipAdvanced();
        private bool _isSiniProxSiAvailable;
        private bool _isSmartRefsAvailable;

        /// <summary>
        /// Files are split into .max scenes and other formats up front, because several items are
        /// enabled only for one kind, for example XRef scene merge needs at least one .max file.
        /// </summary>
        private ModelDropMenu(ListViewBase listView, DragData dragData, AssetCategory type, Point dropPoint, ulong nodeHandle, Keys keys, int sessionCount)
        {
            _sessionCount = sessionCount;

            _listView = listView;
            _dragData = dragData;
            _type = type;
            _dropPoint = dropPoint;
            _nodeHandle = nodeHandle;
            _keys = keys;

            _files = dragData.ListItems.Select(item => item.Name).ToArray();
            _hasMaxFiles = _files.Any(IsMaxFile);
            _hasImportFiles = _files.Any(file => !IsMaxFile(file));

            _context = PluginContext.Get(listView.Plugin);
            // The place options live in ObjectsPlace.ini next to the main configuration file, in
            // the NodePlaceOptions section.
            _placeIniFile = AssetPath.Combine(AssetPath.GetDirectoryName(_context.Paths.ConfigFile), "ObjectsPlace.ini");
        }

        public static void Show(ListViewBase listView, DragData dragData, AssetCategory type, Point dropPoint, ulong nodeHandle, Keys keys, int sessionCount = 0)
        {
            // Nothing is shown for a disposed list view or an empty drag; exceptions while
            // building are logged instead of thrown back into the drag-drop handler.
            if (listView == null || listView.IsDisposed || dragData.ListItems == null || dragData.ListItems.Count == 0)
            {
                return;
            }

            try
            {
                var menu = new ModelDropMenu(listView, dragData, type, dropPoint, nodeHandle, keys, sessionCount);
                menu.ShowMenu();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "[DropMenu] Show");
            }
        }

        private void ShowMenu()
        {
            // Resolve these once per opening.
            _isSiniProxSiAvailable = Config.Properties.MergeOptions.IsSiniProxSiAvailable;
            _isSmartRefsAvailable = Config.Properties.MergeOptions.IsSmartRefsAvailable;

            _menu = new ContextMenuStripEx();
            _menu.ShowCheckMargin = true;
            _menu.ShowImageMargin = true;
            _menu.ItemClicked += Menu_ItemClicked;
            _menu.Closing += Menu_Closing;
            _menu.Closed += Menu_Closed;

            BuildItems();
            UpdateStates();

            Prinotix.Forms.VisualStyles.ColorTheme.UpdateContextMenuColor(_menu);

            // Handlers must be registered on every sub menu.
            PrepareSubMenus(_menu.Items);

            // Preselects the bold default item so that Enter runs Place & Paint right away.
            _menu.Opened += (s, e) => _defaultItem?.Select();
            _menu.Show(_listView, _listView.PointToClient(_dropPoint));
        }

        private void PrepareSubMenus(ToolStripItemCollection items)
        {
            foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
            {
                if (!item.HasDropDownItems)
                {
                    continue;
                }

                Prinotix.Forms.VisualStyles.ColorTheme.UpdateContextMenuColor(item.DropDown);
                item.DropDown.ItemClicked += Menu_ItemClicked;
                item.DropDown.Closing += Menu_Closing;
                PrepareSubMenus(item.DropDownItems);
            }
        }

        private void BuildItems()
        {
            ToolStripItemCollection items = _menu.Items;

            // --- Header -------------------------------------------------------------
            string headerText = _files.Length == 1
                ? Path.GetFileName(_files[0])
                : string.Format(Resources.ModelDropMenu_FilesFormat, _files.Length);

            if (_sessionCount > 0)
            {
                headerText += " — " + string.Format(Resources.ModelDropMenu_MergedCountFormat, _sessionCount);
            }

            items.Add(new ToolStripLabel(headerText)
            {
                Margin = new Padding(4, 2, 0, 2)
            });
            items.Add(new ToolStripSeparator());

            // --- Place & Paint --------------------------------------------------------
            ToolStripMenuItem defaultItem = AddAction(items, Resources.ModelDropMenu_PlaceAndPaint, () => Run(ModelDropAction.PlaceAndPaint));
            // The bold font is owned by this menu and disposed in Menu_Closed.
            _boldFont = new Font(defaultItem.Font, FontStyle.Bold);
            defaultItem.Font = _boldFont;
            defaultItem.Image = GetIcon(ICON_BRUSH, AccentColor);
            _defaultItem = defaultItem;

            // --- Place & Paint on Object / Group ---------------------------------------
            _dropTargets = GetDropTargets();
            _paintOnItems = AddTargetItems(items,
                Resources.ModelDropMenu_PlaceAndPaintOnObject,
                Resources.ModelDropMenu_PlaceAndPaintOnGroup,
                ModelDropAction.PlaceAndPaintOnObject, ICON_FORMAT_PAINT);
            AddAction(items, Resources.ModelDropMenu_PlaceAtCursor, () => Run(ModelDropAction.PlaceAtCursor)).Image = GetIcon(ICON_PIN_DROP, IconColor);
            AddAction(items, Resources.ModelDropMenu_MergeOriginalPosition, () => Run(ModelDropAction.MergeOriginal)).Image = GetIcon(ICON_OPEN_WITH, IconColor);

            ToolStripMenuItem xrefMergeItem = AddAction(items, Resources.ExplorerMenu_MergeAsXRefScene, () => Run(ModelDropAction.MergeXRefScene));
            xrefMergeItem.Enabled = _hasMaxFiles;
            xrefMergeItem.Image = GetIcon(ICON_LINK, IconColor);
            items.Add(new ToolStripSeparator());

            // Only offer more specific targets when there is one to choose from.
            string replaceObjectText = _dropTargets.Count > 1
                ? Resources.ModelDropMenu_ReplaceObject
                : Resources.ModelDropMenu_ReplaceUnderCursor;

            foreach (ToolStripMenuItem item in AddTargetItems(items,
                replaceObjectText,
                Resources.ModelDropMenu_ReplaceGroup,
                ModelDropAction.ReplaceUnderCursor, ICON_MY_LOCATION))
            {
                // Replacing an object needs exactly one file; AND keeps items that AddTargetItems
                // already disabled, such as the one shown when nothing is under the cursor.
                item.Enabled = item.Enabled && _files.Length == 1;
            }

            int selectedCount = GetSelectedNodesCount();
            ToolStripMenuItem replaceSelectionItem = AddAction(items,
                Resources.ExplorerToolStrip_ReplaceSelectionCaption,
                () => Run(ModelDropAction.ReplaceSelection));
            // Replace Selection likewise needs exactly one file and at least one selected node;
            // the count is shown in the shortcut column.
            replaceSelectionItem.Enabled = _files.Length == 1 && selectedCount > 0;
            replaceSelectionItem.Image = GetIcon(ICON_COMPARE_ARROWS, IconColor);
            if (selectedCount > 0)
            {
                replaceSelectionItem.ShortcutKeyDisplayString = string.Format(Resources.ModelDropMenu_ObjectsCountFormat, selectedCount);
            }
            items.Add(new ToolStripSeparator());

            // --- Apply another method on the same files ------------------------------
            _mergeDialogStepItem = AddStep(items, Resources.ModelDropMenu_MergeDialogStep, ModelDropAction.MergeDialogStep);
            _mergeDialogStepItem.Image = GetIcon(ICON_CALL_MERGE, IconColor);

            var importItem = AddStep(items, Resources.ModelDropMenu_ImportWithOptions, ModelDropAction.ImportStep);
            importItem.Enabled = _hasImportFiles;
            importItem.Image = GetIcon(ICON_TUNE, IconColor);

            Prinotix.Configuration.Settings.MergeOptionsClass.DropMenuOptions dropOptions = Config.MergeOptions.DropMenu;

            // --- Merge As… ------------------------------------------------------------
            BuildMergeAsMenu(items);

            // --- Exclude filters -------------------------------------------------------
            BuildExcludeMenu(items, dropOptions);

            // --- Place & Paint dialog toggle -------------------------------------------
            AddToggle(items, Resources.ModelDropMenu_PlacePaintDialog, dropOptions.ShowPlacePaintDialog, value =>
            {
                dropOptions.ShowPlacePaintDialog = value;
                try
                {
                    Config.Save();
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, "[DropMenu] Save Place&Paint dialog setting");
                }
            }).Image = GetIcon(ICON_LIST_ALT, IconColor);
            items.Add(new ToolStripSeparator());

            // --- Options: hidden together, one row reveals (and hides) all of them ---
            int optionsStartIndex = items.Count;

            // --- Materials submenu -----------------------------------------------------
            BuildMaterialsMenu(items);

            // --- Place & Paint mode submenu ------------------------------------------
            BuildPlaceModeMenu(items);

            // --- Place On / Clone / Align ---------------------------------------------
            BuildPlaceOnMenu(items);
            BuildCloneMenu(items);
            BuildAlignMenu(items);
            BuildOverridePivotMenu(items);
            AddToggle(items, Resources.PlaceDialog_DisplayAsBox, GetIniBool(KEY_DISPLAY_AS_BOX), value => SetIniValue(KEY_DISPLAY_AS_BOX, value.ToString())).Image = GetIcon(ICON_VIEW_IN_AR, IconColor);

            // Everything added since optionsStartIndex belongs to the collapsible block; the
            // toggle row is inserted at that index afterwards so that it stays visible above the
            // items it hides.
            _optionItems = items.Cast<ToolStripItem>().Skip(optionsStartIndex).ToArray();
            _optionsToggleItem = new ToolStripMenuItem();
            // Deferred until the click has been handled; skipped if the menu is gone by then.
            _optionsToggleItem.Click += (s, e) => _menu.BeginInvoke(new Action(() =>
            {
                if (_menu.IsDisposed || !_menu.Visible)
                {
                    return;
                }
                dropOptions.OptionsExpanded = !dropOptions.OptionsExpanded;
                UpdateOptionsVisibility();
                try
                {
                    Config.Save();
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, "[DropMenu] Save options visibility");
                }
            }));
            // Inserted after _optionItems was captured, so the toggle never hides itself.
            items.Insert(optionsStartIndex, _optionsToggleItem);
            UpdateOptionsVisibility();

            items.Add(new ToolStripSeparator());

            // --- Close / never show again -----------------------------------
            AddAction(items, Resources.Common_Close, null).Image = GetIcon(ICON_CLOSE, IconColor);

            // Turning the menu off releases any paused merge session first, so the session is not
            // left open when no menu will come back.
            ToolStripMenuItem neverShowItem = AddAction(items, Resources.ModelDropMenu_DontShowMenu, () =>
            {
                // Release the paused session before the mode switch.
                ReleaseSession();
                Config.MergeOptions.DropMenu.Mode = Prinotix.Configuration.DropMenuMode.Off;
            });
            _tooltip.SetToolTip(neverShowItem, Resources.ModelDropMenu_DontShowMenuTooltip);
            neverShowItem.Image = GetIcon(ICON_VISIBILITY_OFF, IconColor);
        }

        /// <summary>
        /// Reveals or hides every option below the header block, all at once — a single
        /// layout pass instead of one per item keeps the menu from flickering.
        /// </summary>
        private void UpdateOptionsVisibility()
        {
            bool expanded = Config.MergeOptions.DropMenu.OptionsExpanded;
            _menu.SuspendLayout();
            try
            {
                foreach (ToolStripItem item in _optionItems)
                {
                    item.Available = expanded;
                }
                _optionsToggleItem.Text = expanded ? Resources.ModelDropMenu_HideOptions : Resources.ModelDropMenu_Options;
                _optionsToggleItem.Image = GetIcon(expanded ? ICON_EXPAND_LESS : ICON_EXPAND_MORE, IconColor);
            }
            finally
            {
                _menu.ResumeLayout(true);
            }
        }

        private void BuildMergeAsMenu(ToolStripItemCollection items)
        {
            _mergeAsItem = new ValueMenuItem(Resources.ModelDropMenu_MergeAs) { Image = GetIcon(ICON_MERGE_TYPE, IconColor) };
            items.Add(_mergeAsItem);
            ToolStripItemCollection dropDownItems = _mergeAsItem.DropDownItems;

            _mergeRegularRadio = AddRadio(dropDownItems, Resources.ModelDropMenu_Regular, !Config.MergeOptions.ProxyPlace, () =>
            {
                Config.MergeOptions.ProxyPlace = false;
                OnMergeOptionsChanged();
            });

            AddMergeAsRadio(dropDownItems, ModelMerge.AsProxy, Resources.ModelDropMenu_Proxy);
            AddMergeAsRadio(dropDownItems, ModelMerge.AsXref, Resources.ModelDropMenu_XrefObjects);
            AddMergeAsRadio(dropDownItems, ModelMerge.AsSiniProxSi, Resources.ModelDropMenu_SiniProxSi);
            AddMergeAsRadio(dropDownItems, ModelMerge.AsSmartRefs, Resources.ModelDropMenu_SmartRefs);

            dropDownItems.Add(new ToolStripSeparator());
            _proxyFileUseItem = AddToggle(dropDownItems, Resources.ModelsPanel_UseExistingProxyFile, Config.MergeOptions.ProxyFileUse, value =>
            {
                Config.MergeOptions.ProxyFileUse = value;
                OnMergeOptionsChanged();
            });
            // The XRef options dialog is modal; the menu has closed by then, so it is shown again
            // afterwards with the same session count.
            _xrefOptionsItem = AddAction(dropDownItems, Resources.ModelsPanel_XrefOptions, () =>
            {
                MaxScript.OnCreateDialog("MergeXRefOptionsRollout", "modal:true", -1, -1, 0);
                // Reopen the menu after the dialog closes.
                Reopen(_sessionCount);
            });
            _xrefOptionsItem.Image = GetIcon(ICON_TUNE, IconColor);
        }

        private void AddMergeAsRadio(ToolStripItemCollection items, ModelMerge mergeOption, string text)
        {
            // A Merge As radio is checked only while proxy placing is on and the stored ModelMerge
            // matches; otherwise the Regular radio is the checked one.
            bool isSelected = Config.MergeOptions.ProxyPlace && Config.Properties.MergeOptions.ModelMerge == mergeOption;
            RadioToolStripMenuItem radio = AddRadio(items, text, isSelected, () =>
            {
                Config.MergeOptions.ProxyPlace = true;
                Config.Properties.MergeOptions.ModelMerge = mergeOption;
                OnMergeOptionsChanged();
            });
            _mergeAsRadios[mergeOption] = radio;
        }

        private void BuildMaterialsMenu(ToolStripItemCollection items)
        {
            var materialsItem = new ValueMenuItem(Resources.ModelDropMenu_Materials) { Image = GetIcon(ICON_PALETTE, IconColor) };
            _materialsItem = materialsItem;
            items.Add(materialsItem);

            MaterialMerge current = Config.Properties.MergeOptions.SceneMaterialMerge;
            foreach (KeyValuePair<MaterialMerge, string> option in new[]
            {
                new KeyValuePair<MaterialMerge, string>(MaterialMerge.UseSceneMaterial, Resources.ModelsPanel_UseSceneMaterial),
                new KeyValuePair<MaterialMerge, string>(MaterialMerge.UseMergedMaterial, Resources.ModelsPanel_UseMergedMaterial),
                new KeyValuePair<MaterialMerge, string>(MaterialMerge.AutoRename, Resources.ModelsPanel_AutoRenameMergedMaterial),
                new KeyValuePair<MaterialMerge, string>(MaterialMerge.AskUser, Resources.MergeOptions_DisplayDialog)
            })
            {
                MaterialMerge materialMerge = option.Key;
                AddRadio(materialsItem.DropDownItems, option.Value, current == materialMerge, () =>
                {
                    Config.Properties.MergeOptions.SceneMaterialMerge = materialMerge;
                    RaiseNotification(NotificationKind.MergeOptions);
                });
            }
        }

        private void BuildPlaceOnMenu(ToolStripItemCollection items)
        {
            _placeOnItem = new ValueMenuItem(Resources.ModelDropMenu_PlaceOn) { Image = GetIcon(ICON_GRID_ON, IconColor) };
            items.Add(_placeOnItem);

            string current = GetIniValue(KEY_PLACE_ON, PlaceOnValues[0]);
            string[] captions = { Resources.PlaceDialog_HomeGridOnly, Resources.PlaceDialog_SelectedObjects, Resources.PlaceDialog_SceneObjects };

            for (int i = 0; i < PlaceOnValues.Length; i++)
            {
                string value = PlaceOnValues[i];
                AddRadio(_placeOnItem.DropDownItems, captions[i], string.Equals(current, value, StringComparison.OrdinalIgnoreCase),
                    () => SetIniValue(KEY_PLACE_ON, value));
            }

            _placeOnItem.DropDownItems.Add(new ToolStripSeparator());
            AddToggle(_placeOnItem.DropDownItems, Resources.PlaceDialog_PaintOnPaintedObjects, GetIniBool(KEY_PAINT_ON_PAINTED), value => SetIniValue(KEY_PAINT_ON_PAINTED, value.ToString()));
        }

        private void BuildCloneMenu(ToolStripItemCollection items)
        {
            _cloneItem = new ValueMenuItem(Resources.ModelDropMenu_Clone) { Image = GetIcon(ICON_CONTENT_COPY, IconColor) };
            items.Add(_cloneItem);

            string current = GetIniValue(KEY_CLONE_TYPE, CloneValues[0]);
            string[] captions = { Resources.ModelDropMenu_Instance, Resources.ModelDropMenu_Copy };

            for (int i = 0; i < CloneValues.Length; i++)
            {
                string value = CloneValues[i];
                AddRadio(_cloneItem.DropDownItems, captions[i], string.Equals(current, value, StringComparison.OrdinalIgnoreCase),
                    () => SetIniValue(KEY_CLONE_TYPE, value));
            }
        }

        private void BuildPlaceModeMenu(ToolStripItemCollection items)
        {
            _placeModeItem = new ValueMenuItem(Resources.ModelDropMenu_PlaceMode) { Image = GetIcon(ICON_ADS_CLICK, IconColor) };
            items.Add(_placeModeItem);

            // A missing place mode counts as MouseClick, so that radio is checked by default.
            string current = GetIniValue(KEY_PLACE_MODE, PLACE_MODE_MOUSE_CLICK);

            AddRadio(_placeModeItem.DropDownItems, Resources.Enum_NodePlaceMode_MouseClick, string.Equals(current, PLACE_MODE_MOUSE_CLICK, StringComparison.OrdinalIgnoreCase),
                () => SetIniValue(KEY_PLACE_MODE, PLACE_MODE_MOUSE_CLICK));

            // MaxPaintSettings is offered only when the PolyBoost MaxScript global with a
            // ToolToggle property exists; an error counts as unavailable.
            AddRadio(_placeModeItem.DropDownItems, Resources.Enum_NodePlaceMode_MaxPaintSettings, string.Equals(current, PLACE_MODE_MAX_PAINT, StringComparison.OrdinalIgnoreCase),
                () => SetIniValue(KEY_PLACE_MODE, PLACE_MODE_MAX_PAINT)).Enabled = IsMaxPaintAvailable();
        }

        private void BuildExcludeMenu(ToolStripItemCollection items, Prinotix.Configuration.Settings.MergeOptionsClass.DropMenuOptions dropOptions)
        {
            _excludeItem = new ValueMenuItem(Resources.ModelDropMenu_ExcludeFilters) { Image = GetIcon(ICON_FILTER_ALT, IconColor) };
            items.Add(_excludeItem);
            ToolStripItemCollection dropDownItems = _excludeItem.DropDownItems;

            AddToggle(dropDownItems, Resources.ModelDropMenu_ApplyExcludeFilters, dropOptions.ApplyExcludeFilters, value =>
            {
                Config.MergeOptions.DropMenu.ApplyExcludeFilters = value;
                UpdateStates();
            });

            dropDownItems.Add(new ToolStripSeparator());
            AddToggle(dropDownItems, Resources.ModelsPanel_HiddenFrozenNotRenderable, Config.Properties.MergeOptions.ExcludeHidden, value =>
            {
                Config.Properties.MergeOptions.ExcludeHidden = value;
                OnMergeOptionsChanged();
                UpdateStates();
            });
            AddToggle(dropDownItems, Resources.ModelsPanel_ShapesNotRenderable, Config.Properties.MergeOptions.ExcludeShapes, value =>
            {
                Config.Properties.MergeOptions.ExcludeShapes = value;
                OnMergeOptionsChanged();
                UpdateStates();
            });
            _customExcludeItem = AddAction(dropDownItems, Resources.ModelDropMenu_CustomExpression, () =>
            {
                RaiseNotification(NotificationKind.CustomExcludeExpression);
                Reopen(_sessionCount);
            });
            _customExcludeItem.Checked = Config.Properties.MergeOptions.EnableExcludeExpression;
        }

        private static bool IsMaxPaintAvailable()
        {
            try
            {
                return MaxScript.OnExecuteMaxScript<bool>("PolyBoost != undefined and isProperty PolyBoost #ToolToggle", Plugin.Max);
            }
            catch (Exception ex)
            {
                Logging.Instance.Warn($"[ModelDropMenu] IsMaxPaintAvailable: {ex.Message}");
                return false;
            }
        }

        private void BuildAlignMenu(ToolStripItemCollection items)
        {
            _alignItem = new ValueMenuItem(Resources.ModelDropMenu_AlignMode) { Image = GetIcon(ICON_VERTICAL_ALIGN_BOTTOM, IconColor) };
            items.Add(_alignItem);

            // Anything other than a parseable "true" counts as align to normal, so exactly one
            // radio is always checked.
            bool smartAlign = GetIniBool(KEY_SMART_ALIGN);
            AddRadio(_alignItem.DropDownItems, Resources.ModelDropMenu_AlignSmart, smartAlign, () => SetIniValue(KEY_SMART_ALIGN, bool.TrueString));
            AddRadio(_alignItem.DropDownItems, Resources.ModelDropMenu_AlignToNormal, !smartAlign, () => SetIniValue(KEY_SMART_ALIGN, bool.FalseString));
        }

        private void BuildOverridePivotMenu(ToolStripItemCollection items)
        {
            _overridePivotItem = new ValueMenuItem(Resources.PlaceDialog_OverridePivot) { Image = GetIcon(ICON_PIN_DROP, IconColor) };
            items.Add(_overridePivotItem);

            _overridePivotToggle = AddToggle(_overridePivotItem.DropDownItems, Resources.PlaceDialog_OverridePivot, GetIniBool(KEY_OVERWRITE_PIVOT), value =>
            {
                SetIniValue(KEY_OVERWRITE_PIVOT, value.ToString());
                UpdateStates();
            });
            AddAction(_overridePivotItem.DropDownItems, Resources.ExplorerPanel_SetupPivotPointTitle + "...", () =>
            {
                RaiseNotification(NotificationKind.SetupPivotPoint);
                Reopen(_sessionCount);
            });
        }

        private void UpdateStates()
        {
            bool proxy = Config.MergeOptions.ProxyPlace;
            ModelMerge merge = Config.Properties.MergeOptions.ModelMerge;

            // The merge dialog step needs .max files and is unavailable when SmartRefs proxy
            // merging is selected.
            _mergeDialogStepItem.Enabled = _hasMaxFiles && !(proxy && merge == ModelMerge.AsSmartRefs);

            _mergeRegularRadio.Checked = !proxy;
            foreach (KeyValuePair<ModelMerge, RadioToolStripMenuItem> radio in _mergeAsRadios)
            {
                radio.Value.Checked = proxy && radio.Key == merge;
            }
            _mergeAsRadios[ModelMerge.AsProxy].Enabled = Config.Properties.MergeOptions.RendererCanGenerateProxy;
            _mergeAsRadios[ModelMerge.AsXref].Enabled = _hasMaxFiles;
            _mergeAsRadios[ModelMerge.AsSiniProxSi].Enabled = _isSiniProxSiAvailable;
            _mergeAsRadios[ModelMerge.AsSmartRefs].Enabled = _isSmartRefsAvailable && _hasMaxFiles;
            _proxyFileUseItem.Enabled = proxy && merge == ModelMerge.AsProxy;
            _xrefOptionsItem.Enabled = proxy && merge == ModelMerge.AsXref && _hasMaxFiles;
            // _mergeAsRadios[merge] assumes the stored ModelMerge is one of the four radios added
            // in BuildMergeAsMenu; any other value throws here.
            _mergeAsItem.ShortcutKeyDisplayString = proxy ? _mergeAsRadios[merge].Text : _mergeRegularRadio.Text;

            string placeMode = GetIniValue(KEY_PLACE_MODE, PLACE_MODE_MOUSE_CLICK);
            // Place On only matters outside the "Default" place mode; the paint-on-target items
            // also need a target under the cursor.
            _placeOnItem.Enabled = !string.Equals(placeMode, PLACE_MODE_DEFAULT, StringComparison.OrdinalIgnoreCase);
            foreach (ToolStripMenuItem paintOnItem in _paintOnItems)
            {
                paintOnItem.Enabled = _dropTargets.Count > 0 && _placeOnItem.Enabled;
            }
            // Clone and Align apply only in MouseClick mode, not in MaxPaintSettings mode.
            _cloneItem.Enabled = string.Equals(placeMode, PLACE_MODE_MOUSE_CLICK, StringComparison.OrdinalIgnoreCase);
            _alignItem.Enabled = _cloneItem.Enabled;

            UpdateSubMenuCaption(_materialsItem);
            UpdateSubMenuCaption(_placeModeItem);
            // No place-mode radio is checked when the ini holds "Default" or an unknown value, so
            // the Default caption is shown instead of an empty one.
            if (string.IsNullOrEmpty(_placeModeItem.ShortcutKeyDisplayString))
            {
                _placeModeItem.ShortcutKeyDisplayString = Resources.Enum_NodePlaceMode_Default;
            }
            UpdateSubMenuCaption(_placeOnItem);
            UpdateSubMenuCaption(_cloneItem);
            UpdateSubMenuCaption(_alignItem);
            _overridePivotItem.ShortcutKeyDisplayString = _overridePivotToggle.Checked
                ? GetIniValue(KEY_ACTIVE_PIVOT_TITLE, "Bottom-Center")
                : Resources.Preferences_DropMenuOff;

            Configuration.PropertiesClass.MergeOptionsClass mergeOptions = Config.Properties.MergeOptions;
            // Counts active exclusions, for example hidden and custom expression on gives 2; the
            // count is shown only while exclude filters are applied.
            int excludeCount = (mergeOptions.ExcludeHidden ? 1 : 0) + (mergeOptions.ExcludeShapes ? 1 : 0) + (_customExcludeItem.Checked ? 1 : 0);
            _excludeItem.ShortcutKeyDisplayString = Config.MergeOptions.DropMenu.ApplyExcludeFilters
                ? string.Format(Resources.ModelDropMenu_ActiveCountFormat, excludeCount)
                : Resources.Preferences_DropMenuOff;
        }

        private static void UpdateSubMenuCaption(ToolStripMenuItem item)
        {
            RadioToolStripMenuItem selected = item.DropDownItems.OfType<RadioToolStripMenuItem>().FirstOrDefault(radio => radio.Checked);
            item.ShortcutKeyDisplayString = selected?.Text;
        }

        private ToolStripMenuItem AddAction(ToolStripItemCollection items, string text, Action action)
        {
            var item = new ToolStripMenuItem(text) { Tag = new MenuAction(action) };
            items.Add(item);
            return item;
        }

        private List<ToolStripMenuItem> AddTargetItems(ToolStripItemCollection items, string objectText, string groupText, ModelDropAction action, long iconId)
        {
            var created = new List<ToolStripMenuItem>();
            // With nothing under the cursor a single disabled entry keeps the menu layout stable
            // instead of leaving the row out.
            if (_dropTargets.Count == 0)
            {
                ToolStripMenuItem disabled = AddAction(items, objectText, null);
                disabled.Enabled = false;
                disabled.Image = GetIcon(iconId, IconColor);
                created.Add(disabled);
                return created;
            }

            // The first target is the object right at the cursor.
            ToolStripMenuItem objectItem = CreateTargetItem(objectText, action, _dropTargets[0], iconId);

            // Several groups share a single entry that opens a list of them.
            ToolStripMenuItem groupItem = null;
            List<DropTarget> groups = _dropTargets.Skip(1).ToList();
            // The first target is the node itself, so the remaining entries are group heads; one
            // head gets a plain item, several share a submenu whose value column shows the default
            // head or, failing that, the first.
            if (groups.Count == 1)
            {
                // One group only — no sub menu needed, the caption says which group it is.
                groupItem = CreateTargetItem(groupText, action, groups[0], iconId);
            }
            else if (groups.Count > 1)
            {
                // The default is the group the script marked as outermost closed head, the one a
                // drop would normally hit.
                DropTarget current = groups.FirstOrDefault(group => group.IsDefault) ?? groups[0];
                groupItem = new ValueMenuItem(groupText) { Image = GetIcon(iconId, IconColor), ShortcutKeyDisplayString = current.Caption };
                foreach (DropTarget group in groups)
                {
                    // Submenu entries pass icon 0, so they get no image, and they hide the value
                    // caption because their text is already the caption.
                    groupItem.DropDownItems.Add(CreateTargetItem(group.Caption, action, group, 0, false));
                }
            }

            // The group entry goes on top when one of the groups is the default target.
            bool groupOnTop = groupItem != null && groups.Any(group => group.IsDefault);
            if (groupOnTop)
            {
                created.Add(groupItem);
            }
            created.Add(objectItem);
            if (groupItem != null && !groupOnTop)
            {
                created.Add(groupItem);
            }

            foreach (ToolStripMenuItem createdItem in created)
            {
                items.Add(createdItem);
            }
            return created;
        }

        private ToolStripMenuItem CreateTargetItem(string text, ModelDropAction action, DropTarget target, long iconId, bool showCaption = true)
        {
            var item = new ToolStripMenuItem(text) { Tag = new MenuAction(() => Run(action, target.Handle)) };
            if (iconId != 0L)
            {
                item.Image = GetIcon(iconId, IconColor);
            }
            if (showCaption)
            {
                item.ShortcutKeyDisplayString = target.Caption;
            }
            item.MouseEnter += (s, e) =>
            {
                if (item.Enabled)
                {
                    FlashTarget(target.Handle);
                }
            };
            item.MouseLeave += (s, e) => _flashedHandle = 0;
            return item;
        }

        /// <summary>
        /// Menu step that reopens the menu with the session count the step returns.
        /// </summary>
        private ToolStripMenuItem AddStep(ToolStripItemCollection items, string text, ModelDropAction step)
        {
            // A step runs one method on the same files and then opens the menu again with the
            // session count it returns; if the step throws, the previous count is kept so the
            // session still stays paired with a menu.
            return AddAction(items, text, () =>
            {
                // Start from the current count so that a failed Run does not reopen with zero and
                // lose track of the paused session.
                int count = _sessionCount;
                try
                {
                    count = Run(step);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, $"[DropMenu] Step {step}");
                }
                Reopen(count);
            });
        }

        private ToolStripMenuItem AddToggle(ToolStripItemCollection items, string text, bool isChecked, Action<bool> onChanged)
        {
            var item = new ToolStripMenuItem(text) { CheckOnClick = true, Checked = isChecked };
            // CheckOnClick has already flipped Checked before Click fires, so the handler receives
            // the new value.
            item.Click += (s, e) => onChanged(item.Checked);
            items.Add(item);
            return item;
        }

        private RadioToolStripMenuItem AddRadio(ToolStripItemCollection items, string text, bool isChecked, Action onSelected)
        {
            var item = new RadioToolStripMenuItem(text) { Checked = isChecked };
            // Clicking the radio that is already checked does nothing, so settings are not written
            // again and no notification is raised.
            item.Click += (s, e) =>
            {
                if (item.Checked)
                {
                    return;
                }

                item.Checked = true;
                onSelected();
                UpdateStates();
            };
            items.Add(item);
            return item;
        }

        private void Menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Actions close the menu and run afterwards; other items keep it open.
            if (e.ClickedItem.Tag is MenuAction action)
            {
                _keepOpen = false;
                _afterClose = action.Action;
            }
            else
            {
                _keepOpen = true;
            }
        }

        private void Menu_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            // Only closes caused by a click are cancelled; clicking outside the menu or pressing
            // Escape still closes it.
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked && _keepOpen)
            {
                e.Cancel = true;
            }
        }

        private void Menu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Fields are copied into locals because the deferred lambda runs after this handler
            // returns, and a reopened menu is a new ModelDropMenu instance, so nothing here may
            // depend on later state.
            ContextMenuStripEx menu = _menu;
            Font boldFont = _boldFont;
            ToolTipAdvanced tooltip = _tooltip;
            Action action = _afterClose;
            _afterClose = null;

            // Without a chosen action a running session is released.
            if (action == null && _sessionCount > 0)
            {
                action = ReleaseSession;
            }

            // Once the list view is disposed BeginInvoke cannot be used, so resources are freed
            // right away and the pending action is dropped.
            if (_listView.IsDisposed)
            {
                // Images come from IconProvider and are cleared from every item, nested ones too,
                // before the menu is disposed, so disposing the menu does not reach them.
                ClearImages(menu.Items);
                menu.Dispose();
                boldFont?.Dispose();
                tooltip.Dispose();
                return;
            }

            // Deferred so the action runs after the menu is gone.
            _listView.BeginInvoke(new Action(() =>
            {
                ClearImages(menu.Items);
                menu.Dispose();
                boldFont?.Dispose();
                tooltip.Dispose();
                action?.Invoke();
            }));
        }

        private int Run(ModelDropAction action)
        {
            return Run(action, _nodeHandle);
        }

        private int Run(ModelDropAction action, ulong targetHandle)
        {
            return MaxScript.OnDragDropListItems(_listView, _dragData, _type, Target.ViewPort, targetHandle, _keys, _dropPoint, action);
        }

        private void Reopen(int sessionCount)
        {
            // Keep the drop location so the next action uses the same spot.
            Show(_listView, _dragData, _type, _dropPoint, _nodeHandle, _keys, sessionCount);
        }

        private void ReleaseSession()
        {
            if (_sessionCount > 0)
            {
                Run(ModelDropAction.ReleaseSession);
            }
        }

        private Configuration Config => _context.Config;

        private static bool IsMaxFile(string file)
        {
            return string.Equals(Path.GetExtension(file), ".max", StringComparison.OrdinalIgnoreCase);
        }

        private void OnMergeOptionsChanged()
        {
            RaiseNotification(NotificationKind.MergeOptions);
        }

        private void RaiseNotification(NotificationKind kind, string placeKey = null)
        {
            // Let the main panel resynchronize its controls with the changed settings.
            Notification?.Invoke(this, new NotificationEventArgs(_listView.Plugin, kind, placeKey));
        }

        // The node under the cursor followed by the closed group heads above it.
        private List<DropTarget> GetDropTargets()
        {
            var targets = new List<DropTarget>();
            // A zero handle means the drop did not land on a node, so no script is run.
            if (_nodeHandle == 0)
            {
                return targets;
            }
            try
            {
                // The script walks up from the node and prints one tab separated line per target:
                // handle, is-group flag, is-default flag and name. The first line is always the
                // node itself; group heads follow. It yields an empty string when the handle no
                // longer names a valid node.
                string script =
                    $"(local n = getAnimByHandle {_nodeHandle}; " +
                    $"if not isValidNode n then \"\" else " +
                    $"(local d = n; while isGroupMember d and not isOpenGroupMember d and isValidNode d.parent do d = d.parent; " +
                    $"local ss = stringStream \"\"; local t = n; local isFirst = true; " +
                    $"while isValidNode t do (if isFirst or isGroupHead t do format \"%\\t%\\t%\\t%\\n\" (getHandleByAnim t) (if isFirst then 0 else 1) (if t == d then 1 else 0) t.name to:ss; " +
                    $"isFirst = false; t = if isGroupMember t then t.parent else undefined); ss as string))";
                string output = MaxScript.OnExecuteMaxScript<string>(script, Plugin.Max);
                if (string.IsNullOrEmpty(output))
                {
                    return targets;
                }

                foreach (string line in output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // At most four fields are split off, so a node name that contains a tab stays
                    // whole in the last field instead of being cut up.
                    string[] parts = line.Split(new[] { '\t' }, 4);
                    // The handle is printed by the script and may carry a trailing 'L' or 'P'
                    // suffix, which is trimmed before parsing; lines that do not have four fields
                    // or a numeric handle are skipped.
                    if (parts.Length == 4 && ulong.TryParse(parts[0].TrimEnd('L', 'P'), out ulong handle))
                    {
                        // Field 1 is 1 for every line after the first, which are the group heads;
                        // field 2 is 1 for the outermost closed group head, which becomes the
                        // default target.
                        targets.Add(new DropTarget(handle, parts[3], parts[1] == "1", parts[2] == "1"));
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Warn($"[ModelDropMenu] GetDropTargets: {ex.Message}");
                // A failure partway through must not leave a half-filled list, so every target is
                // dropped and the menu behaves as if nothing lay under the cursor.
                targets.Clear();
            }
            return targets;
        }

        /// <summary>
        /// Highlights the hovered target in the scene, a group together with all its members.
        /// </summary>
        private void FlashTarget(ulong handle)
        {
            // Hover events fire repeatedly over the same item; remembering the last handle flashes
            // each target once until the pointer leaves, because MouseLeave resets it to zero.
            if (handle == 0 || handle == _flashedHandle)
            {
                return;
            }

            _flashedHandle = handle;
            try
            {
                // For a group head the nodes list is grown while it is walked, so children of
                // nested groups are collected too before everything is flashed together.
                string script =
                    $"(local n = getAnimByHandle {handle}; " +
                    $"if isValidNode n do (local nodes = #(n); " +
                    $"if isGroupHead n do (local i = 1; while i <= nodes.count do (for c in nodes[i].children do append nodes c; i += 1)); " +
                    $"flashNodes nodes))";
                MaxScript.OnExecuteMaxScript(script, Plugin.Max, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Warn($"[ModelDropMenu] FlashTarget: {ex.Message}");
            }
        }

        private static int GetSelectedNodesCount()
        {
            try
            {
                return ExplorerUtilities.GetSelectedNodesFromScene().Length;
            }
            catch (Exception ex)
            {
                Logging.Instance.Warn($"[ModelDropMenu] GetSelectedNodesCount: {ex.Message}");
                return 0;
            }
        }

        private string GetIniValue(string key, string defaultValue)
        {
            string value = Prinotix.Settings.IniSettings.GetIniSetting(_placeIniFile, PLACE_SECTION, key, "");
            // A blank or whitespace value counts as missing, so the caller's default applies.
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }

        private bool GetIniBool(string key)
        {
            bool value;
            // An unparsable value reads as false.
            return bool.TryParse(GetIniValue(key, bool.FalseString), out value) && value;
        }

        private void SetIniValue(string key, string value)
        {
            // Every ini write notifies the main panel with the changed key, so it can refresh the
            // matching control.
            Prinotix.Settings.IniSettings.SetIniSetting(_placeIniFile, PLACE_SECTION, key, value, false);
            RaiseNotification(NotificationKind.PlaceOption, key);
        }

        /// <summary>
        /// <see cref="ToolStripMenuItem"/> that draws a right aligned summary of the
        /// selected entry, like a VS Code preferences value column.
        /// </summary>
        private sealed class ValueMenuItem : ToolStripMenuItem
        {
            // Same rectangle ToolStripDropDownMenu draws its shortcut keys into (non-public).
            private static readonly PropertyInfo TextRectangleProperty = typeof(ToolStripDropDownMenu)
                .GetProperty("TextRectangle", BindingFlags.Instance | BindingFlags.NonPublic);

            public ValueMenuItem(string text) : base(text)
            {
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                string caption = ShortcutKeyDisplayString;
                // The value column is drawn only on submenu headers that have a caption; plain
                // actions keep their usual look.
                if (string.IsNullOrEmpty(caption) || !HasDropDownItems || Owner == null)
                {
                    return;
                }

                Color color = Enabled
                    ? (Selected ? Blend(ColorTheme.HighlightFore, Owner.BackColor, 0.75f) : Blend(ColorTheme.ForeColor, Owner.BackColor, 0.55f))
                    : ColorTheme.GetDisabledColor(ForeColor, BackColor);

                TextRenderer.DrawText(e.Graphics, caption, Font, GetValueRectangle(), color,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.Right | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            }

            /// <summary>Weak text over the item background.</summary>
            private static Color Blend(Color fore, Color back, float amount)
            {
                // Linear mix per channel; with amount 0.55, fore 200 and back 40 it gives 200*0.55
                // + 40*0.45 = 128. Alpha is left opaque.
                return Color.FromArgb(
                    (int)(fore.R * amount + back.R * (1f - amount)),
                    (int)(fore.G * amount + back.G * (1f - amount)),
                    (int)(fore.B * amount + back.B * (1f - amount)));
            }

            private Rectangle GetValueRectangle()
            {
                try
                {
                    // Private TextRectangle is read by reflection to line values up with where
                    // shortcut keys are drawn; if it is missing, fails or has no width, the
                    // rectangle below is used.
                    if (Owner is ToolStripDropDownMenu menu)
                    {
                        object rectangle = TextRectangleProperty?.GetValue(menu);
                        if (rectangle is Rectangle textRectangle && textRectangle.Width > 0)
                        {
                            return new Rectangle(textRectangle.X, 0, textRectangle.Width, Height);
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Leaves room for the submenu arrow, scaled for the DPI.
                int margin = (int)(24 * Owner.DeviceDpi / 96f);
                return new Rectangle(0, 0, Math.Max(0, Width - margin), Height);
            }
        }

        private sealed class MenuAction
        {
            public MenuAction(Action action)
            {
                Action = action;
            }

            public Action Action { get; }
        }

        private sealed class DropTarget
        {
            public DropTarget(ulong handle, string name, bool isGroup, bool isDefault)
            {
                Handle = handle;
                Name = name;
                IsGroup = isGroup;
                IsDefault = isDefault;
            }

            public ulong Handle { get; }

            public string Name { get; }

            public bool IsGroup { get; }

            public bool IsDefault { get; }

            public string Caption => IsGroup ? "[" + Name + "]" : Name;
        }
    }
}
