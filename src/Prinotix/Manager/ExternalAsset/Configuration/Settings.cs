using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Generic;
using Prinotix.Manager.Assets;

namespace Prinotix.Manager.ExternalAsset.Configuration
{
    /// <summary>
    /// The external asset manager's settings file (ExplorerRelink.config): the relink settings and the
    /// window's look for each kind of asset it is opened on.
    /// </summary>
    [Serializable]
    public class Settings : SettingsBase
    {
        private const int CONFIG_VERSION = 1;

        public static Settings Load(string file)
        {
            return Load<Settings>(file, CONFIG_VERSION);
        }

        public SerializableDictionary<AssetCategory, SearchSettingsClass> Relink { get; set; } = new SerializableDictionary<AssetCategory, SearchSettingsClass>();

        public SerializableDictionary<AssetCategory, InterfaceClass> Interface { get; set; } = new SerializableDictionary<AssetCategory, InterfaceClass>();

        [Serializable]
        public class SearchSettingsClass : RelinkSettings
        {
        }

        [Serializable]
        public class InterfaceClass
        {
            public View ViewType { get; set; } = View.Details;

            public Size FormSize { get; set; }

            public SerializableDictionary<Status, bool> StatusFilter { get; set; } = new SerializableDictionary<Status, bool>
            {
                { Status.Ok, true }, { Status.Found, true }, { Status.Missing, true }
            };
        }

        protected override void InitializeIfNull(string configFile)
        {
            Relink ??= new SerializableDictionary<AssetCategory, SearchSettingsClass>();
            Interface ??= new SerializableDictionary<AssetCategory, InterfaceClass>();
        }

        protected override void UpdateSettings(int conFigVersion)
        {
        }
    }
}
