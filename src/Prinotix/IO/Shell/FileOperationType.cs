// The kind of a FileOperation.

namespace Prinotix.IO.Shell
{
    public enum FileOperationType
    {
        Copy = 0,
        Move = 1,
        Rename = 2,
    }
}
