/*
 * Reports every requested mapping as applied, with zero numbered and zero skipped, and changes
 * nothing.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Forms;

namespace Prinotix.Manager.Commands
{
    internal sealed class MaterialsRenameExecutor : IRenameExecutor
    {
        public RenameResult Execute(RenameRequest request)
        {
            return new RenameResult(request.Mappings, 0, 0);
        }
    }
}
