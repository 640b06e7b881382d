/*
 * Copy with Ctrl+X and a move drop effect, under stricter enablement rules.
 */
using System.Windows.Forms;

using Prinotix.Forms.ShellControls;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.ShellControls;
using JetBrains.Annotations;

namespace Prinotix.Manager.Commands
{
  public class Cut : Copy
  {
    public Cut([NotNull] Product.Plugin plugin, ShellListView control, CommandNames name = 0)
      : base(plugin, control, name)
    {
      Caption = Localization.Properties.Resources.MaterialTreeView_Cut;
      if (name == 0)
      {
        Name = CommandNames.EditCommands_CutCommand;
      }

      ShortcutKeys = Keys.X | Keys.Control;
    }

    public override void Execute()
    {
      UpdateState();
      if (!Enabled)
        return;

      // Passing false builds the drop effect stream for a move rather than a copy.
      Execute(false);
    }

    public override void UpdateState(bool fastLook = false)
    {
      if (!HasSelection(out var selectedItem, out var selectedListItem))
      {
        Enabled = false;
      }
      else
      {
        // Unlike Copy, a list item alone is not enough: a tree-level selected item is required.
        Enabled = selectedItem != null && selectedItem is not SceneMaterialFolder;

        // In a list view, cutting is allowed only inside material libraries of type Mat.
        if (Enabled && selectedListItem != null && Subject is ShellListView && selectedItem is MaterialLibrary matLib && matLib.Type != MatLIbType.Mat)
          Enabled = false;
      }
    }
  }
}
