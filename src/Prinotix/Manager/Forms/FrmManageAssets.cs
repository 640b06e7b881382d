/*
 * Carries a name-change run across its boundary: RenameRequest bundles the items to rename, a flag
 * allowing shell renames and a mapping list, while RenameResult reports the resulting mappings,
 * counts of numbered and skipped items, dependent mappings and whether the run was cancelled.
 */
namespace Prinotix.Manager.Forms
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Concurrent;
	using Prinotix.IO.Shell;
	using Prinotix.Manager.Controls;

	/// <summary>The name-change request: the list to rename and how.</summary>
	public sealed class RenameRequest
	{
		public RenameRequest(IReadOnlyList<ListItemRename> items, bool allowShellRename, List<NameMapping> mappings)
		{
			// Null items or mappings throw here, so both get-only properties are non-null once
			// constructed.
			this.Items = items ?? throw new ArgumentNullException(nameof(items));
			this.AllowShellRename = allowShellRename;
			this.Mappings = mappings ?? throw new ArgumentNullException(nameof(mappings));
		}

		public IReadOnlyList<ListItemRename> Items { get; }
		public bool AllowShellRename { get; }
		public List<NameMapping> Mappings { get; }
	}

	/// <summary>Outcome of a name-change request run.</summary>
	public sealed class RenameResult
	{
		/// <summary>
		/// Both counts default to zero, so a plain result reports nothing numbered or skipped.
		/// </summary>
		public RenameResult(IReadOnlyList<NameMapping> mappings, int numberedCount = 0, int skippedCount = 0)
		{
			this.Mappings = mappings;
			this.NumberedCount = numberedCount;
			this.SkippedCount = skippedCount;
		}

		public IReadOnlyList<NameMapping> Mappings { get; }
		/// <summary>
		/// Starts as an empty array and is the only settable list, so it can be filled in after
		/// construction.
		/// </summary>
		public IReadOnlyList<NameMapping> Dependents { get; set; } = new NameMapping[0];
		public int NumberedCount { get; }
		public int SkippedCount { get; }

		/// <summary>
		/// The setter is private, so within this class only CreateCancelled marks a result as
		/// cancelled.
		/// </summary>
		public bool Cancelled { get; private set; }

		/// <summary>
		/// A cancelled result carries an empty mapping list and zero counts.
		/// </summary>
		public static RenameResult CreateCancelled() { return new RenameResult(new NameMapping[0]) { Cancelled = true }; }
	}
}
