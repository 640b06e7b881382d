/*
 * Abstract base for the plugin's main window. Its constructor hooks a process-wide
 * unhandled-exception handler and a settings-creation hook, obtains the PluginContext, applies any
 * pending backup configuration, and registers the form in StartedForms. It keeps one CategoryInfo
 * per AssetCategory and fills each category's trees from the database only when they are empty,
 * which the static API helpers depend on before they search. Derived forms supply the lists,
 * trees, search, viewer and status members declared abstract here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Configuration;
using Prinotix.MaxBindings;
using Prinotix.Proxy;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Assets.Tracking;
using Prinotix.Manager.Commands;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization;
using Prinotix.Manager.SettingsUpdate;
using Prinotix.Manager.ToolStripStatus;
using Prinotix.Manager.TreeViewData;
using Prinotix.Manager.ShellControls;
using VelroRen.Core.Contracts;
using System.Text;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Classes.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.ImageStorage;
using Prinotix.Manager.ColorProvider;
using Prinotix.Shared;
using VelroRen.Core.Services;
using SettingsBase = Prinotix.Configuration.SettingsBase;

namespace Prinotix.Manager
{
	public abstract partial class MainFormBase : Prinotix.Forms.MetroForm, IMainForm
	{
		public Prinotix.Product.Plugin Plugin { get; private set; }

		/// <summary>
		/// Creates an empty dictionary on first read, so callers never get null; assigning null
		/// just makes the next read create a fresh empty one.
		/// </summary>
		internal virtual Dictionary<AssetCategory, CategoryInfo> CategoryInfoDictionary
		{
			get
			{
				var categoryInfoDictionary = _categoryInfo;
				if (categoryInfoDictionary == null)
					_categoryInfo = categoryInfoDictionary = [];

				return categoryInfoDictionary;
			}

			set { _categoryInfo = value; }
		}

		internal event EventHandler<TabChangeEventArgs> AssetTabPageChanged;
		public event EventHandler<TabChangeEventArgs> CategoryChanged;

		/// <summary>
		/// Event arguments are built only when a subscriber exists.
		/// </summary>
		internal void OnAssetTabPageChanged(object sender, AssetCategory newCategory, AssetCategory prevCategory = AssetCategory.None)
		{
			if (AssetTabPageChanged != null)
			{
				var e = new TabChangeEventArgs(newCategory, prevCategory);
				AssetTabPageChanged(sender, e);
			}
		}

		internal void OnCategoryChanged(object sender, AssetCategory newCategory, AssetCategory prevCategory = AssetCategory.None)
		{
			if (CategoryChanged != null)
			{
				var tabChangeEventArgs = new TabChangeEventArgs(newCategory, prevCategory);
				CategoryChanged(sender, tabChangeEventArgs);
			}
		}

		public bool FormHide { get; set; }
		public Prinotix.Manager.Assets.Tracking.Utility AssetUtility { get; protected set; }
		public PluginContext PluginContext { get; private set; }

		internal TreeviewAsset ActiveTreeView => CurrentCategoryInfo.ActiveTreeView;

		protected bool IsClosed => _closed;
		protected bool IsClosing => _closing;

		/// <summary>
		/// Shared by all instances; a form is added only at the end of a constructor that did not
		/// return early.
		/// </summary>
		protected static readonly List<MainFormBase> StartedForms = [];

		#region constructor

		protected MainFormBase(Prinotix.Product.Plugin plugin)
		{
			Plugin = plugin;

			if (this.IsInDesignMode())
			{
				// Stop further processing when in designer
				return;
			}

			Prinotix.NetHelpers.RegisterProvider();

			// Removing before adding keeps this instance subscribed at most once.
			AppDomain.CurrentDomain.UnhandledException -= UEHandler;
			AppDomain.CurrentDomain.UnhandledException += UEHandler;

			try
			{

				// The handler is static, so remove-then-add keeps a single subscription no matter
				// how many forms are built.
				SettingsBase.AfterCreateSettings -= SettingsBase_AfterCreateSettings;
				SettingsBase.AfterCreateSettings += SettingsBase_AfterCreateSettings;

				PluginContext = PluginContext.Get(plugin);
			}
			catch (DatabaseMaintenanceLockException ex)
			{
				Logging.Instance.Warn(ex.Message);
				MessageBox.Show(ex.Message, Prinotix.Manager.Localization.Properties.Resources.Common_Database, MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
				FormHide = false;
				Close();

				return;
			}
			catch (NullReferenceException ex)
			{
				Logging.Instance.Error(ex);
				if (PluginContext?.DataBase is null)
				{
					FormHide = false;
					Close();

					return;
				}
			}

			// Pending backup settings are merged only when the configuration yields the concrete
			// Settings type.
			var settings = PluginContext.Config?.GetSettings() as Prinotix.Configuration.Settings;

			if (settings is not null)
			{
				UpdateConfiguration(settings, settings.ConfigurationFile);
			}

			StartedForms.AddUnique(this);
		}


		/// <summary>
		/// Sets the relink collect sub folder of newly created settings.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void SettingsBase_AfterCreateSettings(object sender, DataEventArgs<string> e)
		{
			var settings = sender as Prinotix.Configuration.Settings;
			if (settings != null)
			{
				settings.Relink.CollectSubFolder = "Maps";
			}
		}

		/// <summary>
		/// Update configuration file with from the backup.
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="configFile"></param>
		private static void UpdateConfiguration(Prinotix.Configuration.Settings settings, string configFile)
		{
			// The backup sits next to the config file, e.g. "App.config" becomes
			// "App-Backup.config"; every ".config" in the path is removed before the suffix is
			// added.
			string backupCongif = configFile.Replace(".config", string.Empty) + "-Backup.config";

			bool result = false;
			if (File.Exists(backupCongif))
			{
				try
				{
					SettingsUpdate.Manager_3_New.UpdateConfig(settings, backupCongif);
					File.Delete(backupCongif);
					result = true;
				}
				catch (Exception)
				{
					// On a failed merge, the backup is renamed with a ".back" suffix, replacing
					// any earlier one, so the File.Exists check no longer finds it on the next
					// start.
					File.Delete(backupCongif + ".back");
					File.Move(backupCongif, backupCongif + ".back");
				}
			}

			// Settings are saved only after a successful merge and deletion of the backup.
			if (result)
			{
				settings.Save();
			}
		}
		#endregion

		protected internal void FillCategoryTreeView(AssetCategory treeType)
		{
			void UpdateTreeView(TreeviewAsset treeView)
			{
				// Only a tree whose type matches the currently active tree gets child updates,
				// scrolling and missing-node marking; other trees are filled but left as loaded.
				if (CurrentCategoryInfo.ActiveTreeView.Type != treeView.Type) return;

				TreeNodesData.UpdateChildNodesOf(treeView.Nodes.Cast<Prinotix.Forms.ShellControls.ShellTreeNode>());
				if (treeView.Nodes.Count > 0)
				{
					treeView.Nodes[0].EnsureVisibleFixScrolling();
				}
				// Missing folders are marked after the fill returns, on the UI thread that owns the nodes.
				if (treeView.IsHandleCreated)
					treeView.BeginInvoke((Action)(() => RefreshTreeView.UpdateMissingNodes(treeView.Nodes)));
				else
					RefreshTreeView.UpdateMissingNodes(treeView.Nodes);
			}

			// An unknown category returns silently, leaving callers to search unfilled trees.
			if (!CategoryInfoDictionary.ContainsKey(treeType))
				return;

			var category = CategoryInfoDictionary[treeType];

			// Each tree is loaded only while it has no nodes, so repeated calls are cheap but will
			// not reload changed data unless the tree is cleared first.
			if (category != null && category.TreeView?.Nodes.Count == 0)
			{
				PluginContext.DataBase.FillTreeView(category.TreeView);
				UpdateTreeView(category.TreeView);
			}

			if (category != null && category.CatTreeView.Nodes.Count == 0)
			{
				var skipNodes = new Prinotix.Manager.Settings.TreeDataBase.SkipNodes(true);

				// fill catalog if empty
				PluginContext.DataBase.FillCategories(category.CatTreeView, skipNodes);

				UpdateTreeView(category.CatTreeView);
			}
		}


		private System.Collections.Generic.Dictionary<AssetCategory, CategoryInfo> _categoryInfo;
		/// <summary>
		/// Volatile, so another thread reading these flags sees the latest written value.
		/// </summary>
		protected volatile bool _closing;
		protected volatile bool _closed;

		private void UEHandler(object sender, UnhandledExceptionEventArgs e)
		{
			// The handler removes itself first, so only the first unhandled exception after
			// construction is logged and inspected here.
			AppDomain.CurrentDomain.UnhandledException -= UEHandler;
			var ex = e.ExceptionObject as Exception;
			Logging.Instance.Fatal(ex);
			Logging.Instance.Fatal(Logging.GetCurrentMethod());

			// When the exception text contains this marker, a help message is written to a log
			// file and shown to the user; File.Create overwrites any earlier copy of that log.
			if (ex != null && ex.ToString().Contains("DBRBackupOverlayIcon", true))
			{
				Console.WriteLine(ex.Message + "\n(Dell Backup and Recovery)");

				string message = ex.Message + Environment.NewLine + Prinotix.Manager.Localization.Properties.Resources.MainFormBase_UninstallDellBackupSolution;

				string logPath = PluginContext.Paths.Debug;
				// The debug folder is created on demand so writing the log cannot fail for a
				// missing directory.
				if (!Directory.Exists(logPath))
					Directory.CreateDirectory(logPath);

				logPath = Path.Combine(logPath, "Dell Backup and Recovery.log");

				using (var stream = File.Create(logPath))
				{
					var data = Encoding.UTF8.GetBytes(message);
					stream.Write(data, 0, data.Length);
				}

				MessageBox.Show(message, Prinotix.Manager.Localization.Properties.Resources.MainFormBase_UnhandledExceptionCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

		}

		public abstract ListViewBase CurrentList { get; }
		internal abstract TreeviewAsset CurrentTreeView { get; }
		internal abstract TreeNodesData TreeNodesData { get; }
		internal abstract void RefreshRecentNode(TreeviewAsset catTreeView);
		internal abstract void StartColorSearch(
			IEnumerable<IEnumerable<FileColorInfo>> colorGroups,
			ColorSearcher.Parameters colorParameters,
			int topK = 0);

		internal abstract void StartObjectSearch(IEnumerable<AiCategoryGroup> groups);
		internal abstract void ShowFileList(IList<string> filePaths);

		internal abstract void StartEmbeddingSearch(IList<float[]> queryEmbeddings, IList<string> queryNames, AiCategoryGroup aiGroup, int topK = 1000, float? minSimilarity = null);

		internal abstract void StartEmbeddingSearchByVectors(
			IList<float[]> queryEmbeddings,
			IList<string> queryNames = null,
			IEnumerable<Prinotix.DataBase.CategoriesData> queryCategories = null,
			int topK = 1000,
			float? minSimilarity = null);

		public abstract ShellListView ExplorerFilesList { get; }
		public abstract AssetListView AssetFilesList { get; }
		internal abstract CategoryInfo CurrentCategoryInfo { get; }

		internal abstract void OpenViewport3DWindow(ListItemBase item, bool onlyIfOpen);
		internal abstract void ShowAssetViewerWindow(ListItemBase item);
		internal abstract void SetAssetViewerList(ListViewBase list);

		internal abstract void ResetAssetViewerList();
		internal abstract void RefreshFolder(bool clearCahe = false, bool byFilters = false);

		/// <summary>
		/// Empty by default; derived forms override it to act on category changes.
		/// </summary>
		internal virtual void ManageCategories(IEnumerable<AssetFilters.Category> categories, StatusData.ManageType type)
		{
		}

		internal abstract void ApplyFilters();
		public abstract void UpdateStatusLabel(string message);

		public abstract void PushStatusMessage(string message, int milliseconds, string drawListMessage = null);

		internal abstract ToolStripTrackBar ImageSizeSlider { get; }
		internal abstract ToolStripSplitButton ViewStyleButton { get; }

		internal abstract ToolStripDropDownButton SortItemsButton { get; }

		/// <summary>
		/// Set by derived forms; it may stay null, which MergeSelectedFiles checks before use.
		/// </summary>
		internal Prinotix.Manager.Controls.ToolMenuStrip.ExplorerToolStrip ExplorerUtilityToolStrip;
		internal Prinotix.Manager.Controls.ToolMenuStrip.ExplorerNavigation ExplorerNavigationPanel;
		internal FlatTabControl _PanelSwichTab;
		internal FlatTabControl _CategoryTabs;
		public abstract AssetCategory CurrentCategory { get; }

		internal abstract Prinotix.Manager.Forms.UserCustomizeInterface UserCustomizeInterface { get; }

		internal abstract void StartSearch(string s);
		internal abstract void StartSearch(SearchRequest request);
		internal abstract void SaveSearchAsSmartCategory(string text);
		internal abstract void EditSmartCategory(SmartCategory node);

		internal Prinotix.Manager.ToolStripStatus.StatusData StatusDataPanel;
	}
}
