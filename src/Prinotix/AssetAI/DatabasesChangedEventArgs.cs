using System;
using System.Collections.Generic;

namespace Prinotix.AssetAI
{
    /// <summary>The databases found after a discovery whose set of databases changed.</summary>
    public sealed class DatabasesChangedEventArgs : EventArgs
    {
        public DatabasesChangedEventArgs(IReadOnlyList<DiscoveredDatabase> databases)
        {
            Databases = databases;
        }

        public IReadOnlyList<DiscoveredDatabase> Databases { get; }
    }
}
