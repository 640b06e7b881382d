namespace Prinotix.Manager.Assets {
    using System.Collections.Generic;
    using Prinotix.Classes.Extensions;
    using Prinotix.Forms;
    using Prinotix.IO;
    using Prinotix.Manager.ShellControls;
    using Prinotix.Proxy;
    using Prinotix.Thumbnail;
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// A List view base that which lists all the assets.
    /// </summary>
    /// <seealso cref="Prinotix.Manager.ShellControls.ListViewBase" />
    public class AssetListViewBase : ListViewBase {
        /// <summary>
        /// The parent files
        /// </summary>
        private List<MaxFile> _parentFiles;

        #region Properties

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetListViewBase" /> class.
        /// </summary>
        public AssetListViewBase () { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetListViewBase" /> class.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        public AssetListViewBase ( Product.Plugin plugin ) : base( plugin ) { }

        #endregion

        #region Methods

        /// <inheritdoc />
        /// <summary> Eventhandler. Called by ListViewBase for size column events. </summary>
        /// <param name="delay"> Whether or not to fit the columns. </param>
        public override void FitColumns ( bool delay = false ) {
            // Fitting is skipped entirely when AutoFitColumns is off, whatever delay is passed.
            if (!this.AutoFitColumns)
                return;

            // Fitting can run late from layout events, after the list is already disposed.
            if (this.Items == null || this.Disposing || this.IsDisposed)
                return;

            base.FitColumns( delay );
        }

        /// <summary> Adds a items. </summary>
        /// <param name="items">  The items. </param>
        /// <param name="parent"> The parent. </param>
        /// <param name="clear">  Whether or not to clear previous items. </param>
        public void AddItems ( List<AssetItem> items, string parent, bool clear = true ) {
            List<AssetFileBase> dependets = new List<AssetFileBase>();

            // Every item shares one MaxFile built from parent as its owner; the clear argument is
            // not used.
            MaxFile maxFile = new MaxFile( parent );

            foreach (AssetItem asset in items) {
                AssetFile assetFile = new AssetFile( asset.AssetFileName, asset.ResolvedFile, asset.FileStatus, maxFile );

                dependets.Add( assetFile );
            }

            this.FillAssetFilesList( dependets );
        }

        /// <summary> Adds a items. </summary>
        /// <param name="parentFiles"> The parent files. </param>
        /// <param name="clear">       Whether or not to clear the. </param>
        public void AddItems ( List<ListItemBase> parentFiles, bool clear = true ) {
            // The cached parent list is replaced on each call; duplicates are dropped by path
            // comparison, so the same scene listed twice is processed once.
            this._parentFiles = new List<MaxFile>(parentFiles.Count);
            
            foreach (ListItemBase item in parentFiles) {
                if (this._parentFiles.Any(pFile => AssetPath.IsPathEquals(item.Name, pFile.AssetFileName)))
                    continue;

                MaxFile maxFile = new MaxFile( item.Name );
                
                // Missing parents are kept and marked for relinking rather than skipped.
                if (FileEx.Exists( item.Name ))
                    maxFile.FileStatus = Status.Found;
                else
                    maxFile.FileStatus = Status.Missing;

                this._parentFiles.Add( maxFile );
            }

            foreach (MaxFile maxFile in this._parentFiles) {
                this.FillAssetFilesList( maxFile );
            }

            // Items are appended without clearing, so earlier items remain; FillAssetFilesList
            // only fills currentItems and this line shows them.
            this.Items.AddRange( this.currentItems.ToArray() );
        }

        /// <summary> Gets the maximum files. </summary>
        /// <param name="includeHidden"> If included, hidden. </param>
        /// <param name="includeXrefs">  If included, Xrefs. </param>
        /// <returns> List of max files. </returns>
        public List<MaxFile> GetMaxFiles ( bool includeHidden = true, bool includeXrefs= false ) {
            List<MaxFile> maxFiles = new List<MaxFile>();

            // Hidden items come from currentItems, the full set; otherwise only the items in the
            // visible Items collection are read.
            if (includeHidden) {
                foreach (ListItemBase item in this.currentItems) {
                    AssetListItem dItem = (AssetListItem)item;

                    if (dItem.AssetFile is MaxFile)
                        maxFiles.Add( (MaxFile)dItem.AssetFile );
                }
            }
            else {
                foreach (object item in this.Items) {
                    AssetListItem dItem = (AssetListItem)item;
                    MaxFile       maxFile = dItem.AssetFile as MaxFile;

                    if (maxFile != null)
                        maxFiles.Add( maxFile );
                }
            }

            if (includeXrefs) {
                // A snapshot is iterated because GetxRefFiles adds to maxFiles while the loop
                // runs.
                List<MaxFile> originalFiles = maxFiles.ToList();

                foreach (MaxFile file in originalFiles) {
                    this.GetxRefFiles( file, ref maxFiles, true );
                }
            }

            return maxFiles;
        }

        /// <summary> Gets the xRef files. </summary>
        /// <param name="parent">     The parent. </param>
        /// <param name="xRefFiles">  [in,out] The Xref files. </param>
        /// <param name="recursive">  True to recursive. </param>
        public void GetxRefFiles ( MaxFile parent, ref List<MaxFile> xRefFiles, bool recursive ) {
            if (parent == null) return;

            foreach (AssetFileBase file in parent.DependentFiles) {
                MaxFile mFile = file as MaxFile;

                if (mFile != null) {
                    // Recursing only on newly added files stops endless loops when scenes
                    // reference each other.
                    bool added = xRefFiles.AddUnique( mFile );

                    if (added && recursive) {
                        this.GetxRefFiles( mFile, ref xRefFiles, recursive );
                    }
                }
            }
        }

        /// <summary> Specialized function to fill data into column information</summary>
        /// <param name="item">   The item to get information for </param>
        /// <param name="column"> The column to fill information in </param>
        public override void SetItemText ( ListItemBase item, ListViewColumn column ) {
            int colID = column.Index;

            if (colID < 0) return;

            // Items without a name or that are not asset items get an empty cell in this column.
            if (string.IsNullOrWhiteSpace( item.Name ) || !(item is AssetListItem aItem)) {
                item.SubItems[column.Index].Text = string.Empty;
                return;
            }

            switch ( column.ColumnType ) {
                case ListColumnType.FileType: aItem .SubItems[column.Index].Text = AssetPath.GetFileNameWithoutExtension( aItem.AssetFile.AssetFileName );
                    break;
                case ListColumnType.Name: item        .SubItems[column.Index].Text = AssetPath.GetFileName( aItem.AssetFile.AssetFileName );
                    break;
                case ListColumnType.Size:
                    ulong size = 0;

                    if (item.Shell != null)
                        size = item.Shell.Size;

                    item.SubItems[column.Index].Text = Prinotix.Strings.FormatSize( size );
                    break;
                case ListColumnType.Extension: item.SubItems[column.Index].Text = AssetPath.GetExtension( aItem.AssetFile.AssetFileName );
                    break;
                case ListColumnType.AssetFilePath: item.SubItems[column.Index].Text = aItem.AssetFile.AssetFilePath;
                    break;
                case ListColumnType.AssetFileName: {
                    // The asset file name is written only when the cell is empty, so text already
                    // set there is kept.
                    if (string.IsNullOrWhiteSpace( item.SubItems[column.Index].Text ))
                        item.SubItems[column.Index].Text = aItem.AssetFile.AssetFileName;

                    break;
                }
                // A missing shell leaves the date cells null instead of a text.
                case ListColumnType.GetCreationTime: item   .SubItems[column.Index].Text = item.Shell?.Created.ToString();
                    break;
                case ListColumnType.GetLastWriteTime: item  .SubItems[column.Index].Text = item.Shell?.Modified.ToString();
                    break;
                case ListColumnType.FileStatus: item        .SubItems[column.Index].Text = aItem.AssetFile.FileStatus.ToString();
                    break;
                default: item                               .SubItems[column.Index].Text = string.Empty;
                    break;
            }
        }

        /// <summary> Fill asset files list. </summary>
        /// <param name="maxFile"> The maximum file. </param>
        private void FillAssetFilesList ( MaxFile maxFile ) {
            if (maxFile?.FileInfo == null) 
                return;
            
            List<AssetFileBase> dependets = new List<AssetFileBase>();
            List<AssetItem> assets = maxFile.FileInfo.GetAssetFiles( true, false );

            foreach (AssetItem item in assets) {
                AssetFileBase assetFileBase;

                // Nested .max files become Xref MaxFiles and are expanded first, so their
                // dependents enter currentItems before the parent's own list. A scene already
                // open up this branch (a scene linking itself, or two linking each other) is
                // listed but not expanded again.
                if (item.AssetFileName.EndsIgnoreCase( ".max" )) {
                    assetFileBase = new MaxFile( item.AssetFileName, item.ResolvedFile, item.FileStatus, SceneType.xRefFile, false, maxFile );
                    MaxFile owner = maxFile;
                    while (owner != null && !AssetPath.IsPathEquals( owner.ResolvedFile, item.ResolvedFile ))
                        owner = owner.Parent;

                    if (owner == null)
                        this.FillAssetFilesList( (MaxFile)assetFileBase );
                }
                else { assetFileBase = new AssetFile( item.AssetFileName, item.ResolvedFile, item.FileStatus, maxFile ); }

                dependets.Add( assetFileBase );
            }

            this.FillAssetFilesList( dependets );
        }

        /// <summary> Fill asset files list. </summary>
        /// <param name="dependets"> The dependets. </param>
        protected void FillAssetFilesList ( IEnumerable<AssetFileBase> dependets ) {
            string temp = AssetPath.Combine( Path.GetTempPath(), "PrinotixTmp" );

            DirectoryEx.CreateDirectory( temp, true );

            foreach (AssetFileBase file in dependets) {
                AssetListItem item       = null;
                bool          createItem = false;

                // Files needing relinking never resolve a real path; they fall through to a
                // placeholder item.
                if (file.FileStatus != Status.Missing) {
                    try {
                        string fullPath = AssetPath.GetFullPath( file.ResolvedFile );
                        item       = new AssetListItem( file, fullPath );
                        createItem = true;
                    }
                    catch (Exception e) { Logging.Instance.Error( e, file.ResolvedFile ); }
                }

                if (!createItem) {
                    // A zero-length file per extension in the temp folder gives unresolved assets
                    // a shell to read icon and type from; it is created once and reused.
                    string fakeFile = AssetPath.Combine( temp, AssetPath.FixPathFileName( file.Extension ) );

                    if (!string.IsNullOrWhiteSpace( file.Extension ) && !System.IO.File.Exists( fakeFile )) {
                        try {
                            System.IO.Directory.CreateDirectory( temp );

                            System.IO.FileStream stream = System.IO.File.Create( fakeFile );
                            stream.Close();
                        }
                        catch (Exception e) {
                            Logging.Instance.Error( e, fakeFile );
                            // If the placeholder cannot be created, the asset is left out of the
                            // list.
                            continue;
                        }
                    }

                    ShellData fakeShell = new ShellData( fakeFile );
                    item = new AssetListItem( file, fakeShell ){ HasThumbnail = ThumbFlag.Yes };
                }

                if (item != null) {
                    this.SetItemText( item );
                    this.currentItems.Add( item );
                }
            }
        }

        #endregion
    }
}
