namespace Prinotix.Thumbnail
{
    using System;

    /// <summary>
    /// ThumbFlag indicates the thumbnail status of a scene.
    /// </summary>
    [Flags]
    public enum ThumbFlag
	{
        /// <summary>
        /// Not initialized
        /// </summary>
        Unknown = 2,
        /// <summary>
        /// The image has been updated
        /// </summary>
        ReAssign = 4,
        /// <summary>
        /// Set to true if the image is succesfully added.
        /// </summary>
        Yes = 8,
        /// <summary>
        /// Force to initiate rendering.
        /// </summary>
        Render = 16 | 8,
        /// <summary>
        /// Image successfully loaded or saved from/to the cache file.
        /// <para>Force not to initiate rendering.</para>
        /// </summary>
        Cache = 32 | 8,
        /// <summary>
        /// Image with animation.
        /// </summary>
        HasAnimation = 64 | 8,
        /// <summary>
        /// No Image.
        /// </summary>
        No = 128,
        /// <summary>
        /// Rendering error.
        /// </summary>
        Error = 256 | 128,
        // The PDF export's names: a blank image and a failed render.
        ThumbIsBlank = No,
        ThumbInvalid = Error,
        /// <summary>
        /// No Image in the database.
        /// <para>Not synced with ScenePairing.SyncImage().</para>
        /// <para>Used only in PrinotixProjectManager.SceneManager.CheckAndUpdateThumbnails.</para>
        /// </summary>
        Database = 512 | 8,
        /// <summary>
        /// Internal use only for visual effect.
        /// </summary>
        Processing = 1024,
        /// <summary>
        /// Embedded in a scene file.
        /// </summary>
        Embded = 2048,
        /// <summary>
        /// Place Holder.
        /// </summary>
        Placeholder = 4096,
        DeviceNotReady = 1 << 13,
        LimitedFrames = 1 << 14,
        External = 1 << 15 | Yes,
        Gallery = 1 << 16 | Yes,
        SingleFrame = 1 << 17,
        Proxy = 1 << 18,
        Cancel = 1 << 19,
        Missing = 1 << 20,
        Updating = 1 << 21,
        TimedOut = 1 << 22,
        Rendered = 1 << 23 | Yes,
        ThumbContainer = 1 << 24,
        Expired = 1 << 25,
        LinkBroken = 1 << 26,
        Get = 1 << 27,
        TypeId = 1 << 28,
        IsExistsFile = 1 << 29,
        ShrinkToFit = 1 << 30,
        KeepAspectRatio = 1 << 31,
        // The main window's names for the same states.
        None = 0,
        TH_NONE = None,
        Checked = Yes,
        Embedded = Embded,
        MaxScene = Embded,
        FolderPreview = Gallery,
        KForm = ThumbContainer,
        Refresh = ReAssign,
        ForceRefresh = ReAssign,
        Styled = ReAssign,
        ReInit = Unknown,
        Waiting = Processing,
        IsIes = TypeId,
        BadImage = Error,
        ThumbFailed = Error,
        SkipRendering = Cancel,
        MaxCreated = Render,
        ViewportCreated = Rendered,
        ThumbRendered = Rendered,
        ThumbSaved = Database,
        ThumbSystemGenerated = External,
    }
}
