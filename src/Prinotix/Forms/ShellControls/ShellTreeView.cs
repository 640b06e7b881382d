namespace Prinotix.Forms.ShellControls
{
    /// <summary>A tree of shell folders (the drop-down of the address box, the folder pickers).</summary>
    public class ShellTreeView : TreeViewBase
    {
    }
}
