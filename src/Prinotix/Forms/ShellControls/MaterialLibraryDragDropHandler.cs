/*
 * Handles dragging, dropping and deleting for a material-library tree node: it decides whether the
 * node may be dragged, whether incoming data may land on it, which effect to show, and then
 * performs the drop. Data arrives either as internal DragData carrying list items or as an
 * operating-system file drop. When the material plugin reports V-Ray scanned material support,
 * vrscan files take their own import path. Both paths paste through MaxScript.OnPasteMaterials,
 * clear stale previews of list items the paste replaced, write moves and vrscan imports to the
 * database, and add rows when the target node is the one the list view shows.
 */
using Prinotix.Forms;
using Prinotix.Manager.Settings;

using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.IO.Shell;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using WindowWrapper = Prinotix.Manager.Install.WindowWrapper;


namespace Prinotix.Forms.ShellControls
{
    using Prinotix.Manager.Localization.Properties;
    public class MaterialLibraryDragDropHandler : DragDropHandler
    {

        #region properties

        public MaterialLibraryDragDropHandler( TreeviewAsset tree, FolderBase treeNode ) : base( tree, treeNode )
        {

        }

        /// <summary>
        /// Dragging is refused when the node or its shell is missing, and for a MaterialLibrary
        /// whose Type is anything but Mat; any other node with a shell may be dragged.
        /// </summary>
        public override bool AllowDrag
        {
            get
            {
                if ( TreeNode == null || TreeNode.NodeShell == null )
                {
                    return false;
                }

                if ( TreeNode is MaterialLibrary && ( TreeNode as MaterialLibrary )!.Type != MatLIbType.Mat )
                {
                    return false;
                }

                return true;
            }
        }

        #endregion


        #region methods

        /// <summary>
        /// Accepts only two kinds of data: internal drags that copy list items, and, with
        /// scanned-material support, file drops that contain at least one vrscan file.
        /// </summary>
        public override bool IsValidDropTarget( IDataObject dragData )
        {
            if ( !AllowDrag )
            {
                return false;
            }

            if ( dragData.GetDataPresent( typeof( DragData ) ) )
            {
                var data = ( DragData )dragData.GetData( typeof( DragData ) );

                if ( !data.IsCopyListItems )
                {
                    return false;
                }

                if ( IsDragToSameNode( data.Nodes, TreeNode ) )
                {
                    return false;
                }

                // Rejects a dragged node that is already a direct child of this target.
                if ( TreeNode!.Nodes.Contains( data.Node ) )
                {
                    return false;
                }

                if ( TreeNode is SceneMaterialFolder || data.Node is Catalog )
                {
                    return false;
                }

                // Whole libraries and scene folders are accepted whatever items they carry; any
                // other source needs scanned-material support and at least one vrscan item.
                if ( data.Node is MaterialLibrary or SceneMaterialFolder )
                {
                    return true;
                }

                if ( PluginManager.Material.IsVRayScannedMtlSupport() )
                {
                    // For example, with items named "a.max" and "b.VRSCAN" the drop is accepted,
                    // because the match ignores case; with only "a.max" it falls through to false.
                    if ( data.ListItems.Any( item => item != null && item.Name.EndsIgnoreCase( "." + ExtensionsManager.MatExtensions.vrscan ) ) )
                    {
                        return true;
                    }
                }
            }
            else if ( dragData.GetDataPresent( DataFormats.FileDrop ) && PluginManager.Material.IsVRayScannedMtlSupport() )
            {
                var paths = ( string[] )dragData.GetData( DataFormats.FileDrop );
                // A file drop that has no vrscan file is not a valid target.
                return paths.Any( @file => @file.EndsIgnoreCase( $".{ExtensionsManager.MatExtensions.vrscan}" ) );
            }

            return false;
        }

        /// <summary>
        /// Scroll marks data this node cannot take, and HandleDrop turns that into None. Internal
        /// drags move by default. They copy when Control is held, when the source is a scene
        /// material folder, or when AllowMove is false.
        /// </summary>
        public override DragDropEffects GetDragDropEffect( IDataObject dragData )
        {
            if ( !IsValidDropTarget( dragData ) )
            {
                return DragDropEffects.Scroll;
            }

            
            if ( dragData.GetDataPresent( typeof( DragData ) ) )
            {
                var data = ( DragData )dragData.GetData( typeof( DragData ) );

                if ( Control.ModifierKeys != Keys.Control && data.Node is not SceneMaterialFolder && data.AllowMove )
                {
                    return DragDropEffects.Move;
                }

                return DragDropEffects.Copy;
            }
            else if ( dragData.GetDataPresent( DataFormats.FileDrop ) && PluginManager.Material.IsVRayScannedMtlSupport() )
            {
                // A file drop that contains vrscan files shows Move, but after importing them
                // HandleDrop reports Copy.
                var files = GetVrMatDragFiles( dragData );
                if ( files.Length > 0 )
                    return DragDropEffects.Move;
            }

            return DragDropEffects.Scroll;
        }

        public override DragDropEffects HandleDrop( IDataObject dragData )
        {
            // The vrscan import runs before the normal paste, and when it handled files the drop
            // is over and reports Copy.
            if ( PluginManager.Material.IsVRayScannedMtlSupport() )
            {
                var dragDropAdvancedFile = DragMatAdvancedFiles( dragData );
                // 意味着完全处理了vrscan文件，返回copy效果。或者拖拽的文件中包含了vrscan文件确没有处理成功，返回None
                if ( dragDropAdvancedFile )
                    return DragDropEffects.Copy;
                if ( dragData.GetDataPresent( DataFormats.FileDrop ) && GetVrMatDragFiles( dragData ).Length > 0 )
                    return DragDropEffects.None;
            }

            // Past the vrscan branch, a non-Scroll result means the data is internal DragData,
            // because accepted file drops hold vrscan files and were consumed above; the cast
            // below relies on this.
            var result = GetDragDropEffect( dragData );
            if ( result == DragDropEffects.Scroll )
            {
                return DragDropEffects.None;
            }

            var draggedData = ( DragData )dragData.GetData( typeof( DragData ) );
            var data = draggedData.Node as MaterialLibrary;

            // 若拖入的是本地材质库
            if ( data != null && data.Type == MatLIbType.VrMat )
            {
                // A local VrMat library is always copied; any other source lets the drop data's
                // preferred effect override the computed result.
                result = DragDropEffects.Copy;
            }
            else
            {
                DragDropData.GetPreferredEffect( dragData, ref result );
            }

            // Only material items are pasted, and each is paired with its current name as a
            // MatDictionary entry.
            draggedData.ListItems.RemoveAll( item => !( item is MaterialListItem ) );

            var matDictionary = new List<MatDictionary>( draggedData.ListItems.Count );
            matDictionary.AddRange( draggedData.ListItems.Select( item => new MatDictionary( item, item.Name ) ) );

            Operation matOperation;

            if ( result == DragDropEffects.Move )
            {
                matOperation = Operation.Move;
            }
            else
            {
                matOperation = Operation.Copy;
            }

            Tree.ListView.BeginUpdate();
            // The snapshot is taken only when the target is the displayed node, so that items
            // which disappear during the paste can be found as replaced.
            var itemsBeforePaste = TreeNode == Tree.ListView.CurrentNode
                ? Tree.ListView.GetAllItems( false ).OfType<MaterialListItem>().ToList()
                : null;
            // The list is passed by ref, and after the call every entry's Item is read as a pasted
            // MaterialListItem.
            MaxScript.OnPasteMaterials( Tree.ListView, ref matDictionary, draggedData.Node, TreeNode, matOperation );
            if ( itemsBeforePaste != null )
            {
                InvalidateReplacedMaterialPreviews( itemsBeforePaste, matDictionary );
            }


            // Only a move updates the database. A target with DbIndex below 1 is first added as a
            // node, and if it still has no index the drop throws before any materials are updated.
            if ( matOperation == Operation.Move )
            {
                var items = matDictionary.Select( item => ( MaterialListItem )item.Item! )
                                         .ToArray();
                var database = GetDatabase();

                if ( TreeNode!.DbIndex < 1 )
                {
                    database.AddNode( TreeNode, false );
                }

                if ( TreeNode.DbIndex < 1 )
                {
                    throw new System.IO.InvalidDataException( $"{Logging.GetCurrentMethod()} can't add material node {TreeNode} to database" );
                }

                database.UpdateMaterials( items, TreeNode, Scene.Renderers.MeditRend );
                database.UpdateMatLibHash( TreeNode );
            }

            // Rows are added only to the list of the displayed node; for any other target the list
            // view keeps its rows.
            if ( TreeNode == Tree.ListView.CurrentNode )
            {
                UpdateListViewSubItems( matDictionary );
            }

            Tree.ListView.EndUpdate();

            return result;
        }

        // 处理拖拽vrscan到listview中
        private bool DragMatAdvancedFiles( IDataObject dragData )
        {
            // Returns true once it has run a vrscan import. It returns false when there is no
            // scanned-material support, when the source is a local VrMat library (HandleDrop
            // pastes those), when the drag is not a list-item copy, or when no vrscan file is
            // found.
            if ( !PluginManager.Material.IsVRayScannedMtlSupport() )
                return false;

            List<string>? files = null;

            // 1) drag file(s) from OS
            if ( dragData.GetDataPresent( DataFormats.FileDrop ) )
            {
                files = GetVrMatDragFiles( dragData ).ToList();
            }
            // 2) drag from our internal tree/list
            else if ( dragData.GetDataPresent( typeof( DragData ) ) )
            {
                var data = ( DragData )dragData.GetData( typeof( DragData ) );
                var fromLib = data.Node as MaterialLibrary;
                // Local render metadata libraries are no file import: HandleDrop copies their
                // materials with its own paste.
                if ( fromLib != null && fromLib.Type == MatLIbType.VrMat )
                    return false;
                if ( !data.IsCopyListItems )
                    return false;

                // For internal drags, the Name of each vrscan list item is used as the source file
                // path.
                files = data.ListItems
                            .Where( item => item != null && item.Name.EndsIgnoreCase( $".{ExtensionsManager.MatExtensions.vrscan}" ) )
                            .Select( item => item.Name )
                            .ToList();
            }

            if ( files == null || files.Count == 0 )
                return false;

            // 在 matDictionary 中放入源文件路径（ListItem 置 null）
            var matDictionary = new List<MatDictionary>();
            // Each entry starts with a null Item and the file path as its name; after the paste,
            // Item is read as the new MaterialListItem.
            foreach ( var vrmatPath in files )
            {
                var mat = new MatDictionary( null, vrmatPath );   // 路径当 key
                matDictionary.Add( mat );
            }

            Tree.ListView.BeginUpdate();
            var itemsBeforePaste = TreeNode == Tree.ListView.CurrentNode
                ? Tree.ListView.GetAllItems( false ).OfType<MaterialListItem>().ToList()
                : null;
            // A null source node and Copy make this a file import, so the source files are never
            // moved.
            MaxScript.OnPasteMaterials( Tree.ListView, ref matDictionary, null, TreeNode, Operation.Copy );
            if ( itemsBeforePaste != null )
            {
                InvalidateReplacedMaterialPreviews( itemsBeforePaste, matDictionary );
            }

            // 把 vrscan 旁边的 .png 复制到新材质的缩略图位置，否则图库视图只显示一个空占位图。
            if ( matDictionary.Count > 0 )
            {
                // The thumbnail directory of the first pasted item is created once and serves as
                // the folder for every thumbnail.
                var firstItem = ( MaterialListItem )matDictionary[ 0 ].Item!;
                var destDir   = AssetPath.GetDirectoryName( firstItem.DependentFiles!.ThumbFile );

                if ( DirectoryEx.CreateDirectory( destDir, true ) )
                {
                    // Index i pairs matDictionary[i] with files[i], which assumes the paste keeps
                    // order and count. For example, files[1] "b.vrscan" looks for "b.png" beside
                    // it and copies it without overwriting an existing thumbnail.
                    for ( int i = 0; i < matDictionary.Count; i++ )
                    {
                        var mat = matDictionary[ i ];
                        if ( mat.Item is not MaterialListItem newItem )
                            continue;

                        var vscanFile = System.IO.Path.ChangeExtension( files[ i ], ".png" );

                        if ( System.IO.File.Exists( vscanFile ) )
                        {
                            var sceneFile = System.IO.Path.ChangeExtension( newItem.DependentFiles!.ThumbFile, ".png" );
                            FileEx.Copy( vscanFile, sceneFile, false ); // overwrite=false
                        }
                    }
                }

                var materialItems = matDictionary.Select( item => ( MaterialListItem )item.Item! ).ToArray();
                // mat 写数据库
                var db = GetDatabase();
                // Unlike the move path, the node is added to the database every time, and only the
                // resulting index is checked.
                db.AddNode( TreeNode, false );
                if ( TreeNode!.DbIndex < 1 )
                    throw new System.IO.InvalidDataException( $"{Logging.GetCurrentMethod()} can't add material node {TreeNode} to database" );
                // Imported materials are new, so they are added, not updated as in a move.
                db.AddMaterials( materialItems, TreeNode, Scene.Renderers.MeditRend );
            }

            if ( TreeNode == Tree.ListView.CurrentNode )
                UpdateListViewSubItems( matDictionary );
            Tree.ListView.EndUpdate();

            // Reports the import as handled even when the paste returned no entries.
            return true;
        }

        /// <summary>
        /// Returns the dropped vrscan files, and an empty array when there is none; other
        /// dropped files are not pasted.
        /// </summary>
        private static string[] GetVrMatDragFiles( IDataObject dragData )
        {
            // For example, a drop of "a.vrscan", "b.jpg" and "C.VRSCAN" returns "a.vrscan" and
            // "C.VRSCAN"; data that is not a string array also gives an empty array.
            if ( dragData.GetData( DataFormats.FileDrop ) is not string[] files ||
                 !files.Any( file => file.EndsIgnoreCase( $".{ExtensionsManager.MatExtensions.vrscan}" ) ) )
            {
                return [];
            }

            return files.Where( file => file.EndsIgnoreCase( $".{ExtensionsManager.MatExtensions.vrscan}" ) ).ToArray();
        }

        /// <summary>
        /// Builds one text per list column for each pasted item, inserts the items at once, scrolls
        /// the first into view and then empties the caller's list.
        /// </summary>
        private void UpdateListViewSubItems( List<MatDictionary> matDictionary )
        {
            if( matDictionary.Count <= 0 )
                return;
            var first = ( MaterialListItem )matDictionary[ 0 ].Item!;  

            // newId starts at the current row count and grows by one per column, not per item.
            // With 3 columns, Id in column 0 and 10 rows, two items get Ids "10" and "13".
            var newId = Tree.ListView.Items.Count;

            var newItems = new List<ListItemBase>();
            foreach ( var item in matDictionary )
            {
                var newItem = ( MaterialListItem )item.Item!;
                var newSubItems = new List<string>();

                foreach ( ListViewColumn column in Tree.ListView.Columns )
                {
                    switch ( column.ColumnType )
                    {
                        case ListColumnType.Type:
                            // The Type column adds an empty text only for an item that has no
                            // sub-items yet.
                            if ( newItem!.SubItems.Count == 0 )
                                newSubItems.Add( string.Empty );
                            break;
                        case ListColumnType.Class:
                            newSubItems.Add( newItem!.MaterialInfo!.Localizedname );
                            break;
                        case ListColumnType.Id:
                            newSubItems.Add( newId.ToString() );
                            break;
                        default:
                            newSubItems.Add( string.Empty );
                            break;
                    }

                    newId++;
                }

                newItem!.SubItems.AddRange( newSubItems.ToArray() );
                newItems.Add( newItem );
            }

            Tree.ListView.InsertItems( newItems, true, true, true );
            Tree.ListView.EndUpdate();

            if ( first != null )
            {
                first.EnsureVisible();
            }


            first?.Invalidate( false );

            // Emptying the list also clears the caller's matDictionary, because the list is shared
            // by reference.
            matDictionary.Clear();
        }

        /// <summary>
        /// Items that were listed before the paste and are gone afterwards count as replaced. Each
        /// new item is matched to a replaced one by name, ignoring case, and the match's stored
        /// previews, cached images and cache file are dropped so the new item does not show the old
        /// picture.
        /// </summary>
        private void InvalidateReplacedMaterialPreviews( List<MaterialListItem> itemsBeforePaste, List<MatDictionary> matDictionary )
        {
            if ( itemsBeforePaste.Count == 0 || matDictionary.Count == 0 )
            {
                return;
            }

            var itemsAfterPaste = new HashSet<ListItemBase>( Tree.ListView.GetAllItems( false ).OfType<ListItemBase>() );
            var replacedItems = itemsBeforePaste.Where( item => !itemsAfterPaste.Contains( item ) ).ToList();
            if ( replacedItems.Count == 0 )
            {
                return;
            }

            var database = GetDatabase();
            var thumbnailCache = Tree.ListView?.CacheThread;

            foreach ( var matItem in matDictionary )
            {
                if ( matItem.Item is not MaterialListItem newItem )
                {
                    continue;
                }

                var oldItem = replacedItems.FirstOrDefault( item =>
                    string.Equals( item.Name, newItem.Name, StringComparison.OrdinalIgnoreCase ) );
                if ( oldItem == null )
                {
                    continue;
                }

                database?.DeleteMaterialPreview( oldItem );

                // The new item's own stored preview is deleted too when its CustAttrib differs
                // from the old item's.
                if ( newItem.MaterialInfo != null &&
                    newItem.MaterialInfo.CustAttrib != oldItem.MaterialInfo?.CustAttrib )
                {
                    database?.DeleteMaterialPreview( newItem );
                }

                // 不清除旧 key 时，原图更换后仍会复用库中的旧缩略图。
                thumbnailCache?.ForgetCachedImage( oldItem );
                thumbnailCache?.ForgetCachedImage( newItem );

                var cacheFile = oldItem.DependentFiles?.CacheFile;
                // A cache file is deleted only when the path is recognised as a cache path.
                if ( Manager.Assets.Dependents.IsCachePath( cacheFile ) )
                {
                    FileEx.Delete( cacheFile );
                }

                newItem.DependentFiles?.ResetCacheFileName();
                newItem.Thumbnail = null;
            }
        }

        /// <summary>
        /// Collects one cache file per item, keyed by its parent library's DbIndex, or 0 when the
        /// parent is not a MaterialLibrary. Duplicates are merged, and only files that exist are
        /// deleted.
        /// </summary>
        private static void DeleteCacheMatlibFiles( IEnumerable<MaterialListItem> matItems )
        {
            var cacheMatFiles = new List<string>();
            foreach ( var item in matItems )
            {
                var library = item.ParentNode as MaterialLibrary;
                var libIndex = library?.DbIndex ?? 0L;
                var cacheMatLibFile = Manager.Assets.MaterialDependents.GetCacheMatLibFile( item, libIndex );
                cacheMatFiles.AddUnique( cacheMatLibFile, true );
            }

            foreach ( var file in cacheMatFiles )
            {
                if ( string.IsNullOrWhiteSpace( file ) || !( System.IO.File.Exists( file ) ) )
                    continue;
                System.IO.File.Delete( file );
            }
        }


        /// <summary>
        /// An empty list returns without asking. Silent mode skips gathering dependents and
        /// starting the shell dialog manager, but the confirmation box is still shown.
        /// </summary>
        public override void DeleteItems( List<ListItemBase> items, ref bool isCancel, bool silent = false )
        {
            if ( items.Count < 1 )
            {
                return;
            }

            var missingDependent = new Dictionary<Manager.Assets.Dependents.DependentsType, List<NameMapping>>();
            var dependentPaths = new ArrayList();

            if ( !silent )
            {
                foreach ( var item in items )
                {
                    item.DependentFiles.GetAllDependents( ref missingDependent, ref dependentPaths, item.Name, TreeNode, delete: true );
                }
            }

            var dialogOwner = MaxScript.GetMaxHWND();
            using var shellSystemDialogManager = GetShellSystemDialogManager( missingDependent, dialogOwner );
            if ( !silent && shellSystemDialogManager != null)
            {
                shellSystemDialogManager.Start();
            }

            string question;
            // With one item the question shows its tooltip; with several it shows only the count.
            if ( items.Count == 1 )
            {
                question = $"{Resources.MaterialLibraryDragDrop_DeletePermanentlyQuestion}\n\n{items.First().ToolTipText}";
            }
            else
            {
                question = string.Format( Resources.MaterialLibraryDragDrop_DeletePermanentlyQuestionsFormat, items.Count );
            }

            var result = MessageBox.Show(
                new WindowWrapper( dialogOwner ),
                question,
                Resources.MaterialLibraryDragDrop_DeleteMaterialsFromLibraryCaption,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning );

            if ( result == DialogResult.No )
            {
                // Answering No sets isCancel and leaves every file and record untouched.
                isCancel = true;
                return;
            }

            // Order after confirmation: dependent files, cached library files, the MaxScript
            // delete, then the database rows and library hash.
            DeleteDependFiles( out _, shellSystemDialogManager, missingDependent );

            // Every item is cast to MaterialListItem, so any other item type throws
            // InvalidCastException here.
            var materialItems = items.Select( item => ( MaterialListItem )item ).ToList();
            DeleteCacheMatlibFiles( materialItems );

            // Only items with a positive DbIndex have database rows to remove.
            var materialIndices = materialItems
                                  .Select( item => item.DbIndex )
                                  .Where( index => index > 0 )
                                  .ToList();

            var materialData =
                items.Select( item => new MatDictionary( item, item.Name ) ).ToList();
            MaxScript.OnMaterialsOperation( Tree.ListView, ref materialData, TreeNode, Operation.Delete );

            var database = GetDatabase();
            database.RemoveMaterials( TreeNode, materialIndices );
            database.UpdateMatLibHash( TreeNode );

            materialData.Clear();
        }

        #endregion

    }
}
