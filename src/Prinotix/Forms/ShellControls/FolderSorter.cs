using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>
    /// Orders paths as a folder tree shows them: folder by folder, a folder before what it holds,
    /// names compared ignoring case with their digit runs as numbers ("map2" before "map10").
    /// </summary>
    public sealed class FolderSorter : IComparer<string>
    {
        private static readonly char[] Separators = { '\\', '/' };
        private static readonly Regex Runs = new Regex(@"\d+|\D+", RegexOptions.CultureInvariant);

        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            var a = x.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            var b = y.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < a.Length && i < b.Length; i++)
            {
                var order = CompareNames(a[i], b[i]);
                if (order != 0) return order;
            }
            return a.Length.CompareTo(b.Length);
        }

        private static int CompareNames(string a, string b)
        {
            var ra = Runs.Matches(a);
            var rb = Runs.Matches(b);
            for (var i = 0; i < ra.Count && i < rb.Count; i++)
            {
                string pa = ra[i].Value, pb = rb[i].Value;
                int order;
                if (char.IsDigit(pa[0]) && char.IsDigit(pb[0]))
                {
                    var ta = pa.TrimStart('0');
                    var tb = pb.TrimStart('0');
                    order = ta.Length != tb.Length ? ta.Length.CompareTo(tb.Length) : string.CompareOrdinal(ta, tb);
                }
                else
                {
                    order = string.Compare(pa, pb, StringComparison.OrdinalIgnoreCase);
                }
                if (order != 0) return order;
            }
            return ra.Count.CompareTo(rb.Count);
        }
    }
}
