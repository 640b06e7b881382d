/*
 * Runs FileExistenceBatchChecker over consecutive slices of at most portion paths, synchronously,
 * handing each slice's result dictionary to onResults before the next slice starts. A cancel
 * before a slice, or a null result from the checker, ends the run with no further callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinotix.IO
{
    /// <summary>Checks listed files on disk in portions, handing each portion's results on as it is done.</summary>
    public static class BackgroundFileVerifier
    {
        public static void Run(IReadOnlyList<string> files, Action<Dictionary<string, FileCheckResult>> onResults, Func<bool> cancelled,
            Func<string, bool> rootAvailable, Func<string, bool> exists, Action<Exception> onError, int portion)
        {
            // A portion below 1 becomes 1, so the loop always advances; 0 gives one path per
            // slice.
            portion = Math.Max(1, portion);
            for (int start = 0; start < files.Count; start += portion)
            {
                if (cancelled?.Invoke() == true)
                    return;
                var results = FileExistenceBatchChecker.Check(files.Skip(start).Take(portion), cancelled, rootAvailable, exists, onError);
                if (results == null)
                    return;
                onResults?.Invoke(results);
            }
        }
    }
}
