using System.Drawing;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Generic;

namespace Prinotix.Manager.ExternalAsset.Configuration;

/// <summary>
/// The asset tracking window's own settings file (ExplorerRelink.config in the settings folder): the
/// search, relink and collect settings and the window's layout, one of each per asset category.
/// </summary>
public class Settings : SettingsBase
{
    private const int CONFIG_VERSION = 1;

    public static Settings Load(string file) => Load<Settings>(file, CONFIG_VERSION);

    protected override void InitializeIfNull(string configFile) { }

    protected override void UpdateSettings(int configVersion) { }

    public SerializableDictionary<AssetCategory, SearchSettingsClass> Relink { get; set; } = new();

    public SerializableDictionary<AssetCategory, InterfaceClass> Interface { get; set; } = new();

    /// <summary>The relink settings of one category.</summary>
    public class SearchSettingsClass : RelinkSettings { }

    /// <summary>The window's layout for one category.</summary>
    public class InterfaceClass
    {
        public Size FormSize { get; set; } = new Size(1200, 800);

        public ListViewType ViewType { get; set; } = ListViewType.Details;

        public SerializableDictionary<Status, bool> StatusFilter { get; set; } = new()
        {
            [Status.Ok] = true, [Status.Found] = true, [Status.Missing] = true
        };
    }
}
