/*
 * Carries the result of a folder scan to event handlers: the folder searched, the paths found, how
 * many folders were visited and how long the scan took. Cancel can be set only inside this
 * assembly.
 */
using System;
using System.Collections.Generic;

namespace Prinotix.Manager.Finder
{
    public class AddFilesEventArgs : EventArgs
    {
        public bool Cancel { get; internal set; }
        public string Directory { get; private set; }
        public List<string> FindFiles { get; private set; }
        public long FoldersCount { get; private set; }
        public TimeSpan ElapsedTime { get; private set; }

        public AddFilesEventArgs(string directory, List<string> findFiles, long foldersCount, TimeSpan elapsedTime, bool cancel = false)
        {
            Directory = directory;
            // The caller's list is stored by reference, so later changes to that list show through
            // this property.
            FindFiles = findFiles;
            FoldersCount = foldersCount;
            ElapsedTime = elapsedTime;
            Cancel = cancel;
        }
    }
}
