/*
 * Supports the status control's category filter: one helper feeds a file list item to a filter
 * statistics collector and then requests its asset files, another checks four section panels for
 * partially checked boxes, and a small class holds per-category counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.DataBase;
using Prinotix.Forms;

namespace Prinotix.Manager.ToolStripStatus
{
	public partial class StatusData : UserControl
	{
        #region Category filter statistics helpers

        /// <summary>
        /// Collects the filter statistics of a single file and preloads its asset files.
        /// </summary>
        internal static void CollectCategoryFilterStatistics(
            FilterMetaCacheCollector collect,
            Prinotix.Manager.ShellControls.MaxFileListItem listItem)
        {
            collect.Collect(listItem);
            // The returned asset files are not used here.
            listItem.FileInfo.GetAssetFiles(true, false);
        }

        /// <summary>True if none of the category, material, color label or color sections
        /// has a partially checked item.
        /// </summary>
		private bool HasCategoryFilter_Condition()
		{
            // Sections are checked in order, and the first one holding any indeterminate checkbox
            // ends the check with false; checked and unchecked boxes never affect the result.
            if (Enumerable.Any(categoriesSectionPanel.CurrentList.GetCheckboxes(CheckState.Indeterminate)))
                return false;
            if (Enumerable.Any(materialsSectionPanel.CurrentList.GetCheckboxes(CheckState.Indeterminate)))
                return false;
            if (Enumerable.Any(colorLabelsSectionPanel.CurrentList.GetCheckboxes(CheckState.Indeterminate)))
                return false;
            if (Enumerable.Any(colorsSectionPanel.CurrentList.GetCheckboxes(CheckState.Indeterminate)))
                return false;
            return true;
		}
		#endregion

        #region BuildCategoryFilter – state aggregation helper types

        /// <summary>
        /// Accumulator for one category: Count totals its entries, and KeywordCounts pairs each
        /// keyword with a tally and a stored CategoriesData.
        /// </summary>
        private sealed class CatAggregate
        {
            public int Count = 0;
            /// <summary>
            /// Built with the default string comparer, so keywords that differ only in case get
            /// separate entries.
            /// </summary>
            public readonly Dictionary<string, (int Count, CategoriesData First)> KeywordCounts =
                new Dictionary<string, (int, CategoriesData)>();
        }

        #endregion
    }
}
