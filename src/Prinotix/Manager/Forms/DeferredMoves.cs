namespace Prinotix.Manager.Forms
{
    /// <summary>One staged move: the original location and the name it was given.</summary>
    public sealed class PendingMove
    {
        public PendingMove(string source, string target)
        {
            Source = source;
            Target = target;
        }

        public string Source { get; }
        public string Target { get; }
    }

    /// <summary>The outcome of committing the staged moves.</summary>
    public sealed class DeferredMovesCommitResult
    {
        /// <summary>
        /// rolledBack is taken as it is given; when it is lower than rollbackSteps,
        /// RollbackIncomplete reports it.
        /// </summary>
        public DeferredMovesCommitResult(bool succeeded, bool cancelled, PendingMove failed, int rollbackSteps, int rolledBack)
        {
            Succeeded = succeeded;
            Cancelled = cancelled;
            Failed = failed;
            RollbackSteps = rollbackSteps;
            RolledBack = rolledBack;
        }

        public bool Succeeded { get; }
        public bool Cancelled { get; }
        public PendingMove Failed { get; }
        public int RollbackSteps { get; }
        public int RolledBack { get; }

        /// <summary>
        /// True when fewer rollback steps were undone than were needed.
        /// </summary>
        public bool RollbackIncomplete => RolledBack < RollbackSteps;
    }
}
