/*
 * Represents a list item whose database id is looked up lazily and cached until its item data is
 * reset. Its dependent files are built once, from the folder that the owning ShellListView
 * currently shows.
 */
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using static Prinotix.Manager.Configuration;
using Prinotix.Manager.Localization;
using Plugin = Prinotix.Product.Plugin;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using System.Collections.Generic;
using System;
using Prinotix.Manager.ShellControls;
using Prinotix.Forms.Extensions;


namespace Prinotix.Manager.ShellControls
{
	public class ShellListItem : ListItemBase, IDataBaseItem
	{
		private long? _dbIndex;

		int IDataBaseItem.Index
		{
			get { return Index; }
		}

		/// <summary>
		/// Uses the text as the item Name; the shell constructors take the name from shell data
		/// when it is non-null.
		/// </summary>
		public ShellListItem(string text) : base(text)
		{
			Name = text;
		}

		public ShellListItem(IO.ShellData shell) : base(shell)
		{
			if (shell != null) SetNameFromShell();
		}

		public ShellListItem(IO.ShellData shell, string[] subItems) : base(shell, subItems)
		{
			if (shell != null) SetNameFromShell();
		}

		public ShellListItem()
		{
		}

		public long DbIndex
		{
			// Looked up on first read and cached: with a plugin active, it is the id for Name in
			// the filedata table, or 0 when no row is found; with no plugin, it is 0.
			get
			{
				if (_dbIndex.HasValue == false)
				{
					if (Plugin != Plugin.None)
					{
						DbService dbService = PluginContext.Get(Plugin).DataBase.GetDbService();
						long? dataItemID = dbService.GetDataItemID(Name, Tables.filedata, null);
						_dbIndex = dataItemID.GetValueOrDefault();
					}
					else
					{
						_dbIndex = 0;
					}
				}

				return _dbIndex.Value;
			}

			set { _dbIndex = value; }
		}

		public long ParentDbIndex { get; private set; }

		public bool IsInit
		{
			get { return _dbIndex.HasValue; }
		}

		public void SetParentDbIndex(long dbIndex)
		{
			ParentDbIndex = dbIndex;
		}

		/// <summary>
		/// Clearing the cache makes the next DbIndex read query the database again and makes IsInit
		/// return false.
		/// </summary>
		protected internal override void ResetItemData()
		{
			base.ResetItemData();
			_dbIndex = null;
		}

		/// <summary>
		/// Builds the dependents only once. With a ShellListView owner, the current node is read on
		/// the control's thread via InvokeIfNeeded. Without one, or if that still gave null, the
		/// dependents are built with no folder.
		/// </summary>
		protected override void InitDependentFiles()
		{
			if (dependentFiles == null)
			{
				var shellList = ListView as ShellListView;
				if (shellList != null)
				{
					ListView.InvokeIfNeeded(() =>
					{
						if (shellList.CurrentNode != null)
						{
							this.dependentFiles = Dependents.GetDependentsClass(shellList.CurrentNode as FolderBase, this);
						}
						else
						{
							this.dependentFiles = Dependents.GetDependentsClass(null, this);
						}
					});
				}

				if (dependentFiles == null)
					this.dependentFiles = Dependents.GetDependentsClass(null, this);
			}
		}

	}

}
