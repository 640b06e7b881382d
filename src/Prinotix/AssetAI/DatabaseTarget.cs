using VelroRen.Core.Services;

namespace Prinotix.AssetAI
{
    /// <summary>
    /// A plug-in database that the indexer writes into: its discovery, its opened catalogue service
    /// and the colour provider of its category styles.
    /// </summary>
    public sealed class DatabaseTarget
    {
        public DiscoveredDatabase Discovery { get; set; }

        public DbService Service { get; set; }

        public Manager.ColorProvider.ColorProvider ColorProvider { get; set; }

        public override string ToString() => Discovery?.ToString() ?? "database";
    }
}
