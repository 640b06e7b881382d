/*
 * Resolves and caches per-item metadata objects that carry a user-entered description, keyed by
 * item name or ID. Both GetItemMeta overloads try a lazily created shared CacheMemory first. On a
 * miss they build an ItemMeta subtype picked by the first matching IsSupportFormat check and store
 * it under the same key, so an entry made by one overload is returned by the other. Update and the
 * obsolete UpdateDescription fetch that object, mark its source as Customer, apply the comment and
 * save it, while Get reads its description back.
 */
namespace Prinotix.Manager.ItemMeta
{
    using Prinotix.IO;
    using Prinotix.Extensions;

    public static class UserComment
    {
        /// <summary>
        /// Created on the first TryAddMeta call; until then every lookup misses and the cache
        /// helpers return null or false, or do nothing.
        /// </summary>
        private static CacheMemory _cache = null;

        private const int cacheTime = 180;

        /// <summary>
        /// Passed through to ItemMeta.Save as the storage choice; the two-argument Update uses
        /// Auto.
        /// </summary>
        public enum Save
        {
            Auto,
            File,
            Database,
        }

        [System.Obsolete("Use Get method instead")]
        public static string GetDescription(string itemID)
        {
            var meta = GetItemMeta(itemID);
            if (meta == null) return string.Empty;
            return meta.Description;
        }

        [System.Obsolete("Use Update method instead")]
        public static bool UpdateDescription(string itemID, string comment)
        {
            var meta = GetItemMeta(itemID);
            meta.Source = ItemMeta.MetaSource.Customer;
            meta.Update(comment);
            var result = meta.Save();
            return result;
        }

        public static bool Update(string itemID, string comment)
        {
            return Update(itemID, comment, UserComment.Save.Auto);
        }

        /// <summary>
        /// GetItemMeta(string) always yields an object, either cached or newly built, so Source can
        /// be set without a null check.
        /// </summary>
        public static bool Update(string itemID, string comment, UserComment.Save save)
        {
            var meta = GetItemMeta(itemID);
            meta.Source = ItemMeta.MetaSource.Customer;
            meta.Update(comment);
            var result = meta.Save(save);
            return result;
        }

        public static string Get(string itemID)
        {
            var meta = GetItemMeta(itemID);
            if (meta == null) return string.Empty;
            return meta.Description;
        }

        /// <summary>
        /// Returns null for a null item, or for a shell-backed item whose shell is missing or whose
        /// size is under 32; otherwise the cache, keyed by item.Name, is tried before a new object
        /// is built.
        /// </summary>
        public static ItemMeta GetItemMeta(ShellControls.ListItemBase item)
        {
            if (item == null) return null;
            if (item.HasShell())
            {
                if (item.Shell.IsMissing
                    || item.Shell.Size < 32UL) return null;
            }

            var data = TryGetMeta(item);
            if (data != null) return data;

            // Material list items are checked first, so they get MaterialMeta from their custom
            // attributes even if the name matches a file format; other items take the first
            // matching format, with plain ItemMeta as the fallback.
            if (item is ShellControls.MaterialListItem materialItem)
            {
                data = new MaterialMeta(materialItem.MaterialInfo.CustAttrib);
            }
            else if (ImageMeta.IsSupportFormat(item.Name))
            {
                data = new ImageMeta(item.Name);
            }
            else if (IesMeta.IsSupportFormat(item.Name))
            {
                data = new IesMeta(item.Name);
            }
            else if (GrowFxMeta.IsSupportFormat(item.Name))
            {
                data = new GrowFxMeta(item.Name);
            }
            else if (ModelMeta.IsSupportFormat(item.Name))
            {
                data = new ModelMeta(item.Name);
            }
            else
            {
                data = new ItemMeta(item.Name);
            }
            TryAddMeta(item.Name, data);

            return data;
        }

        public static ItemMeta GetItemMeta(string itemID)
        {
            var data = TryGetMeta(itemID);
            if (data != null) return data;

            if (ImageMeta.IsSupportFormat(itemID))
            {
                data = new ImageMeta(itemID);
            }
            else if (IesMeta.IsSupportFormat(itemID))
            {
                data = new IesMeta(itemID);
            }
            else if (GrowFxMeta.IsSupportFormat(itemID))
            {
                data = new GrowFxMeta(itemID);
            }
            else if (ModelMeta.IsSupportFormat(itemID))
            {
                data = new ModelMeta(itemID);
            }
            else
            {
                data = new ItemMeta(itemID);
            }
            TryAddMeta(itemID, data);
            return data;
        }

        internal static void CacheRemoveMeta(string item)
        {
            if (string.IsNullOrWhiteSpace(item)) return;
            if (_cache == null) return;
            _cache.Remove(item);
        }

        /// <summary>
        /// True only when an entry exists for the key and its Description is equal by ordinal,
        /// case-sensitive comparison; e.g. a cached "Oak" checked against "oak" gives false.
        /// </summary>
        internal static bool CacheContains(string item, string description)
        {
            if (string.IsNullOrWhiteSpace(item)) return false;
            if (_cache == null) return false;

            var data = _cache.Get<ItemMeta>(item);
            if (data != null && data.Description == description)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Blank keys are ignored, so items with empty names are never cached and are rebuilt on
        /// every lookup.
        /// </summary>
        internal static void TryAddMeta(string item, ItemMeta meta)
        {
            if (string.IsNullOrWhiteSpace(item)) return;

            if (_cache == null)
            {
                _cache = new CacheMemory(nameof(UserComment), 32, cacheTime);
            }

            _cache.Set(item, meta);
        }

        /// <summary>
        /// Returns null while the cache has not been created, even for a loaded MaxFileListItem. On
        /// a cache miss for such an item, a non-null description from its loaded file data is
        /// wrapped in ModelMeta and cached, skipping the format checks in GetItemMeta.
        /// </summary>
        private static ItemMeta TryGetMeta(ShellControls.ListItemBase item)
        {
            if (item == null || _cache == null) return null;

            var data = _cache.Get<ItemMeta>(item.Name);
            if (data != null) return data;

            if (item is ShellControls.MaxFileListItem maxItem)
            {
                if (maxItem.IsFileInfoLoaded)
                {
                    // Get the description from the loaded metadata (use current data even if not refresh cache because we user MaxFileListItem).
                    if (maxItem.FileInfo?.FileData?.Description != null)
                    {
                        data = new ModelMeta(item.Name, maxItem.FileInfo.FileData.Description);
                        TryAddMeta(item.Name, data);
                        return data;
                    }
                }
            }

            return null;
        }

        private static ItemMeta TryGetMeta(string item)
        {
            if (string.IsNullOrWhiteSpace(item)) return null;
            if (_cache == null) return null;

            var data = _cache.Get<ItemMeta>(item);
            if (data != null)
            {
                return data;
            }

            return null;
        }
    }
}
