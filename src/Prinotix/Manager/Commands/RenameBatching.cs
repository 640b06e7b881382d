using System;
using System.Collections.Generic;
using Prinotix.Manager.Forms;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Cuts a rename plan's ordered steps into batches that can run together: a step that touches a
    /// path another step of the batch touches (a chain or a cycle's temp name) starts the next one.
    /// </summary>
    internal static class RenameBatching
    {
        public static IEnumerable<IReadOnlyList<RenameStep>> Split(IReadOnlyList<RenameStep> steps)
        {
            var batch = new List<RenameStep>();
            var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (RenameStep step in steps ?? Array.Empty<RenameStep>())
            {
                if (paths.Contains(step.From) || paths.Contains(step.To))
                {
                    yield return batch;
                    batch = new List<RenameStep>();
                    paths.Clear();
                }
                batch.Add(step);
                paths.Add(step.From);
                paths.Add(step.To);
            }
            if (batch.Count > 0)
                yield return batch;
        }
    }
}
