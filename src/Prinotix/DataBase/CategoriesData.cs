/*
 * Holds one category assignment as an immutable value and picks whether its raw Name or its
 * normalized keyword is shown; GetName and GetDisplayName share their first two checks but differ
 * in when the keyword wins.
 */
using Prinotix.Classes.Extensions;
using VelroRen.Core.Types;
using System;
using System.Linq;

namespace Prinotix.DataBase
{
    public readonly struct CategoriesData : IEquatable<CategoriesData>
    {
        public CategoriesData(long id, string name, DirectoryType type, string keyword, string fullPath, long score = 0)
        {
            ID = id;
            Name = name;
            Type = type;
            // _keyword starts empty, so a null or blank keyword makes both name methods return
            // Name; otherwise it goes through ReplaceIgnoreCase and ToTitleCase, while Keyword
            // keeps the caller's text.
            _keyword = "";
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                _keyword = keyword.ReplaceIgnoreCase(" and ", " & ").ToTitleCase();
            }
            Keyword = keyword ?? string.Empty;
            FullPath = fullPath;
            Score = score;
        }

        private readonly string _keyword;
        private static readonly string[] _commonWords = ["Other", "Accessories"];

        public long ID { get; }

        public string Name { get; }

        public long Score { get; }

        public string Keyword { get; }

        public string FullPath { get; }

        public DirectoryType Type { get; }

        public string GetName()
        {
            if (string.IsNullOrWhiteSpace(_keyword)
                || _keyword.EqualsIgnoreCase(Name))
                return Name;

            // The lookup in _commonWords is case-sensitive, so only the exact spellings "Other"
            // and "Accessories" make the keyword win here.
            if (_commonWords.Contains(Name))
                return _keyword;

            if (string.IsNullOrWhiteSpace(_keyword))
                return Name;

            // Any non-blank keyword that differs from Name reaches this point, so GetName returns
            // the keyword in more cases than GetDisplayName.
            return _keyword;
        }

        /// <summary>
        /// Returns the best display name, preferring _keyword when it is a more
        /// specific variant of Name.
        /// </summary>
        public string GetDisplayName()
        {
            if (string.IsNullOrWhiteSpace(_keyword)
                || _keyword.EqualsIgnoreCase(Name))
                return Name;

            if (_commonWords.Contains(Name))
                return _keyword;

            // Prefer keyword when Name is a proper substring of the keyword
            // e.g. Name="AI Koikatu" vs _keyword="AI Koikatu 1.6.0.1"
            if (_keyword.Length > Name.Length && _keyword.IndexOf(Name, StringComparison.OrdinalIgnoreCase) >= 0)
                return _keyword;

            // Otherwise use Name
            return Name;
        }

        public override bool Equals(object obj)
        {
            // Equals(object) compares only ID, while the typed Equals, and through it == and !=,
            // also requires an equal Name; GetHashCode uses ID alone, which agrees with both.
            if (obj is CategoriesData another)
                return another.ID == ID;
            return false;
        }

        public bool Equals(CategoriesData other) => ID == other.ID && Name == other.Name;

        public override int GetHashCode() => ID.GetHashCode();

        public static bool operator ==(CategoriesData left, CategoriesData right) => left.Equals(right);
        public static bool operator !=(CategoriesData left, CategoriesData right) => !left.Equals(right);

        /// <summary>
        /// base.ToString() on a struct yields its type name, so the result reads like
        /// "Prinotix.DataBase.CategoriesData: Shoes running".
        /// </summary>
        public override string ToString() => base.ToString() + ": " + Name + ' ' + Keyword;
    }
}
