/*
 * Relinks a scene's dependent files between network share paths and local paths through
 * Shares.Instance. TranslatePathsToLocal collects dependent files that can be relinked and copied,
 * maps each path through GetPath and sets the new names. It then optionally remaps render output
 * paths and refreshes the asset view. TranslatePathsToNetwork overrides only GetPath, to map in
 * the other direction. IncludeOutput toggles the ini flag that decides whether output paths are
 * remapped too.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Settings;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
	internal class TranslatePathsToLocal : ListItemCommand
	{
		public TranslatePathsToLocal(Product.Plugin plugin, ListView listView) : base(plugin, listView)
		{
		}

		public override void Execute()
		{
			UpdateState();
			if (!Enabled)
				return;

			List<AssetFileBase> items = GetAllowedItems();
			if (TranslatePaths(items))
			{
				// Output paths are remapped only after at least one asset file was changed.
				UpdateOutputPaths();
				if (MainForm == null)
					throw new System.NullReferenceException(this + " " + Name);
				if (MainForm.AssetUtility != null)
					MainForm.AssetUtility.Refresh(true, MaxBindings.NotificationCode.SceneDataChanged);
			}
		}

		private void UpdateOutputPaths()
		{
			if (assetList.CurrentMaxFile == null)
				return;
			// Only MAX scenes with the IncludeOutputTranslate flag set have their outputs read,
			// mapped through the same GetPath and written back as old and new pairs. Paths that
			// GetPath rejects are left out.
			if (assetList.CurrentMaxFile.SceneType == SceneType.MAX &&
				CommonProperties.IniSetting.GetSettings("MapCollector",
				"IncludeOutputTranslate", false))
			{
				var outputs = MaxScript.OnMaxScriptCommand<string[]>(ListView, MaxScriptCommands.GetOutputs);

				if (outputs == null || outputs.Length == 0)
					return;

				var mappings = new List<NameMapping>();
				foreach (var path in outputs)
				{
					string newPath = string.Empty;
					if (GetPath(path, ref newPath))
					{
						mappings.Add(new NameMapping(path, newPath));
					}
				}

				if (mappings.Count > 0) 
					MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.UpdateOutputs, mappings.ToArray());
			}
		}

		private bool TranslatePaths(List<AssetFileBase> items)
		{
			bool modify = false;

			// Without configured shares there is nothing to map, so the scene is not touched.
			if (Shares.Instance.Count == 0)
				return false;

			// Tells SetAssetFileName whether more than one file is being relinked in this pass.
			bool multi = items.Count > 1;
			// The value returned here is passed back to GetReferencesMaintain once the loop and
			// DeleteEnumFiler are done.
			var currentValue = MaxScript.OnMaxScriptCommand<bool>(ListView, MaxScriptCommands.GetReferencesMaintain,
				true);
			foreach (var assetFile in items)
			{
				var newPath = string.Empty;
				if (GetPath(assetFile.ResolvedFile, ref newPath))
					if (assetFile.SetAssetFileName(newPath, multi, SetPath.Automatically))
						modify = true;
			}

			MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.DeleteEnumFiler);
			MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.GetReferencesMaintain,
				currentValue);

			return modify;
		}

		protected virtual bool GetPath(string currentPath, ref string outPath)
		{
			// Illegal paths and paths that Shares already counts as local return false. A mapping
			// that gives back the same path, ignoring case, also returns false. Callers use
			// outPath only when the result is true.
			if (!AssetPath.IsLegalPath(currentPath) ||
				Shares.IsLocalPath(currentPath, Shares.Drive.Type.Network))
				return false;

			outPath = Shares.Instance.ShareToPath(currentPath);
			if (outPath.Equals(currentPath, StringComparison.OrdinalIgnoreCase))
				return false;
			return true;
		}

		public override void UpdateState()
		{
			Visible = MainForm != null && MainForm.Plugin != Product.Plugin.ResourceViewer &&
				MainForm.CurrentList == ListView;
			if (!Visible) return;

			// Enabled only when GetAllowedItems finds at least one file, which needs shares
			// configured and a current scene.
			Enabled = GetAllowedItems().Count > 0;
		}

		private List<AssetFileBase> GetAllowedItems()
		{
			var items = new List<AssetFileBase>();
			if (Shares.Instance == null || Shares.Instance.Count == 0 || assetList.CurrentMaxFile == null)
				return items;
			foreach (AssetFileBase assetFile in assetList.CurrentMaxFile.DependentFiles)
			{
				if (assetFile != null && assetFile.CanRelink && assetFile.CanCopy)
					items.Add(assetFile);
			}
			return items;
		}
	}

	/// <summary>
	/// Runs the same workflow with the mapping reversed: paths already on a network share are
	/// skipped, and the rest go through PathToShare.
	/// </summary>
	internal class TranslatePathsToNetwork : TranslatePathsToLocal
	{
		public TranslatePathsToNetwork(Product.Plugin plugin, ListView listView) : base(plugin, listView)
		{
		}

		protected override bool GetPath(string currentPath, ref string outPath)
		{
			if (!AssetPath.IsLegalPath(currentPath) ||
				Shares.IsNetworkPath(currentPath, Shares.Drive.Type.Network))
				return false;

			outPath = Shares.Instance.PathToShare(currentPath);
			if (outPath.Equals(currentPath, StringComparison.OrdinalIgnoreCase))
				return false;
			return true;
		}
	}

	internal class IncludeOutput : ListItemCommand
	{
		public IncludeOutput(Product.Plugin plugin, ListView listView) : base(plugin, listView)
		{
		}

		public override void UpdateState()
		{
			Visible = MainForm != null && MainForm.Plugin != Product.Plugin.ResourceViewer &&
				MainForm.CurrentList == ListView;
			if (!Visible) return;

			Checked = CommonProperties.IniSetting.GetSettings("MapCollector", "IncludeOutputTranslate", false);
			Enabled = assetList.CurrentMaxFile != null && assetList.CurrentMaxFile.SceneType == SceneType.MAX;
		}

		/// <summary>
		/// Flips the flag and saves it at once, without checking Enabled first.
		/// </summary>
		public override void Execute()
		{
			Checked = !Checked;
			CommonProperties.IniSetting.SaveSettings("MapCollector", "IncludeOutputTranslate", Checked);
		}
	}
}
