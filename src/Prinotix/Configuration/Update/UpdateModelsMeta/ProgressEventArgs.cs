/*
 * Carries a progress step's item name, total and completed count; PercentComplete truncates, so 3
 * of 8 gives 37.
 */
using System;

namespace Prinotix.Configuration.Update.UpdateModelsMeta
{
    public class ProgressEventArgs(string file, int totalFiles, int complete) : EventArgs
    {
        public string File { get; set; } = file;
        public int TotalFiles { get; private set; } = totalFiles;
        public int Complete { get; private set; } = complete;
        public int PercentComplete { get; private set; } = (int)((float)complete / totalFiles * 100);
    }
}
