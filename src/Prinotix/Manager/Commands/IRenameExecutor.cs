using Prinotix.Manager.Forms;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Carries out the renames that the mass-rename dialog plans, on what the list shows (files,
    /// folders, catalogue assets or materials), and reports which of them were done.
    /// </summary>
    internal interface IRenameExecutor
    {
        RenameResult Execute(RenameRequest request);
    }
}
