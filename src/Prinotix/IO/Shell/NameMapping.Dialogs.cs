namespace Prinotix.IO.Shell
{
    /// <summary>One rename: the path before and after.</summary>
    public partial class NameMapping
    {
        public NameMapping(string oldPath, string newPath)
        {
            OldPath = oldPath;
            NewPath = newPath;
        }

        public string OldPath { get; private set; }

        public string NewPath { get; private set; }
    }
}
