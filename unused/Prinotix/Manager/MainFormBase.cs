/*
 * Serves as the shared base for the manager's main windows. Derived forms supply the current list,
 * tree, toolbar controls and category state through abstract members, while the base holds the
 * plugin, the common settings and the per-tree-type category info. The plugin constructor loads
 * common properties, registers a handler for unhandled exceptions on the application domain and
 * adds the form to a static list of started forms. The parameterless constructor only sets the
 * plugin and resize option. Two raise methods build TabChangeEventArgs and fire the tab-page and
 * category events when they have subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Forms;
using Prinotix.Forms.Gradients;
using Prinotix.Proxy;
using Autodesk.Max;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.Forms.ExtendedControls;
using System.Security;
using Prinotix.Forms.ShellControls;

using K = Prinotix.Resources.IconLibrary;


namespace Prinotix.Manager
{
	/// <summary>
	/// Prinotix MainWindow 상태 정의
	/// </summary>	
	public abstract class MainFormBase : MetroForm
	{
		public Plugin Plugin { get; private set; }

		/// <summary>생성된 폼을 관리</summary>
		protected static readonly List<MainFormBase> StartedForms = new List<MainFormBase>();

		internal StatusStripEx BottomStatusStrip;

		#region Panel
		internal Controls.ToolMenuStrip.ExplorerToolStrip ExplorerUtilityToolStrip;		

		internal Controls.ToolMenuStrip.ExplorerNavigation ExplorerNavigationPanel;
		#endregion Panel

		#region MANAGER
		internal abstract ShellControls.ListViewBase CurrentList { get; }

		/// <summary>
		/// May be null, so callers must check it before use.
		/// </summary>
		[CanBeNull]
		internal abstract ShellControls.TreeviewAsset CurrentTreeView { get; }

		public abstract ShellControls.ShellListView ExplorerFilesList { get; }

		/// <summary>Gets the Asset files list.</summary>
		[CanBeNull]
		public abstract Assets.AssetListView AssetFilesList { get; }

		internal abstract CategoryInfo CurrentCategoryInfo { get; }
		#endregion

		#region SubMethod List

		#region Method

		/// <summary>
		/// Refresh the current folder.
		/// </summary>
		/// <param name="clearCahe">
		/// clear History caches
		/// </param>
		internal abstract void RefreshFolder(bool clearCahe = false);

		/// <summary>
		/// Updates the Status Label.
		/// </summary>
		/// <param name="message">Status message.</param>
		public abstract void UpdateStatusLabel(string message);

		#endregion Mehod


		#region Variables

		internal abstract ToolStripTrackBar ImageSizeSlider { get; }

		internal abstract ToolStripSplitButton ViewStyleButton { get; }

		internal abstract ToolStripDropDownButton SortItemsButton { get; }

		internal abstract void CaptionMessage(object sender, MouseEventArgs e);

		internal abstract void StartSearch(string s);
		#endregion Variables

		#region Event
		internal event EventHandler<TabChangeEventArgs> AssetTabPageChanged;

		/// <summary>
		///  Event triggered when a Category changed.
		/// </summary>
		public event EventHandler<TabChangeEventArgs> CategoryChanged;
		#endregion Event

		#endregion SubMethod List

		/// <summary>
		///  Raise the <see cref="AssetTabPageChanged"/> event.
		/// </summary>
		/// <param name="sender">AssetTabPageChanged param</param>
		/// <param name="newCategory">AssetTabPageChanged param</param>
		/// <param name="prevCategory">AssetTabPageChanged param</param>
		internal void OnAssetTabPageChanged(object sender, FormCategory newCategory, FormCategory prevCategory = FormCategory.Unknown)
		{
			// With no subscribers no event args are created; prevCategory defaults to Unknown when
			// the caller omits it.
			if (AssetTabPageChanged != null)
			{
				var e = new TabChangeEventArgs(newCategory, prevCategory);
				AssetTabPageChanged(sender, e);
			}
		}

		/// <summary>
		///  Raise the <see cref="CategoryChanged"/> event.
		/// </summary>
		/// <param name="sender">CategoryChanged param</param>
		/// <param name="newCategory">CategoryChanged param</param>
		/// <param name="prevCategory">CategoryChanged param</param>
		internal void OnCategoryChanged(object sender, FormCategory newCategory, FormCategory prevCategory = FormCategory.Unknown)
		{
			if (CategoryChanged != null)
			{
				var e = new TabChangeEventArgs(newCategory, prevCategory);
				CategoryChanged(sender, e);
			}
		}

		private Dictionary<TreeViewType, CategoryInfo> _categoryInfo;
		/// <summary>
		/// Created lazily on first get; assigning null makes the next get start a fresh, empty
		/// dictionary.
		/// </summary>
		internal virtual Dictionary<TreeViewType, CategoryInfo> CategoryInfoDictionary
		{
			get { return _categoryInfo ?? (_categoryInfo = new Dictionary<TreeViewType, CategoryInfo>()); }
			set { _categoryInfo = value; }
		}

		public bool FormHide { get; set; }

		public Assets.Tracking.Utility AssetUtility { get; protected set; }

		public Settings.CommonProperties CommonProperties { get; private set; }


		protected MainFormBase()
		{
			Plugin = Plugin.Prinotix;
			ResizeOptimize = true;
		}
		protected MainFormBase(Plugin plugin)
		{
			Plugin = plugin;
			ResizeOptimize = true;
			// Registered on the whole application domain, so it receives unhandled exceptions from
			// any thread, not only from this form.
			AppDomain.CurrentDomain.UnhandledException += UEHandler;

			// Only a NullReferenceException from loading the settings is caught. If the properties
			// or their database are still missing, the form closes and returns before it is added
			// to StartedForms.
			try
			{
				CommonProperties = Settings.CommonProperties.GetProperty(plugin);
			}
			catch (NullReferenceException ex)
			{
				Logging.Instance.Error(ex);
				if (CommonProperties == null || CommonProperties.DataBase == null)
				{
					FormHide = false;
					Close();
					return;
				}
			}

			// Reached only after the settings loaded or the failure left a usable database.
			StartedForms.AddUnique(this);
		}

		private void UEHandler(object sender, UnhandledExceptionEventArgs e)
		{
			// Every unhandled exception is logged as fatal; if ExceptionObject is not an
			// Exception, the logged value is null.
			var exception = e.ExceptionObject as Exception;
			Logging.Instance.Fatal(exception);
			// Only exceptions whose text contains this marker get extra handling: the message plus
			// advice text is written to a log file under temp\Debug in the root path and then
			// shown in a message box.
			if (exception != null && exception.ToString().Contains("DBRBackupOverlayIcon"))
			{
				Console.WriteLine(exception.Message + "\n(戴尔备份与恢复)");

				var message = exception.Message + Environment.NewLine + "解决方案:卸载 \"戴尔备份与恢复\" 应用!";

				var path = Path.Combine(CommonProperties.Paths.Root, @"temp\Debug\");
				// The debug folder is created on demand; File.Create replaces any earlier log, so
				// only the latest message is kept.
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				path = Path.Combine(path, "Dell Backup and Recovery.log");
				using (FileStream fs = File.Create(path))
				{
					var data = Encoding.UTF8.GetBytes(message);
					fs.Write(data, 0, data.Length);
				}
				MessageBox.Show(message, "未处理异常", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
	}
}
