using Prinotix.Thumbnail;

namespace Prinotix.Manager.ShellControls
{
    public partial class ListItemBase
    {
        /// <summary>The renamer's folder rows are shown without the status border.</summary>
        public bool HideStatusBorder { get; set; }

        /// <summary>Whether the thumbnail is the one embedded in the file rather than one rendered.</summary>
        public bool HasEmbeddedThumbFlag => HasThumbnail.HasFlag(ThumbFlag.Embded);
    }
}
