/*
 * Holds an old path and a new path as a pair that is set in the constructor.
 */
namespace VelroRen.Core.Helpers;

public class NameMapping
{
    public string OldPath { get; private set; }
    public string NewPath { get; private set; }

    public NameMapping(string oldPath, string newPath)
    {
        OldPath = oldPath;
        NewPath = newPath;
    }
}
