/*
 * Gathers high and low sorting terms, exclusions, numbers of items to process, a selection-only
 * flag and a progress bar for sorting a gallery.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Prinotix.MaxOps
{
    public class SortGalleryEventArgs : System.EventArgs
    {
        public IEnumerable<string> SortingHigh { get; }
        public IEnumerable<string> SortingLow { get; }
        public IEnumerable<string> Exclusions { get; }
        public IEnumerable<long> ProcessItems { get; }
        public bool SelectionOnly { get; }
        public ProgressBar ProgressBar { get; }
        public SortGalleryEventArgs(IEnumerable<string> sortingHigh, IEnumerable<string> sortingLow, IEnumerable<string> exclusions, IEnumerable<long> processItems, bool selectionOnly, ProgressBar progressBar)
        {
            // Stores each sequence as given without copying, so a lazy query runs again each time
            // a handler enumerates it.
            SortingHigh = sortingHigh;
            SortingLow = sortingLow;
            Exclusions = exclusions;
            SelectionOnly = selectionOnly;
            ProgressBar = progressBar;
            ProcessItems = processItems;
        }
    }
}
