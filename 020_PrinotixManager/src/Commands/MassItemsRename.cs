using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Renames the files of list items and keeps the list and the catalogue in step: the items
    /// stand for their new paths, the catalogue's links follow, the old thumbnails are dropped.
    /// </summary>
    internal static class MassItemsRename
    {
        /// <summary>
        /// Renames each mapping's file; <paramref name="renamed"/> gets those done and
        /// <paramref name="failed"/> the others. With <paramref name="keepExtension"/> the new name
        /// keeps the old extension; a sparse batch repaints the list once at the end.
        /// </summary>
        public static void RenameItems(ShellListView listView, List<NameMapping> mappings, bool keepExtension, bool sparseBatch,
            List<NameMapping> renamed, List<NameMapping> failed)
        {
            Dictionary<string, ListItemBase> items = listView.GetAllItems(false)
                .Where(item => !string.IsNullOrEmpty(item.Name))
                .GroupBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
            var done = new List<NameMapping>();
            foreach (NameMapping mapping in mappings)
            {
                string target = keepExtension ? Path.ChangeExtension(mapping.NewPath, Path.GetExtension(mapping.OldPath)) : mapping.NewPath;
                var operation = new FileOperation(new[] { mapping.OldPath }, new[] { target }) { RenameOnCollision = false };
                if (!operation.DoOperationSilent(FileOperationType.Rename))
                {
                    failed?.Add(mapping);
                    continue;
                }

                var result = new NameMapping(mapping.OldPath, target);
                done.Add(result);
                renamed?.Add(result);
                if (items.TryGetValue(mapping.OldPath, out ListItemBase item))
                    RenameShellItem(listView, item, target, done, sparseBatch);
            }

            if (done.Count == 0)
                return;

            PluginContext.Get(listView.Plugin).DataBase?.RenameShortCuts(done);
            UpdateAssets(listView, done.ToArray());
            if (sparseBatch)
                listView.InvokeIfNeeded(() => listView.Invalidate());
        }

        /// <summary>The item stands for the renamed file: its key, its text and its shell item.</summary>
        public static void RenameShellItem(ShellListView listView, ListItemBase item, string newPath, List<NameMapping> mappings, bool noRepaint = false)
        {
            if (item == null || string.IsNullOrWhiteSpace(newPath))
                return;

            listView.InvokeIfNeeded(() =>
            {
                item.Name = newPath;
                item.Text = AssetPath.GetFileName(newPath);
                item.SetShell(new ShellData(newPath));
                if (!noRepaint)
                    item.Invalidate(true);
            });
        }

        /// <summary>The thumbnails kept for the old paths are dropped, so that the items show the renamed files.</summary>
        public static void UpdateAssets(ShellListView listView, NameMapping[] mappings)
        {
            if (listView == null || mappings == null || mappings.Length == 0)
                return;

            listView.CacheThread?.RemoveFromCache(mappings.Select(mapping => mapping.OldPath).ToArray());
        }
    }
}
