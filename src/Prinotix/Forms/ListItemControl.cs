using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A small control (badge or button) drawn over a list item: an image (and one for its checked state) placed
    /// at a corner of the item's bounds by <see cref="Anchor"/>. The list raises its click and draw events.
    /// </summary>
    public class ListItemControl
    {
        public ListItemControl(Image image, ItemControlType type, bool isButton) : this(image, null, type, isButton)
        {
        }

        public ListItemControl(Image image, Image checkedImage, ItemControlType type, bool isButton)
        {
            Image = image;
            CheckedImage = checkedImage;
            Type = type;
            IsButton = isButton;
            Width = image?.Width ?? 16;
            Height = image?.Height ?? 16;
        }

        public ItemControlType Type { get; }

        public Image Image { get; set; }

        public Image CheckedImage { get; set; }

        /// <summary>Whether a click on it is handed to the list's handlers as a button press.</summary>
        public bool IsButton { get; }

        public bool Checked { get; set; }

        public bool Visible { get; set; } = true;

        public AnchorStyles Anchor { get; set; } = AnchorStyles.Top | AnchorStyles.Left;

        public int Width { get; set; }

        public int Height { get; set; }

        public Color Background { get; set; } = Color.Empty;

        /// <summary>A colour drawn over the item (the colour label).</summary>
        public Color Overlay { get; set; } = Color.Empty;

        /// <summary>The list item the control belongs to.</summary>
        public ListViewItem Parent { get; set; }

        /// <summary>Where the control stands inside <paramref name="itemBounds"/>.</summary>
        public Rectangle GetBounds(Rectangle itemBounds)
        {
            var x = Anchor.HasFlag(AnchorStyles.Right) && !Anchor.HasFlag(AnchorStyles.Left) ? itemBounds.Right - Width : itemBounds.Left;
            var y = Anchor.HasFlag(AnchorStyles.Bottom) && !Anchor.HasFlag(AnchorStyles.Top) ? itemBounds.Bottom - Height : itemBounds.Top;
            return new Rectangle(x, y, Width, Height);
        }

        public void Draw(Graphics graphics, Rectangle itemBounds)
        {
            if (!Visible)
            {
                return;
            }
            var bounds = GetBounds(itemBounds);
            if (!Background.IsEmpty)
            {
                using var brush = new SolidBrush(Background);
                graphics.FillRectangle(brush, bounds);
            }
            if (!Overlay.IsEmpty)
            {
                using var brush = new SolidBrush(Overlay);
                graphics.FillEllipse(brush, bounds);
            }
            var image = Checked && CheckedImage != null ? CheckedImage : Image;
            if (image != null)
            {
                graphics.DrawImage(image, bounds);
            }
        }
    }
}
