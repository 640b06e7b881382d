namespace Prinotix.Manager.Forms
{
    public enum SQLiteImportSourceType
    {
        Installation,
        InstallationRoot
    }

    /// <summary>Another installation's SQLite database that the preferences can import.</summary>
    public class SQLiteImportSource
    {
        public Product.Plugin Plugin { get; set; }
        public int MaxVersion { get; set; }
        public string DatabasePath { get; set; }
        public SQLiteImportSourceType SourceType { get; set; }

        /// <summary>The menu text: the product and the 3ds Max version it was installed for.</summary>
        public string DisplayName => Product.GetName(Plugin) + " (3ds Max " + MaxVersion + ")";
    }
}
