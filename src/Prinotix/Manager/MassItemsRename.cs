using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;

namespace Prinotix.Manager
{
    /// <summary>
    /// What follows the rename of a file in the explorer: the files that depend on it (a material
    /// library's maps, a scene's xrefs) are renamed with it and the list shows their new names, and the
    /// scene's links to the renamed files are pointed at the new paths.
    /// </summary>
    internal static class MassItemsRename
    {
        /// <summary>
        /// Renames the dependents of the item that now has <paramref name="newPath"/>; the renames done
        /// are added to <paramref name="renamed"/>.
        /// </summary>
        public static void RenameShellItem(ShellListView listView, ListItemBase item, string newPath, List<NameMapping> renamed, bool silent = false)
        {
            if (item == null || string.IsNullOrEmpty(newPath)) return;
            var dependents = new Dictionary<Dependents.DependentsType, List<NameMapping>>();
            var maps = new ArrayList();
            item.DependentFiles.GetAllDependents(ref dependents, ref maps, newPath, listView?.CurrentNode as FolderBase);
            var mappings = dependents.Values.SelectMany(list => list).ToArray();
            // The item is the list's key of the new path (its Name), as the callers' lookups expect.
            item.SetName(newPath);
            if (mappings.Length == 0 || !new FileOperation(mappings).DoOperation(FileOperationType.Rename, silent)) return;
            renamed.AddRange(mappings);
            foreach (var mapping in mappings)
            {
                if (listView?.Items.Find(mapping.OldPath, false).FirstOrDefault() is ListItemBase dependent)
                {
                    dependent.SetName(mapping.NewPath);
                    dependent.SetShell(mapping.NewPath);
                    dependent.Invalidate(false);
                }
            }
        }

        /// <summary>
        /// Renames the files one by one (with the old extension kept when asked), and with each its
        /// dependents and its item in the list; files without an item in the list are renamed on disk
        /// only. The renames done go to <paramref name="renamed"/>, the ones refused to
        /// <paramref name="failed"/>; the catalogue's links and the scene's follow the renames done.
        /// </summary>
        public static void RenameItems(ShellListView listView, List<NameMapping> mappings, bool keepExtension, bool sparseBatch,
            List<NameMapping> renamed, List<NameMapping> failed)
        {
            int first = renamed.Count;
            foreach (var mapping in mappings)
            {
                string target = keepExtension ? System.IO.Path.ChangeExtension(mapping.NewPath, System.IO.Path.GetExtension(mapping.OldPath)) : mapping.NewPath;
                var operation = new FileOperation(new[] { mapping.OldPath }, new[] { target });
                if (!operation.DoOperationSilent(FileOperationType.Rename) || operation.OperationResult.Length == 0)
                {
                    failed.Add(mapping);
                    continue;
                }
                var done = operation.OperationResult.ToList();
                if (listView?.Items.Find(mapping.OldPath, false).FirstOrDefault() is ListItemBase item)
                {
                    RenameShellItem(listView, item, done[0].NewPath, done, true);
                    item.SetShell(done[0].NewPath);
                    item.Invalidate(false);
                }
                renamed.AddRange(done);
            }
            var now = renamed.Skip(first).ToList();
            if (now.Count == 0 || listView == null) return;
            PluginContext.Get(listView.Plugin).DataBase.RenameShortCuts(now);
            UpdateAssets(listView, now.ToArray());
        }

        /// <summary>The scene's links to the renamed files are pointed at their new paths.</summary>
        public static void UpdateAssets(ShellListView listView, NameMapping[] renamed) =>
            MaxScript.OnMaxScriptCommand(listView, MaxScriptCommands.RelinkAssetsAfterShellRename, renamed);
    }
}
