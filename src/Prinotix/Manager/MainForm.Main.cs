using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Controls.ToolMenuStrip;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Thumbnail;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Manager.Shell;
using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager;

/// <summary>
/// The main window's start (PluginContext, AssetCategory tabs, header menu, file list, events) and its
/// handlers of the host's requests, the shell menu, renders and smart categories.
/// </summary>
public sealed partial class MainForm
{
    /// <summary>
    /// The host creates the window with the plug-in's number (Product.Plugin); the window then
    /// hides instead of closing until the host shuts down.
    /// </summary>
    public MainForm(int plugin) : base((Plugin)plugin)
    {
        _loadedScripts = new List<string>();
        processedlistItems = new List<ListViewItem>();
        _pendingDataRows = new List<System.Data.DataRow>();
        _debounceLock = new object();
        _searchBatchLock = new object();
        aitypes = new[] { VelroRen.Core.Types.DirectoryType.AiFavorites, VelroRen.Core.Types.DirectoryType.AiMaterialFavorites,
            VelroRen.Core.Types.DirectoryType.AiKeyWord, VelroRen.Core.Types.DirectoryType.AiStyles };
        _lastClassifyFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        _demoOffer = new Forms.DemoOffer();
        unverifiedFiles = new Prinotix.Classes.Extensions.ThreadSafeList<string>();
        itemsPortion = new Prinotix.Classes.Extensions.ThreadSafeList<object>();
        _waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        _waitHandleImage = new EventWaitHandle(false, EventResetMode.ManualReset);
        resetFiltersLabel = ListMessageLabel(Localization.Properties.Resources.InitControls_ResetFilters, true);
        nothingFoundLabel = ListMessageLabel(Localization.Properties.Resources.InitControls_NothingFound, false);
        archiveProblemLabel = ListMessageLabel(string.Empty, false);
        FormHide = true;
        CheckSettings();
        // The plug-in's MAXScript goes to 3ds Max through its MAXScript interface; the panels built
        // below already ask the host (its renderers).
        MaxScript.ExecuteMaxScript -= MaxScript_ExecuteMaxScript;
        MaxScript.ExecuteMaxScript += MaxScript_ExecuteMaxScript;
        InitializeComponent();
        // In the designer the form stops after building its controls, so no database, logging
        // or tracking is set up.
        if (CustomControls.IsInDesignMode())
        {
            _PanelSwichTab.SelectedTab = _Tab3DExplorer;
            return;
        }

        InitHeaderMenu();

        AssetUtility = new Assets.Tracking.Utility(AssetFilesList);
        _shelltMenu = new Shell.ShellContextMenu { AllowRename = true };
        Load += MainForm_Load;
        Shown += MainForm_Shown;

        _programmName = Product.GetFullName(Plugin, GetVersion(), false);
        DisplayTitle = false;
        TitleFont = new Font(Font.FontFamily, 9f);
        Text = _programmName;
        Logging.Instance.Info("Start " + _programmName);
        try
        {
            // Looking up the main module can throw, for example when access is denied. That only
            // loses the log lines.
            var path = Process.GetCurrentProcess().MainModule.FileName;
            Logging.Instance.Info($"MainModule: {path}");
            Logging.Instance.Info($"Version: {FileVersionInfo.GetVersionInfo(path).ProductVersion}");
        }
        catch
        {
        }

        Logging.Instance.Info($"OS: {Environment.OSVersion}");
        CreateDataBase();
        // Changes other clients make to a shared (MySQL) catalogue, and the AI indexer's new categories,
        // reach the window through the catalogue's listener.
        if (PluginContext.DataBase != null)
            PluginContext.DataBase.DataBaseChanged += DataBase_DataBaseChanged;
        if (PluginContext.DataBase?.DbListener != null)
            PluginContext.DataBase.DbListener.AiCategoriesChanged += DbListener_AiCategoriesChanged;
        Initialize();
        // The icon back end: the product's default icons, the menus' icons, the icon index that the smart-category
        // dialog and the palette ask, and the scanner that gives the catalogue's icons their embeddings. SQLite attaches
        // the default icons' file by the full path, which Mono's path mapping gives the platform's separator.
        var defaultIcons = Path.GetFullPath(AssetPath.Combine(Prinotix.Shared.PluginPaths.DefaultIconsPath, "defaultIcons.db"));
        TreeNodesData.ColorProvider.ImportDefaultIcons(defaultIcons);
        MenuIconCache.Initialize(TreeNodesData.ColorProvider);
        IconAiIndex.Initialize(() => TreeNodesData?.ColorProvider,
            (text, userQuery) => QueryAiText(text, null, out _, userQuery)?.Embedding);
        IconEmbeddingScanner.Start(() => TreeNodesData?.ColorProvider, defaultIcons);
        foreach (var label in new[] { resetFiltersLabel, nothingFoundLabel, archiveProblemLabel })
            ExplorerFilesList?.Controls.Add(label);
        resetFiltersLabel.Click += (sender, e) => ClearFilters();
    }

    /// <summary>
    /// A message the list shows over its empty area (nothing found, reset the filters, an archive that cannot be
    /// read); a link when it can be clicked. Hidden until the list needs it.
    /// </summary>
    private static Prinotix.Forms.Label ListMessageLabel(string text, bool link) => new Prinotix.Forms.Label
    {
        Text = text,
        AutoSize = true,
        Visible = false,
        Location = new Point(24, 48),
        Underline = link,
        Cursor = link ? Cursors.Hand : Cursors.Default,
        ForeColor = link ? Prinotix.Forms.VisualStyles.ColorTheme.GetLinkColor() : Prinotix.Forms.VisualStyles.ColorTheme.ForeColor,
    };

    /// <summary>
    /// The window's header menu: File (the shown list's menu, set when the list changes), Tools, Customize and Help.
    /// </summary>
    private void InitHeaderMenu()
    {
        fileHeaderItem = new HeaderMenuItem(Localization.Properties.Resources.MainForm_File, null);
        toolsHeaderItem = new HeaderMenuItem(Localization.Properties.Resources.Common_Tools, toolsContextMenu.Menu);
        customizeHeaderItem = new HeaderMenuItem(Localization.Properties.Resources.BatchRelink_Customize, customizeContextMenu.Menu);
        helpHeaderItem = new HeaderMenuItem(Localization.Properties.Resources.Common_Help, Menu_Item_Help);
        HeaderMenu.AddItems(new[] { fileHeaderItem, toolsHeaderItem, customizeHeaderItem, helpHeaderItem });
    }

    /// <summary>
    /// Builds each category tab's tree (tab i holds the AssetCategory in its Tag) with the shared
    /// tree menus, and the material tree's menu. Runs once.
    /// </summary>
    private void InitCategoryInfo()
    {
        if (_categoryInfo != null)
            return;
        _categoryInfo = new Dictionary<AssetCategory, CategoryInfo>();

        var treeMenu = new TreeViewMenu();
        var catTreeMenu = new CategoryTreeViewMenu();
        for (var i = 0; i < _CategoryTabs.TabPages.Count; i++)
        {
            InitTreeView(i, (AssetCategory)_CategoryTabs.TabPages[i].Tag, treeMenu, catTreeMenu);
        }

        // The shared tree menus get their commands once, on the first tab's trees.
        var first = _categoryInfo[(AssetCategory)_CategoryTabs.TabPages[0].Tag];
        InitMenu(treeMenu, first.TreeView);
        InitMenu(catTreeMenu, first.CatTreeView);

        new MaterialTreeViewMenu().AddMenuCommands(Plugin, ExplorerPanel.MaterialTree);
    }

    private void InitializeExplorerFilesList()
    {
        if (ExplorerFilesList == null)
            return;

        ExplorerFilesList.AfterLabelEdit += ExplorerFilesList_AfterLabelEdit;
        ExplorerFilesList.KeyUp += ControlKeyUp;
        ExplorerFilesList.MouseWheel += ListView_MouseWheel;
        ExplorerFilesList.ColumnClick += ListViewColumnClick;
        ExplorerFilesList.BeforeNavigate += ExplorerFilesListBeforeNavigate;
        ExplorerFilesList.NavigationComplete += OnNavigationComplete;
        ExplorerFilesList.MouseDoubleClick += ExplorerFilesList_MouseDoubleClick;
        ExplorerFilesList.ItemsSelectionCompleted += ListView_SelectionComplete;
        ExplorerFilesList.ItemMouseHover += ListView_ItemMouseHover;
        ExplorerFilesList.ItemSubcontrolClick += ListView_ItemSubcontrolClick;
        ExplorerFilesList.BeforeSortItems += ExplorerFilesList_BeforeSortItems;
        ExplorerFilesList.ItemsChanged += ListView_ItemsChanged;
        ExplorerFilesList.ItemChanged += ListView_ItemChanged;
        ExplorerFilesList.CacheStart += ListView_CacheStart;
        ExplorerFilesList.CacheComplete += ListView_CacheComplete;
        ExplorerFilesList.InitItemControls += ListView_InitItemControls;
        ExplorerFilesList.StatusMessageChanged += ExplorerFilesList_StatusMessageChanged;
        Prinotix.Shared.AssetAI.SendArgumentsFailed += AssetAI_SendArgumentsFailed;
        ExplorerFilesList.AllowDrop = true;
        ExplorerFilesList.DragOver += ExplorerFilesList_DragOver;
        ExplorerFilesList.DragDrop += ExplorerFilesList_DragDrop;
        ExplorerFilesList.DragLeave += ExplorerFilesList_DragLeave;
        ExplorerFilesList.DragToTargetItem += ExplorerFilesList_DragToTargetItem;
        ExplorerFilesList.ItemControlDraw += ExplorerFilesList_ItemControlDraw;
        ExplorerFilesList.LockedItemAccessed += ExplorerFilesList_LockedItemAccessed;
        DragDropHandler.HandleDropEvent += DragDropHandler_HandleDropEvent;
        MaterialPreviewUpscaleHook.PreviewNeedsUpscale += MaterialPreviewUpscaleHook_PreviewNeedsUpscale;
        MaxScript.RenderPreview += MaxScript_RenderPreview;
        MaxScript.DragDropMaterialsItems += MaxScript_DragDropMaterialsItems;
        MaxScript.CreateTexture += MaxScript_CreateTexture;
        MaxScript.ReclassifyFiles += MaxScript_ReclassifyFiles;
        MaxScript.RenderMaterialPreview += MaxScript_RenderMaterialPreview;
        // The scene commands and the gallery's database hooks (OnHandleDestroyed removes them).
        MaxScript.MergeModels += MaxScript_MergeModels;
        MaxScript.DragDropItems += MaxScript_DragDropItems;
        MaxScript.ReplaceSelection += MaxScript_ReplaceSelection;
        MaxScript.AddToGalleryDatabase += MaxScript_AddToDatabase;
        MaxScript.AddItemsToGalleryDatabase += MaxScript_AddMaterialsToDatabase;
        MaxScript.SortGalleryDatabase += MaxScript_SortGalleryDatabase;
        // The material requests (MainForm.Main.Materials.cs); the materials cache answers for the libraries' items.
        _materialsCache ??= new MaterialsCache(ExplorerFilesList, PluginContext);
        MaxScript.FillMaterialTree += MaxScript_FillMaterialTree;
        MaxScript.GetMaterialsUsedMaps += MaxScript_GetMaterialsUsedMaps;
        MaxScript.SetTexturePath += MaxScript_SetTexturePath;
        MaxScript.MaterialAttribute += MaxScript_MaterialAttribute;
        MaxScript.OpeninMaterialMapBrowser += MaxScript_OpeninMaterialMapBrowser;
        MaxScript.PasteMaterials += MaxScript_PasteMaterials;
        MaxScript.MaterialsOperation += MaxScript_MaterialsOperation;
        MaxScript.MaxScriptCommand += MaxScript_MaterialCommand;
        // The scene's requests: export, xref, asset tracking, render and the other scene commands (MainForm.Main.Scene.cs).
        MaxScript.MaxScriptCommand += MaxScript_MaxScriptCommand;
        MaxScript.AtsOpsCommand += MaxScript_AtsOpsCommand;
        MaxScript.UtilityCommand += MaxScript_UtilityCommand;
        MaxScript.ExportModels += MaxScript_ExportModels;
        MaxScript.GetAssetItems += MaxScript_GetAssetItems;
        MaxScript.RelinkAssetItems += MaxScript_RelinkAssetItems;
        MaxScript.SelectDependencyObjects += MaxScript_SelectDependencyObjects;
        MaxScript.AssignWebFile += MaxScript_AssignWebFile;
        MaxScript.BeforeRender += MaxScript_BeforeRender;
        MaxScript.StartRender += MaxScript_StartRender;
        MaxScript.AfterRender += MaxScript_AfterRender;
        MaxScript.BeforeRenderRelink += MaxScript_BeforeRender;
        MaxScript.StartBatchRender += MaxScript_StartRender;
        MaxScript.AfterRenderRelink += MaxScript_AfterRender;
        AssetUtility.SceneRefresh += AssetUtility_SceneRefresh;
        AssetTabPageChanged += MainForm_AssetTabPageChanged;
        AssetFilesList.OnFilterItems += AssetFilesList_OnFilterItems;
        Forms.PreferencesForm.BeforePreferencesOpen += PreferencesForm_BeforePreferencesOpen;
        Forms.PreferencesForm.AfterPreferencesClose += PreferencesForm_AfterPreferencesClose;
        ExplorerFilesList.DisplayDescription = true;
        // The list follows what other programs change in the shown folder (Command_RunCommand stops it meanwhile).
        shellWather ??= new ShellWatcher(ExplorerFilesList, this);
    }

    private void MainForm_Load(object sender, EventArgs e)
    {
        // Runs the page-change handler once for the page restored from the settings.
        PanelSwichTab_SelectedPageChanged(_PanelSwichTab, new TabControlEventArgs(_PanelSwichTab.SelectedTab, _PanelSwichTab.SelectedIndex, TabControlAction.Selected));
    }

    private void MainForm_Shown(object sender, EventArgs e)
    {
        InitEvents();
        InitContextMenus();
        // The customizable shortcuts as the user left them (kept in Shortcuts.xml when the window closed).
        foreach (var shortcut in new SystemShortcuts(PluginContext.Paths.Settings).GetShortcuts())
            CommandManager.UpdateShortcut(shortcut);
        CurrentList?.FitColumns(false);
        Activate();
    }

    /// <summary>
    /// The window's own events, wired once it is shown (Load runs the page handler itself): the switches of
    /// its tabs, showing and hiding, the sort menu, the help menu, the explorer's splitter.
    /// </summary>
    private void InitEvents()
    {
        foreach (var tabs in new TabControl[] { _PanelSwichTab, _CategoryTabs })
            tabs.Selecting += TabControl_Selecting;
        _PanelSwichTab.Selected += PanelSwichTab_SelectedPageChanged;
        _PanelSwichTab.Deselecting += PanelSwichTab_SelectedPageChanging;
        _CategoryTabs.Selected += CategoryTabs_SelectedPageChanged;
        _CategoryTabs.Deselecting += CategoryTabs_SelectedPageChanging;
        VisibleChanged += MainForm_VisibleChanged;
        SortItemsButton.DropDownOpening += SortItemsButton_DropDownOpening;
        SortItemsButton.DropDownItemClicked += SortItemsButton_DropDownItemClicked;
        Menu_Item_Help.ItemClicked += Menu_Item_Help_DropDownItemClicked;
        Explorer3dSplit.SplitterMoved += splitContainer_SplitterMoved;
    }

    /// <summary>
    /// The host is shutting down: the window closes for good instead of hiding.
    /// </summary>
    private void MaxNotifications_ShutDownCallback(object sender, EventArgs e)
    {
        Visible = false;
        FormHide = false;
        Close();
    }

    private void Animator_UpdateFrame(object sender, Prinotix.Forms.ImageAnimator.ImageAnimatorEventArgs e)
    {
        if (Disposing || IsDisposed)
            return;

        // Frames are drawn only in non-Details views for an item still in the explorer list, and
        // only while it is on screen.
        if ((sender as Prinotix.Forms.ImageAnimator)?.Target is ListItemBase item && item.ListView != null && ExplorerFilesList != null &&
            ExplorerFilesList.View != ListViewType.Details && ExplorerFilesList.Items.Contains(item) &&
            ExplorerFilesList.ClientRectangle.IntersectsWith(item.Bounds))
        {
            item.Thumbnail = new Bitmap(e.Image);
            item.Invalidate(true);
        }
    }

    /// <summary>
    /// Renders a material's preview in 3ds Max (after 3ds Max 2012) for the list that asks for it.
    /// </summary>
    private void MaxScript_RenderMaterialPreview(object sender, Prinotix.Thumbnail.Render.RenderEventArgs<object> e)
    {
        if (MaxScript.MaxVersion <= 2012 || !(e.Item?.Item is MaterialListItem item) || item.MaterialInfo == null)
            return;
        e.Image = ExplorerPanel.RenderMaterial?.Render(item.MaterialInfo, e.Item.RenderSize);
        e.ThumbFlag = e.Image == null ? ThumbFlag.Error : ThumbFlag.Rendered;
    }

    /// <summary>
    /// Carries out what was chosen in the shell's menu on a tree node (e.Parent is the current
    /// tree) or on the list's items, through the command each list or tree registers.
    /// </summary>
    private void ExecuteShellCommand(ExplorerMenu.ExplorerMenuEventArgs e, ShellTreeNode treeNode, ContextMenuResult menuResult)
    {
        var onTree = CurrentTreeView != null && e.Parent.Equals(CurrentTreeView);
        AbstractCommand command = null;
        switch (menuResult)
        {
            case ContextMenuResult.Rename:
                command = CommandManager.GetCommand(Plugin, onTree ? CommandNames.RenameNode : CommandNames.Rename);
                break;
            case ContextMenuResult.Copy:
                command = CommandManager.GetCommand(Plugin, onTree ? CommandNames.Copy : CommandNames.EditCommands_CopyCommand);
                break;
            case ContextMenuResult.Cut:
                command = CommandManager.GetCommand(Plugin, onTree ? CommandNames.Cut : CommandNames.EditCommands_CutCommand);
                break;
            case ContextMenuResult.Paste:
                command = CommandManager.GetCommand(Plugin, onTree ? CommandNames.Paste : CommandNames.EditCommands_PasteCommand);
                break;
            case ContextMenuResult.Delete:
                command = CommandManager.GetCommand(Plugin, onTree ? CommandNames.DeleteAsset : CommandNames.DeleteFromDrive);
                break;
            // Refresh gives the shell a moment to finish, then drops tree nodes and list items
            // whose paths no longer exist.
            case ContextMenuResult.Refresh:
                Thread.Sleep(250);
                if (onTree)
                {
                    if (treeNode?.NodeShell == null || Directory.Exists(treeNode.NodeShell.ParsingName))
                        break;
                    if (treeNode.PrevNode != null && treeNode.Equals(CurrentTreeView.SelectedNode))
                        CurrentTreeView.SelectedNode = treeNode.PrevNode;
                    foreach (var info in CategoryInfoDictionary.Values.Where(info => info.IsInitialized))
                    {
                        foreach (var node in info.TreeView.Nodes.Find(treeNode.NodeShell.ParsingName, true))
                            node.Remove();
                    }
                }
                else
                {
                    var gone = CurrentList.SelectedIndices.Cast<int>()
                        .Select(index => CurrentList.Items[index] as ListItemBase)
                        .Where(item => item != null && (item.Shell == null || !File.Exists(item.Shell.ParsingName)))
                        .ToList();
                    foreach (var item in gone)
                    {
                        CurrentList.SelectedIndices.Remove(item.Index);
                        item.Remove();
                    }
                }
                break;
        }

        command?.Execute();
    }

    /// <summary>
    /// The badges of a list item, built the first time the list asks for them: the colour label, the
    /// favourite star, and the gallery, category and comment marks, each shown once its data says so.
    /// Material items and the small-icon view get none.
    /// </summary>
    private void ListView_InitItemControls(object sender, ItemControlEventArgs e)
    {
        if (e.Item is not ListItemBase listItem || listItem is MaterialListItem || listItem.ItemControls.Count > 0
            || (sender as ListViewBase)?.View == ListViewType.SmallIcon)
            return;

        void Add(Image image, Image checkedImage, ItemControlType type, AnchorStyles anchor, bool visible = false) =>
            listItem.ItemControls.Add(new ListItemControl(image, checkedImage, type, false) { Anchor = anchor, Visible = visible });

        Add(Prinotix.Resources.ImageResources.color_label_default_small, null, ItemControlType.OverLay1, AnchorStyles.Top | AnchorStyles.Left);
        Add(Prinotix.Resources.ImageResources.star_active, Prinotix.Resources.ImageResources.star_white, ItemControlType.InFavorities,
            AnchorStyles.Bottom | AnchorStyles.Right);
        Add(Prinotix.Resources.ImageResources.gallery, null, ItemControlType.HasThumbnail, AnchorStyles.Top | AnchorStyles.Right);
        Add(Prinotix.Resources.ImageResources.category, null, ItemControlType.HasCategory, AnchorStyles.Bottom | AnchorStyles.Left);
        Add(Prinotix.Resources.ImageResources.description, null, ItemControlType.HasComment, AnchorStyles.Bottom | AnchorStyles.Right);
    }

    /// <summary>
    /// The lists of one row of SetGalleryNewSorting's query: the previews' file data ids (returned)
    /// and their gallery rows' ids (<paramref name="previewIds"/>), in the same order.
    /// </summary>
    private static List<long> SplitIntList(System.Data.DataRow row, out List<long> previewIds)
    {
        static List<long> Split(object value) => Convert.ToString(value ?? string.Empty)
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
        previewIds = Split(row[VelroRen.Core.Types.Column.ID.ToString()]);
        return Split(row[VelroRen.Core.Types.Column.FileDataId.ToString()]);
    }

    /// <summary>
    /// Runs a MAXScript statement in 3ds Max; a query's answer is read as the type the caller asked for.
    /// </summary>
    private static void MaxScript_ExecuteMaxScript(object sender, EventArgs e)
    {
        switch (e)
        {
            case ExecuteMaxScriptEventArgs<bool> query:
                query.Result = ManagedServices.MaxscriptSDK.ExecuteBooleanMaxscriptQuery(query.Script);
                break;
            case ExecuteMaxScriptEventArgs<int> query:
                query.Result = ManagedServices.MaxscriptSDK.ExecuteIntMaxscriptQuery(query.Script);
                break;
            case ExecuteMaxScriptEventArgs<float> query:
                query.Result = ManagedServices.MaxscriptSDK.ExecuteFloatMaxscriptQuery(query.Script);
                break;
            case ExecuteMaxScriptEventArgs<string> query:
                query.Result = ManagedServices.MaxscriptSDK.ExecuteStringMaxscriptQuery(query.Script);
                break;
            case ExecuteMaxScriptEventArgs<string[]> query:
                // An array the host gives (such as its map folders) comes from its answers; else an empty one.
                ManagedServices.MaxscriptSDK.ExecuteMaxscriptCommand(query.Script);
                query.Result = ManagedServices.MaxscriptSDK.Answers.TryGetValue(query.Script, out var answer) && answer is string[] values ? values : new string[0];
                break;
            case ExecuteMaxScriptEventArgs<ulong[]> query:
                // Handles (such as the selected objects'): the numbers of the array the host answers.
                query.Result = (ManagedServices.MaxscriptSDK.ExecuteMaxscriptQuery(query.Script) as System.Collections.IEnumerable)?.Cast<object>()
                    .Select(handle => Convert.ToUInt64(handle, System.Globalization.CultureInfo.InvariantCulture)).ToArray() ?? new ulong[0];
                break;
            case ExecuteMaxScriptEventArgs<object> query when query.HasResult:
                query.Result = ManagedServices.MaxscriptSDK.ExecuteMaxscriptQuery(query.Script);
                break;
            case ExecuteMaxScriptEventArgs<object> command:
                ManagedServices.MaxscriptSDK.ExecuteMaxscriptCommand(command.Script);
                break;
        }
    }

    /// <summary>
    /// Merges the files into the scene: a scene file with its objects selected and its materials that
    /// clash with the scene's handled as the merge options say (or with 3ds Max's merge dialog when asked),
    /// any other model through its importer.
    /// </summary>
    private void MaxScript_MergeModels(object sender, ListPathEventArgs e) => MergeFiles(e.Files ?? new[] { e.File }, e.Value);

    /// <summary>Files dropped on the scene are merged into it.</summary>
    private void MaxScript_DragDropItems(object sender, DragDropItemsEventArgs e)
    {
        var files = e.Files is { Length: > 0 } ? e.Files : e.DragData?.ListItems?.Select(item => item.Name).ToArray();
        if (e.DropAction == ModelDropAction.MergeXRefScene) MergeXrefScenes(files ?? Array.Empty<string>());
        if (!e.MergeIntoScene && !e.PlaceInViewport) return;
        MergeFiles(files ?? Array.Empty<string>(), false);
    }

    /// <summary>
    /// Each selected object of the scene is replaced by an instance of the model, placed where the
    /// object was; the objects and the merged model are deleted afterwards.
    /// </summary>
    private void MaxScript_ReplaceSelection(object sender, ListPathEventArgs e)
    {
        string file = e.File;
        if (string.IsNullOrWhiteSpace(file)) return;
        MaxScript.OnExecuteMaxScript("(local old = selection as array; if old.count > 0 do (" +
                                     $"{MergeStatement(file, false)}; local merged = selection as array; " +
                                     "for o in old do (local copies; maxOps.cloneNodes merged cloneType:#instance newNodes:&copies; " +
                                     "for c in copies where c.parent == undefined do c.pos = o.pos); delete merged; delete old))", Plugin);
    }

    private void MergeFiles(IEnumerable<string> files, bool prompt)
    {
        foreach (string file in files)
        {
            if (!string.IsNullOrWhiteSpace(file)) MaxScript.OnExecuteMaxScript(MergeStatement(file, prompt), Plugin);
        }
    }

    private string MergeStatement(string file, bool prompt)
    {
        string materials = PluginContext.Config.MergeOptions.MaterialMerge switch
        {
            MaterialMerge.UseSceneMaterial => "#useSceneMtlDups",
            MaterialMerge.UseMergedMaterial or MaterialMerge.KeepName => "#useMergedMtlDups",
            MaterialMerge.AutoRename => "#renameMtlDups",
            _ => "#promptMtlDups"
        };
        string path = file.Replace("\\", "\\\\").Replace("\"", "\\\"");
        return Path.GetExtension(file).Equals(".max", StringComparison.OrdinalIgnoreCase)
            ? prompt ? $"mergeMAXFile \"{path}\" #prompt" : $"mergeMAXFile \"{path}\" #select #mergeDups {materials}"
            : $"importFile \"{path}\" #noPrompt";
    }

    /// <summary>This plug-in's settings are saved before its preferences window reads them.</summary>
    private void PreferencesForm_BeforePreferencesOpen(object sender, EventArgs e)
    {
        if ((sender as Forms.PreferencesForm)?.ParentPlugin == Plugin)
            PluginContext.Config.Save();
    }

    /// <summary>
    /// After this plug-in's preferences window: a reset closes the window (the settings start anew
    /// with it), another catalogue is opened.
    /// </summary>
    private void PreferencesForm_AfterPreferencesClose(object sender, EventArgs e)
    {
        if (!(sender is Forms.PreferencesForm form) || form.ParentPlugin != Plugin)
            return;
        if (form.ResetSettings)
            Close();
        else if (form.DatabaseChanged)
            CreateDataBase();
    }

    /// <summary>The item's badges, built now (filters that read them need them before the list draws the item).</summary>
    private void InitItemControls(ListItemBase item, Prinotix.Manager.AssetData.ItemData data = null) =>
        ListView_InitItemControls(item.ListView, new ItemControlEventArgs(item, null));

    /// <summary>A rendered frame of the model being played is shown as its item's picture.</summary>
    private void Render3D_RenderFrame(object sender, Prinotix.Drawing.RenderFrameEventArgs e)
    {
        if (e.Image == null) return;
        var frame = new Bitmap(e.Image);
        this.InvokeIfNeeded(() =>
        {
            if (renderItem?.Parent is ListItemBase item && item.ListView != null)
            {
                item.Thumbnail = frame;
                item.Invalidate(true);
            }
        });
    }

    /// <summary>The catalogue's data of the selected items is read again (after their categories, tags or label changed).</summary>
    private void RefreshSelectedItemsData()
    {
        var items = CurrentList?.SelectedShellItems;
        if (items == null || items.Count == 0) return;
        foreach (var item in items) item.ResetItemData();
        var fetched = ItemDataLoader.FetchItemDataParallel(items, PluginContext.DataBase, () => IsClosing);
        ItemDataLoader.ApplyItemData(items, fetched, () => IsClosing);
        CurrentList.Invalidate();
    }

    /// <summary>The category tree's list of recently used assets is read again, and the list too when it shows it.</summary>
    internal override void RefreshRecentNode(TreeviewAsset catTreeView)
    {
        var recent = catTreeView?.Nodes.OfType<RecentAssets>().FirstOrDefault();
        if (recent == null) return;
        recent.UpdateNodes(true);
        if (ExplorerFilesList?.CurrentNode == recent) RefreshFolder(false, false);
    }

    /// <summary>
    /// The search in the box, with its flags, becomes a smart category of the category tree: SmartCategoryForm
    /// gives it its name, parent category and icon.
    /// </summary>
    internal override void SaveSearchAsSmartCategory(string text)
    {
        var tree = CurrentCategoryInfo?.CatTreeView;
        if (tree == null || string.IsNullOrWhiteSpace(text)) return;
        using var form = new Controls.SmartCategories.SmartCategoryForm(tree, CreateSearchRequestFromSettings(text),
            (query, language) => QueryAiText(query, language, out _), TreeNodesData?.ColorProvider);
        if (form.ShowDialog(this) != DialogResult.OK) return;
        var parent = form.ParentDbIndex > 0 ? tree.FindNode(form.ParentDbIndex) : null;
        var siblings = parent?.Nodes ?? tree.Nodes;
        var request = form.Request;
        long? id = PluginContext.DataBase.GetDbService().AddSmartCategory(form.CategoryName, parent?.DbIndex, siblings.Count,
            Prinotix.Manager.Settings.TreeDataBase.ConvertToDbCategory(tree.Type), request.ToJson());
        if (id == null) return;
        var node = new SmartCategory(form.CategoryName) { DbIndex = id.Value, Query = request };
        siblings.Add(node);
        if (form.IconId > 0)
        {
            node.ImageKey = node.SelectedImageKey = form.IconId.ToString();
            TreeNodesData.AddUpdate(node, form.IconId);
            TreeNodesData.UpdateChildNodesOf(new ShellTreeNode[] { node });
        }
        tree.SelectedNode = node;
    }

    /// <summary>
    /// SmartCategoryEditForm changes the smart category's search; while it is open the list shows what the edited
    /// search finds, and afterwards what the category's search finds.
    /// </summary>
    internal override void EditSmartCategory(SmartCategory node)
    {
        var saved = node == null ? null : LoadSmartCategoryQuery(node);
        if (saved == null) return;
        using var form = new Controls.SmartCategories.SmartCategoryEditForm(saved, CanUseAiTextSearch(), PluginContext,
            (query, language) => QueryAiText(query, language, out _));
        form.PreviewRequested += (sender, request) => StartSearch(request.ForSmartCategoryRun());
        var result = form.ShowDialog(this);
        if (result == DialogResult.OK && PluginContext.DataBase.GetDbService().SetSmartCategoryQuery(node.DbIndex, form.Request.ToJson()))
            node.Query = form.Request;
        if (result != DialogResult.OK && !form.PreviewStarted) return;
        if (ExplorerFilesList?.CurrentNode == node)
            StartSmartCategorySearch(node);
        else
            RefreshFolder(true);
    }

    /// <summary>Whether one of the two folders holds the other, or they are the same folder.</summary>
    private static bool OverlapsPath(ShellTreeNode first, ShellTreeNode second)
    {
        string a = first?.NodeShell?.ParsingName, b = second?.NodeShell?.ParsingName;
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return false;
        a = a.TrimEnd('\\', '/') + "\\";
        b = b.TrimEnd('\\', '/') + "\\";
        return a.StartsWith(b, StringComparison.OrdinalIgnoreCase) || b.StartsWith(a, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The list's messages go to the status bar.</summary>
    private void ExplorerFilesList_StatusMessageChanged(object sender, string message) =>
        this.InvokeIfNeeded(() => StatusDataPanel?.SetStatusText(message));

    /// <summary>A request the AI indexer could not be sent shows in the status bar.</summary>
    private void AssetAI_SendArgumentsFailed(string message)
    {
        Logging.Instance.Warn(message);
        this.InvokeIfNeeded(() => StatusDataPanel?.SetStatusText(message));
    }

    /// <summary>
    /// The assets 3ds Max misses are looked up by file name in the catalogue; the paths found there are
    /// handed back (MaxScript keeps the ones that exist).
    /// </summary>
    private void MaxScript_SearchDataBaseAssets(object sender, SearchDataBaseAssetsEventArgs e)
    {
        var connector = PluginContext.DataBase?.GetDbService()?.DbConnector;
        if (connector == null) return;
        var found = new List<string>();
        foreach (string asset in e.SearchAssets)
        {
            string name = AssetPath.GetFileName(asset);
            if (string.IsNullOrEmpty(name)) continue;
            var parameters = new List<System.Data.Common.DbParameter> { connector.GetDbParameter("@name", "%" + name) };
            using var table = connector.GetTable(
                $"SELECT {VelroRen.Core.Types.Column.Path} FROM {VelroRen.Core.Types.Tables.filedata} WHERE {VelroRen.Core.Types.Column.Path} LIKE @name", parameters);
            string path = table?.Rows.Cast<System.Data.DataRow>().Select(row => row[0] as string)
                .FirstOrDefault(candidate => string.Equals(AssetPath.GetFileName(candidate), name, StringComparison.OrdinalIgnoreCase));
            if (path != null) found.Add(path);
        }
        e.ResolvedAssets = found.ToArray();
    }

    /// <summary>The text of the running search (the field the search box sets).</summary>
    private string SearchText => _searchText;

    /// <summary>Whether a search is running (the flag the search sets when it starts).</summary>
    private bool IsSearching
    {
        get => _isSearchProcessing;
        set => _isSearchProcessing = value;
    }

    /// <summary>Set while the search's results are being filtered.</summary>
    private bool IsApplyingFilters;
}
