namespace Prinotix.Manager
{
    /// <summary>The settings the main window reads beside the plug-in's settings file.</summary>
    public sealed partial class Configuration
    {
        /// <summary>What the list's messages (nothing found, reset the filters) refer to.</summary>
        public sealed class DialogMessageSettings
        {
            /// <summary>The number of items the list showed after the last filter pass.</summary>
            public int ItemCount { get; set; }
        }

        /// <summary>How the window lays out its panels.</summary>
        public sealed class UISettingsData
        {
            /// <summary>Whether the category frame opens by itself while a category filter is on or the list is empty.</summary>
            public bool AutoShowCategoryFrame { get; set; }
        }

        /// <summary>What the explorer reads for the items it shows (all of it unless switched off).</summary>
        public sealed class InitSettings
        {
            public static InitSettings Instance { get; } = new InitSettings();

            /// <summary>The catalogue's data (tags, categories, labels) of the items.</summary>
            public bool ExplorerReadDbTags { get; set; } = true;

            /// <summary>The previews of the items.</summary>
            public bool ExplorerReadPreviews { get; set; } = true;

            /// <summary>The items' descriptions and comments.</summary>
            public bool ExplorerReadDescriptions { get; set; } = true;
        }

        public DialogMessageSettings DialogMessage { get; } = new DialogMessageSettings();

        public UISettingsData UISettings { get; } = new UISettingsData();
    }
}
