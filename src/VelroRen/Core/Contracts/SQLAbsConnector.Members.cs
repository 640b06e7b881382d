/*
 * Shared static state and a fingerprint helper for the connector: a lock serializing LastError
 * writes from parallel insert workers, a case-insensitive map of per-table columns excluded from
 * fingerprints, and a builder hashing per-table summaries into one string.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace VelroRen.Core.Contracts
{
    public abstract partial class SQLAbsConnector
    {
        private static readonly object _copyErrorLock = new object();

        /// <summary>
        /// Per-table columns excluded from the content fingerprint.
        /// </summary>
        protected static readonly Dictionary<string, string[]> FingerprintIgnoredColumns =
            new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
            {
                { "options", new[] { "Updated" } }
            };

        protected sealed class ContentFingerprintBuilder
        {
            private const string AlgorithmVersion = "fp2";
            private readonly List<string> _tableLines = new List<string>();

            public void AddTable(string table, IEnumerable<string> columns, long rowCount, ulong xorHigh, ulong xorLow)
            {
                // Each line is the lower-cased table name, comma-joined columns, row count and
                // both XOR values as 16 lower-case hex digits each.
                _tableLines.Add($"{table.ToLowerInvariant()}({string.Join(",", columns)})|{rowCount}|{xorHigh:x16}{xorLow:x16}");
            }

            public string Build()
            {
                // Ordinal sorting makes the hash independent of the order tables were added.
                _tableLines.Sort(StringComparer.Ordinal);
                string canonical = AlgorithmVersion + "\n" + string.Join("\n", _tableLines);
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(canonical));
                    // Output is the version prefix, a colon and 32 lower-case MD5 hex digits.
                    return AlgorithmVersion + ":" + BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
                }
            }
        }

    }
}
