using System;

namespace Prinotix.AssetAI
{
    /// <summary>A plug-in catalogue that was found before is gone (file deleted, server unreachable).</summary>
    public sealed class DatabaseNotFoundException : Exception
    {
        public DatabaseNotFoundException(string message) : base(message)
        {
        }
    }
}
