/*
 * Wraps one untyped file object for a handler that fills an xref list.
 */
using System;

namespace Prinotix.MaxOps
{
    public class FillXrefListEventArgs : EventArgs
    {
        public FillXrefListEventArgs(object maxFile)
        {
            File = maxFile;
        }
        public object File { get; }
    }
}
