using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Manager;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;

namespace Prinotix.Thumbnail.InteractiveRender
{
    /// <summary>
    /// Renders the previews of 3D files (scatter, particle and hair presets) in turn, as the
    /// thumbnail renderer draws them, and hands each on to the list.
    /// </summary>
    public class Render3dFiles : RenderBase<ListViewItem>
    {
        public override Image Render(ListViewItem item, int renderSize, int frame = 0)
        {
            return item is ListItemBase listItem ? ThumbnailsRender.GetThumbnail(new Size(renderSize, renderSize), listItem) : null;
        }

        protected override void RenderItems()
        {
            while (RenderDataItems.Count > 0)
            {
                if (IsDisposed)
                {
                    ClearRenderItems();
                    return;
                }
                if (!TryPopRenderItem(out IRenderData<ListViewItem> data) || data?.Item == null)
                {
                    continue;
                }

                _pauseEvent.WaitOne();
                Image image = null;
                ThumbFlag result = ThumbFlag.ThumbFailed;
                try
                {
                    image = Render(data.Item, (int)MAX_IMAGE_SIZE);
                    if (image != null)
                    {
                        result = ThumbFlag.ThumbRendered;
                        if (!string.IsNullOrWhiteSpace(data.OutputFile))
                        {
                            Prinotix.Drawing.Thumbnail.SaveThumbnail(image, data.OutputFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                }

                if (IsDisposed)
                {
                    image?.Dispose();
                    continue;
                }
                OnAfterRenderItem(data, result, image);
            }
        }
    }
}
