using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ScrollControls;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// A hidden list of the folder's files whose thumbnail cache is used to pick a
    /// preview image for the folder.
    /// </summary>
    internal sealed class FolderPreviewStrip
    {
        /// <summary>The strip's height in pixels.</summary>
        public const int Height = 150;

        /// <summary>How long to wait for thumbnails before picking from what is there.</summary>
        private const int TimeoutMs = 8000;
        /// <summary>
        /// Poll interval; about 53 polls fit in the timeout.
        /// </summary>
        private const int PollMs = 150;

        private readonly ShellListView _list;

        public FolderPreviewStrip(Prinotix.Product.Plugin plugin, Control host)
        {
            _list = new ShellListView(plugin)
            {
                Name = "listFolderPreview",
                Dock = DockStyle.None,
                Location = new Point(0, 0),
                // At least 600 px wide, or as wide as the host.
                Size = new Size(Math.Max(600, host.ClientSize.Width), Height),
                AllowDrop = false,
                HideSelection = false,
                UseCompatibleStateImageBehavior = false,
                VirtualMode = true,
                View = ListViewType.SmallIcons,
                Scrollable = false,
            };
            // 96-pixel thumbnails fit inside the 150-pixel strip height.
            _list.ImageSize = 96;
            host.Controls.Add(_list);
            // Kept behind the host's other controls so it does not cover them.
            _list.SendToBack();
        }

        public bool Visible
        {
            get => _list.Visible;
            set => _list.Visible = value;
        }

        /// <summary>
        /// One of <paramref name="files"/> with a real thumbnail, else null.
        /// </summary>
        public async Task<Image> PickAsync(IReadOnlyList<string> files, CancellationToken token)
        {
            Func<string, int> priorityOf = ThumbnailsRender.GetPreviewPriority;
            if (files == null || files.Count == 0 || _list.IsDisposed) return null;

            ShellListItem[] items = null;
            // Items are built and added on the UI thread because the list is a control; Invoke
            // blocks until that is done.
            _list.Invoke(new Action(() =>
            {
                _list.Items.Clear();
                items = files.Select(path => new ShellListItem(path) { Tag = path }).ToArray();
                _list.Items.AddRange(items);
                _list.CacheThread?.StartCacheItems(items, null);
            }));

            try
            {
                var waited = 0;
                while (waited < TimeoutMs)
                {
                    token.ThrowIfCancellationRequested();
                    // Stops early once a thumbnail with the top preview priority is ready, since
                    // nothing can rank ahead of it.
                    if (items.Any(item => item.HasRealThumbnail && priorityOf(Convert.ToString(item.Tag)) == 0)) break;
                    // Also stops once every item is final, since waiting longer gains nothing.
                    if (items.All(item => item.IsThumbnailFinal)) break;
                    await Task.Delay(PollMs, token).ConfigureAwait(false);
                    waited += PollMs;
                }

                // Ranks by preview priority, then real rendered thumbnails over embedded ones,
                // then list order as the tie break.
                var best = items.Select((item, index) => (item, index))
                    .Where(pair => pair.item.HasRealThumbnail)
                    .OrderBy(pair => priorityOf(Convert.ToString(pair.item.Tag)))
                    .ThenBy(pair => pair.item.HasEmbeddedThumbFlag ? 1 : 0)
                    .ThenBy(pair => pair.index)
                    .Select(pair => pair.item)
                    .FirstOrDefault();

                Logging.Instance.Debug($"[AiNameFolder] preview strip: {items.Length} candidates, {items.Count(item => item.HasRealThumbnail)} with a thumbnail, {items.Count(item => item.IsThumbnailFinal)} final, waited {waited} ms, best: {(best == null ? "none" : Convert.ToString(best.Tag))}");

                Image copy = null;
                if (best != null && !_list.IsDisposed)
                {
                    _list.Invoke(new Action(() =>
                    {
                        try
                        {
                            var source = best.Thumbnail;
                            // The thumbnail is copied on the UI thread, so the returned image
                            // stays valid after the list is cleared.
                            if (source != null) copy = new Bitmap(source);
                        }
                        catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is System.Runtime.InteropServices.ExternalException) { }
                    }));
                }
                return copy;
            }
            finally
            {
                // Clearing the items in every case, including cancellation, leaves no files held
                // in the hidden list.
                if (!_list.IsDisposed) _list.Invoke(new Action(() => _list.Items.Clear()));
            }
        }
    }
}
