/*
 * Holds the request values that DemoAssetsManager copies into each pack download request.
 */
using System.Globalization;
using Prinotix.IO;

namespace Prinotix.Manager.Install
{
    public partial class DownloadDemo
    {
        /// <summary>
        /// Every property is get-only and is set once in the constructor.
        /// </summary>
        public struct DownloadData
        {
            public int brand_id { get; }
            public int plugin_id { get; }
            public int max_version { get; }
            public int request_type { get; }
            public string file { get; }
            public string category { get; }
            public string language { get; }
            public string downloadUrl { get; }
            public DownloadData(int brand_id, int plugin, int max_version, string downloadUrl, string file, string category, int request_type)
            {
                this.brand_id = brand_id;
                // The constructor parameter plugin is stored as plugin_id.
                this.plugin_id = plugin;
                this.max_version = max_version;
                this.file = file;
                this.category = category;
                this.downloadUrl = downloadUrl;
                this.request_type = request_type;
                // InstalledUICulture is the operating system's install language, not the current
                // thread's culture. Its name, for example "en-US", is sent as language.
                CultureInfo currentCulture = CultureInfo.InstalledUICulture;
                this.language = currentCulture.Name;
            }
        }


    }

}
