namespace Prinotix.MaxBindings
{
    /// <summary>
    ///     List of the notification codes supported
    /// </summary>
    public enum NotificationCode
    {
        /// <summary>
        ///     Application shutting down.  Time to quit.
        /// </summary>
        ShutDownCallback = 0,

        /// <summary>
        ///     Viewport or scene selection changed
        /// </summary>
        SelectionChanged = 1,

        /// <summary>
        ///     File pre open
        /// </summary>
        FilePreOpen = 2,

        /// <summary>
        ///     File post save
        /// </summary>
        FilePostSave = 3,

        /// <summary>
        ///     File post load
        /// </summary>
        FilePostOpen = 4,

        /// <summary>
        ///     Xref post merge
        /// </summary>
        XrefPostMerge = 5,

        /// <summary>
        /// Values continue the numbered sequence above; keep them unique.
        /// </summary>
        RendererChanged = 6,

        SceneMaterialsChanged = 7,

        SceneNodeChanged = 8,

        /// <summary>
        /// Highest value; new codes go before it or take a new number.
        /// </summary>
        Empty = 9,

        AssetRefresh = 10,
        AssetsUpdated = 11,
        ContainerFileNameChanged = 12,
        FileDropped = 13,
        FileLinkSetCurrent = 14,
        FileLoad = 15,
        MaterialBrowserWindowOpened = 16,
        MtlEditor = 17,
        RefreshByClick = 18,
        Selectionchanged = 19,
        SetDirty = 20,
        SettingChange = 21,
        Unknown = 22,
        XRefChanged = 23
    }
}
