using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Prinotix.Manager.Assets;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Configuration;
using Prinotix.IO;
using ListViewItem = System.Windows.Forms.ListViewItem;
using Prinotix.Extensions;
using Prinotix.Thumbnail;

namespace Prinotix.Manager.ShellControls
{
	/// <summary>
	/// List item representing a material.
	/// </summary>
	public sealed partial class MaterialListItem : ListItemBase, IDataBaseItem
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MaterialListItem"/> class.
		/// </summary>
		/// <param name="displayText">The display text.</param>
		/// <param name="text">The text.</param>
		/// <param name="parentNode">The parent node.</param>
		/// <param name="materialInfo">The material information.</param>
		public MaterialListItem(string displayText, string text, IMaterialLibrary parentNode, Material materialInfo) : base(text)
		{
			Name = Text;
			DisplayText = displayText;

			MaterialInfo = materialInfo;
			ParentNode = parentNode;
			ImageIndex = 0;
		}

		/// <summary>
		/// Gets the shell data.
		/// </summary>
		/// <value>
		/// The shell.
		/// </value>
		public override ShellData Shell
		{
			get
			{
				if (_shell == null)
				{
					_shell = PluginContext.MaterialShell;
				}

				return _shell;
			}
		}

		/// <summary>
		/// Gets or sets the item status.
		/// </summary>
		/// <value>
		/// The item status.
		/// </value>
		public override Status ItemStatus
		{
			get
			{
				if (_statusUnknown)
				{
					if (ParentNode == null)
					{
						// When resetting the list for a new scene or loading we may not have a parent
						return Status.Ok;
					}
					else if (ParentNode is SceneMaterialFolder)
					{
						_fileStatus = Status.Ok;
					}
					else if (ParentNode is MaterialLibrary material)
					{
						// Library materials are Missing when the library file named by the parent
						// is gone; scene materials never are. The result is cached until the
						// setter runs or the cache flag is reset.
						_fileStatus = FileEx.Exists(material.Name) ? Status.Ok : Status.Missing;
					}

					// Only reached when a parent exists, so a parentless item is checked again on
					// the next read instead of caching None.
					_statusUnknown = false;
				}

				return _fileStatus;
			}
			set
			{
				_statusUnknown = false;
				_fileStatus = value;
			}
		}

		/// <summary>
		/// Creates an exact copy of this item.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Object"/> that can be cast to <see cref="MaterialListItem"/>.
		/// </returns>
		public override object Clone()
		{
			// Clone material
			Material material = new(MaterialInfo.SuperClass, MaterialInfo.Localizedname, MaterialInfo.AnimHandle, MaterialInfo.SlotIndex, MaterialInfo.ParentAnimHandle)
			{
				CustAttrib = MaterialInfo.CustAttrib
			};

			MaterialListItem item = new(DisplayText, Text, ParentNode, material);

			// Clone used maps
			if (DependentFiles?.UsedMaps?.Count > 0)
			{
				// Copied into an array so the clone does not share the source's collection.
				item.DependentFiles.SetUsedMaps(DependentFiles.UsedMaps.ToArray());
			}

			// Clone subitems
			if (SubItems?.Count > 0)
			{
				// Each sub-item is rebuilt with the clone as owner; only the text is copied.
				ListViewItem.ListViewSubItem[] subItems = new ListViewItem.ListViewSubItem[SubItems.Count - 1];

				for (int i = 0; i < subItems.Length; i++)
				{
					subItems[i]= new ListViewItem.ListViewSubItem(item, this.SubItems[i + 1].Text);
				}

				item.SubItems.AddRange(subItems);
			}

			return item;
		}

		/// <summary>
		/// Gets the name of the item.
		/// </summary>
		/// <value>
		/// The item's text.
		/// </value>
		public override string Name => Text;

		/// <summary>
		/// Sets the shell data.
		/// </summary>
		/// <param name="shell">The shell.</param>
		public override void SetShell(ShellData shell)
		{
			_shellUpdateAttempted = false;
			// Item data is kept only on the first shell assignment when it is already initialized;
			// any later shell change discards it.
			bool dirty = _shell != null || _itemData == null || !_itemData.IsInit;

			_shell = shell;
			// Clearing the thumbnail also clears the stored upscale bytes through SetThumb.
			this.Thumbnail = null;

			if (dirty)
			{
				_itemData = null;
			}

			ToolTipText = string.Empty;
			dependentFiles = null;
			HasThumbnail = ThumbFlag.Unknown;
		}

		/// <summary>
		/// JPEG bytes of the original preview for the upscaled thumbnail.
		/// </summary>
		public byte[] OriginalPreviewJpeg { get; private set; }

		/// <summary>
		/// True once <see cref="OriginalPreviewJpeg"/> has been persisted.
		/// </summary>
		public bool PreviewPersisted { get; set; }

		/// <summary>
		/// Gets or sets a flag indicating whether the preview is incompatible.
		/// </summary>
		public bool IncompatiblePreview { get; set; }

		/// <summary>
		/// True when the user explicitly asked for this tile's thumbnail to be
		/// upscaled.
		/// </summary>
		public bool UpscaleRequested { get; set; }

		/// <summary>
		/// Replaces the thumbnail with an upscaled bitmap and stores the
		/// original JPEG bytes.
		/// </summary>
		public void SetUpscaledThumbnail(Image upscaled, byte[] originalJpeg, bool persisted)
		{
			// Assigning the thumbnail first goes through SetThumb, which clears the previous
			// bytes; the new bytes are stored afterwards so they survive.
			Thumbnail = upscaled;
			OriginalPreviewJpeg = originalJpeg;
			PreviewPersisted = persisted;
		}

		/// <summary>
		/// Set thumb to display in the image list
		/// </summary>
		/// <param name="thumb">The thumb.</param>
		protected override void SetThumb(Image thumb)
		{
			// Only clear the remembered upscale bytes when the thumbnail
			// actually changes.
			if (Thumbnail != thumb)
			{
				// Reassigning the same image keeps the upscale bytes, so a refresh with an
				// unchanged thumbnail does not lose them.
				OriginalPreviewJpeg = null;
				PreviewPersisted = false;
			}

			base.SetThumb(thumb);

			// When we get an icon of a material, update that Material tree node
			MaterialNode node = MaterialNode;

			if (thumb != null)
			{
				// The tree icon is only replaced when the material has no thumbnail file of its
				// own and the tree view is still alive.
				if (null != node?.TreeView && !node.TreeView.IsDisposed &&
				    string.IsNullOrWhiteSpace(DependentFiles.ThumbFile))
				{
					MaterialTreeView treeView = node.TreeView as MaterialTreeView;

					if (treeView != null && treeView.View != MaterialViewType.Details)
					{
						// The material's animation handle keys the image, so each material gets
						// its own entry in the tree's image list and a repeated key reuses that
						// slot.
						string key = node.MaterialInfo.AnimHandle.ToString();

						treeView.AddImage(key, thumb);

						// The selected key is set too, so the icon does not change when the node
						// is selected.
						node.ImageKey = node.SelectedImageKey = key;
					}
				}
			}
		}

		/// <summary>
		/// Gets the material icon.
		/// </summary>
		/// <param name="iconSize">The icon size.</param>
		/// <returns></returns>
		public override Image GetIcon(System.Windows.Size iconSize)
		{
			Image image = null;

			if (null != ListView)
			{
				// Returns null while the item is not in a list view.
				image = PluginContext.MaterialShell.GetIconBitmap(iconSize);
			}

			return image;
		}

		/// <summary>
		/// Gets or sets the display text for both file and folders.
		/// </summary>
		/// <value>
		/// A display text for both file and folders.
		/// </value>
		public override string DisplayText
		{
			get;
			set;
		}

		/// <summary>
		/// Initializes the dependent files.
		/// </summary>
		protected override void InitDependentFiles()
		{
			if (dependentFiles == null)
			{
				// Assumes the parent is a FolderBase; any other parent makes the cast throw.
				dependentFiles = Dependents.GetDependentsClass((FolderBase)ParentNode, this);
			}
		}

		/// <summary>
		/// Removes the item, clearing its tree view when its material node is the root node.
		/// </summary>
		public override void Remove()
		{
			// Guard so we don't null-deref when the node hasn't been added to a TreeView yet.
			if (MaterialNode?.TreeView != null &&
				MaterialNode.TreeView.Nodes.Count > 0 &&
				MaterialNode.TreeView.Nodes[0] == MaterialNode)
			{
				// When this material's node is the first root node the whole tree is cleared, not
				// just this node.
				MaterialNode.TreeView.Nodes.Clear();
			}

			base.Remove();
		}

		/// <summary>
		/// Gets the material information.
		/// </summary>
		/// <value>
		/// The material information.
		/// </value>
		public Material MaterialInfo
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets flag indicating whether this material is active or not.
		/// </summary>
		/// <value>
		/// True if this instance is active meditSlot, false otherwise.
		/// </value>
		public bool IsActiveMeditSlot
		{
			get;
			set;
		}

		/// <summary>
		/// Resets the material list item.
		/// </summary>
		public void Reset()
		{
			ToolTipText = string.Empty;
			dependentFiles = null;
			// Clearing the thumb file lets SetThumb push the material icon into the tree again.
			ItemData.ThumbFile = string.Empty;
		}

		/// <summary>
		/// Gets or sets the material node.
		/// </summary>
		/// <value>
		/// The material node.
		/// </value>
		public MaterialNode MaterialNode
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the parent node.
		/// </summary>
		/// <value>
		/// The parent node.
		/// </value>
		public IMaterialLibrary ParentNode
		{
			get;
			private set;
		}

		private long _dbIndex = -1;

		/// <summary>
		/// Gets or sets the index of the database.
		/// </summary>
		/// <value>
		/// The index of the database.
		/// </value>
		[DefaultValue(-1)]
		public long DbIndex
		{
			get
			{
				// -1 means not yet looked up. A failed or unavailable lookup leaves it at -1, so
				// the database is queried again on the next read.
				if (_dbIndex == -1)
				{
					// Don't set the DbIndex since the attr indexes can change
					if (ParentNode is SceneMaterialFolder || this.ListView is not ShellListView shellView || ParentNode is not FolderBase parentNode)
						return 0;

					var context = PluginContext.Get(shellView.Plugin);

					// The lookup is keyed by the material's custom attribute and the parent
					// folder's database index.
					Int64? dbIndex = context.DataBase.GetDbService()?.GetMaterialItemID(MaterialInfo.CustAttrib, parentNode.DbIndex);

					if (dbIndex != null)
					{
						_dbIndex = (long)dbIndex;
					}
				}

				return _dbIndex;
			}
			set
			{
				_dbIndex = value;
			}
		}

		/// <summary>
		/// Gets the DB Parent index for this material.
		/// </summary>
		/// <value>
		/// The parent index of the database.
		/// </value>
		public long ParentDbIndex { get; private set; }

		/// <summary>
		/// Whether or not this item has been initialized from the DB.
		/// </summary>
		/// <value>
		/// True if this instance is init; otherwise, false.
		/// </value>
		public bool IsInit => _dbIndex != -1;

		/// <summary>
		/// Sets this items DB Parent index
		/// </summary>
		/// <param name="dbIndex">Index of the database.</param>
		public void SetParentDbIndex(long dbIndex)
		{
			ParentDbIndex = dbIndex;
		}

		/// <summary>
		/// Gets the index.
		/// </summary>
		/// <value>
		/// The index.
		/// </value>
		int IDataBaseItem.Index => Index;
	}
}
