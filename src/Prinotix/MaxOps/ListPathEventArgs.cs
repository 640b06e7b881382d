/*
 * Passes either one path, a list of paths, a boolean, or a list together with a boolean to a
 * handler; File mirrors the first path when a list is given.
 */
using System;
using System.Collections.Generic;

namespace Prinotix.MaxOps
{
    public class ListPathEventArgs : EventArgs
    {
        public ListPathEventArgs(string file)
        {
            File = file;
            Files = Array.Empty<string>();
        }
        public ListPathEventArgs(List<string> files)
        {
            if (files.Count > 0)
            {
                File = files[0];
            }
            Files = files.ToArray();
        }
        public ListPathEventArgs(List<string> files, bool data)
        {
            if (files.Count > 0)
            {
                File = files[0];
            }
            Files = files.ToArray();
            Value = data;
        }
        public ListPathEventArgs(bool data)
        {
            // Leaves File and Files null, unlike the single-path constructor, which sets an empty
            // array.
            Value = data;
        }
        public string File { get; }
        public string[] Files { get; }
        public bool Value { get; }
    }
}
