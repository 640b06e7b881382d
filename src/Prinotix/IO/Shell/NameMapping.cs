namespace Prinotix.IO.Shell
{
    /// <summary>A path before and after a file operation (copy, move, rename); the database layer's own mapping.</summary>
    public class NameMapping : VelroRen.Core.Helpers.NameMapping
    {
        public NameMapping(string oldPath, string newPath) : base(oldPath, newPath)
        {
        }
    }
}
