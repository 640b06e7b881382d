using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Forms.Extensions;
using Prinotix.Thumbnail;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// Loads the thumbnails of a list's items in the background, from each file's shell data, and keeps them in
    /// <see cref="ImageCache"/> by path, so that a folder shown again draws at once. A loaded thumbnail becomes the
    /// item's <see cref="ListItemBase.Thumbnail"/> and its picture in the list's large image list.
    /// </summary>
    public class ListThumbnailCache
    {
        private readonly ListViewBase _listView;
        private CancellationTokenSource _cancel = new CancellationTokenSource();

        public ListThumbnailCache(ListViewBase listView)
        {
            _listView = listView;
            ImageCache = new Cache();
        }

        /// <summary>The loaded thumbnails by path.</summary>
        public Cache ImageCache { get; }

        /// <summary>Whether thumbnails are being loaded.</summary>
        public bool IsRunning { get; private set; }

        /// <summary>Loads the thumbnails of the items the list shows on screen.</summary>
        public void StartCacheVisibleItems()
        {
            if (_listView.IsDisposed)
            {
                return;
            }
            StartCacheItems(_listView.GetVisibleItems().OfType<ListItemBase>().ToList(), null);
        }

        /// <summary>Loads the thumbnails of the items that have none, then calls <paramref name="completed"/>.</summary>
        public void StartCacheItems(IEnumerable<ListItemBase> items, Action completed)
        {
            var pending = items.Where(item => item != null && item.Thumbnail == null).ToList();
            var token = _cancel.Token;
            var size = _listView.ImageSize;
            IsRunning = true;
            _listView.OnCacheStart();
            Task.Run(() =>
            {
                foreach (var item in pending)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }
                    LoadThumbnail(item, size);
                }
            }, token).ContinueWith(task =>
            {
                IsRunning = false;
                _listView.InvokeIfNeeded(() =>
                {
                    _listView.OnCacheComplete();
                    completed?.Invoke();
                });
            });
        }

        private void LoadThumbnail(ListItemBase item, int size)
        {
            Image image;
            if (item is MaterialListItem)
            {
                // A material's preview is its cached or rendered picture, not the shell's icon of a library.
                image = ThumbnailsRender.GetThumbnail(new Size(size, size), item, _listView, true);
                if (image == null)
                {
                    item.HasThumbnail = ThumbFlag.No;
                    return;
                }
            }
            else if (!ImageCache.GetFromCache(item.Name, false, out image))
            {
                var shell = item.Shell;
                if (shell == null || shell.IsMissing)
                {
                    item.HasThumbnail = ThumbFlag.No;
                    return;
                }
                try
                {
                    // A file the shell has no picture of gets the plug-in's own preview (a scene's embedded one, a
                    // picture the host reads, a render), else its icon.
                    var bounds = new System.Windows.Size(size, size);
                    image = shell.GetImage(bounds, ShellThumbnailFormatOption.ThumbnailOnly)
                            ?? ThumbnailsRender.GetThumbnail(new Size(size, size), item, _listView)
                            ?? shell.GetImage(bounds, ShellThumbnailFormatOption.IconOnly);
                }
                catch (Exception)
                {
                    image = null;
                }
                if (image == null)
                {
                    item.HasThumbnail = ThumbFlag.No;
                    return;
                }
                ImageCache.Set(item.Name, image);
            }
            _listView.InvokeIfNeeded(() => ShowThumbnail(item, image));
        }

        /// <summary>Makes the picture the item's thumbnail and the one the list draws for it.</summary>
        internal void ShowThumbnail(ListItemBase item, Image image)
        {
            if (_listView.IsDisposed)
            {
                return;
            }
            item.Thumbnail = image;
            item.HasThumbnail = ThumbFlag.Cache;
            _listView.LargeImageList.Images.RemoveByKey(item.Name);
            _listView.LargeImageList.Images.Add(item.Name, image);
            _listView.SmallImageList.Images.RemoveByKey(item.Name);
            _listView.SmallImageList.Images.Add(item.Name, image);
            item.ImageKey = item.Name;
            item.Invalidate(false);
        }

        /// <summary>Stops loading.</summary>
        public void Stop()
        {
            _cancel.Cancel();
            _cancel = new CancellationTokenSource();
        }

        /// <summary>Forgets the items' thumbnails, so that they are loaded again.</summary>
        public void RemoveFromCache(IEnumerable<ListItemBase> items, bool reload = false)
        {
            var list = items.Where(item => item != null).ToList();
            foreach (var item in list)
            {
                ForgetCachedImage(item);
            }
            if (reload)
            {
                StartCacheItems(list, null);
            }
        }

        public void RemoveFromCache(string[] files)
        {
            foreach (var file in files)
            {
                ImageCache.Remove(file);
            }
        }

        /// <summary>Loads the items' thumbnails anew.</summary>
        public void InvalidateThumbnails(IEnumerable<ListItemBase> items)
        {
            RemoveFromCache(items, true);
        }

        /// <summary>Forgets the thumbnails of the material items (their previews are rendered again).</summary>
        public void ForgetMaterialPreviews()
        {
            RemoveFromCache(_listView.GetAllItems(false).OfType<MaterialListItem>().Cast<ListItemBase>().ToList());
        }

        public void ForgetCachedImage(ListItemBase item)
        {
            ImageCache.Remove(item.Name);
            item.Thumbnail = null;
            item.HasThumbnail = ThumbFlag.Unknown;
        }

        /// <summary>Thumbnails by path.</summary>
        public class Cache
        {
            private readonly ConcurrentDictionary<string, Image> _images = new ConcurrentDictionary<string, Image>(StringComparer.OrdinalIgnoreCase);

            public void Set(string key, Image image)
            {
                if (!string.IsNullOrEmpty(key) && image != null)
                {
                    _images[key] = image;
                }
            }

            /// <summary>The cached thumbnail; <paramref name="clone"/> hands out a copy the caller may dispose.</summary>
            public bool GetFromCache(string key, bool clone, out Image image)
            {
                image = null;
                if (string.IsNullOrEmpty(key) || !_images.TryGetValue(key, out var cached))
                {
                    return false;
                }
                image = clone ? (Image)cached.Clone() : cached;
                return true;
            }

            public void Remove(string key)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    _images.TryRemove(key, out _);
                }
            }

            public void ClearCache()
            {
                _images.Clear();
            }
        }
    }
}
