using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager
{
    /// <summary>Loads the animated previews (GIF) that the preview cache holds for the videos a list shows.</summary>
    public sealed class ThumbnailExecutor
    {
        private readonly Func<ListViewBase> _list;

        public ThumbnailExecutor(Func<ListViewBase> list) => _list = list;

        /// <summary>Each shown video whose cached preview has an animated copy (.gif beside it) shows that copy.</summary>
        public void LoadCachedGifFiles()
        {
            var list = _list();
            if (list == null || list.IsDisposed)
                return;
            foreach (var item in list.GetAllItems(true).Where(item => Prinotix.Formats.IsMediaFormat(item.Name)).ToList())
            {
                string cache = Dependents.GetThumbCacheFileName(item.Name, out _);
                string gif = string.IsNullOrEmpty(cache) ? null : Path.ChangeExtension(cache, ".gif");
                if (gif == null || !File.Exists(gif))
                    continue;
                using (var stream = new MemoryStream(File.ReadAllBytes(gif)))
                    item.Thumbnail = new Bitmap(Image.FromStream(stream));
                item.Invalidate(true);
            }
        }
    }
}
