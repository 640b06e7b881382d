using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Prinotix.Classes.Extensions;
using Prinotix.Configuration.Update.UpdateModelsMeta;
using Prinotix.IO;
using Prinotix.Manager.Update.Finder;

using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using VelroRen.Core.Types;

namespace Prinotix.Configuration.Update.UpdateModelsMeta
{
    /// <summary>
    /// Reads .dsk sidecars under the given folders, writes their comments into the models and files
    /// each model under tag categories below one parent tag.
    /// </summary>
    public static class CommentsAndTags
    {
        private static bool _inProcess;

        public static event EventHandler<ProgressEventArgs> ProgressChanged;
        public static event EventHandler Complete;

        public static void Run(string[] directories, DbService dbService, string parentCategory)
        {
            if (directories == null || directories.Length == 0)
            {
                return;
            }

            var directoriesList = MakeDirsUnique(directories);

            // The parent tag is looked up or created first so every tag category made here hangs
            // beneath it.
            var parentId = GetParentId(dbService, parentCategory, DbCategory.Models);
            var categories = new ConcurrentDictionary<long, string> ();

            using (DataTable rDirectories = dbService.GetAllCategories(DbCategory.Models))
            {
                foreach (DataRow row in rDirectories.Rows)
                {
                    var id = row.Field<long?>(Column.ParentId);
                    var catName = row.Field<string>(Column.Path);

                    // Only categories directly under the parent are cached, and a repeated name
                    // keeps the first id seen.
                    if (id == parentId && !categories.Values.Any(cat => cat.EqualsIgnoreCase(catName)))
                    {
                        categories[row.Field<long>(Column.Id)] = catName;
                    }
                }
            }

            // With SQLite the work runs on the calling thread and pumps messages; otherwise it
            // runs on a background thread that still calls DoEvents.
            if (dbService is VelroRen.Core.Services.SQLiteService)
            {
                ConvertDescription(directoriesList, dbService, categories, parentId, DbCategory.Models, true);
            }
            else
            {
                Thread thread = new(() => ConvertDescription(directoriesList, dbService, categories, parentId, DbCategory.Models, true))
                {
                    IsBackground = true
                };

                thread.Start();
            }
        }

        /// <summary>
        /// Only clears the flag; the loops check it between directories and between files.
        /// </summary>
        public static void Stop()
        {
            _inProcess = false;
        }

        private static void ConvertDescription(List<string> directories, DbService dbService, ConcurrentDictionary<long, string> categories, long? parentId, DbCategory treeType, bool doEvents = false)
        {
            int index = 0;
            _inProcess = true;

            foreach (var directory in directories)
            {
                if (!_inProcess)
                {
                    break;
                }

                index += 1;
                if (ProgressChanged != null)
                {
                    ProgressEventArgs progressEventArgs = new(directory, directories.Count, index);
                    ProgressChanged.Invoke("Directories", progressEventArgs);
                    if (doEvents)
                    {
                        Application.DoEvents();
                    }
                }

                var files = new List<string>();
                SystemSearch.GetFiles(directory, files, -1, ".dsk", doEvents);
                int fileIndex = 0;

                foreach (var file in files)
                {
                    if (!_inProcess)
                    {
                        break;
                    }

                    fileIndex += 1;
                    var meta = new UpdateMeta(file, dbService);
                    // Sidecars whose model file does not exist are skipped without saving or
                    // tagging.
                    if (!AssetFile.Exists(meta.ParentFile))
                    {
                        if (doEvents)
                        {
                            Application.DoEvents();
                        }

                        continue;
                    }

                    meta.Save();

                    if (meta.TagsList == null || meta.TagsList.Count == 0)
                    {
                        if (doEvents)
                        {
                            Application.DoEvents();
                        }

                        continue;
                    }

                    foreach (string? catName in meta.TagsList)
                    {
                        var cat = categories.Where(e => e.Value.EqualsIgnoreCase(catName)).Select(e => e).FirstOrDefault();
                        long? id;
                        // A default pair means no cached category has this name, so a new tag
                        // directory is created and cached for later files.
                        if (cat.Equals(default(KeyValuePair<long, string>)))
                        {
                            id = dbService.AddDirectory(DirectoryType.Favorites, catName, parentId, 0, treeType);
                            if (id != null)
                            {
                                categories[id.Value] = catName;
                            }
                        }
                        else
                        {
                            id = cat.Key;
                        }

                        if (id != null)
                        {
                            dbService.AddShortCuts(id.Value, [meta.ParentFile]);
                        }
                    }

                    if (ProgressChanged != null)
                    {
                        ProgressEventArgs progressEventArgs = new(file, files.Count, fileIndex);
                        ProgressChanged.Invoke("Files", progressEventArgs);

                        if (doEvents)
                        {
                            Application.DoEvents();
                        }
                    }
                }
            }

            Complete?.Invoke(dbService, EventArgs.Empty);

            // The completion message appears only when the run was not stopped.
            if (_inProcess)
            {
                MessageBox.Show(@"Complete!");
            }

            _inProcess = false;
        }

        /// <summary>
        /// Removes case-insensitive duplicates and, with more than one folder, drops entries that
        /// resolve to the same local folder as a network or mapped path in the list.
        /// </summary>
        private static List<string> MakeDirsUnique(string[] directories)
        {
            var directoriesExists = directories.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

            if (directoriesExists.Count > 1)
            {
                Shares.Update();

                List<string> dirsToRemove = [];

                foreach (var dir in directoriesExists)
                {
                    if (!Shares.IsPathOnLocal(dir))
                    {
                        continue;
                    }

                    if (!Shares.IsNetworkPath(dir) && !Shares.IsMappedPath(dir))
                    {
                        continue;
                    }

                    var localPath = Shares.Instance.ShareToPath(dir);
                    if (AssetPath.IsPathEquals(localPath, dir))
                    {
                        continue;
                    }

                    var dirsToRemoveTest = directoriesExists.FindAll(dirTest => AssetPath.IsPathEquals(localPath, dirTest));
                    dirsToRemove.AddRange(dirsToRemoveTest);
                }

                directoriesExists.RemoveAll(dir => dirsToRemove.Contains(dir));
            }

            return directoriesExists;
        }

        private static long? GetParentId(DbService dbService, string parentCategory, DbCategory treeType)
        {
            string sql = $"SELECT {Tables.directory}.{Column.Id} FROM {Tables.directory} " +
                $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.Id}={Tables.directory}.{Column.DirectoryDataId}" +
                $" WHERE Path=@{Column.Path} " +
                $" AND {Column.DirectoryType}={(byte)DirectoryType.Favorites} AND {Column.Category}={(byte)treeType}";

            var parameters = new System.Data.Common.DbParameter[]
            {
                dbService.DbConnector.GetDbParameter($"@{Column.Path}" , parentCategory),
            };

            DataTable dt = dbService.DbConnector.GetTable(sql, parameters);
            long? parentId = null;

            if (dt != null && dt.Rows.Count > 0)
            {
                parentId = dt.Rows[0].Field<long>(Column.Id);
            }
            else
            {
                parentId = dbService.AddDirectory(DirectoryType.Favorites, parentCategory, null, 0, treeType);
            }

            return parentId;
        }
    }
}
