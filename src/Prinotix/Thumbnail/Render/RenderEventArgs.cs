/*
 * Event data for one render result, carrying the request, a ThumbFlag, the image and whether the
 * item's thumbnail should be updated. The first constructor defaults the flag to Error with no
 * image, and the second carries a finished image with thumbnail updating on.
 */
using System;
using System.Drawing;
using Prinotix.Thumbnail.InteractiveRender;

namespace Prinotix.Thumbnail.Render
{
    public class RenderEventArgs<T> : EventArgs
    {
        public RenderEventArgs(IRenderData<T> item, bool singleThread = false, bool updateItemThumbnail = true)
        {
            Item = item;
            SingleThread = singleThread;
            // Error stays the flag until a handler or renderer overwrites it.
            ThumbFlag = ThumbFlag.Error;
            UpdateItemThumbnail = updateItemThumbnail;
        }

        public RenderEventArgs(IRenderData<T> item, ThumbFlag thumbFlag, Image image)
        {
            Item = item;
            Image = image;
            ThumbFlag = thumbFlag;
            // This constructor always leaves SingleThread false.
            UpdateItemThumbnail = true;
        }

        public IRenderData<T> Item { get; private set; }
        public Image Image { get; set; }
        public ThumbFlag ThumbFlag { get; set; }
        public bool SingleThread { get; }
        public bool UpdateItemThumbnail { get; }
    }
}
