/*
 * Orders tree nodes and paths for the shell controls: each comparer passes its texts to
 * NaturalCompare, which walks both strings in step, comparing whole digit runs by value and other
 * characters without case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>Tree nodes by their text, digits compared as numbers, case ignored.</summary>
    public class TreeNodeSorter<T> : IComparer<T> where T : TreeNode
    {
        public int Compare(T x, T y) => NaturalCompare.Compare(x?.Text, y?.Text);
    }

    /// <summary>Tree nodes by their depth, the shallower first.</summary>
    public class TreeNodesByLevelSorter : IComparer<ShellTreeNode>
    {
        /// <summary>
        /// A null node counts as level -1, so it sorts before root nodes (level 0).
        /// </summary>
        public int Compare(ShellTreeNode x, ShellTreeNode y) => (x?.Level ?? -1).CompareTo(y?.Level ?? -1);
    }

    /// <summary>Paths by folder, then by name, digits compared as numbers, case ignored.</summary>
    public class FolderSorter : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            var byFolder = NaturalCompare.Compare(Path.GetDirectoryName(x ?? string.Empty), Path.GetDirectoryName(y ?? string.Empty));
            // The folder decides first; only paths in the same folder fall back to the file name,
            // so "a\9" comes before "b\1".
            return byFolder != 0 ? byFolder : NaturalCompare.Compare(Path.GetFileName(x ?? string.Empty), Path.GetFileName(y ?? string.Empty));
        }
    }

    /// <summary>Texts compared with runs of digits as numbers, case ignored ("a2" before "a10").</summary>
    internal static class NaturalCompare
    {
        public static int Compare(string x, string y)
        {
            if (x == null || y == null)
            {
                // Null sorts before any string, and two nulls are equal.
                return x == null ? (y == null ? 0 : -1) : 1;
            }
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    var si = i;
                    var sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    // Leading zeros are stripped, so "007" and "7" are equal and the walk goes on;
                    // a run of only zeros becomes empty.
                    var nx = x.Substring(si, i - si).TrimStart('0');
                    var ny = y.Substring(sj, j - sj).TrimStart('0');
                    // Once zeros are stripped, a longer run is the larger number, so no parsing is
                    // needed and no overflow can occur: "2" against "10" is 1 < 2, so "a2" comes
                    // before "a10".
                    var byNumber = nx.Length != ny.Length ? nx.Length.CompareTo(ny.Length) : string.CompareOrdinal(nx, ny);
                    if (byNumber != 0)
                    {
                        return byNumber;
                    }
                    // Both indices already sit past their digit runs.
                    continue;
                }
                var byChar = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                if (byChar != 0)
                {
                    return byChar;
                }
                i++;
                j++;
            }
            // Whichever text has fewer characters left sorts first, so "ab" comes before "abc";
            // both used up gives 0, as for "x07" against "x7".
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
