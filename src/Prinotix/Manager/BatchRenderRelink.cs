/*
 * A WinForms window that sets up batch relink, collect and render options for a plug-in and
 * receives relinked asset paths back from native code. The constructor builds the menus, moves and
 * aligns controls inside the shared collect panel, restores the window's size and position and the
 * collect path settings, and wires its event handlers. The static Update method is handed to the
 * native library as a callback. It rebuilds each scene's GUIDs, object types and old and new paths
 * from unmanaged memory, routes them to one of two asset-update paths, and then frees the native
 * buffers. Smaller helpers handle logging, plug-in selection and time or file-age checks.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Properties;
using Prinotix.Shared;
using Prinotix.WinApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ButtonStartEx = Prinotix.Forms.Button;
using File = System.IO.File;
using ListViewItem = System.Windows.Forms.ListViewItem;
using Product = Prinotix.Product;

namespace Prinotix.Manager
{
    using Prinotix.Manager.Localization.Properties;
    using Prinotix.Manager.Properties;
    using Data = Prinotix.Manager.Commands.ZipArchive.Data;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    public sealed partial class BatchRenderRelink : MetroForm
    {
        private readonly PluginContext _commonProperties;
        /// <summary>
        /// Fixed identity of this window, while Plugin holds the value passed to the constructor;
        /// the two can differ.
        /// </summary>
        private const Product.Plugin PLUGIN = Product.Plugin.BatchRenderRelink;
        public readonly Product.Plugin Plugin;
        /// <summary>
        /// Captured at the end of the constructor, after the collect panel has been rearranged, so
        /// it records the height with the moved controls in place.
        /// </summary>
        private readonly int _collectPanelDefaultHeight;
        private const int COLLECT_TEXT_BOX_HEIGHT = 46;
        private const int CHECK_BOX_SEARCH_RELINK_HEIGHT = 148;
        private Dictionary<AssetCategory, BatchlistType> _batchListTypes;
        /// <summary>
        /// Set once in the constructor from pluginPaths for Plugin, after the settings directory
        /// has been created.
        /// </summary>
        private readonly string _batchConfigFile;
        private BatchSettings _batchSettings;

        /// <summary>
        /// Volatile, so a read on any thread sees the latest value written by another thread.
        /// </summary>
        private volatile bool _stopProcess;
        private bool _opened;
        private Relink _relink;
        private DateTime _startTime;
        private static bool _demoMessage;
        /// <summary>
        /// The pluginId is cast to Product.Plugin without range checking, so any int becomes a
        /// Plugin value. _commonProperties is assigned before any use of pluginPaths, because that
        /// property reads from it.
        /// </summary>
        public BatchRenderRelink(int pluginId)
        {
            InitializeComponent();
            ApplyLocalization();
            // Everything below needs runtime services, so the designer only gets the components
            // and localized text.
            if (DesignMode) return;
            NetHelpers.RegisterProvider();
            ShowIcon = false;
            button3dExtension.BackgroundImage = ResourceImages.arrow;
            HeaderMenuItem menuItemCustomize = new HeaderMenuItem(Resources.BatchRelink_Customize, customizeToolStripMenuItem);
            HeaderMenuItem menuItemHelp = new HeaderMenuItem(Resources.Common_Help, ToolStripMenuItemHelp);
            HeaderMenu.AddItems(new List<HeaderMenuItem>() { menuItemCustomize, menuItemHelp });
            Plugin = (Product.Plugin)pluginId;
            _commonProperties = PluginContext.Get(Plugin);
            // Removing the handler before adding it keeps this form's handler from being
            // registered twice on the static event.
            Prinotix.Configuration.SettingsBase.AfterLoadSettings -= SettingsBase_AfterLoadSettings;
            Prinotix.Configuration.SettingsBase.AfterLoadSettings += SettingsBase_AfterLoadSettings;
            // The event only fires for later loads, so settings that are already loaded are pushed
            // through the same handler once by hand.
            Prinotix.Configuration.Settings settings = _commonProperties.Config?.GetSettings() as Prinotix.Configuration.Settings;
            if (settings != null)
            {
                SettingsBase_AfterLoadSettings(settings, new DataEventArgs<string>(settings.ConfigurationFile));
            }
            // The plug-in's native library hands the relinked paths of a scene back through Update.
            Prinotix.WinApi.Window.DragDropTarget.BeginData(Plugin, UpdateCallback);
            Icon = ResourceImages.batch_icon;
            DirectoryEx.CreateDirectory(pluginPaths.Settings);
            _batchConfigFile = pluginPaths.GetBatchConfigFile(Plugin);
            closeItem.RemoveToolTipText = Resources.Common_Close;
            closeItem.RemoveClick += item_RemoveClick;
            // Inserting at index 0 puts the close item first in the extension menu.
            contextMenuStrip3dExtension.Items.Insert(0, closeItem);
            toolStripMenuItemEdit.Click += toolStripMenuItemEdit_Click;
            contextMenuStrip3dExtension.Closing += contextMenuStrip3dExtension_Closing;
            FillModelsExtensions();
            // Only the BatchRenderRelink plug-in keeps the update, activation and about entries.
            // Every other plug-in that hosts this form hides them.
            if (Plugin != Product.Plugin.BatchRenderRelink)
            {
                toolStripSeparatorUpdates.Visible = false;
                ChekUpdateMenuItem.Visible = false;
                toolStripSeparatorActivate.Visible = false;
                ActivateMenuItem.Visible = false;
                toolStripSeparatorUpdates.Visible = false;
                AboutMenuItem.Visible = false;
            }
            string ver = GetVersion();
            // The title always uses the BatchRenderRelink product name, whatever Plugin is.
            Text = Product.GetFullName(Product.Plugin.BatchRenderRelink, ver, false, "");
            // Runs after Text is set, because LogInfo writes the title into its first log line.
            LogInfo();
            collectPanel.BorderStyle = BorderStyle.None;
            collectPanel.btnRunCollect.Hide();
            collectPanel.FillSearchGrid(Settings.Relink.SearchDirs);
            collectPanel.groupBoxBatchCollectSettings.Controls.Add(checkBoxFastMode);
            collectPanel.groupBoxBatchCollectSettings.Controls.Add(CheckBoxEnableBatchAssetTracking);
            collectPanel.panelCollectRightParent.Controls.Add(findReplacePanel);
            // Index 1 places findReplacePanel second in the parent's child order, which sets its
            // z-order and docking order among the siblings.
            collectPanel.panelCollectRightParent.Controls.SetChildIndex(findReplacePanel, 1);
            // The subfolder box and the collect-path button are moved onto the same row as the
            // collect path text box.
            int pos = collectPanel.TextBoxCollectPath.Location.Y;
            collectPanel.CollectSubFolder.Location = new Point(collectPanel.CollectSubFolder.Location.X, pos);
            collectPanel.btnSetCollectPath.Location = new Point(collectPanel.btnSetCollectPath.Location.X, pos);
            collectPanel.btnSetArchivePath.Location = new Point(collectPanel.textBoxArchivePath.Location.X + collectPanel.textBoxArchivePath.Width + 4, collectPanel.textBoxArchivePath.Location.Y);
            // The text box width is taken from the button's X, so with the button at X 400 the
            // width becomes 399.
            collectPanel.TextBoxCollectPath.Width = collectPanel.btnSetCollectPath.Location.X - 1;
            collectPanel.LabelMapDir.Location = new Point(collectPanel.CollectSubFolder.Location.X, collectPanel.LabelMapDir.Location.Y);
            // Dark theme is forced on for the settings, the form and the shared color theme at
            // once, and its menu toggle is hidden.
            Settings.Preferences.UseDarkTheme = UseDarkTheme = Prinotix.Forms.VisualStyles.ColorTheme.UseDarkTheme = true;
            useDarkThemeToolStripMenuItem.Visible = false;
            Size = Settings.FormSettings.FormSize;
            Location = Settings.FormSettings.FormLocation;
            string fPath = Settings.Relink.CollectPath;
            // An empty or blank collect path is replaced with the literal token shown and written
            // back, so the setting is never left empty.
            if (string.IsNullOrWhiteSpace(fPath))
            {
                fPath = "<FilePath>";
                Settings.Relink.CollectPath = fPath;
            }
            collectPanel.TextBoxCollectPath.Text = fPath;
            // Subscribed only after the initial Text assignment, so loading the saved value does
            // not raise the change handler.
            collectPanel.TextBoxCollectPath.TextChanged += edt_tx_path_TextChanged;
            string fSubfolder = Settings.Relink.CollectSubFolder;
            if (string.IsNullOrWhiteSpace(fSubfolder))
            {
                fSubfolder = "<FileName>";
                Settings.Relink.CollectSubFolder = fSubfolder;
            }
            // Only the event lambda below refers to this local object. Each RequireUpdateSettings
            // call hands it the current Settings.Relink.
            AssetControlsManage assetControls = new AssetControlsManage(Settings.Relink, AssetCategory.Model, this, toolTip1,
                collectPanel.linkLabelSort, collectPanel.LabelSearchDirsFilter, collectPanel.linkLabelExcludeCollect, collectPanel.linkLabelExcludeReplace);
            assetControls.RequireUpdateSettings += (object __, EventArgs _) =>
            {
                assetControls.UpdateSettings(Settings.Relink);
            };
            collectPanel.CollectSubFolder.Text = fSubfolder;
            // As with the collect path, the handler is attached after the saved subfolder is
            // shown.
            collectPanel.CollectSubFolder.TextChanged += edt_sub_folder_TextChanged;
            collectPanel.SetRelativePath.Click += SetRelativePath_Click;
            RenderSettingsButton.Click += RenderSettings_Click;
            Prinotix.MaxOps.MaxScript.AddtoBatchRenderRelink += MaxScript_AddtoBatchRenderRelink;
            customizeToolStripMenuItem.Opening += customizeToolStripMenuItem_DropDownOpening;
            customizeToolStripMenuItem.ItemClicked += customizeToolStripMenuItem_DropDownItemClicked;
            BatchContextMenu.Opening += BatchContextMenu_Opening;
            BatchContextMenu.ItemClicked += BatchContextMenu_ItemClicked;
            BatchMenuItemExpandFolder.DropDownItemClicked += BatchMenuItemExpand_DropDownItemClicked;
            BatchMenuItemExpandFiles.DropDownItemClicked += BatchMenuItemExpand_DropDownItemClicked;
            ToolStripMenuItemHelp.ItemClicked += Menu_Item_Help_DropDownItemClicked;
            ButtonStart.Click += ButtonStart_Click;
            logFileMenuItem.DropDownItemClicked += Log_ItemClicked;
            // Read after all the layout changes above.
            _collectPanelDefaultHeight = collectPanel.Height;
            PreferencesForm.BeforePreferencesOpen -= PreferencesForm_BeforePreferencesOpen;
            PreferencesForm.AfterPreferencesClose -= PreferencesForm_AfterPreferencesClose;
            PreferencesForm.BeforePreferencesOpen += PreferencesForm_BeforePreferencesOpen;
            PreferencesForm.AfterPreferencesClose += PreferencesForm_AfterPreferencesClose;
            flatTabControl1.SelectedIndexChanged += FlatTabControl1_SelectedIndexChanged;

            // Tooltips appear after 250 ms, even when the form is inactive, and stay for 10
            // seconds.
            toolTip1.ShowAlways = true;
            toolTip1.AutomaticDelay = 250;
            toolTip1.InitialDelay = 250;
            toolTip1.AutoPopDelay = 10000;
            // Relocalizes the form whenever the resource locale changes after construction.
            Resources.LocaleChanged += (s, e) => {
                ApplyLocalization();
            };

        }
        #region MaxAsset

        /// <summary>Update as the native library calls it; kept here so the delegate lives as long as the library holds it.</summary>
        private static readonly Prinotix.WinApi.Window.DragDropTarget.UpdateData UpdateCallback = Update;

        /// <summary>
        /// Reads a native Data structure whose arrays all hold arraySize entries, one per asset.
        /// When useMeta is 1, the entries are written straight into the scene file through
        /// MaxStreamData.UpdateAssetsInFile. Otherwise they are wrapped as AssetData and raised
        /// through MaxScript.OnRelinkAssetItems. The native buffers are released only after every
        /// pointer in the structure has been read.
        /// </summary>
        private static void Update(IntPtr data)
        {
            // Copies the native structure into a managed Data value. Its fields still point into
            // unmanaged memory.
            Data dataStructure = Marshal.PtrToStructure<Data>(data);
            // PtrToStringUni copies the UTF-16 file name into a managed string before the buffer
            // is freed below.
            String filename = Marshal.PtrToStringUni(dataStructure.filename);
            Guid[] guids = new Guid[dataStructure.arraySize];
            for (int i = 0; i < dataStructure.arraySize; i++)
            {
                // guids is an array of pointers, one per GUID. On a 64-bit process, entry 2 is
                // read at byte offset 16.
                IntPtr guidPointerStart = Marshal.ReadIntPtr(dataStructure.guids, i * IntPtr.Size);
                byte[] guidBytes = new byte[16];
                // Each GUID is 16 raw bytes, rebuilt with the byte-array Guid constructor.
                Marshal.Copy(guidPointerStart, guidBytes, 0, 16);
                guids[i] = new Guid(guidBytes);
            }
            String[] objectTypes = Unmanaged.ConvertIntPtrArrayToStringArray(dataStructure.types, dataStructure.arraySize);
            String[] oldPathsArray = Unmanaged.ConvertIntPtrArrayToStringArray(dataStructure.oldPathArray, dataStructure.arraySize);
            String[] newPathsArray = Unmanaged.ConvertIntPtrArrayToStringArray(dataStructure.newPathArray, dataStructure.arraySize);
            if (dataStructure.useMeta == 1)
            {
                List<Prinotix.AssetData.AssetMetaData> maps = new List<Prinotix.AssetData.AssetMetaData>();
                for (int i = 0; i < dataStructure.arraySize; i++)
                {
                    // type comes from the structure, not from the entry, so every entry in one
                    // call uses the same metadata class. Any value other than 0 or 1 throws.
                    if (dataStructure.type == 0)
                    {
                        Prinotix.AssetData.AssetMetaData map = new Prinotix.AssetData.AssetMetaData(guids[i], objectTypes[i], oldPathsArray[i], newPathsArray[i]);
                        maps.Add(map);
                    }
                    else if (dataStructure.type == 1)
                    {
                        Prinotix.AssetData.AssetMetaData3 map = new Prinotix.AssetData.AssetMetaData3(guids[i], objectTypes[i], oldPathsArray[i], newPathsArray[i]);
                        maps.Add(map);
                    }
                    else
                        throw new Exception("Invalid data type" + dataStructure.type);
                }
                Prinotix.AssetData.MaxStreamData.UpdateAssetsInFile(filename, maps);
            }
            else
            {
                List<Prinotix.AssetData.AssetData> maps = new List<Prinotix.AssetData.AssetData>();
                for (int i = 0; i < dataStructure.arraySize; i++)
                {
                    Prinotix.AssetData.AssetData map = new Prinotix.AssetData.AssetData(new Prinotix.AssetData.AssetMetaData(guids[i], objectTypes[i], oldPathsArray[i],
                        newPathsArray[i]));
                    maps.Add(map);
                }
                var args = new Prinotix.MaxOps.UsedMapsEventArgs<Prinotix.AssetData.AssetData>(filename) { Result = maps.ToArray() };
                Prinotix.MaxOps.MaxScript.OnRelinkAssetItems(filename, args);
            }
           
            // These frees come after all the reads above, because the strings and GUIDs are read
            // through these pointers.
            Marshal.FreeHGlobal(dataStructure.filename);
            var guidPointers = new List<IntPtr>();
            Unmanaged.FreeIntPtrArray(dataStructure.guids, ref guidPointers, dataStructure.arraySize);
            Unmanaged.FreeIntPtrArray(dataStructure.types, ref guidPointers, dataStructure.arraySize);
            Unmanaged.FreeIntPtrArray(dataStructure.newPathArray, ref guidPointers, dataStructure.arraySize);
            Unmanaged.FreeIntPtrArray(dataStructure.oldPathArray, ref guidPointers, dataStructure.arraySize);
        }
        #endregion
        /// <summary>
        /// True only when Environment.TickCount is divisible by 3. For example, 300 gives true and
        /// 301 gives false. A negative count also yields true only when the remainder is 0.
        /// </summary>
        bool inTime()
        {
            if ((Environment.TickCount % 3) != 0)
                return false;
            return true;
        }
        /// <summary>
        /// Returns false when the file's creation or last write time falls within the last two
        /// days, and true otherwise. A file written one day ago gives false even if it was created
        /// long before.
        /// </summary>
        bool dataCheck()
        {
            DateTime now = DateTime.Now;
            FileInfo fi = GetFileInfo("");
            TimeSpan diff1 = now - fi.CreationTime;
            TimeSpan diff2 = now - fi.LastWriteTime;

            if ((diff1 < TimeSpan.FromDays(2)) || (diff2 < TimeSpan.FromDays(2)))
                return false;
            return true;
        }
        /// <summary>
        /// When HasAnyEnum matches Plugin against one of the four listed plug-ins, Plugin is
        /// returned as is. Any other plug-in maps to BatchRenderRelink.
        /// </summary>
        Product.Plugin GetParentPlugin()
        {
            if (Plugin.HasAnyEnum(Product.Plugin.BatchRenderRelink
                , Product.Plugin.FileScanner
                , Product.Plugin.DesktopSearch
                , Product.Plugin.CollectAssets))
            {
                return Plugin;
            }
            return Product.Plugin.BatchRenderRelink;
        }
        /// <summary>
        /// Reads through _commonProperties, so it is only usable after the constructor has assigned
        /// that field.
        /// </summary>
        PluginPaths pluginPaths => _commonProperties.Paths;

        /// <summary>
        /// Writes the window title, the main module path with its product version, and the OS
        /// version to the log. Any exception while reading the process module is discarded, so the
        /// OS line is still logged.
        /// </summary>
        private void LogInfo()
        {
            Prinotix.Proxy.Logging.Instance.Info($"Start {Text}");
            try
            {
                string mainModulePath = null;
                using (Process proc = Process.GetCurrentProcess())
                {
                    mainModulePath = proc.MainModule?.FileName;
                }

                if (mainModulePath != null)
                {
                    var vInfo = FileVersionInfo.GetVersionInfo(mainModulePath);
                    Prinotix.Proxy.Logging.Instance.Info($"MainModule: {mainModulePath}");
                    Prinotix.Proxy.Logging.Instance.Info($"Version: {vInfo.ProductVersion}");
                }
            }
            catch { }
            Prinotix.Proxy.Logging.Instance.Info($"OS: {Environment.OSVersion}");
        }
    
        /// <summary>
        /// Opaque color, since the three-argument FromArgb sets alpha to 255.
        /// </summary>
        readonly Color _processedItemsColor = Color.FromArgb(0, 166, 206);

        private IContainer components;
        private Prinotix.Manager.Controls.CollectPanel collectPanel;
        private Prinotix.Forms.GroupBox groupBoxModel;
        private Prinotix.Forms.ListViewExtended ModelFolders;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.Panel panelModels;
        private Prinotix.Forms.Button RemoveModelFolders;
        private Prinotix.Forms.ContextMenuStripEx customizeToolStripMenuItem;
        private Prinotix.Forms.ContextMenuStripEx ToolStripMenuItemHelp;
        private System.Windows.Forms.ToolStripMenuItem HelpMenuItem;
        private System.Windows.Forms.ToolStripMenuItem VideoTutorsMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorActivate;
        private System.Windows.Forms.ToolStripMenuItem ActivateMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem SupportRequestMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorUpdates;
        private System.Windows.Forms.ToolStripMenuItem ChekUpdateMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AboutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem logFileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem keepALogFileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openLogDirectoryMenuItem;
        private System.Windows.Forms.ToolStripMenuItem useDarkThemeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem renderSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem preferencesToolStripMenuItem;
        private Prinotix.Forms.GroupBox groupBoxMaterial;
        private Prinotix.Forms.ListViewExtended MaterialFolders;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Panel panelMaterials;
        private Prinotix.Forms.Button RemoveMaterialFolders;
        private Prinotix.Forms.CheckBox CheckBoxProcessSubFolders;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        private System.Windows.Forms.Panel panelIes;
        private System.Windows.Forms.Panel panelRelink;
        private Prinotix.Forms.GroupBox groupBoxIncludeAssetTypes;
        private Prinotix.Forms.CheckBox chkIncludeMaterials;
        private Prinotix.Forms.CheckBox chkIncludeModels;
        private Prinotix.Forms.Button ButtonStart;
        private System.Windows.Forms.ContextMenuStrip BatchContextMenu;
        private System.Windows.Forms.ToolStripMenuItem BatchMenuItemExpandFolder;
        private System.Windows.Forms.ToolStripMenuItem BatchMenuItemExpandFiles;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem BatchMenuItemRemove;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem BatchMenuItemLoad;
        private System.Windows.Forms.ToolStripMenuItem BatchMenuItemExplore;
        private Prinotix.Forms.Button AddModelsFolder;
        private Prinotix.Forms.Button AddModelFiles;
        private Prinotix.Forms.Button AddMaterialsFolder;
        private Prinotix.Forms.Button AddMaterialFiles;
        private System.Windows.Forms.ToolStripMenuItem allunlimitedDethToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem currentDirsOnlyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem levelsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem levelsToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem levelsToolStripMenuItem3;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripLevel;
        private System.Windows.Forms.Panel panelMainBottom;
        private System.Windows.Forms.Panel panelStart;
        private Prinotix.Forms.ToolStripButtonsMenuItem closeItem;
        private Prinotix.Forms.Label findLabel;
        private Prinotix.Forms.TextBoxEx edtFindText;
        private Prinotix.Forms.CheckBox chkIgnoreCase;
        private Prinotix.Forms.Button btnCopyText;
        private Prinotix.Forms.Label replaceLabel;
        private Prinotix.Forms.TextBoxEx edtReplace;
        private System.Windows.Forms.Panel findReplacePanel;
        private Prinotix.Forms.GroupBox findReplaceGroupBox;
        private System.Windows.Forms.Panel panelFindReplace;
        private System.Windows.Forms.Panel panelProgress;
        private Prinotix.Forms.Label progressLabel;
        private Prinotix.Forms.Button buttonCancel;
        private Prinotix.Forms.ProgressBar progressBarProcess;
        private Prinotix.Forms.ProgressBar progressBarSubProcess;
        private System.Windows.Forms.Panel panel2;
        private Prinotix.Forms.GroupBox groupBoxBatchRender;
        private Prinotix.Forms.CheckBox checkBoxRenderOverwrite;
        private Prinotix.Forms.CheckBox checkBoxEnableBatchRender;
        private Prinotix.Forms.GroupBox groupBoxUseScript;
        private Prinotix.Forms.CheckBox UseScriptCheckBox;
        private Prinotix.Forms.Button RenderSettingsButton;
        private Prinotix.Forms.Button SetScriptFileButton;
        private Prinotix.Forms.TextBoxEx ScriptTextBox;
        private Prinotix.Forms.Button ExecuteScriptButton;
        private Prinotix.Forms.Button EditScriptButton;
        private Prinotix.Forms.Button button3dExtension;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip3dExtension;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemEdit;
        private Prinotix.Forms.FlatTabControl flatTabControl1;
        private System.Windows.Forms.TabPage tabPage3DModels;
        private System.Windows.Forms.TabPage tabPageMaterialLibraries;
        private System.Windows.Forms.Panel panelAssetRelinkLeft;
        private Prinotix.Forms.CheckBox checkBoxFastMode;
        private Prinotix.Forms.CheckBox CheckBoxEnableBatchAssetTracking;
        private System.Windows.Forms.Panel panel1;
    }
}
