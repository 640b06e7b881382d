/*
 * Folds each column type onto the one the column's shared widths, titles and comparisons are keyed
 * by. Name variants become Shell, path variants Path, Dir becomes Folder, type and extension
 * become FileType, size variants FileSize, and the date variants ModifiedDate or CreatedDate.
 * FileStatus becomes Status. A group of types becomes UnDefined, and every other type comes back
 * unchanged, target types included, so a second call changes nothing.
 */
using Prinotix.Forms;

namespace Prinotix.Manager.ShellControls
{
    public sealed partial class ListViewColumn
    {
        /// <summary>
        /// The column type the column's widths, titles and comparisons know a type by: the code gives several types
        /// other names (the list's texts tell them apart: ListViewBase.GetItemText).
        /// </summary>
        internal static ListColumnType Known(ListColumnType type)
        {
            switch (type)
            {
                case ListColumnType.Name:
                case ListColumnType.NameExtension:
                case ListColumnType.BaseName:
                case ListColumnType.FullName:
                case ListColumnType.AssetFileName:
                    return ListColumnType.Shell;
                case ListColumnType.FullPath:
                case ListColumnType.AssetFilePath:
                case ListColumnType.AssetPath:
                    return ListColumnType.Path;
                case ListColumnType.Dir:
                    return ListColumnType.Folder;
                case ListColumnType.Type:
                case ListColumnType.Extension:
                    return ListColumnType.FileType;
                case ListColumnType.Size:
                case ListColumnType.SizeInt:
                case ListColumnType.SizeOnDisk:
                    return ListColumnType.FileSize;
                // GetLastWriteTime and Date join DateModified under ModifiedDate, while creation
                // dates go to CreatedDate, so the two date kinds stay apart.
                case ListColumnType.DateModified:
                case ListColumnType.Date:
                case ListColumnType.GetLastWriteTime:
                    return ListColumnType.ModifiedDate;
                case ListColumnType.DateCreated:
                case ListColumnType.GetCreationTime:
                    return ListColumnType.CreatedDate;
                case ListColumnType.FileStatus:
                    return ListColumnType.Status;
                // Unlike the default case, these do not come back as themselves: each of them,
                // None included, yields UnDefined.
                case ListColumnType.None:
                case ListColumnType.Id:
                case ListColumnType.Class:
                case ListColumnType.Category:
                case ListColumnType.Comment:
                case ListColumnType.Authors:
                case ListColumnType.Material:
                case ListColumnType.MaterialDefaultOrder:
                case ListColumnType.AssetLocationType:
                case ListColumnType.IsExternal:
                case ListColumnType.CustomNumeric:
                case ListColumnType.CustomString:
                case ListColumnType.StretchedWidth:
                    return ListColumnType.UnDefined;
                // Example: Shell, Path or Status is not listed above, so Known(Shell) returns
                // Shell and Known(Known(Name)) equals Known(Name).
                default:
                    return type;
            }
        }
    }
}
